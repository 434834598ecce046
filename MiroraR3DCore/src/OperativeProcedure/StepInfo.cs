/*
 * A GlobalInfo subtype for steps that adds no members of its own.
 */
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class StepInfo : GlobalInfo
    {
        #region Constructors

        public StepInfo(): base() { }

        #endregion Constructors
    }
}
