/*
 * Defines the file-system repository's result codes and the serializer contract. The serializer
 * reads and writes objects through stream readers and writers, exports an instance described by a
 * RepositoryInfo to a folder (an empty string by default), and lists stored elements as
 * RepositoryInfo values.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mirora.R3D.Common.Repositories.FileSystem
{
    /// <summary>
    /// Codes step by ten, from 0 up to INVALID_CHARS = 70. Only SUCCESS carries a Description
    /// attribute.
    /// </summary>
    public enum FileSystemRepositoryErrorCode
    {
        [System.ComponentModel.Description("Success")]
        SUCCESS = 0,
        INVALID_REPOSISTORY_INFO_FORMAT = 10,
        FAILED_ON_CREATE_DIRECTORY = 20,
        SERIALIZATION_FAILED = 30,
        DELETE_FAILED = 40,
        EXPORT_AS_PACKAGE_FAILED = 50,
        EXPORT_TYPE_UNKNOWN = 60,
        INVALID_CHARS = 70
    }

    /// <summary>
    /// Pulic interface for a file serializer
    /// </summary>
    public interface IFileSerializer
    {
        object Deserialize(StreamReader reader);
        void Serialize(object instance, StreamWriter writer);
        FileSystemRepositoryResult Export(object instance, RepositoryInfo info, string destinationFolder = "");
        IEnumerable<RepositoryInfo> GetElements();
        /// <summary>
        /// The filter is a parameterless Func that returns a RepositoryInfo; it does not take an
        /// element as input.
        /// </summary>
        IEnumerable<RepositoryInfo> GetElements(Func<RepositoryInfo> filterFunction);
    }
}
