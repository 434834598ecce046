using Mirora.R3D.Protocols.Web.Rest;

namespace Mirora.R3D.LinkSmartDevices.Polling
{
    /// <summary>
    /// Reads a url with a REST GET. A failed reading repeats the last value read (null before the
    /// first success), so a device that stops answering does not look like a new value.
    /// </summary>
    public class UrlPoller : IPoller
    {
        public const int INTERVAL_MS_DEFAULT = 1000;

        private readonly string _id;
        private readonly string _url;
        private readonly RestClient _client = new RestClient();
        private string _lastData = null;

        public UrlPoller(string id, string url)
        {
            _id = id;
            _url = url;
        }

        public int Interval { get; set; } = INTERVAL_MS_DEFAULT;

        public object GetResult()
        {
            string data = string.Empty;
            if (_client.ExecuteGetRequest(_url, "text/plain", ref data).IsSuccess)
            {
                _lastData = data;
            }
            return new PollingResult { Id = _id, Data = _lastData };
        }
    }
}
