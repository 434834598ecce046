/*
 * A warehouse item that adds a stock amount to the base Element. It writes itself as a
 * "warehouse_element" XML node with an "amount" attribute. Create builds an instance for one of
 * the three stock types. The internal parameterless constructor lets Warehouse.Deserialize make an
 * empty instance and fill it from XML.
 */
using System;
using System.Xml.Linq;

namespace Mirora.R3D.Core.Inventory
{
    public class WarehouseElement : Element
    {
        internal const string WAREHOUSE_ELEMENT_NAME = "warehouse_element";
        internal const string WAREHOUSE_AMOUNT = "amount";

        /// <summary>
        /// The amount is kept in the base element's named value store under "Amount", not in a
        /// field of this class.
        /// </summary>
        public int Amount { get { return this.GetValue<int>("Amount"); } set { this.SetValue("Amount", value); } }


        internal WarehouseElement() : base() { }

        protected WarehouseElement(ElementType elementType)
        {
            Type = elementType;
        }

        protected WarehouseElement(string givenId, ElementType elementType)
            : base(givenId)
        {
            Type = elementType;
        }

        /// <summary>
        /// Only Component, Equipment and Tool produce an instance; Unknown or any other value
        /// gives null.
        /// </summary>
        public static WarehouseElement Create(ElementType elementType, int amount = 1)
        {

            // Example: Create(ElementType.Tool) gives a Tool element with Amount 1.
            // Create(ElementType.Unknown, 5) gives null, and the amount is never applied.
            WarehouseElement warehouseElement = null;

            switch (elementType)
            {
                case ElementType.Component:
                    warehouseElement = new WarehouseElement(ElementType.Component);
                    break;
                case ElementType.Equipment:
                    warehouseElement = new WarehouseElement(ElementType.Equipment);
                    break;
                case ElementType.Tool:
                    warehouseElement = new WarehouseElement(ElementType.Tool);
                    break;
                case ElementType.Unknown:
                default:
                    break;
            }

            if (warehouseElement != null)
                warehouseElement.Amount = amount;
            return warehouseElement;
        }

        public override XElement Serialize()
        {
            // Starts from what the base writes, then renames the node and adds the amount. Base
            // attributes and children are kept.
            XElement element = base.Serialize();
            element.Name = WAREHOUSE_ELEMENT_NAME;
            element.SetAttributeValue(XName.Get(WAREHOUSE_AMOUNT), Amount);
            return element;
        }

        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);
            XAttribute amountAttribute = element.Attribute(XName.Get(WAREHOUSE_AMOUNT));
            int amountValue;
            // A missing or non-integer amount leaves Amount at its current value instead of
            // failing.
            if (amountAttribute != null && int.TryParse(amountAttribute.Value, out amountValue))
                Amount = amountValue;
        }
    }
}
