using System;
using System.Threading;
using System.Xml.Linq;
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// One descriptive layer of an action: its type, how Value refers to the content (the content
    /// itself, a file path or a resource ID) and an optional AR target. Written as a
    /// "descriptive_layer" element whose attributes FileProcedureSerializer.Export reads.
    /// </summary>
    public class DescriptiveLayerValue : DynamicObject, IStructure
    {
        internal const string DESCRIPTIVE_LAYER_XML_ELEMENT_NAME = "descriptive_layer";
        internal const string DESCRIPTIVE_LAYER_TYPE = "type";
        internal const string DESCRIPTIVE_LAYER_REFERENCE_TYPE = "resource_reference_type";
        internal const string DESCRIPTIVE_LAYER_VALUE = "value";

        /// <summary>
        /// Last id handed out; each instance takes the next, so ids are unique in the process.
        /// </summary>
        private static int lastInternalId;

        /// <summary>
        /// Key of the layer inside its action. It is not written, so a loaded layer gets a new one.
        /// </summary>
        public int InternalId { get; private set; }

        public DescriptiveLayerType Type
        {
            get { return GetValue<DescriptiveLayerType>(); }
            set { SetValue(value); }
        }

        public ItemReferenceType ReferenceType
        {
            get { return GetValue<ItemReferenceType>(); }
            set { SetValue(value); }
        }

        public string Value
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public ARTarget ARTarget
        {
            get { return GetValue<ARTarget>(); }
            set { SetValue(value); }
        }

        public DescriptiveLayerValue()
        {
            InternalId = Interlocked.Increment(ref lastInternalId);
        }

        public DescriptiveLayerValue(DescriptiveLayerType type, ItemReferenceType referenceType, string value)
            : this()
        {
            Type = type;
            ReferenceType = referenceType;
            Value = value;
        }

        /// <summary>
        /// The AR target's attributes are put on the layer element itself, where Export looks for
        /// them.
        /// </summary>
        public XElement Serialize()
        {
            XElement element = new XElement(DESCRIPTIVE_LAYER_XML_ELEMENT_NAME);
            element.SetAttributeValue(XName.Get(DESCRIPTIVE_LAYER_TYPE), Type);
            element.SetAttributeValue(XName.Get(DESCRIPTIVE_LAYER_REFERENCE_TYPE), ReferenceType);
            element.SetAttributeValue(XName.Get(DESCRIPTIVE_LAYER_VALUE), Value);

            if (ARTarget != null)
                element.Add(ARTarget.Serialize().Attributes());

            return element;
        }

        /// <summary>
        /// A missing attribute keeps the current value; a type name that is not in the enum makes
        /// Enum.Parse throw.
        /// </summary>
        public void Deserialize(XElement element)
        {
            XAttribute attribute = element.Attribute(XName.Get(DESCRIPTIVE_LAYER_TYPE));
            if (attribute != null)
                Type = (DescriptiveLayerType)Enum.Parse(typeof(DescriptiveLayerType), attribute.Value);

            attribute = element.Attribute(XName.Get(DESCRIPTIVE_LAYER_REFERENCE_TYPE));
            if (attribute != null)
                ReferenceType = (ItemReferenceType)Enum.Parse(typeof(ItemReferenceType), attribute.Value);

            attribute = element.Attribute(XName.Get(DESCRIPTIVE_LAYER_VALUE));
            if (attribute != null)
                Value = attribute.Value;

            if (element.Attribute(XName.Get(ARTarget.ARTARGET_VALUE)) != null)
            {
                ARTarget = new ARTarget();
                ARTarget.Deserialize(element);
            }
        }
    }
}
