/*
 * Represents a relation that carries an integer repetition count. The count round-trips through
 * XML as a "repeated_relation" element, which holds the base relation's attributes plus a
 * "repetitions" attribute.
 */
using Mirora.R3D.Common.Graph;
using System.Xml.Linq;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class RepeatedRelation : Relation
    {
        #region Constaints

        /// <summary>
        /// These names are internal, so other code in the assembly can use the same element and
        /// attribute names.
        /// </summary>
        internal const string RELATION_XML_ELEMENT_NAME = "repeated_relation";
        internal const string RELATION_INFO_COUNT = "repetitions";

        #endregion //Constaints

        #region Properties

        public int Count
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        #endregion //Properties

        #region Constructors

        public RepeatedRelation()
            : base()
        {
        }

        public RepeatedRelation(string givenId)
            : base(givenId)
        {
        }
        
        #endregion //Constructors

        #region Methods

        public override void Initialize()
        {
            base.Initialize();
            this.Type = GraphElementSpecification.RelationRepeated;
        }

        /// <summary>
        /// Only the base element's attributes are copied under the new name. The int Count is
        /// converted to its string form by SetAttributeValue, so 3 is written as "3".
        /// </summary>
        public override XElement Serialize()
        {
            //VARIABILI
            var result = new XElement(RELATION_XML_ELEMENT_NAME, base.Serialize().Attributes());
            //CORPO
            result.SetAttributeValue(XName.Get(RELATION_INFO_COUNT), this.Count);

            return result;
        }

        public override void Deserialize(XElement element)
        {
            //VARIABILI
            base.Deserialize(element);
            //CORPO
            var repeatedAttribute = element.Attribute(XName.Get(RELATION_INFO_COUNT));
            var repetitions = 0;

            // Count changes only when the attribute exists and parses as an int: "3" sets 3, while
            // "abc" or a missing attribute leaves the previous Count.
            if (repeatedAttribute != null && int.TryParse(repeatedAttribute.Value, out repetitions))
            {
                this.Count = repetitions;
            }
        }

        #endregion //Methods
    }
}
