/*
 * Names the operations a configured method can serve, together with the strings that stand for
 * them in the configuration XML.
 */
using System;
using System.Xml.Serialization;

namespace Mirora.R3D.RepositoryManager.Cidem
{
    [Flags]
    public enum Actions
    {
        [XmlEnum(Name = "create")]
        Create = 0,
        [XmlEnum(Name = "read")]
        Read = 1,
        [XmlEnum(Name = "update")]
        Update = 2,
        [XmlEnum(Name = "delete")]
        Delete = 3,
        [XmlEnum(Name = "readList")]
        ReadList = 4
    }
}
