namespace Mirora.R3D.Common
{
    /// <summary>
    /// Return codes of the repository operations, assigned to <see cref="MethodResult.ReturnCode"/>.
    /// </summary>
    public static class ReturnCode
    {
        public const int INVALID_FILE_PATH = (int)ErrorCode.INVALID_PATH;
        public const int CANNOT_DO_OPERATION = (int)ErrorCode.EXCEPTION;
        public const int INVALID_FORMAT = (int)ErrorCode.INVALID_TYPE;
    }
}
