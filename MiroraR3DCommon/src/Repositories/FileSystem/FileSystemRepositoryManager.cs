/*
 * Maps repository calls onto files on disk. Get, Save and Delete accept a RepositoryInfo, turn
 * away any that is not a FileSystemRepositoryInfo, and locate the file through its ComposePath and
 * ComposeFile, while the reading and writing of content goes through FileSerializer. Save and
 * Delete report failures as return codes and messages in a FileSystemRepositoryResult instead of
 * throwing. The static helpers copy directory trees and create or recreate directories, and no
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mirora.R3D.Common.Repositories.FileSystem
{
   /// <summary>
   /// This class acts as a 'manager' for relative repository info system.
   /// As in a database, in the most cases we need to 'get, save, remove' info;
   /// this class exposes these services.
   /// </summary>
    public class FileSystemRepositoryManager
    {
        public IEnumerable<RepositoryInfo> GetElements<T>()
        {
            IFileSerializer serializer;
            // The serializer for T is obtained through an out parameter, and the listing it
            // returns is passed straight back.
            FileSerializer.Get<T>(out serializer);

            return serializer.GetElements();
        }

        public T Get<T>(RepositoryInfo repositoryInfo) where T : class
        {
            // A RepositoryInfo of another provider type yields null, since T is constrained to a
            // class, rather than an exception.
            if (!(repositoryInfo is FileSystemRepositoryInfo fileSystemRepositoryInfo))
            {
                return default(T);
            }

            // The file path is ComposePath plus FileName, with FileExtension appended as text; for
            // Data Package, Path "A", FileName "test" and FileExtension ".d3r" it is
            // Bundles\A\test.d3r under the application base directory.
            return FileSerializer.Deserialize<T>(fileSystemRepositoryInfo.ComposeFile());
        }

        public FileSystemRepositoryResult Save<T>(T instance, RepositoryInfo info)
        {
            FileSystemRepositoryResult result = new FileSystemRepositoryResult();


            // Unlike Get, a wrong info type is reported through the result code instead of a null.
            if (!(info is FileSystemRepositoryInfo fileSystemRepositoryInfo))
            {
                result.ReturnCode = (int)FileSystemRepositoryErrorCode.INVALID_REPOSISTORY_INFO_FORMAT;
                return result;
            }

            try
            {
                string path = fileSystemRepositoryInfo.ComposePath();
                // This inner try keeps directory failures under FAILED_ON_CREATE_DIRECTORY;
                // without it they would reach the outer catch and be reported as
                // SERIALIZATION_FAILED.
                try
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch (Exception ex)
                {
                    result.ReturnCode = (int)FileSystemRepositoryErrorCode.FAILED_ON_CREATE_DIRECTORY;
                    result.ReturnMessage = ex.Message;
                    return result;
                }

                FileSerializer.Serialize(fileSystemRepositoryInfo.ComposeFile(), instance);

                // Nothing has changed the code, so it still holds the SUCCESS value set by the
                // result's constructor.
                return result;

            }
            catch (Exception ex)
            {
                result.ReturnCode = (int)FileSystemRepositoryErrorCode.SERIALIZATION_FAILED;
                result.ReturnMessage = ex.Message;
                return result;
            }


        }

        public FileSystemRepositoryResult Delete<T>(RepositoryInfo info)
        {
            FileSystemRepositoryResult result = new FileSystemRepositoryResult();

            if (!(info is FileSystemRepositoryInfo fileSystemRepositoryInfo))
            {
                result.ReturnCode = (int)FileSystemRepositoryErrorCode.INVALID_REPOSISTORY_INFO_FORMAT;
                return result;
            }

            try
            {
                // File.Delete does not throw when the file is absent, so deleting a missing file
                // also returns success.
                File.Delete(fileSystemRepositoryInfo.ComposeFile());
                return result;
            }
            catch (Exception ex)
            {
                result.ReturnCode = (int)FileSystemRepositoryErrorCode.DELETE_FAILED;
                result.ReturnMessage = ex.Message;
                return result;
            }
        }

        public FileSystemRepositoryResult Export<T>(T instance, RepositoryInfo info, string destinationFolder = "")
        {
            return FileSerializer.Export<T>(instance, info, destinationFolder);
        }

        /// <summary>
        /// Recreates every subdirectory before copying, so each File.Copy has its target folder;
        /// destination paths come from swapping the source prefix, e.g. C:\src\pkg\a\b.txt becomes
        /// D:\out\pkg\a\b.txt for sourceDirName C:\src, folderToCopy pkg and destDirName D:\out,
        /// and existing files are overwritten.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string folderToCopy, string destDirName, bool copySubDirs)
        {
            string sourcePath = Path.Combine(sourceDirName, folderToCopy);
            string destPath = Path.Combine(destDirName, folderToCopy);
            Directory.CreateDirectory(destPath);//create destination directory

            //create same folder structure in destination
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*",
                SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sourcePath, destPath));

            //copy all files to destination
            foreach (string sourceFilePath in Directory.GetFiles(sourcePath, "*.*",
                SearchOption.AllDirectories))
                File.Copy(sourceFilePath, sourceFilePath.Replace(sourcePath, destPath), true);
        }

        /// <summary>
        /// Copies the top-level files, overwriting existing ones, and then recurses into each
        /// subdirectory only when copySubDirs is true; a missing source throws
        /// DirectoryNotFoundException before anything is created.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// An existing directory is returned as is unless deleteIfExits is set; then it is deleted
        /// recursively, and a failed delete is ignored, so CreateDirectory may return the old
        /// directory with its contents.
        /// </summary>
        public static DirectoryInfo CreateDirectoryIfNotExist(string path, bool deleteIfExits = false)
        {
            if (Directory.Exists(path))
            {
                if (!deleteIfExits)
                {
                    return new DirectoryInfo(path);
                }
                else
                {
                    try
                    {
                        Directory.Delete(path, true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return Directory.CreateDirectory(path);

        }



    }
}
