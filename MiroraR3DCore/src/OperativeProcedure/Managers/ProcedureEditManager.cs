/*
 * Holds the action, inventory and procedure managers that ActionManager and
 * OperativeProcedureManager reach through Editor. Initialize creates all three before initializing
 * any of them, so the properties are non-null even when an initialization throws.
 */
using Mirora.R3D.Common;
using Mirora.R3D.Core.Inventory.Managers;


namespace Mirora.R3D.Core.OperativeProcedure.Managers
{
    public sealed class ProcedureEditManager : BaseManager
    {
        #region Properties

        public ActionManager ActionManager
        {
            get;
            private set;
        }

        public InventoryManager InventoryManager
        {
            get;
            private set;
        }
        
        public ProcedureManager ProcedureManager
        {
            get;
            private set;
        }

        #endregion

        #region Construction

        internal ProcedureEditManager()
        { }

        #endregion

        #region Methods
  
        public override void Initialize()
        {
            ActionManager = new ActionManager();
            InventoryManager = new InventoryManager();
            ProcedureManager = new ProcedureManager();

            // If one Initialize throws, the later ones are skipped and Status becomes
            // NotInitialized; on success Status is not set here.
            try
            {
               ActionManager.Initialize();
               InventoryManager.Initialize();
               ProcedureManager.Initialize();
            }
            catch (System.Exception)
            {
                this.Status = ManagerState.NotInitialized;
            }
        }

        #endregion
    }
}
