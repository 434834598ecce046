using System.Xml.Linq;

namespace Mirora.R3D.Common
{
    /// <summary>
    /// A structure that writes itself to an XML element and reads itself back from one.
    /// </summary>
    public interface IStructure
    {
        XElement Serialize();

        void Deserialize(XElement element);
    }
}
