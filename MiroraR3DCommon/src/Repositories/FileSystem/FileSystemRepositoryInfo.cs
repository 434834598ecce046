using System;
using System.IO;

namespace Mirora.R3D.Common.Repositories.FileSystem
{
    /// <example>
    /// Here is an example of how the <c>FileSystemRepositoryInfo</c> class might be used.
    /// <code>
    ///FileSystemRepositoryLazyInfo lazy_info = new FileSystemRepositoryLazyInfo(
    ///  () => {
    ///    FileSystemRepositoryInfo res = new FileSystemRepositoryInfo();
    ///    res.Path = @"DirectoryOne\DirectoryTwo";
    ///    res.FileName = "test";
    ///    res.FileExtension = ".d3r";
    ///    return res;
    ///  }
    ///);
    /// </code>
    ///</example>
    public class FileSystemRepositoryInfo : RepositoryInfo
    {
        /// <summary>
        /// Selects the base folder ComposePath returns; only Resources, Package and Folder also
        /// combine the instance Path, and Unknown falls to the application base directory.
        /// </summary>
        public enum ApplicationData
        {
            Unknown,
            Procedures,
            Resources,
            EnrichedData,
            Package,
            ItemsByPath,
            Folder
        }

        #region Members and Props

        /// <summary>
        /// Set once by the static constructor to the application base directory, so ItemsByPath
        /// resolves under the executable's folder.
        /// </summary>
        private static string _applicationPath = "";

        //Proceduri native
        public static string ProceduresPath
        {
            get
            {
                return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Procedures");
            }
        }

        //Proceduri importate
        public static string PackagedProceduresPath
        {
            get
            {
                return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bundles");
            }
        }

        /// <summary>
        /// Gets the items by path.
        /// </summary>
        /// <value>
        /// The items by path.
        /// </value>
        public static string ItemsByPath
        {
            get
            {
                return System.IO.Path.Combine(_applicationPath, "ItemsByPath");
            }
        }

        /// <summary>
        /// Always empty, so a Resources path is just the instance Path, resolved against the
        /// process's current directory when relative.
        /// </summary>
        public static string ResourcesPath
        {
            get
            {
                return "";
            }
        }

        //Domain Data Enriched
        public static string EnrichedDataPath { get; set; } = "";

        public string Path { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public FileSystemRepositoryInfo.ApplicationData Data { get; set; }
        #endregion

        static FileSystemRepositoryInfo()
        {
            _applicationPath = AppDomain.CurrentDomain.BaseDirectory;
        }
        /// <summary>
        /// Defaults to Unknown, which composes into the application base directory.
        /// </summary>
        public FileSystemRepositoryInfo() : this(ApplicationData.Unknown)
        {
        }

        public FileSystemRepositoryInfo(FileSystemRepositoryInfo.ApplicationData data)
        {
            ProviderType = ProviderTypes.FileSystem;
            Data = data;
            // Starts empty so Path.Combine never receives null for Resources or Package.
            Path = "";
        }

        /// <summary>
        /// Procedures, EnrichedData and ItemsByPath ignore the instance Path; only Resources,
        /// Package and Folder append it.
        /// </summary>
        public string ComposePath()
        {
            switch (Data)
            {
                case ApplicationData.Procedures:
                    return ProceduresPath;

                case ApplicationData.Resources:
                    return System.IO.Path.Combine(ResourcesPath, Path);

                case ApplicationData.EnrichedData:
                    return EnrichedDataPath;

                case ApplicationData.Package:
                case ApplicationData.Folder:
                    return System.IO.Path.Combine(PackagedProceduresPath, Path);

                case ApplicationData.ItemsByPath:
                    return ItemsByPath;

                default:
                    return AppDomain.CurrentDomain.BaseDirectory;

            }
        }

        /// <summary>
        /// The extension is appended as given, so it must carry its own dot: FileName "test" with
        /// ".d3r" in folder X gives X\test.d3r.
        /// </summary>
        public string ComposeFile()
        {
            return String.Format("{0}{1}", System.IO.Path.Combine(this.ComposePath(), this.FileName), this.FileExtension);
        }

        /// <summary>
        /// Checks only FileName; Path and FileExtension are not validated.
        /// </summary>
        public bool IsValidFilename()
        {
            return !String.IsNullOrEmpty(FileName) && (FileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0);
        }

        /// <summary>
        /// Same composition as ComposeFile, but with an explicit base folder instead of the
        /// ApplicationData mapping.
        /// </summary>
        public static string ComposeDestinationFile(string baseFolder, string path, string filename, string ext)
        {
            return String.Format("{0}{1}", System.IO.Path.Combine(ComposeDestinationPath(baseFolder, path), filename), ext);
        }

        public static string ComposeDestinationPath(string baseFolder, string path)
        {
            return System.IO.Path.Combine(baseFolder, path);
        }
    }
}
