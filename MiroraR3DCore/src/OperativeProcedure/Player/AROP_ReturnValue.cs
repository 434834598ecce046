namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    /// <summary>
    /// Result of a call; ErrorCode and Message are meaningful when IsSuccess is false.
    /// </summary>
    public struct AROP_ReturnValue
    {
        public bool IsSuccess { get; set; }

        public int ErrorCode { get; set; }

        public string Message { get; set; }
    }
}
