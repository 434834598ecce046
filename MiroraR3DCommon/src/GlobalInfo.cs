using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace Mirora.R3D.Common
{
    /// <summary>
    /// Represents the generic info to be used in entities.
    /// </summary>
    public class GlobalInfo : IStructure
    {
        /// <summary>
        /// Name of the GlobalInfo element
        /// </summary>
        private const string GLOBAL_INFO_ELEMENT_NAME = "info";

        /// <summary>
        /// Code of an entity in GlogalInfo element
        /// </summary>
        private const string INFO_CODE = "code";

        /// <summary>
        /// These are XML attribute names. Renaming any of them stops existing documents from
        /// loading the matching property.
        /// </summary>
        private const string INFO_DEVICE_SERIAL_NUMBER = "device_serial_number";

        /// <summary>
        /// Name of an entity in GlogalInfo element
        /// </summary>
        private const string INFO_NAME = "name";

        /// <summary>
        /// Short description of an entity in GlogalInfo element
        /// </summary>
        private const string INFO_SHORTDESCRIPTION = "short_description";

        /// <summary>
        /// Description of an entity in GlogalInfo element
        /// </summary>
        private const string INFO_DESCRIPTION = "description";

        /// <summary>
        /// Pre conditions of an entity in GlogalInfo element
        /// </summary>
        private const string INFO_PRECONDITIONS = "preconditions";
        /// <summary>
        /// Gets or sets the alphanumeric code of the resource.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Written and read as the device_serial_number attribute. ToString does not include it.
        /// </summary>
        public string DeviceSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets a detailed description of the resource.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the resource.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a quick description of the resource.
        /// </summary>
        public string ShortDescription { get; set; }
        /// <summary>
        /// Gets or sets the pre conditions for generic device
        /// </summary>
        public string PreConditions { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalInfo" /> class.
        /// </summary>
        public GlobalInfo()
        {
        }

        /// <summary>
        /// Returns a readable <see cref="string" /> representation of the global info object.
        /// </summary>
        /// <returns>А <see cref="string" /> that represents the current global info object.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Name: " + Name + "\r\n"

                + "Code: " + Code + "\r\n"
                + "Short Description: " + ShortDescription + "\r\n"
                + "Description: " + Description + "\r\n");
            // A null PreConditions prints as an empty value.
            sb.AppendFormat("Pre Conditions: {0}\r\n", PreConditions);
            return sb.ToString();
        }

        /// <summary>
        /// Serializes this instance into an <see cref="XElement" />.
        /// </summary>
        /// <returns>An <see cref="XElement" />.</returns>
        public virtual XElement Serialize()
        {
            // Null or empty properties get no attribute, so an empty string comes back as null
            // after a round trip into a new instance.
            var attributes = new List<XAttribute>();

            if (!string.IsNullOrEmpty(Code))
            {
                attributes.Add(new XAttribute(XName.Get(INFO_CODE), Code));
            }

            if (!string.IsNullOrEmpty(DeviceSerialNumber))
            {
                attributes.Add(new XAttribute(XName.Get(INFO_DEVICE_SERIAL_NUMBER), DeviceSerialNumber));
            }

            if (!string.IsNullOrEmpty(Name))
            {
                attributes.Add(new XAttribute(XName.Get(INFO_NAME), Name));
            }

            if (!string.IsNullOrEmpty(ShortDescription))
            {
                attributes.Add(new XAttribute(XName.Get(INFO_SHORTDESCRIPTION), ShortDescription));
            }

            if (!string.IsNullOrEmpty(Description))
            {
                attributes.Add(new XAttribute(XName.Get(INFO_DESCRIPTION), Description));
            }
            if (!string.IsNullOrEmpty(PreConditions))
            {
                attributes.Add(new XAttribute(XName.Get(INFO_PRECONDITIONS), PreConditions));
            }

            // Attribute order does not matter to Deserialize, which looks each attribute up by
            // name.
            return new XElement(GLOBAL_INFO_ELEMENT_NAME, attributes.ToArray());
        }

        /// <summary>
        /// Deserializes the <see cref="XElement" /> into the current instance.
        /// </summary>
        /// <param name="element">The element.</param>
        public virtual void Deserialize(XElement element)
        {
            // The element name is not checked, so any element carrying these attributes is
            // accepted.
            XAttribute attribute = element.Attribute(XName.Get(INFO_CODE));
            // A missing attribute leaves its property unchanged. Reading into a used instance
            // keeps the old values for absent attributes.
            if (attribute != null)
            {
                Code = attribute.Value;
            }

            attribute = element.Attribute(XName.Get(INFO_NAME));
            if (attribute != null)
            {
                Name = attribute.Value;
            }

            attribute = element.Attribute(XName.Get(INFO_SHORTDESCRIPTION));
            if (attribute != null)
            {
                ShortDescription = attribute.Value;
            }

            attribute = element.Attribute(XName.Get(INFO_DEVICE_SERIAL_NUMBER));
            if (attribute != null)
            {
                DeviceSerialNumber = attribute.Value;
            }

            attribute = element.Attribute(XName.Get(INFO_DESCRIPTION));
            if (attribute != null)
            {
                Description = attribute.Value;
            }
            attribute = element.Attribute(XName.Get(INFO_PRECONDITIONS));
            if (attribute != null)
            {
                PreConditions = attribute.Value;
            }
        }
    }
}
