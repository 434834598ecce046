/*
 * Flags for how an item is referenced; Value means no bit set.
 */
using System;

namespace Mirora.R3D.Core.OperativeProcedure
{
    [Flags]
    public enum ItemReferenceType : short
    {
        Value = 0,
        Path = 1,
        Id = 2,
        All = -1
    }
}
