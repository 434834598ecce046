using System.Xml.Serialization;
using Mirora.R3D.LinkSmartDevices.Linksmart.Entities;

namespace Mirora.R3D.LinkSmartDevices.Entities.DataProvider
{
    /// <summary>
    /// A data provider as registered under a key: the LinkSmart entry it stands for, read from
    /// XML whose root element is DataProvider.
    /// </summary>
    [XmlRoot("DataProvider")]
    public class DataProvider
    {
        public LinkSmartInfo LinkSmart { get; set; }

        /// <summary>
        /// Set by the device manager once the provider's protocols were resolved and subscribed.
        /// </summary>
        [XmlIgnore]
        public bool IsInitialized { get; set; }
    }

    /// <summary>
    /// Id and kind of the LinkSmart catalogue entry.
    /// </summary>
    public class LinkSmartInfo
    {
        public string Id { get; set; }

        public LinkSmartType Type { get; set; }
    }
}
