/*
 * Converts one resource reference attached to an element to and from an XML element with two
 * attributes: the reference and the way it is expressed. Element writes these into its collection
 * and reads them back by this element name.
 */
using Mirora.R3D.Common;
using Mirora.R3D.Resource;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Mirora.R3D.Core.Inventory
{
    public class AttachedResource
    {
        #region Serialization
        internal const string ATTACHED_RESOURCES_ELEMENT_NAME = "attached_resource";
        internal const string ATTACHED_RESOURCE = "resource_reference";
        internal const string ATTACHED_RESOURCE_REFERENCE_TYPE = "resource_reference_type";
        #endregion

        public string Resource { get; set; }
        public OperativeProcedure.ItemReferenceType ReferenceType { get; set; }

        public AttachedResource()
        {
            // Id is the default, so a deserialized entry without the type attribute keeps Id.
            ReferenceType = OperativeProcedure.ItemReferenceType.Id;
        }

        #region Serialization
        // from element to XML
        public virtual XElement Serialize()
        {
            // create the XElement
            XElement result = new XElement(XName.Get(ATTACHED_RESOURCES_ELEMENT_NAME));

            // element identifier
            result.SetAttributeValue(XName.Get(ATTACHED_RESOURCE), Resource);

            // element type
            result.SetAttributeValue(XName.Get(ATTACHED_RESOURCE_REFERENCE_TYPE), ReferenceType);

            // A null Resource adds no resource_reference attribute, since setting an attribute to
            // null leaves it out.
            return result;
        }

        // from XML to the element
        public virtual void Deserialize(XElement element)
        {
            // identify node attributes
            // resource reference 
            var resource_reference = element.Attribute(XName.Get(ATTACHED_RESOURCE));
            // A missing attribute leaves the current value unchanged.
            if (resource_reference != null)
            {
                Resource = resource_reference.Value;
            }

            // resource reference type
            var resource_reference_type = element.Attribute(XName.Get(ATTACHED_RESOURCE_REFERENCE_TYPE));
            if (resource_reference_type != null)
            {
                // ReferenceType is written as its enum name, which Enum.Parse reads back. An
                // unknown name throws.
                ReferenceType = (OperativeProcedure.ItemReferenceType)Enum.Parse(typeof(OperativeProcedure.ItemReferenceType), resource_reference_type.Value);
            }
        }
        #endregion
    }
}
