using System;

namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// The three sets of inventory elements an action uses: the objects it acts on, the objects
    /// they go to and the objects it is done with. Bit flags, so a query can ask for several; All
    /// holds the three.
    /// </summary>
    [Flags]
    public enum ActionObjectType : short
    {
        Object = 1,
        ObjectTo = 2,
        ObjectWith = 4,
        All = Object | ObjectTo | ObjectWith
    }
}
