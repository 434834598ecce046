using System;
using System.Globalization;
using System.Xml.Linq;
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Global info of a procedure extended with its type, the time it was last saved and the path
    /// of its default image; Export copies that image next to the exported procedure.
    /// </summary>
    public class OperativeProcedureInfo : GlobalInfo
    {
        internal const string PROCEDURE_INFO_TYPE = "type";
        internal const string PROCEDURE_INFO_LAST_UPDATE = "last_update";
        internal const string PROCEDURE_INFO_DEFAULT_IMAGE = "default_image";

        public string Type { get; set; }
        public DateTimeOffset LastUpdate { get; set; }
        public string DefaultImage { get; set; }

        public OperativeProcedureInfo() : base() { }

        /// <summary>
        /// Empty texts get no attribute; the last update is written in round-trip form.
        /// </summary>
        public override XElement Serialize()
        {
            XElement element = base.Serialize();

            if (!string.IsNullOrEmpty(Type))
                element.SetAttributeValue(XName.Get(PROCEDURE_INFO_TYPE), Type);
            element.SetAttributeValue(XName.Get(PROCEDURE_INFO_LAST_UPDATE), LastUpdate.ToString("o", CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(DefaultImage))
                element.SetAttributeValue(XName.Get(PROCEDURE_INFO_DEFAULT_IMAGE), DefaultImage);

            return element;
        }

        /// <summary>
        /// A missing attribute, or a last update that does not parse, keeps the current value.
        /// </summary>
        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);

            XAttribute attribute = element.Attribute(XName.Get(PROCEDURE_INFO_TYPE));
            if (attribute != null)
                Type = attribute.Value;

            attribute = element.Attribute(XName.Get(PROCEDURE_INFO_LAST_UPDATE));
            DateTimeOffset lastUpdate;
            if (attribute != null && DateTimeOffset.TryParse(attribute.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastUpdate))
                LastUpdate = lastUpdate;

            attribute = element.Attribute(XName.Get(PROCEDURE_INFO_DEFAULT_IMAGE));
            if (attribute != null)
                DefaultImage = attribute.Value;
        }
    }
}
