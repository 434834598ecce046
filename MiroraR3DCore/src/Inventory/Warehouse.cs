/*
 * Holds warehouse elements keyed by their id and converts them to and from an "inventory" XML
 * element that has one child per element. The type-filtered views regroup the whole collection on
 * each read, and ToString counts those three views.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace Mirora.R3D.Core.Inventory
{
    public class Warehouse
    {
        /// <summary>
        /// Holds one entry per id. AddElement always uses the element's own Id as the key.
        /// </summary>
        private Dictionary<ElementId, WarehouseElement> elements = new Dictionary<ElementId, WarehouseElement>();

        private const string WAREHOUSE_ELEMENT_COLLECTION = "inventory";

        public IEnumerable<WarehouseElement> Elements { get { return elements.Values; } }

        /// <summary>
        /// The lookup is rebuilt on every access. A type with no elements gives an empty sequence,
        /// not an exception.
        /// </summary>
        public IEnumerable<WarehouseElement> Components { get { return elements.Values.ToLookup(e => e.Type)[ElementType.Component]; } }
        public IEnumerable<WarehouseElement> Equipments { get { return elements.Values.ToLookup(e => e.Type)[ElementType.Equipment]; } }
        public IEnumerable<WarehouseElement> Tools { get { return elements.Values.ToLookup(e => e.Type)[ElementType.Tool]; } }

        public Warehouse()
        {
        }

        public WarehouseElement GetElement(ElementId id)
        {
            WarehouseElement warehouseElement = null;
            elements.TryGetValue(id, out warehouseElement);
            return warehouseElement;
        }

        public bool AddElement(WarehouseElement entry)
        {
            // Dictionary.Add throws on a duplicate id, so true is only returned for a new entry.
            elements.Add(entry.Id, entry);
            return true;
        }

        public bool RemoveElement(ElementId elementId)
        {
            return elements.Remove(elementId);
        }

        public override string ToString()
        {
            return string.Format("Components: {0}\r\nEquipments: {1}\r\nTools: {2}", Components.Count(), Equipments.Count(), Tools.Count());
        }

        public XElement Serialize()
        {
            XElement element = new XElement(WAREHOUSE_ELEMENT_COLLECTION);
            
            foreach (WarehouseElement item in elements.Values)
            {
                element.Add(item.Serialize());
            }
            
            return element;
        }

        public void Deserialize(XElement element)
        {
            // Expects the parent that contains the "inventory" element produced by Serialize, not
            // that element itself. Entries already stored are kept, and the loaded ones are added
            // alongside them.
            foreach (XElement item in element.Element(XName.Get(WAREHOUSE_ELEMENT_COLLECTION)).Elements())
            {
                WarehouseElement warehouseElement = new WarehouseElement();
                warehouseElement.Deserialize(item);
                this.AddElement(warehouseElement);
            }
        }
    }
}
