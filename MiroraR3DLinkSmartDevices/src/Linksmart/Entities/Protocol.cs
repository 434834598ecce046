using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mirora.R3D.LinkSmartDevices.Linksmart.Entities
{
    /// <summary>
    /// One way to reach a catalogue entry: its type ("MQTT" or "REST"), the methods it allows and
    /// where it is.
    /// </summary>
    public class Protocol
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("endpoint")]
        public Endpoint Endpoint { get; set; }

        [JsonProperty("methods")]
        public List<string> Methods { get; set; }

        [JsonProperty("content-types")]
        public List<string> ContentTypes { get; set; }
    }

    /// <summary>
    /// The url of a REST resource or of an MQTT broker, and the MQTT topic.
    /// </summary>
    public class Endpoint
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("topic")]
        public string Topic { get; set; }
    }
}
