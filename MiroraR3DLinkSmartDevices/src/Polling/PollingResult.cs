namespace Mirora.R3D.LinkSmartDevices.Polling
{
    /// <summary>
    /// One reading of a poller: the id it polls for and the data read.
    /// </summary>
    public class PollingResult
    {
        public string Id { get; set; }

        public string Data { get; set; }
    }
}
