/*
 * A MethodResult subtype that OperativeProcedureManager returns with ReturnCode -1 when a handle
 * does not resolve to a procedure.
 */
using Mirora.R3D.Common;


namespace Mirora.R3D.Core.OperativeProcedure
{
    public class OperativeProcedureResult : MethodResult
    {
        #region Constructors

        public OperativeProcedureResult()
            : base()
        { }
        #endregion Constructors
    }
}
