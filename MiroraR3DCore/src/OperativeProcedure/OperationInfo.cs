using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Info record for an operation; it adds nothing beyond GlobalInfo.
    /// </summary>
    public class OperationInfo : GlobalInfo
    {
        #region Constructors

        public OperationInfo(): base() { }

        #endregion Constructors
    }
}
