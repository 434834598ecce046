using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Mirora.R3D.Protocols.Web
{
    /// <summary>
    /// Plain HTTP client. Each request returns true on a success status; the response body is
    /// handed back through response, or the error text when the request fails.
    /// </summary>
    public class WebClient
    {
        /// <summary>
        /// One connection pool for every client of the process.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public bool GetRequest(string url, string contentType, ref string response)
        {
            return SendRequest(HttpMethod.Get, url, contentType, null, ref response);
        }

        public bool PostRequest(string url, string contentType, string data, ref string response)
        {
            return SendRequest(HttpMethod.Post, url, contentType, data ?? string.Empty, ref response);
        }

        public bool PutRequest(string url, string contentType, string data, ref string response)
        {
            return SendRequest(HttpMethod.Put, url, contentType, data ?? string.Empty, ref response);
        }

        /// <summary>
        /// Sends the request synchronously. The content type is the body's type when there is a
        /// body, and the accepted type otherwise.
        /// </summary>
        private bool SendRequest(HttpMethod method, string url, string contentType, string data, ref string response)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, url))
                {
                    if (data != null)
                    {
                        request.Content = new StringContent(data, Encoding.UTF8);
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                    }
                    else if (!string.IsNullOrEmpty(contentType))
                    {
                        request.Headers.Accept.ParseAdd(contentType);
                    }

                    using (var reply = _httpClient.Send(request))
                    using (var reader = new StreamReader(reply.Content.ReadAsStream()))
                    {
                        response = reader.ReadToEnd();
                        if (!reply.IsSuccessStatusCode)
                        {
                            response = string.Format("{0} {1}: {2}", (int)reply.StatusCode, reply.ReasonPhrase, response);
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                response = ex.Message;
                return false;
            }
        }
    }
}
