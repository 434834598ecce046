/*
 * Result of a file-system repository call that starts out holding the success code.
 */
namespace Mirora.R3D.Common.Repositories.FileSystem
{
    public class FileSystemRepositoryResult : MethodResult
    {
        public FileSystemRepositoryResult()
        {
            ReturnCode = (int)FileSystemRepositoryErrorCode.SUCCESS;
        }
    }
}
