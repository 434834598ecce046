using Mirora.R3D.Common;

namespace Mirora.R3D.Protocols.Web.Rest.Json
{
    /// <summary>
    /// REST client for JSON web services.
    /// </summary>
    public class JsonClient : RestClient
    {
        /// <summary>
        /// Posts to a JSON web service whose parameters are in the url's query; data is the
        /// optional JSON body. The JSON answer is handed back through result.
        /// </summary>
        public MethodResult ExecutePostGamificationRequest(string url, string data, ref string result)
        {
            return ExecutePostRequest(url, "application/json", data, ref result);
        }
    }
}
