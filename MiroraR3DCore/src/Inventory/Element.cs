using Mirora.R3D.Common;
using Mirora.R3D.Core.OperativeProcedure;
using Mirora.R3D.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Mirora.R3D.Core.Inventory
{
    /*
     *  Element
     *  Element represents a R3D object 
     *  inside the procedures
     *  inside the relations
     *  inside tools
     *  using this Element concept we can search
     *  --> all element's resourcess
     *  --> all element's used in procedures
     *  --> all element's used in steps
     *  --> all element's steps in which has been used
     *  --> all procedures in which the element has been used
     * 
     */

    public class Element : DynamicObject
    {
        #region Serialization
        /// <summary>
        /// These are the XML names in the inventory format. Renaming one makes data written earlier
        /// deserialize without that field.
        /// </summary>
        internal const string ELEMENT_XML_ELEMENT_NAME = "element";
        internal const string INFO_ID = "element_id";
        internal const string INFO_CODE = "code";
        internal const string INFO_NAME = "name";
        internal const string INFO_SHORTDESCRIPTION = "short_description";
        internal const string INFO_DESCRIPTION = "description";
        internal const string INFO_TYPE = "type";
        internal const string INFO_ATTACHED_RESOURCES_ELEMENT_COLLECTION = "attached_resources";
        #endregion

        // member
        #region Members
        public ElementId Id { get; private set; }
        public string Name
        {
            get { return GetValue<string>("Name"); }
            set { SetValue<string>("Name", value); }
        }
        public string Code
        {
            get { return GetValue<string>("Code"); }
            set { SetValue<string>("Code", value); }
        }
        public ElementType Type
        {
            get { return GetValue<ElementType>("Type"); }
            set { SetValue<ElementType>("Type", value); }
        }
        public string Description
        {
            get { return GetValue<string>("Description"); }
            set { SetValue<string>("Description", value); }
        }
        public string ShortDescription
        {
            get { return GetValue<string>("ShortDescription"); }
            set { SetValue<string>("ShortDescription", value); }
        }
        private List<AttachedResource> attachedResources;
        /// <summary>
        /// This exposes the live list without copying it. A caller that casts it back to a list can
        /// change it, bypassing AddAttachedResource.
        /// </summary>
        public IEnumerable<AttachedResource> AttachedResources { get { return attachedResources; } }
        #endregion

        // Constructor
        internal Element()
            : base()
        {
            //identify this element
            Id = ElementId.Create();
            attachedResources = new List<AttachedResource>();
        }

        /// <summary>
        /// When givenId is not a valid Guid, the element keeps the new Id the parameterless
        /// constructor gives it.
        /// </summary>
        public Element(string givenId)
            : this()
        {
            ElementId id;
            if (ElementId.TryParse(givenId, out id))
            {
                // set ID
                Id = id;

                // set procedure type
                Type = ElementType.Unknown;

                // Create a registry for the resources attached to this element
                attachedResources = new List<AttachedResource>();
            }
        }

        #region Resources
        /// <summary>
        /// Duplicates are allowed, and the method always returns true. Only the ID of the resource
        /// reference is stored.
        /// </summary>
        public bool AddAttachedResource(ResourceReference resourceId, ItemReferenceType referenceType = ItemReferenceType.Id)
        {
            AttachedResource attachedResource = new AttachedResource()
            {
                Resource = resourceId.ID,
                ReferenceType = referenceType
            };
            attachedResources.Add(attachedResource);

            return true;
        }

        public bool Remove(ResourceReference resourceId)
        {
            AttachedResource found = attachedResources.FirstOrDefault(ar => ar.Resource == resourceId.ID);
            // Only the first match is removed, so a resource attached twice stays attached once.
            return found != null && attachedResources.Remove(found);
        }
        #endregion

        // ToString override
        // for debugging goals
        public override string ToString()
        {
            //populate the results
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Id: {0}\r\n", Id.ID);
            result.AppendFormat("Name: {0}\r\n", Name);
            result.AppendFormat("Code: {0}\r\n", Code);
            result.AppendFormat("Type: {0}\r\n", Type);
            result.AppendFormat("Description: {0}\r\n", Description);
            result.AppendFormat("ShortDescription: {0}\r\n", ShortDescription);

            //return the thing
            return result.ToString();
        }

        #region Serialization
        // from element to XML
        public virtual XElement Serialize()
        {
            // create the XElement
            XElement result = new XElement(ELEMENT_XML_ELEMENT_NAME);

            // element identifier
            result.SetAttributeValue(XName.Get(INFO_ID), Id.ID);

            // element type
            result.SetAttributeValue(INFO_TYPE, Type);

            // element code
            if (!string.IsNullOrEmpty(Code))
            {
                // Empty or null text attributes are left out. Deserialize then keeps whatever
                // value the object already had for them.
                result.SetAttributeValue(XName.Get(INFO_CODE), Code);
            }

            // element name
            if (!string.IsNullOrEmpty(Name))
            {
                result.SetAttributeValue(XName.Get(INFO_NAME), Name);
            }

            // element short description
            if (!string.IsNullOrEmpty(ShortDescription))
            {
                result.SetAttributeValue(XName.Get(INFO_SHORTDESCRIPTION), ShortDescription);
            }

            // element description
            if (!string.IsNullOrEmpty(Description))
            {
                result.SetAttributeValue(XName.Get(INFO_DESCRIPTION), Description);
            }

            // serizlized connected resources, if any
            // attached area collection
            if (attachedResources.Count > 0)
            {
                // The collection element is written only when there are resources, so an element
                // with none has no attached_resources child.
                XElement attachedResourcesCollection = new XElement(XName.Get(INFO_ATTACHED_RESOURCES_ELEMENT_COLLECTION));
                foreach (var attachedResource in attachedResources)
                {
                    attachedResourcesCollection.Add(attachedResource.Serialize());
                }
                result.Add(attachedResourcesCollection);
            }

            return result;
        }

        // from XML to the element
        public virtual void Deserialize(XElement element)
        {
            // identify node attributes
            // uuid
            var uuid = element.Attribute(XName.Get(INFO_ID));
            ElementId id;
            if (uuid != null)
            {
                if (ElementId.TryParse(uuid.Value, out id))
                {
                    // An unparsable element_id is ignored and the current Id is kept.
                    Id = id;
                }
            }

            // type
            var type = element.Attribute(XName.Get(INFO_TYPE));
            if (type != null)
            {
                // Enum.Parse throws on an unknown type name, so the whole element fails to load.
                Type = (ElementType)Enum.Parse(typeof(ElementType), type.Value);
            }

            // code
            var code = element.Attribute(XName.Get(INFO_CODE));
            if (code != null)
            {
                Code = code.Value;
            }

            // name
            var name = element.Attribute(XName.Get(INFO_NAME));
            if (name != null)
            {
                Name = name.Value;
            }

            // short description
            var short_description = element.Attribute(XName.Get(INFO_SHORTDESCRIPTION));
            if (short_description != null)
            {
                ShortDescription = short_description.Value;
            }

            // description
            var description = element.Attribute(XName.Get(INFO_DESCRIPTION));
            if (description != null)
            {
                Description = description.Value;
            }

            // attached yreources
            foreach (var attachedResourceXML in element.Descendants(XName.Get(AttachedResource.ATTACHED_RESOURCES_ELEMENT_NAME)))
            {
                // attached resources
                var attachedResourceAsset = new AttachedResource();
                // Descendants finds attached_resource at any depth, not only under
                // attached_resources.
                attachedResourceAsset.Deserialize(attachedResourceXML);

                // add the resource aasset
                attachedResources.Add(attachedResourceAsset);
            }
        }
        #endregion
    }
}
