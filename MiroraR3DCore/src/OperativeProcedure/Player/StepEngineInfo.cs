/*
 * Wraps step info, setting its node type to the step node at construction.
 */
using Mirora.R3D.Common;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class StepEngineInfo : StructInfo<StepInfo>
    {
        public StepEngineInfo()
        {
            this.NodeType = GraphElementSpecification.NodeStep;
        }
    }
}
