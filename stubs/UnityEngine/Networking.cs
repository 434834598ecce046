// Stand-in for Unity's web requests (WWW, UnityEngine.Networking): each request is handed on to
// HttpClient on a worker thread (file:// URLs are read from disk); a coroutine waits on it as on
// the engine's requests. A CertificateHandler decides on the server certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        internal bool Validate(byte[] certificateData)
        {
            return ValidateCertificate(certificateData);
        }

        /// <summary>
        /// Does nothing here, while Unity's CertificateHandler.Dispose releases the handler's
        /// native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Receives the body as it arrives; a subclass may keep it elsewhere.
    /// </summary>
    public class DownloadHandler : IDisposable
    {
        private readonly MemoryStream received = new MemoryStream();

        public byte[] data { get { return GetData(); } }
        public string text { get { byte[] d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); } }

        protected virtual byte[] GetData()
        {
            return received.ToArray();
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            received.Write(data, 0, dataLength);
            return true;
        }

        protected virtual void CompleteContent()
        {
        }

        internal bool Receive(byte[] data, int dataLength)
        {
            return ReceiveData(data, dataLength);
        }

        internal void Complete()
        {
            CompleteContent();
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(www.downloadHandler.data);
            return texture;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return AssetBundle.FromBytes(www.downloadHandler.data, Path.GetFileName(new Uri(www.url).LocalPath));
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        public override float progress { get { return webRequest.downloadProgress; } }
    }

    public class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private UnityWebRequestAsyncOperation operation;
        private long received;
        private long? length;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }
        public CertificateHandler certificateHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get { return operation != null && operation.isDone; } }
        internal bool finished { get { return operation != null && operation.Finished; } }

        public float downloadProgress
        {
            get { return isDone ? 1f : length > 0 ? (float)received / length.Value : 0f; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(Send);
            return operation;
        }

        private async Task Send()
        {
            try
            {
                if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                    downloadHandler.Receive(bytes, bytes.Length);
                }
                else
                {
                    await Fetch();
                }
                downloadHandler.Complete();
            }
            catch (Exception e)
            {
                error = error ?? (e is HttpRequestException || e is TaskCanceledException ? "Cannot connect to destination host: " + e.Message : e.Message);
            }
            finally
            {
                operation.isDone = true;
            }
        }

        private async Task Fetch()
        {
            HttpClientHandler handler = new HttpClientHandler();
            if (certificateHandler != null)
            {
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => certificateHandler.Validate(certificate.RawData);
            }
            using (HttpClient client = new HttpClient(handler))
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    responseCode = (long)response.StatusCode;
                    length = response.Content.Headers.ContentLength;
                    if (!response.IsSuccessStatusCode)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                    Stream body = await response.Content.ReadAsStreamAsync();
                    byte[] buffer = new byte[65536];
                    for (int n; (n = await body.ReadAsync(buffer, 0, buffer.Length)) > 0; received += n)
                    {
                        downloadHandler.Receive(buffer, n);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing here, while Unity's releases the request and, by default, disposes its
        /// download handler.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle() };
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// The older request form: a GET that a coroutine can yield on until it is done.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        /// <summary>
        /// A coroutine yielding on it goes on the frame after the request ends; isDone, polled in
        /// a loop on the main thread, sees the end at once, as the engine's request runs apart.
        /// </summary>
        public override bool keepWaiting { get { return !request.isDone; } }
        public bool isDone { get { return request.finished; } }
        public float progress { get { return request.downloadProgress; } }
        public string error { get { return request.error; } }
        public byte[] bytes { get { return request.downloadHandler.data; } }
        public string text { get { return request.downloadHandler.text; } }
        public AssetBundle assetBundle { get { return DownloadHandlerAssetBundle.GetContent(request); } }

        public Texture2D texture { get { return DownloadHandlerTexture.GetContent(request); } }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.LoadImage(bytes);
        }

        /// <summary>
        /// Returns a clip that carries only a name taken from the URL's file name and no audio
        /// data, unlike Unity, which decodes the downloaded audio.
        /// </summary>
        public AudioClip GetAudioClip()
        {
            return new AudioClip { name = System.IO.Path.GetFileNameWithoutExtension(new Uri(request.url).LocalPath) };
        }

        public void Dispose()
        {
        }
    }
}
