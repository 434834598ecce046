/*
 * Relation is a graph edge that carries a RelationInfo and a Type limited to relation kinds.
 * Construction runs Initialize, which sets default Info, an Undefined type and IsDirect to true.
 * Serialize flattens the base attributes, the Info attributes and a "type" attribute onto one
 * "relation" element. Deserialize reads them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class Relation : GraphEdge
    {
        /// <summary>
        /// Serialización del nombre de una relacion
        /// </summary>
        internal const string RELATION_XML_ELEMENT_NAME = "relation";

        /// <summary>
        /// Serialización del tipo de una relación
        /// </summary>
        internal const string RELATION_INFO_TYPE = "type";

        #region properties
        /// <summary>
        /// Relation type
        /// </summary>
        public GraphElementSpecification Type
        {
            get
            {
                return GetValue<GraphElementSpecification>("Type");
            }
            protected set
            {
                // Undefined and the five relation kinds are stored. The three node kinds throw.
                // NodeRoot and any other value are ignored silently, so the previous Type stays in
                // place.
                switch (value)
                {
                    case GraphElementSpecification.Undefined:
                    case GraphElementSpecification.RelationConsecutive:
                    case GraphElementSpecification.RelationContemporary:
                    case GraphElementSpecification.RelationIndistinct:
                    case GraphElementSpecification.RelationRepeated:
                    case GraphElementSpecification.RelationConditional:
                        SetValue<GraphElementSpecification>("Type", value);
                        break;
                    case GraphElementSpecification.NodeOperation:
                    case GraphElementSpecification.NodeStep:
                    case GraphElementSpecification.NodeAction:
                        throw new ArgumentOutOfRangeException("Type",
                            "the value can not be assigned to this type");
                    // NodeRoot falls through to default, so it is neither stored nor rejected.
                    case GraphElementSpecification.NodeRoot:
                    default:
                        break;
                }
            }
        }

        public RelationInfo Info
        {
            get
            {
                return GetValue<RelationInfo>("Info");
            }
            set
            {
                SetValue<RelationInfo>("Info", value);
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initialize a Relation instance.
        /// </summary>
        public Relation()
        {
            this.Initialize();
        }

        public Relation(string givenId)
            : base(givenId)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initialize the current instance.
        /// </summary>
        public override void Initialize()
        {
            // Info must exist before Deserialize, which calls Info.Deserialize on it rather than
            // creating a new one.
            this.Info = new RelationInfo();
            // Resetting to Undefined means a relation read from XML without a "type" attribute
            // ends up Undefined.
            this.Type = GraphElementSpecification.Undefined;
            this.IsDirect = true;
        }
        #endregion

        #region methods
        /// <summary>
        /// Returns a string that represents the current relation.
        /// </summary>
        /// <returns>A string that represents the current relation.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Relation");
            sb.AppendLine(base.ToString());

            // The line break is written as an explicit CRLF rather than through AppendLine.
            sb.AppendFormat("Type: {0}\r\n", this.Type.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Serializes the corresponding instance of the entity in an XML format.
        /// </summary>
        /// <returns> The XML-formated serialized data.</returns>
        public override System.Xml.Linq.XElement Serialize()
        {
            var attributes = new List<XAttribute>();
            attributes.AddRange(base.Serialize().Attributes());
            attributes.AddRange(this.Info.Serialize().Attributes());
            // The enum is written by its name, for example type="RelationConsecutive". Deserialize
            // reads it back with Enum.Parse.
            attributes.Add(new XAttribute(XName.Get(
                RELATION_INFO_TYPE), this.Type));

            return new XElement(RELATION_XML_ELEMENT_NAME,
                    attributes.ToArray());
        }

        /// <summary>
        /// Deserializes the specified XML.
        /// </summary>
        /// <param name="element">The XML.</param>
        public override void Deserialize(System.Xml.Linq.XElement element)
        {
            base.Deserialize(element);
            this.Info.Deserialize(element);

            // This reads the attribute that Serialize wrote under RELATION_INFO_TYPE.
            XAttribute typename = element.Attribute(XName.Get(
                RELATION_INFO_TYPE));

            // If the attribute is missing, Type is left unchanged. Enum.Parse throws on a name it
            // does not recognize. A parsed node kind then throws in the setter, while a parsed
            // NodeRoot is ignored.
            if (typename != null)
            {
                this.Type = (GraphElementSpecification)
                        Enum.Parse(typeof(GraphElementSpecification), typename.Value);
            }
        }

        #endregion
    }
}
