/*
 * Defines ErrorInfo, a value type that describes a problem on one graph node by its ID, element
 * kind, numeric code and message. Also defines the consistency manager, whose Check methods return
 * sequences of ErrorInfo.
 */
using System.Collections.Generic;
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure.Managers
{
    /// <summary>
    /// Because ErrorInfo is a struct, copies are independent; a default value has null strings, a
    /// zero Code and the default NodeType.
    /// </summary>
    public struct ErrorInfo
    {
        #region Properties

        public string NodeId { get; set; }
        public GraphElementSpecification NodeType { get; set; }
        /// <summary>
        /// Code is a short, so error codes must fit in -32768 to 32767.
        /// </summary>
        public short Code { get; set; }
        public string Message { get; set; }

        #endregion Properties
    }

    public class ProcedureConsistencyManager : BaseManager
    {
        #region Methods

        #region Initialize

        public override void Initialize()
        {
            
        }

        #endregion Initialize

        #region Check

        public IEnumerable<ErrorInfo> Check(GraphElementSpecification nodeType)
        {
            return null;
        }

        public IEnumerable<ErrorInfo> Check(string handle)
        {
            return null;
        }

        public bool CheckChildrenOrder(string handle)
        {
            return false;
        }

        #endregion Check

        public IEnumerable<string> GetOrphanNodes()
        {
            return null;
        }
        #endregion Methods
    }
}
