using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mirora.R3D.LinkSmartDevices.Linksmart.Entities
{
    /// <summary>
    /// What resources and services of the LinkSmart catalogues have in common: id, name and the
    /// protocols they are reached by.
    /// </summary>
    public abstract class CatalogueEntry
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("protocols")]
        public List<Protocol> Protocols { get; set; }
    }
}
