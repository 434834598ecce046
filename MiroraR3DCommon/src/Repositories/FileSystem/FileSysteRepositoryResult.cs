namespace Mirora.R3D.Common.Repositories.FileSystem
{
    /// <summary>
    /// Starts as success; callers only change ReturnCode when something fails.
    /// </summary>
    public class FileSysteRepositoryResult : MethodResult
    {
        public FileSysteRepositoryResult()
        {
            ReturnCode = 0; //SUCCESS
        }
    }
}
