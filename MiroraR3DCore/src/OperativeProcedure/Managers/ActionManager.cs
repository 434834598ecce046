/*
 * Edits one action of a procedure graph through a handle. Every public method first resolves the
 * handle to an Action through the procedure manager reached via
 * OperativeProcedureManager.Instance.Editor. It then delegates to the action's descriptive-layer
 * collection or its object lists. A handle that does not resolve gives -1, false or an empty list
 * rather than an exception. OperativeProcedureManager must already be initialized, because the
 * lookups dereference its Editor.
 */
using Mirora.R3D.Common;
using Mirora.R3D.Common.Repositories;
using Mirora.R3D.Core.Inventory;
using Mirora.R3D.Resource;
using System.Collections.Generic;
using System.Linq;

namespace Mirora.R3D.Core.OperativeProcedure.Managers
{
    /// <summary>
    /// ActionManager.
    /// </summary>
    public sealed class ActionManager : BaseManager
    {
        #region Construction

        /// <summary>
        /// The constructor is internal, so instances come from inside the assembly;
        /// ProcedureEditManager.Initialize creates one.
        /// </summary>
        internal ActionManager()
        { }

        #endregion

        #region Public Methods

        public override void Initialize()
        { }

        /// <summary>
        /// Id-typed references are refused here with -1; they go through
        /// AddDescriptiveLayerResourceBased, which passes the reference's ID with
        /// ItemReferenceType.Id. Otherwise the result is whatever DescriptiveLayers.Add returns, or
        /// -1 when the handle does not resolve.
        /// </summary>
        public int AddDescriptiveLayer(Handle handleAction, DescriptiveLayerType type, ItemReferenceType resourceReferenceType, string value)
        {
            if (resourceReferenceType == ItemReferenceType.Id)
            {
                return -1;
            }

            var result = -1;
            Action action = null;
            if (TryRetrieveAction(handleAction, out action))
            {
                result = action.DescriptiveLayers.Add(type, resourceReferenceType, value);
            }
            return result;
        }

        public int AddDescriptiveLayerResourceBased(Handle handleAction, DescriptiveLayerType type, ResourceReference referenceId)
        {
            var result = -1;
            Action action = null;
            if (TryRetrieveAction(handleAction, out action))
            {
                result = action.DescriptiveLayers.Add(type, ItemReferenceType.Id, referenceId.ID);
            }
            return result;
        }


        public bool RemoveDescriptiveLayer(Handle handleAction, DescriptiveLayerType type)
        {
            bool result = false;
            Action action = null;
            // The assignment inside the condition stores the lookup outcome, and &= then combines
            // it with Remove's result. The method therefore returns true only when the action
            // exists and the removal succeeded; for example, a found action whose layer type is
            // absent yields true & false = false.
            if (result = TryRetrieveAction(handleAction, out action))
            {
                result &= action.DescriptiveLayers.Remove(type);
            }
            return result;
        }

        /// <summary>
        /// Removes the layer of the given type that refers to the resource's ID, using the same
        /// lookup-then-&amp;= pattern as the other removals.
        /// </summary>
        public bool RemoveDescriptiveLayerResourceBased(Handle handleAction, DescriptiveLayerType type, ResourceReference referenceId)
        {
            bool result = false;
            Action action = null;
            if (result = TryRetrieveAction(handleAction, out action))
            {
                result &= action.DescriptiveLayers.Remove(type, referenceId.ID);
            }
            return result;
        }

        public bool RemoveDescriptiveLayer(Handle handleAction, DescriptiveLayerType type, string value)
        {
            bool result = false;
            Action action = null;
            if (result = TryRetrieveAction(handleAction, out action))
            {
                result &= action.DescriptiveLayers.Remove(type, value);
            }
            return result;
        }

        /// <summary>
        /// Removes a single layer by the numeric ID that the Add methods return.
        /// </summary>
        public bool Remove(Handle handleAction, int descriptiveLayerId)
        {
            bool result = false;
            Action action = null;
            if (result = TryRetrieveAction(handleAction, out action))
            {
                result &= action.DescriptiveLayers.Remove(descriptiveLayerId);
            }
            return result;
        }

        /// <summary>
        /// propertyName and value are passed unchanged to the layer collection, which decides
        /// whether the update applies; true requires both a resolved action and a successful
        /// update.
        /// </summary>
        public bool Update(Handle handleAction, int descriptiveLayerId, string propertyName, object value)
        {
            bool result = false;
            Action action = null;
            if (result = TryRetrieveAction(handleAction, out action))
            {
                result &= action.DescriptiveLayers.Update(descriptiveLayerId, propertyName, value);
            }
            return result;
        }

