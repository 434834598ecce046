using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Mirora.R3D.Common.Graph
{
    /// <summary>
    /// A representation of a relation between two object verticies
    /// </summary>
    /// <example>
    /// <code>
    /// Not applicable. Abstract class.
    /// </code>
    /// </example>
    public abstract class GraphEdge : GraphObject
    {
        /// <summary>
        ///  Define a graph edge element
        /// </summary>
        public const string GRAPH_EDGE_XML_ELEMENT_NAME = "graph_edge";
        /// <summary>
        /// Define a "source" subelement
        /// </summary>
        public const string GRAPH_EDGE_SOURCE_ID = "source_id";
        /// <summary>
        /// Defeid a "target" subelement
        /// </summary>
        public const string GRAPH_EDGE_TARGET_ID = "target_id";
        /// <summary>
        /// Defines if a graph edge is direct
        /// </summary>
        public const string GRAPH_EDGE_IS_DIRECT = "is_direct";
        /// <summary>
        /// Defines the value of the weight on a graph object
        /// </summary>
        public const string GRAPH_EDGE_WEIGHT = "weight";
        /// <summary>
        /// Define the label of the graph element
        /// </summary>
        public const string GRAPH_EDGE_LABEL = "label";
        /// <summary>
        /// Gets or sets the source obj Vertex of the edge; relates to Target like Z = f(X, Y) where X = source
        /// of the edge.
        /// </summary>
        ///<example>
        /// <code>
        ///GraphVertex source = new GraphVertex();
        ///GraphEdge edge = new
        ///GraphEdge();
        ///edge.Source = source;
        /// </code>
        ///</example>
        public GraphVertex Source
        {
            get { return GetValue<GraphVertex>("Source"); }
            set { SetValue<GraphVertex>("Source", value); }
        }

        /// <summary>
        /// Gets or sets the target obj Vertex of the edge; relates to Source like Z = f(X, Y) where X = source
        /// of the edge.
        /// </summary>
        public GraphVertex Target
        {
            get { return GetValue<GraphVertex>("Target"); }
            set { SetValue<GraphVertex>("Target", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this graph is direct.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this graph is direct; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirect
        {
            get { return GetValue<bool>("IsDirect"); }
            set { SetValue<bool>("IsDirect", value); }
        }

        /// <summary>
        /// Gets the weight between an edge; the less the weight is nearest the source obj Vertex; viceversa
        /// the bigger the graph is near the target obj Vertex
        /// </summary>
        public double Weight
        {
            get { return GetValue<double>("Weight"); }
            set { SetValue<double>("Weight", value); }
        }

        /// <summary>
        /// Retrieves only optimized 'simple' annotation labels for PCTE model reasons
        /// </summary>
        public string Label
        {
            get { return GetValue<string>("Label"); }
            set { SetValue<string>("Label", value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphEdge"/> class.
        /// </summary>
        public GraphEdge()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphEdge"/> class.
        /// </summary>
        /// <param name="givenId">The given id of a Graph edge obj.</param>
        public GraphEdge(string givenId) : base(givenId)
        {
        }

        /// <summary>
        /// Removes a graph element and updates the data
        /// </summary>
        public void Remove()
        {

        }

        /// <summary>
        /// Turns a graph edge into a string representation
        /// <returns> The string object that represents a graph edge as a composite of multipple sub elements
        /// in an XML schema</returns>
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(base.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Create an XML Element representation of a graph edge, also known as an obj Vertex
        /// </summary>
        /// <returns>The obtained XML Element</returns>
        ///<example> The graph edge will be serialized into this format
        /// <code>
        ///GraphEdge edge = new GraphEdge();
        ///XElement result = edge.Serialize();
        ///</code>
        /// <returns>
        ///This is the output result of the XML Element
        ///<code>&lt;graph_edge internal_id="9c68699b0e0240deb0663c7b848936e6" order="-1" source_id="WillNeverBeCalledAnywhereByAnyone" target_id="WillNeverBeCalledAnywhereByAnyone" is_direct="False" weight="NaN"&gt;
        ///&lt;serialized_user_data label="Informari salvari_IN" color="Transparent" font="Microsoft Sans Serif, 8.25pt, style=Regular" /&gt;</code>
        /// </returns>
        /// </example>
        public override XElement Serialize()
        {
            List<XAttribute> attributeList = new List<XAttribute>();
            attributeList.AddRange(base.Serialize().Attributes());
            // Source and Target must be set; a null vertex throws here.
            attributeList.Add(new XAttribute(XName.Get(GRAPH_EDGE_SOURCE_ID), Source.ID.ID));
            attributeList.Add(new XAttribute(XName.Get(GRAPH_EDGE_TARGET_ID), Target.ID.ID));
            attributeList.Add(new XAttribute(XName.Get(GRAPH_EDGE_IS_DIRECT), IsDirect));
            attributeList.Add(new XAttribute(XName.Get(GRAPH_EDGE_WEIGHT), Weight));
            // An empty label is left out, and Deserialize then leaves Label unchanged.
            if (!string.IsNullOrEmpty(Label))
            {
                attributeList.Add(new XAttribute(XName.Get(GRAPH_EDGE_LABEL), Label));
            }
            return new XElement(GRAPH_EDGE_XML_ELEMENT_NAME, attributeList.ToArray());
        }

        /// <summary>
        /// Reads the edge properties from the XML Data representation of an XML Element
        /// </summary>
        /// <param name="element">The XML Element to deserialized.</param>
        ///<example> Here is how the method works:
        /// <code>
        ///XElement element = Serialize();
        ///deserialize(element);
        /// </code>
        /// <returns>
        /// Filters the received XML element input into a deserialized output
        /// <code>
        /// &lt;graph_edge internal_id="9c68699b0e0240deb0663c7b848936e6" order="-1" source_id="WillNeverBeCalledAnywhereByAnyone" target_id="WillNeverBeCalledAnywhereByAnyone" is_direct="False" weight="NaN"&gt;
        ///&lt;serialized_user_data label="Informari salvari_IN" color="Transparent" font="Microsoft Sans Serif, 8.25pt, style=Regular" /&gt;
        /// </code>
        /// </returns>
        /// </example>
        public override void Deserialize(XElement element)
        {
            // The base call reads only the order, and it throws when the order attribute is
            // absent.
            base.Deserialize(element);
            // Missing or unparsable attributes leave the current property values untouched instead
            // of resetting them.
            XAttribute attr = element.Attribute(XName.Get(GRAPH_EDGE_IS_DIRECT));
            if (attr != null)
            {
                if (bool.TryParse(attr.Value, out bool isDirect))
                {
                    IsDirect = isDirect;
                }
            }
            attr = element.Attribute(XName.Get(GRAPH_EDGE_WEIGHT));
            if (attr != null)
            {
                // Parses in the invariant form the weight was written in, whatever the current culture.
                if (double.TryParse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double weight))
                {
                    Weight = weight;
                }
            }

            attr = element.Attribute(XName.Get(GRAPH_EDGE_LABEL));
            if (attr != null)
            {
                Label = attr.Value;
            }
        }
    }

}
