using System;
using Mirora.R3D.LinkSmartDevices.Linksmart.Entities;
using Mirora.R3D.LinkSmartDevices.Log;
using Mirora.R3D.Protocols.Web.Rest;
using Newtonsoft.Json;

namespace Mirora.R3D.LinkSmartDevices.Linksmart
{
    /// <summary>
    /// Reads entries of the LinkSmart Resource Catalog (GET {rc}/resources/{id}) and Service
    /// Catalog (GET {sc}/{id}) as JSON.
    /// </summary>
    public class LinkSmartClient
    {
        private const string JSON_CONTENT_TYPE = "application/json";

        private readonly string _resourceCatalogUrl;
        private readonly string _serviceCatalogUrl;
        private RestClient _client;

        public LinkSmartClient(string resourceCatalogUrl, string serviceCatalogUrl)
        {
            _resourceCatalogUrl = (resourceCatalogUrl ?? string.Empty).TrimEnd('/');
            _serviceCatalogUrl = (serviceCatalogUrl ?? string.Empty).TrimEnd('/');
        }

        /// <summary>
        /// Returns false when either catalogue url is not an absolute http or https url.
        /// </summary>
        public bool Init()
        {
            if (!IsHttpUrl(_resourceCatalogUrl) || !IsHttpUrl(_serviceCatalogUrl))
            {
                EasyLog.Log($"LinkSmartClient.Init: invalid catalogue url '{_resourceCatalogUrl}' or '{_serviceCatalogUrl}'");
                return false;
            }
            _client = new RestClient();
            return true;
        }

        /// <summary>
        /// Returns null when the catalogue does not know the id or cannot be read.
        /// </summary>
        public Resource GetResource(string id)
        {
            return Get<Resource>($"{_resourceCatalogUrl}/resources/{Uri.EscapeDataString(id ?? string.Empty)}");
        }

        /// <summary>
        /// Returns null when the catalogue does not know the id or cannot be read.
        /// </summary>
        public Service GetService(string id)
        {
            return Get<Service>($"{_serviceCatalogUrl}/{Uri.EscapeDataString(id ?? string.Empty)}");
        }

        private T Get<T>(string url) where T : class
        {
            string json = string.Empty;
            if (_client == null || !_client.ExecuteGetRequest(url, JSON_CONTENT_TYPE, ref json).IsSuccess)
            {
                EasyLog.Log($"LinkSmartClient: GET {url} failed: {json}");
                return null;
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        private static bool IsHttpUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
