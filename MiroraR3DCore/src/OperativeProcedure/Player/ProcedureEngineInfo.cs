/*
 * Wraps procedure info, setting its node type to the root node at construction.
 */
using Mirora.R3D.Common;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class ProcedureEngineInfo : StructInfo<OperativeProcedureInfo>
    {
        public ProcedureEngineInfo()
        {
            this.NodeType = GraphElementSpecification.NodeRoot;
        }
    }
}
