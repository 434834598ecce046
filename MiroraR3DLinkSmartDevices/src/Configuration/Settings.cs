using System.Xml.Serialization;

namespace Mirora.R3D.LinkSmartDevices.Configuration
{
    /// <summary>
    /// Configuration of the device manager, read from XML whose root element is Settings. Values
    /// left out keep the device manager's defaults.
    /// </summary>
    [XmlRoot("Settings")]
    public class Settings
    {
        [XmlElement("iDevices")]
        public DevicesSettings iDevices { get; set; } = new DevicesSettings();
    }

    /// <summary>
    /// The iDevices section: where the LinkSmart catalogues are and how long an MQTT value stays
    /// valid.
    /// </summary>
    public class DevicesSettings
    {
        [XmlElement(DeviceManager.RC_ENDPOINT_PARAM_NAME)]
        public string ResourceCatalogEndpoint { get; set; } = DeviceManager.RC_ENDPOINT_URL_DEFAULT;

        [XmlElement(DeviceManager.SC_ENDPOINT_PARAM_NAME)]
        public string ServiceCatalogueEndpoint { get; set; } = DeviceManager.SC_ENDPOINT_URL_DEFAULT;

        /// <summary>
        /// Milliseconds.
        /// </summary>
        [XmlElement(DeviceManager.CACHE_VALIDITY_PERIOD_PARAM_NAME)]
        public int CacheValidityPeriod { get; set; } = DeviceManager.CACHE_VALIDITY_PERIOD_MS_DEFAULT;
    }
}
