/*
 * Holds one configured entity: the exact name that requests refer to, and the methods available
 * for it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mirora.R3D.RepositoryManager.Cidem
{
    [Serializable]
    [XmlRoot("entity")]
    public class Entity
    {
        #region Properties

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlArray("methodList")]
        [XmlArrayItem(typeof(Method), ElementName = "method")]
        public List<Method> MethodList { get; set; }

        #endregion Properties
    }
}
