/*
 * Wraps the Warehouse that the editor's procedure manager stores under the key "Warehouse" for a
 * procedure handle, and exposes add, read, update and remove operations on its elements and their
 * attached resources. Each method looks the warehouse up again through
 * OperativeProcedureManager.Instance.Editor.ProcedureManager, so no warehouse state is cached in
 * this class. GetAvailableAmount, AddResource and RemoveResource go through GetElement and change
 * or read the returned WarehouseElement in place.
 */
using System.Collections.Generic;
using System.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.Core.OperativeProcedure;
using Mirora.R3D.Core.OperativeProcedure.Managers;

namespace Mirora.R3D.Core.Inventory.Managers
{
    public sealed class InventoryManager : BaseManager
    {
        internal InventoryManager()
        {

        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Gives null when no element has that id, because Warehouse.GetElement uses TryGetValue.
        /// The helpers below that read from the result need the id to exist.
        /// </summary>
        public WarehouseElement GetElement(Handle procedureHandle, ElementId elementId)
        {
            Warehouse warehouse = OperativeProcedureManager.Instance.Editor.ProcedureManager.Get<Warehouse>(procedureHandle, "Warehouse");
            return warehouse.GetElement(elementId);
        }

        /// <summary>
        /// elementType must be Component, Equipment or Tool. WarehouseElement.Create gives null for
        /// any other value, and the property assignments below need an instance.
        /// </summary>
        public ElementId AddElement(Handle procedureHandle, ElementType elementType, string code, string name, string shortDescription, string description, IEnumerable<Resource.ResourceReference> attachedResources, int amount)
        {
            WarehouseElement warehouseElement = WarehouseElement.Create(elementType, amount);
            warehouseElement.Code = code;
            warehouseElement.Name = name;
            warehouseElement.ShortDescription = shortDescription;
            warehouseElement.Description = description;

            // A null or empty list attaches nothing. Each reference that is given is attached by
            // id.
            if (attachedResources != null && attachedResources.Count() > 0)
            {
                foreach (Resource.ResourceReference item in attachedResources)
                    warehouseElement.AddAttachedResource(item, ItemReferenceType.Id);
            }

            // The element is fully built before it is inserted. Warehouse.AddElement uses
            // Dictionary.Add, which throws if the id is already stored.
            Warehouse warehouse = OperativeProcedureManager.Instance.Editor.ProcedureManager.Get<Warehouse>(procedureHandle, "Warehouse");
            warehouse.AddElement(warehouseElement);

            return warehouseElement.Id;
        }

        /// <summary>
        /// Returns true only when the element is in the warehouse and its properties were set.
        /// </summary>
        public bool Update(Handle procedureHandle, ElementId elementId, IEnumerable<KeyValuePair<string,object>> propertiesToUpdate)
        {
            bool result = false;
            Warehouse warehouse = OperativeProcedureManager.Instance.Editor.ProcedureManager.Get<Warehouse>(procedureHandle, "Warehouse");
            if (warehouse != null)
            {
                WarehouseElement element = warehouse.GetElement(elementId);
                if (element != null)
                {
                    // Each pair is written through the element's string indexer in enumeration
                    // order. A key listed twice is assigned twice, with the later value written
                    // last.
                    foreach (var item in propertiesToUpdate)
                    {
                        element[item.Key] = item.Value;
                    }
                    // An empty property sequence still gives true when the element exists.
                    result = true;
                }
            }
            
            return result;
        }

        public bool RemoveElement(Handle procedureHandle, ElementId elementId)
        {
            Warehouse warehouse = OperativeProcedureManager.Instance.Editor.ProcedureManager.Get<Warehouse>(procedureHandle, "Warehouse");
            // Gives false when no element with that id is stored.
            return warehouse.RemoveElement(elementId);
        }
        
        public int GetAvailableAmount(Handle procedureHandle, ElementId elementId)
        {
            // GetElement gives null for an unknown id, so the id must be present before Amount is
            // read.
            WarehouseElement warehouseElement = GetElement(procedureHandle, elementId);
            return warehouseElement.Amount;
        }

        public IEnumerable<WarehouseElement> GetElements(Handle procedureHandle)
        {
            Warehouse warehouse = OperativeProcedureManager.Instance.Editor.ProcedureManager.Get<Warehouse>(procedureHandle, "Warehouse");
            // Dictionary.Values is a live view, so later adds and removes show through the
            // returned sequence.
            return warehouse.Elements;
        }

        public bool AddResource(Handle procedureHandle, ElementId elementId, Resource.ResourceReference resourceId, ItemReferenceType referenceType = ItemReferenceType.Id)
        {
            WarehouseElement warehouseElement = GetElement(procedureHandle, elementId);
            // Attaches the reference to the stored element itself, so the warehouse sees the
            // change without the element being added again.
            return warehouseElement.AddAttachedResource(resourceId, referenceType);
        }

        public bool RemoveResource(Handle procedureHandle, ElementId elementId, Resource.ResourceReference resourceId)
        {
            WarehouseElement warehouseElement = GetElement(procedureHandle, elementId);
            return warehouseElement.Remove(resourceId);
        }
    }
}
