/*
 * Holds error code constants as shorts, with UNKNOWN set to -1.
 */
namespace Mirora.R3D.Core.OperativeProcedure.Managers
{
    public static class ErrorInfoCode
    {
        public const short UNKNOWN = -1;
    }
}
