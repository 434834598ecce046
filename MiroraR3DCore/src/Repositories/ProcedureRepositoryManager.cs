using Mirora.R3D.Common;
using Mirora.R3D.Common.Repositories;
using Mirora.R3D.Common.Repositories.FileSystem;
using Mirora.R3D.Core.OperativeProcedure;
using Mirora.R3D.Core.Repositories.FileSystem;
using System;
using System.Collections.Generic;

namespace Mirora.R3D.Core.Repositories
{
    using RepositoryManager = Mirora.R3D.Common.Repositories.RepositoryManager;

    // C - R - D
    // Repository for Procedure
    // =================================================
    public class ProcedureRepositoryManager : BaseManager, ILoader<Procedure>, ISaver<Procedure>
    {
        /// <summary>
        /// Extension of the procedure files, "&lt;ID&gt;_$_&lt;name&gt;.d3r".
        /// </summary>
        public const string FILE_EXTENSION = ".d3r";

        // IManager
        // ================================================
        #region IManager
        /// <summary>
        /// Registers Procedure with the repository and its file serializer, once per process, and
        /// takes the registered repository info as the shared one: procedure files in the
        /// Procedures folder.
        /// </summary>
        public override void Initialize()
        {
            if (!RepositoryManager.TryGetRepositoryInfo<Procedure>(out repositoryInfo))
                repositoryInfo = RepositoryManager.RegisterType<Procedure>(ProviderType);
            FileSerializer.RegisterSerializer<Procedure>(new FileProcedureSerializer());

            var fileSystemRepo = repositoryInfo as FileSystemRepositoryInfo;
            fileSystemRepo.Data = FileSystemRepositoryInfo.ApplicationData.Procedures;
            fileSystemRepo.FileExtension = FILE_EXTENSION;
            Status = ManagerState.Ok;
        }
        #endregion


        // Load - Kind of 'Read' on this C - R - D
        // ===============================================
        #region Load
        // ILoader
        // ==============================================
        #region ILoader
       
        // Load: all elements
        public IEnumerable<RepositoryInfo> GetElements()
        {
            // extract current repository info
            (repositoryInfo as FileSystemRepositoryInfo).Data = FileSystemRepositoryInfo.ApplicationData.Procedures;

            // try to get all elements
            return RepositoryManager.GetElements<Procedure>(repositoryInfo.ProviderType);
        }

        /// <summary>
        /// Load sets the shared repository info to the procedure data area but reads from the info
        /// passed in. The shared instance still carries the procedure area afterwards.
        /// </summary>
        public Procedure Load(RepositoryInfo info)
        {
            // extract current repository info
            (repositoryInfo as FileSystemRepositoryInfo).Data = FileSystemRepositoryInfo.ApplicationData.Procedures;

            // try to get the procedure
            return RepositoryManager.Get<Procedure>(info);
        }
        #endregion
        #endregion


        // Save
        // ==================================================
        #region Save
        // ISaver
        // ==============================================
        #region ISaver
        public MethodResult Save(Procedure instance, string alternativeName = "")
        {
            // set last save date
            instance.Info.LastUpdate = DateTimeOffset.Now;

            // evaluate provider type
            // and set specifici provider properties 
            // in generic repo info
            // if we want save the procedure on
            // the file system, we need to fill 
            // the file system specific info
            switch (ProviderType)
            {
                // Only the file system provider needs a file name. The name becomes the key that
                // GetElements later splits back into ID and name.
                case ProviderTypes.FileSystem:
                    // extract current repository info
                    var fileSystemRepo = repositoryInfo as FileSystemRepositoryInfo;
                    // The shared repository info may still point at the export folder from a
                    // previous Export call, so the data area is reset before saving.
                    fileSystemRepo.Data = FileSystemRepositoryInfo.ApplicationData.Procedures;

                    // compose file name
                    var fileName = string.Empty;
                    // An alternative name replaces only the display part; the ID prefix is kept,
                    // so the file still maps to the same procedure ID. For example, ID "a1" with
                    // alternative name "copy" gives "a1_$_copy".
                    if(!string.IsNullOrEmpty(alternativeName))
                    {
                        // The "_$_" separator must match the split in
                        // FileProcedureSerializer.GetElements. A name that itself contains "_$_"
                        // would yield more parts there, and only the first two parts are read.
                        fileName = string.Format("{0}_$_{1}", instance.ID, alternativeName);
                    }
                    else
                    {
                        // The stored file name is taken from the current procedure name, so
                        // renaming a procedure and saving it gives a new file name.
                        fileName = string.Format("{0}_$_{1}", instance.ID, instance.Info.Name);

                    }
                    // set file name
                    fileSystemRepo.FileName = fileName;

                    // check for valid names 
                    if (!fileSystemRepo.IsValidFilename())
                        return new MethodResult() { ReturnCode = Common.ReturnCode.INVALID_FILE_PATH, ReturnMessage = "Invalid chars in file name" };

                    // The file name is checked only after it is assigned to the repository info,
                    // because IsValidFilename reads it from there.
                    break;

                // SQLite and any other provider save with the repository info unchanged.
                case ProviderTypes.SQLite:
                default:
                    break;
            }

            // save the procedure
            return RepositoryManager.Save(instance, repositoryInfo);
        }
        #endregion

        #endregion

        // delete
        // ==================================================
        #region Delete
        public MethodResult Delete(RepositoryInfo info)
        {
            // extract current repository info
            (repositoryInfo as FileSystemRepositoryInfo).Data = FileSystemRepositoryInfo.ApplicationData.Procedures;

            // delete the procedure
            return RepositoryManager.Delete<Procedure>(info);
        }

        #endregion

        // Export
        // ==================================================
        #region Export
        public MethodResult Export(Procedure instance)
        {
            // Export change vale od ApplicationResource
            // - ApplicationResource = Folder
            // - proposed Path = Procedure Name
            // - proposed FileName = ID_Procedure Name
            (repositoryInfo as FileSystemRepositoryInfo).Data = FileSystemRepositoryInfo.ApplicationData.Folder;
            (repositoryInfo as FileSystemRepositoryInfo).Path = instance.Info.Name;
            (repositoryInfo as FileSystemRepositoryInfo).FileName = string.Format("{0}_$_{1}", instance.ID, instance.Info.Name);
            // Export leaves Data set to Folder and Path and FileName set to export values on the
            // shared repository info. Save, Load, GetElements and Delete all reset Data before
            // they use it.
            return RepositoryManager.Export(instance, repositoryInfo);
        }

        #endregion
    }
}
