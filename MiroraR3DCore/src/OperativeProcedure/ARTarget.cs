/*
 * Describes an augmented-reality target as a reference kind, a target kind and a string value. It
 * round-trips through three attributes of an "ar_target" XML element. The second Create overload
 * can work out the target kind from a file extension when the value is a path.
 */
using System.IO;
using System.Xml.Linq;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class ARTarget
    {
        public const string ARTARGET_ELEMENT_NAME = "ar_target";
        public const string ARTARGET_VALUE = "artarget_value";
        public const string ARTARGET_TYPE = "artarget_type";
        public const string ARTARGET_REFERENCE_TYPE = "artarget_reference_type";

        public ItemReferenceType ReferenceType { get; set; }
        public ARTargetTypes Type { get; set; }
        public string Value { get; set; }

        internal ARTarget() { }

        /// <summary>
        /// A call with exactly three arguments binds here, not to the overload below. C# prefers
        /// the candidate that needs no default parameter, so no extension inference happens on that
        /// call.
        /// </summary>
        public static ARTarget Create(ItemReferenceType referenceType, string value, ARTargetTypes targetType)
        {
            return new ARTarget() { ReferenceType = referenceType, Value = value, Type = targetType };
        }

        /// <summary>
        /// Inference only runs when the fourth argument is passed, because a three-argument call
        /// resolves to the overload above.
        /// </summary>
        public static ARTarget Create(ItemReferenceType referenceType, string value, ARTargetTypes arTargetType, bool inferTargetType = true)
        {
            ARTarget target = new ARTarget();
            target.ReferenceType = referenceType;
            target.Value = value;
            // Inference applies only to path references. The extension match is case-sensitive, so
            // ".PNG" or any unknown extension keeps the passed arTargetType.
            if (inferTargetType && referenceType == ItemReferenceType.Path)
            {
                // GetExtension keeps the leading dot. Example: a Path reference
                // "targets/panel.jpeg" gives ".jpeg" and therefore ImageTarget, whatever
                // arTargetType was passed.
                string fileExtension = Path.GetExtension(value);
                switch (fileExtension)
                {
                    case ".png":
                        {
                            target.Type = ARTargetTypes.FrameMarker;
                        }
                        break;

                    case ".jpg":
                    case ".jpeg":
                        {
                            target.Type = ARTargetTypes.ImageTarget;
                        }
                        break;
                    case ".od":
                        {
                            target.Type = ARTargetTypes.ObjectTarget;
                        }
                        break;
                    default:
                        target.Type = arTargetType;
                        break;
                }
            }
            else
            {
                target.Type = arTargetType;
            }

            return target;
        }

        /// <summary>
        /// Only checks that Value is non-null and non-empty. It does not check that the path or id
        /// resolves.
        /// </summary>
        internal bool IsValidTarget()
        {
            return !string.IsNullOrEmpty(Value);
        }

        public XElement Serialize()
        {
            XElement xElement = new XElement(XName.Get(ARTARGET_ELEMENT_NAME));

            // The enum values are written as their names, which Enum.Parse in Deserialize reads
            // back.
            xElement.SetAttributeValue(XName.Get(ARTARGET_TYPE), Type);
            xElement.SetAttributeValue(XName.Get(ARTARGET_VALUE), Value);
            xElement.SetAttributeValue(XName.Get(ARTARGET_REFERENCE_TYPE), ReferenceType);

            return xElement;
        }

        /// <summary>
        /// Each attribute is optional, and an absent one leaves its property unchanged. A type or
        /// reference-type name that its enum does not define makes Enum.Parse throw.
        /// </summary>
        public void Deserialize(XElement element)
        {
            XAttribute xAttribute = element.Attribute(XName.Get(ARTARGET_TYPE));
            if (xAttribute != null)
            {
                this.Type = (ARTargetTypes)System.Enum.Parse(typeof(ARTargetTypes), xAttribute.Value);
            }

            xAttribute = element.Attribute(XName.Get(ARTARGET_VALUE));
            if (xAttribute != null)
            {
                this.Value = xAttribute.Value;
            }

            xAttribute = element.Attribute(XName.Get(ARTARGET_REFERENCE_TYPE));
            if (xAttribute != null)
            {
                this.ReferenceType = (ItemReferenceType)System.Enum.Parse(typeof(ItemReferenceType), xAttribute.Value);
            }
        }
    }
}
