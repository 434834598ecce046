/*
 * Links an action to a warehouse element by id, together with an amount, an object type and an
 * optional result, and maps this to an "objectid" XML element. Only the id, the amount and the
 * result are written to the XML. ObjectType is set in memory, for example through Create, and is
 * not part of the element.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Mirora.R3D.Core.Inventory;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class ActionElement
    {
        private const string ACTION_ELEMENT_NAME = "objectid";
        private const string INFO_RESULT = "result";
        private const string INFO_ENTRY_ID = "entry_id";
        private const string INFO_ENTRY_AMOUNT = "amount";

        public ElementId WarehouseElementId { get; set; }
        public object Result { get; set; }
        public int Amount { get; set; }
        public ActionObjectType ObjectType { get; set; }

        protected ActionElement(ElementId warehouseElementId)
        {
            WarehouseElementId = warehouseElementId;
        }

        internal ActionElement()
        {

        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.AppendFormat("Amount: {0}\r\n", Amount);
            strBuilder.AppendFormat("ObjectType: {0}\r\n", ObjectType);

            // Result is optional. When it is null, it is left out of both the text here and the
            // XML.
            if (Result != null)
            {
                strBuilder.AppendFormat("Result: {0}\r\n", Result.ToString());
            }

            return strBuilder.ToString();
        }

        public XElement Serialize()
        {
            XElement element = new XElement(XName.Get(ACTION_ELEMENT_NAME));
            
            // Stores the ID string of the id, which Deserialize reads back with
            // ElementId.TryParse.
            element.SetAttributeValue(XName.Get(INFO_ENTRY_ID), WarehouseElementId.ID);
            element.SetAttributeValue(XName.Get(INFO_ENTRY_AMOUNT), Amount);

            if (Result != null)
            {
                element.SetAttributeValue(XName.Get(INFO_RESULT), Result.ToString());
            }
            return element;
        }

        /// <summary>
        /// The entry_id and amount attributes must be present, because their Value is read without
        /// a null check. A value that cannot be parsed keeps the current property. Result always
        /// comes back as a string, whatever type it had when it was serialized.
        /// </summary>
        public void Deserialize(XElement element)
        {
            ElementId elementId;
            if (ElementId.TryParse(element.Attribute(XName.Get(INFO_ENTRY_ID)).Value, out elementId))
                WarehouseElementId = elementId;

            int amount;
            if (int.TryParse(element.Attribute(XName.Get(INFO_ENTRY_AMOUNT)).Value, out amount))
                Amount = amount;

            XAttribute resultElement = element.Attribute(INFO_RESULT);
            if (resultElement != null)
            {
                Result = resultElement.Value;
            }
        }

        /// <summary>
        /// Sets the warehouse id and the object type in one step. Amount starts at 0 and Result at
        /// null.
        /// </summary>
        public static ActionElement Create(ElementId warehouseElementId, ActionObjectType objectType)
        {
            return new ActionElement(warehouseElementId) { ObjectType = objectType };
        }
    }
}
