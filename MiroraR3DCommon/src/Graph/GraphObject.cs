using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Mirora.R3D.Common.Graph
{
	/// <summary>
    /// Represents a graph object that has a unique ID and can be serialized and deserialized
	/// as an XML element. Also, it implements the pattern of a dynamic object.
    /// </summary>
	/// ///<example>
	/// <code>
	/// public abstract class GraphObject : DynamicObject
	///</code>
	/// </example>
	public abstract class GraphObject : DynamicObject
    {
        public const string GRAPH_OBJECT_XML_ELEMENT_NAME = "graph_object";
        public const string INFO_INTERNAL_ID = "internal_id";
        public const string INFO_ORDER = "order";

        /// <summary>
        /// Kept in a field instead of the dynamic property store, so Initialize and
        /// ClearAllProperties do not touch it.
        /// </summary>
        private Handle id;

        /// <summary>
        /// Initializes the abstract class instance
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Gets or sets the ID of the graph object; by default for an obj Vertex the format is the following
        /// Sherlock.a.xxx where xxx represents a string representation of a GUID; commonly it is used to
        /// match object verticies with XML nodes
        /// </summary>
        ///<example>
        /// <code>
        /// GraphVertex vertex = new GraphVertex();
        /// vertex.ID =  (Handle)"Sherlock.a.ljhethgfh3141dfg";
        ///</code>
        ///</example>
        public Handle ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets the order index of an object vertex element
        /// </summary>
        ///<example>
        /// <code>
        /// GraphVertex vertex = new GraphVertex();
        /// vertex.OrderIndex =  1;
        ///</code>
        ///</example>
        public int OrderIndex
        {
            get { return GetValue<int>("OrderIndex"); }
            set
            {
                SetValue<int>("OrderIndex", value);
            }
        }

        /// <summary>
        /// Gets the owner of the object vertex/edge element as a Graph object
        /// </summary>
        public Graph Owner { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicObject"/> class.
        /// </summary>
        /// An implementation of an abstract class Graph Object
        /// <example>
        /// <code>
        ///  public GraphObject()
        ///  {
        ///       id = Handle.Create();
        ///  }
        /// </code>
        /// </example>
        public GraphObject()
        {
            // Each new object gets a fresh handle so it can be matched with its XML node.
            id = Handle.Create();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicObject"/> class.
        /// from a given ID
        /// </summary>
        /// <param name="givenId">The Handle object and its formated ID.</param>
        /// An implementation of an abstract class Graph Object
        /// <example>
        /// <code>
        ///  public GraphObject(string givenId)
        ///  {
        ///       Handle.TryParse(givenId, out id);
        ///  }
        /// </code>
        /// </example>
        public GraphObject(string givenId)
        {
            // If parsing fails, id keeps whatever TryParse assigns to its out parameter.
            Handle.TryParse(givenId, out this.id);
        }

        /// <summary>
        /// Clears all the properties of the given object parameter "this"
        /// </summary>
        /// <example>
        /// <code>
        /// this.ClearAllProperties();
        /// </code>
        /// </example>
        public override void ClearAllProperties()
        {
            // Clearing is delegated to the subclass's Initialize; the ID is not reset.
            Initialize();
        }

        /// <summary>
        /// Turns a graph object into a string representation,its ID and its key pair elements separated
        /// with a newline character for formatting reasons
        /// </summary>
        /// <returns>String representation of a Graph  object</returns>
        ///<example>
        /// <code>
        /// GraphVertex vertex = new GraphVertex();
        /// vertex.ToString();
        ///</code>
        ///<returns>ID: Sherlock.c.93c7fa7ec2be4ab587b027a534cff629
        ///  Style
        ///  GraphLib.GraphObjects.GraphVertices.IVertexType
        ///</returns>
        ///</example>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("ID: {0}\r\n", this.ID);
            IEnumerable<string> keys = base.PropertyKeys;
            foreach (var key in keys)
            {
                // Throws if any stored property value is null.
                builder.AppendLine(string.Format("{0}\r\n{1}\r\n", key, this[key].ToString()));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Represents the object as an XML element with mode combined sub elements
        /// in an XML file
        /// <returns>The output as an XML element </returns>
        /// </summary>
        /// ///<example>
        /// <code>
        /// GraphVertex vertex = new GraphVertex();
        /// vertex.Serialize();
        ///</code>
        /// <returns>
        /// This is the output of a serialized object output
        /// <code>
        ///   &lt;graph_object internal_id="c5663911211740369789dbb403f80dcf" order="-1"&gt;
        ///  &lt;serialized_user_data style_type="NullVertex" /&gt;
        /// 
        ///  &lt;/graph_object&gt;</code>
        /// </returns>
        ///</example>
        public virtual XElement Serialize()
        {
            XElement graphobjectelement = new XElement(GRAPH_OBJECT_XML_ELEMENT_NAME);
            // Writes the bare handle ID string; Deserialize does not read it back, so the ID is
            // kept from construction.
            graphobjectelement.SetAttributeValue(INFO_INTERNAL_ID, this.ID.ID);
            graphobjectelement.SetAttributeValue(INFO_ORDER, this.OrderIndex);
            return graphobjectelement;
        }


        /// <summary>
        /// Retrieves a serialized object defined by an XML element.
        /// <param name="element">The XML Element to deserialized.</param>
        /// <returns>
        /// A representation of an XML element into an object know as deserialized object
        /// </returns>
        /// </summary>
        /// ///<example>
        /// <code>
        /// GraphVertex vertex = new GraphVertex();
        /// XElement element = vertex.Serialize();
        /// vertex.Deserialize(element);
        ///</code>
        /// <returns>
        /// This is the output of a deserialized object output
        ///   &lt;graph_object internal_id="c5663911211740369789dbb403f80dcf" order="-1"&gt;
        ///   &lt;serialized_user_data style_type="NullVertex" /&gt;
        ///   &lt;/graph_object&gt;"
        /// </returns>
        ///</example>
        public virtual void Deserialize(XElement element)
        {
            int value;
            // Requires the order attribute; without it Attribute returns null and Value throws. A
            // non-integer value keeps the current OrderIndex.
            if (int.TryParse(element.Attribute(XName.Get(INFO_ORDER)).Value, out value))
            {
                this.OrderIndex = value;
            }
        }
    }
}
