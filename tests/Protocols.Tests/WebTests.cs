/*
 * Checks the REST and JSON clients against a local HttpListener that echoes back the method, the
 * query, the content type and the body of each request. StartServer answers exactly the given
 * number of requests on a background task and then closes, so that count must match the number of
 * calls the test makes.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Mirora.R3D.Common;
using Mirora.R3D.Protocols.Web.Rest;
using Mirora.R3D.Protocols.Web.Rest.Json;
using Xunit;

namespace Mirora.R3D.Protocols.Tests
{
    public class WebTests
    {
        /// <summary>
        /// A local server answering "METHOD query content-type body", or 404 on /missing.
        /// </summary>
        private static string StartServer(int requests)
        {
            // Binding to port 0 makes the system pick a free port. The probe is stopped before the
            // HttpListener takes that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() =>
            {
                for (int i = 0; i < requests; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // The four parts are joined with single spaces, so an empty part leaves a
                    // double or trailing space. A null POST body gives "POST ?player=7
                    // application/json ", and an empty query gives "POST  text/plain 21.5".
                    string answer = string.Join(" ", context.Request.HttpMethod, context.Request.Url.Query, context.Request.ContentType, body);
                    // Only the path /missing gets 404, and the echo body is still written.
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                listener.Close();
            });
            return prefix;
        }

        [Fact]
        public void ClientsReportBodiesAndErrors()
        {
            string server = StartServer(3);
            string result = null;

            // A null body still sends the application/json content type, with an empty body.
            MethodResult post = new JsonClient().ExecutePostGamificationRequest(server + "score?player=7", null, ref result);
            Assert.True(post.IsSuccess);
            Assert.Equal("POST ?player=7 application/json ", result);

            Assert.True(new RestClient().ExecutePostRequest(server + "values", "text/plain", "21.5", ref result).IsSuccess);
            Assert.Equal("POST  text/plain 21.5", result);

            MethodResult missing = new RestClient().ExecuteGetRequest(server + "missing", "application/json", ref result);
            // A 404 answer gives WEB_EXCEPTION. The status line "404 Not Found" followed by the
            // echoed body goes both into result and into ReturnMessage.
            Assert.Equal((int)ErrorCode.WEB_EXCEPTION, missing.ReturnCode);
            Assert.StartsWith("404 Not Found: GET", result);
            Assert.Equal(result, missing.ReturnMessage);
        }
    }
}
