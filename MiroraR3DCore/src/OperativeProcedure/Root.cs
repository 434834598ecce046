/*
 * The root vertex of the procedure graph. It serializes as a "root" element whose first attribute,
 * node_type, marks it as NodeRoot, followed by the base vertex attributes.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class Root : BaseNode
    {
        internal const string ROOT_XML_ELEMENT_NAME = "root";

        public Root() : base() { }
        /// <summary>
        /// Uses the handle's ID string as the vertex id.
        /// </summary>
        public Root(Handle id) : base(id.ID) { }
        public Root(string givenId) : base(givenId) { }

        public override XElement Serialize()
        {
            List<XAttribute> rootAttributeList = new List<XAttribute>();
            rootAttributeList.Add(new XAttribute(XName.Get("node_type"), GraphElementSpecification.NodeRoot));
            // Only the attributes of the base element are copied, so any child elements the base
            // writes are not part of the root XML.
            rootAttributeList.AddRange(base.Serialize().Attributes());

            return new XElement(ROOT_XML_ELEMENT_NAME, rootAttributeList.ToArray());
        }

        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);
        }
    }
}
