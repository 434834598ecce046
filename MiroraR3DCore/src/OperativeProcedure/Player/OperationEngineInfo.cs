/*
 * Wraps operation info and, on construction, tags its node type as an operation node.
 */
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class OperationEngineInfo : StructInfo<OperationInfo>
    {
        public OperationEngineInfo()
        {
            this.NodeType = GraphElementSpecification.NodeOperation;
        }
    }
}
