using System.IO;

namespace Mirora.R3D.Common.Serialization
{
    /// <summary>
    /// Reads an instance of T from XML text with the framework's XmlSerializer.
    /// </summary>
    public static class XmlSerializer<T>
    {
        public static T Deserialize(string xml)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
