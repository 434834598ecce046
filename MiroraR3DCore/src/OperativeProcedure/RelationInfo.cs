/*
 * A GlobalInfo subtype for relations that adds no members of its own.
 */
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class RelationInfo : GlobalInfo
    {
        #region Constructors

        public RelationInfo(): base() { }

        #endregion Constructors
    }
}
