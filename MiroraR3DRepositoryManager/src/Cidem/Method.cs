/*
 * Describes one way of serving an action on an entity: the URL template with its {name}
 * placeholders, the HTTP verb and the parameters the method declares.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mirora.R3D.RepositoryManager.Cidem
{
    [Serializable]
    [XmlRoot("method")]
    public class Method
    {
        #region Properties

        [XmlElement("action")]
        public Actions Action { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        /// <summary>
        /// Compared as exact uppercase text against GET, POST and PUT.
        /// </summary>
        [XmlElement("verb")]
        public string HttpVerb { get; set; }

        [XmlArray("paramList")]
        [XmlArrayItem(typeof(Parameter), ElementName = "param")]
        public List<Parameter> ParametersList { get; set; }

        #endregion Properties
    }
}
