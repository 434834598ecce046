/*
 * Holds a key, description and value as plain strings and builds an instance from XML text. Each
 * setter stores the new value only when it differs from the current one; nothing else runs on a
 * change.
 */
using System.IO;
using System.Xml.Serialization;

namespace Mirora.R3D.Common.Devices
{
    public class DeviceRangeValue
    {
        private string key = null;
        public string Key
        {
            set
            {
                if (key != value)
                {
                    key = value;
                }
            }
            get { return key; }
        }

        /// <summary>
        /// XmlSerializer fills the instance through its public settable properties. A null argument
        /// makes StringReader throw, and malformed XML makes Deserialize throw rather than return
        /// null. The using block disposes the reader even when parsing fails.
        /// </summary>
        public static DeviceRangeValue Deserialize(string value)
        {
            DeviceRangeValue newValue = null;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DeviceRangeValue));

            using (TextReader reader = new StringReader(value))
            {
                newValue = (DeviceRangeValue)xmlSerializer.Deserialize(reader);
            }

            return newValue;
        }

        private string description = null;
        public string Description
        {
            set
            {
                if (description != value)
                {
                    description = value;
                }
            }
            get { return description; }
        }

        private string value = null;
        public string Value
        {
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                }
            }
            get { return this.value; }
        }
    }
}
