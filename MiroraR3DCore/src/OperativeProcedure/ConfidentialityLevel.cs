/*
 * Confidentiality levels stored as short values, with Unknown below Private.
 */
namespace Mirora.R3D.Core.OperativeProcedure
{
    public enum ConfidentialityLevel : short
    {
        Unknown = -1,
        Private = 0,
        Internal = 1,
        Public = 2
    }
}
