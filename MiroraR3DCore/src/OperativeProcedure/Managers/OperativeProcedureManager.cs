/*
 * Process-wide singleton that owns the procedure editor, the consistency checker and the
 * repository manager. Initialize must run before the other members, which dereference Editor and
 * RepositoryManager. Creating or loading a procedure makes it the editor's current procedure and
 * returns its ID as the handle. Save and Export resolve the handle to a Procedure first and return
 * a result with ReturnCode -1 when it does not resolve.
 */
using System;
using System.Collections.Generic;

using Mirora.R3D.Common;
using Mirora.R3D.Common.Repositories;
using Mirora.R3D.Resource;
using Mirora.R3D.Core.Repositories;


namespace Mirora.R3D.Core.OperativeProcedure.Managers
{
    public class OperativeProcedureManager : BaseManager
    {
        #region Constants

        /// <summary>
        /// Lock object that serializes creation of the single instance in Instance.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// volatile makes the unlocked first check in Instance read the latest published reference
        /// instead of a stale cached null.
        /// </summary>
        private static volatile OperativeProcedureManager instance;

        #endregion Constants

        #region Properties

        /// <summary>
        /// SaveAll iterates this sequence. It is exposed as IEnumerable, so callers cannot add to
        /// the underlying list through the property without a cast.
        /// </summary>
        public IEnumerable<Handle> UnsavedProcedures { get; } = new List<Handle>();

        public ProcedureEditManager Editor
        {
            get;
            private set;
        }

        public ProcedureConsistencyManager Checker
        {
            get;
            private set;
        }
        protected Core.Repositories.ProcedureRepositoryManager RepositoryManager
        {
            get;
            private set;
        }

        public static OperativeProcedureManager Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both saw null from each creating an
                // instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null) { instance = new OperativeProcedureManager(); }
                    }
                }
                return instance;
            }
        }
        #endregion Properties

        #region Constructors

        private OperativeProcedureManager() : base() { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Each sub-manager is created only when absent, so a repeated call keeps the existing
        /// ones. Any exception sets Status to Abort, and managers assigned before the failure stay
        /// assigned; one whose Initialize threw is not initialized again by a later call.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                if (this.Editor == null)
                {
                    this.Editor = new ProcedureEditManager();
                    this.Editor.Initialize();
                }

                if (this.Checker == null)
                {
                    this.Checker = new ProcedureConsistencyManager();
                    this.Checker.Initialize();
                }

                if (this.RepositoryManager == null)
                {
                    this.RepositoryManager = new Repositories.ProcedureRepositoryManager();
                    this.RepositoryManager.Initialize();
                }

                this.Status = ManagerState.Ok;
            }
            catch (Exception)
            {
                this.Status = ManagerState.Abort;
            }
        }

        /// <summary>
        /// The new graph gets a Root vertex built from the procedure's own ID before it becomes the
        /// current procedure.
        /// </summary>
        public Handle NewProcedure(string procedureType)
        {
            //VARIABILI
            var procedure = this.Editor.ProcedureManager.CreateProcedure();

            procedure.Info.Type = procedureType;

            //CORPO
            procedure.AddVertex(new Root(procedure.ID));
            this.Editor.ProcedureManager.SetCurrentProcedure(procedure);

            return procedure.ID;
        }

        public IEnumerable<RepositoryInfo> GetSavedProcedures()
        {
            return this.RepositoryManager.GetElements();
        }

        /// <summary>
        /// Any exception from loading or from setting the current procedure yields null, so callers
        /// must check for null; if loading itself throws, the current procedure is unchanged.
        /// </summary>
        public Handle Load(RepositoryInfo info)
        {
            try
            {
                var procedure = this.RepositoryManager.Load(info);

                this.Editor.ProcedureManager.SetCurrentProcedure(procedure);
                return procedure.ID;
            }
            catch (Exception)
            { return null; }
        }

        /// <summary>
        /// Saves the procedure the handle names; return code -1 means the handle did not resolve
        /// to a Procedure. A non-empty name first refreshes the procedure ID so that it is stored
        /// as a new entry.
        /// </summary>
        public MethodResult Save(Handle procedureHandle, String alternativeName = "")
        {
            var procedure = this.Editor.ProcedureManager.GetObjectByHandle(procedureHandle) as Procedure;
            if (procedure == null)
                return new OperativeProcedureResult() { ReturnCode = -1 };

            //VERIFICO CHE CI SIA UN NOME PER LA PROCEDURA
            if(!string.IsNullOrEmpty(alternativeName))
            {
                this.Editor.ProcedureManager.UpdateProcedureID();
            }

            return this.RepositoryManager.Save(procedure, alternativeName);
        }

        /// <summary>
        /// Each procedure is saved without an alternative name, so no ID is refreshed; the
        /// individual results are discarded.
        /// </summary>
        public void SaveAll()
        {
            foreach(Handle handle in UnsavedProcedures)
            {
                this.Save(handle);
            }
        }

        public MethodResult Delete(RepositoryInfo info)
        {
            return this.RepositoryManager.Delete(info);
        }

        /// <summary>
        /// Export goes through Instance rather than this, which is the same object because the
        /// class is a singleton. An unresolved handle gives the same -1 result as Save.
        /// </summary>
        public MethodResult Export(Handle procedureHandle)
        {

            MethodResult methodResult = null;

            //VARIABILI
            var procedure = OperativeProcedureManager.Instance.Editor.ProcedureManager.GetObjectByHandle(procedureHandle)
                as Procedure;

            if (procedure == null)
            {
                methodResult = new OperativeProcedureResult();
                methodResult.ReturnCode = -1;
                return methodResult;
            }

            methodResult = this.RepositoryManager.Export(procedure);

            return methodResult;
        }
        #endregion Methods
    }
}
