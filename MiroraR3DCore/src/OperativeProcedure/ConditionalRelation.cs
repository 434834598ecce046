/*
 * Represents a relation in the procedure graph that carries a free-text condition. The condition
 * round-trips through XML as a "conditional_relation" element, which holds the base relation's
 * attributes plus a "condition" attribute.
 */
using Mirora.R3D.Common.Graph;
using System.Xml.Linq;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class ConditionalRelation : Relation
    {
        #region Constaints

        private const string RELATION_XML_ELEMENT_NAME = "conditional_relation";
        private const string RELATION_INFO_CONDITION = "condition";

        #endregion //Constaints

        #region Properties

        /// <summary>
        /// The condition is held in the base class's value store through GetValue and SetValue
        /// rather than in a field of this class.
        /// </summary>
        public string Condition
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        #endregion //Properties

        #region Constructors

        public ConditionalRelation()
            : base()
        {
        }

        public ConditionalRelation(string givenId)
            : base(givenId)
        {
        }

        #endregion //Constructors

        #region Methods

        public override void Initialize()
        {
            base.Initialize();
            // Type is assigned after base.Initialize, so this value is the one left in place even
            // if the base sets Type.
            this.Type = GraphElementSpecification.RelationConditional;
        }


        #region XML Serialization

        public override XElement Serialize()
        {
            // Only the base element's attributes are copied, under the new element name; any child
            // elements of the base output are not carried over.
            var conditionalElement = new XElement(RELATION_XML_ELEMENT_NAME, base.Serialize().Attributes());
            // SetAttributeValue with a null value removes the attribute, so a null Condition is
            // written as no "condition" attribute at all.
            conditionalElement.SetAttributeValue(XName.Get(RELATION_INFO_CONDITION), this.Condition);

            return conditionalElement;
        }

        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);
            var conditionAttribute = element.Attribute(XName.Get(RELATION_INFO_CONDITION));

            // A missing attribute leaves Condition at whatever it held before rather than clearing
            // it.
            if (conditionAttribute != null)
            {
                this.Condition = conditionAttribute.Value;
            }
        }

        #endregion //XML Serialization
        #endregion //Methods
    }
}
