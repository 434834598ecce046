/*
 * Describes one parameter a method declares: its name, whether it may be omitted and a fallback
 * value, plus type and direction settings read from the configuration XML.
 */
using System;
using System.Xml.Serialization;

namespace Mirora.R3D.RepositoryManager.Cidem
{
    [Serializable]
    [XmlRoot("param")]
    public class Parameter
    {
        #region Properties
        [XmlElement("name")]
        public string Name { get; set; }
        /// <summary>
        /// A missing parameter that is not optional takes DefaultValue instead, and the request
        /// fails when that is empty.
        /// </summary>
        [XmlElement("isOptional")]
        public bool IsOptional { get; set; }
        [XmlElement("defaultValue")]
        public string DefaultValue { get; set; }
        [XmlElement("type")]
        public string Type { get; set; }
        [XmlElement("direction")]
        public Directions Direction { get; set; }
        #endregion Properties
    }

    [Flags]
    public enum Directions
    {
        [XmlEnum(Name = "in")]
        In = 0,
        [XmlEnum(Name = "inOut")]
        InOut = 1,
        [XmlEnum(Name = "out")]
        Out = 2
    }
}
