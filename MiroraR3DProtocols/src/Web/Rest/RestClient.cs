using Mirora.R3D.Common;

namespace Mirora.R3D.Protocols.Web.Rest
{
    /// <summary>
    /// REST client whose requests report a <see cref="MethodResult"/>: SUCCESS with the body in
    /// result, or WEB_EXCEPTION with the error text as message and in result.
    /// </summary>
    public class RestClient : WebClient
    {
        public MethodResult ExecuteGetRequest(string url, string contentType, ref string result)
        {
            return ToResult(GetRequest(url, contentType, ref result), result);
        }

        public MethodResult ExecutePostRequest(string url, string contentType, string data, ref string result)
        {
            return ToResult(PostRequest(url, contentType, data, ref result), result);
        }

        protected static MethodResult ToResult(bool success, string response)
        {
            return success
                ? new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString())
                : new MethodResult((int)ErrorCode.WEB_EXCEPTION, response);
        }
    }
}