        /// <summary>
        /// types is a flag set, and each of the nine flags is tested on its own. Lists are appended
        /// in a fixed order (Textual, Audio, Video, Image, Animation3D, Document, Condition,
        /// Metadata, Informations), whatever the order of the bits; for example, Image|Textual
        /// returns the textual layers first, then the image layers.
        /// </summary>
        public IEnumerable<DescriptiveLayerValue> GetDescriptiveLayersByTypes(Handle handleAction, DescriptiveLayerType types)
        {
            var result = new List<DescriptiveLayerValue>();
            Action action = null;
            if (TryRetrieveAction(handleAction, out action))
            {
                // The key is checked before the indexer so that a requested type with no layers is
                // skipped instead of being read from the collection.
                if ((types & DescriptiveLayerType.Textual) == DescriptiveLayerType.Textual && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Textual))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Textual]); }

                if ((types & DescriptiveLayerType.Audio) == DescriptiveLayerType.Audio && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Audio))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Audio]); }

                if ((types & DescriptiveLayerType.Video) == DescriptiveLayerType.Video && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Video))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Video]); }

                if ((types & DescriptiveLayerType.Image) == DescriptiveLayerType.Image && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Image))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Image]); }

                if ((types & DescriptiveLayerType.Animation3D) == DescriptiveLayerType.Animation3D && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Animation3D))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Animation3D]); }

                if ((types & DescriptiveLayerType.Document) == DescriptiveLayerType.Document && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Document))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Document]); }

                if ((types & DescriptiveLayerType.Condition) == DescriptiveLayerType.Condition && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Condition))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Condition]); }

                if ((types & DescriptiveLayerType.Metadata) == DescriptiveLayerType.Metadata && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Metadata))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Metadata]); }

                if ((types & DescriptiveLayerType.Informations) == DescriptiveLayerType.Informations && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Informations))
                { result.AddRange(action.DescriptiveLayers[DescriptiveLayerType.Informations]); }

            }
            else
            {
                return result;
            }

            return result;
        }

        #endregion

        #region Object Management
        public Handle GetParent(Handle handleAction)
        {
            return null;
        }
        public bool AddElement(Handle handleAction, ActionObjectType objectType, ElementId elementId)
        {
            Action action = null;
            if (TryRetrieveAction(handleAction, out action))
            {
                // The element is looked up in the inventory under the action owner's ID. An
                // element not found there leaves the action unchanged and returns false.
                WarehouseElement element = OperativeProcedureManager.Instance.Editor.InventoryManager.GetElement(action.Owner.ID, elementId);
                if (element != null)
                {
                    action.AddObject(objectType, element);
                    return true;
                }
            }
            return false;
        }

        public bool RemoveElement(Handle handleAction, ActionObjectType objectType, ElementId elementId)
        {
            Action action = null;

            // Short-circuit evaluation calls RemoveObject only after the lookup succeeded, since
            // action is null otherwise.
            return (TryRetrieveAction(handleAction, out action)
                && action.RemoveObject(objectType, elementId));
        }


        
        /// <summary>
        /// objectTypes is a flag set; Objects, ObjectsTo and ObjectsWith are appended in that
        /// order. The returned list is new, so adding or removing items in it leaves the action's
        /// own lists unchanged.
        /// </summary>
        public IEnumerable<ActionElement> GetObjects(Handle handleAction, ActionObjectType objectTypes)
        {
            var result = new List<ActionElement>();
            Action action = null;
            if (TryRetrieveAction(handleAction, out action))
            {
                if ((objectTypes & ActionObjectType.Object) == ActionObjectType.Object)
                { result.AddRange(action.Objects); }
                if ((objectTypes & ActionObjectType.ObjectTo) == ActionObjectType.ObjectTo)
                { result.AddRange(action.ObjectsTo); }
                if ((objectTypes & ActionObjectType.ObjectWith) == ActionObjectType.ObjectWith)
                { result.AddRange(action.ObjectsWith); }
            }
            return result;
        }

        #endregion

        #region Pre Condition Management

        public void AddPreConditionResourceBased(Handle handle, string referenceID)
        { }

        public bool RemovePreConditionResourceBased(Handle handle, string referenceId)
        { return false; }

        public void AddPreCondition(Handle handle, string value)
        { }

        public bool RemovePreCondition(Handle handle, string referenceId)
        { return false; }

        #endregion

        #region Private Methods

        /// <summary>
        /// The as cast makes a handle that names a procedure or any non-Action object fail the same
        /// way as an unknown handle.
        /// </summary>
        private bool TryRetrieveAction(Handle handleAction, out Action action)
        {
            action = OperativeProcedureManager.Instance.Editor.ProcedureManager.GetObjectByHandle(handleAction) as Action;
            return action != null;
        }

        #endregion
    }
}
