/*
 * Bundles the current operation, step and actions to play; the action list starts empty rather
 * than null, so callers can add to it directly.
 */
using System.Collections.Generic;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class StepToReproduce
    {
        public OperationEngineInfo CurrentOperation { get; internal set; }

        public StepEngineInfo CurrentStep { get; internal set; }

        public List<ActionEngineInfo> CurrentActions { get; internal set; }

        public StepToReproduce()
        {
            this.CurrentActions = new List<ActionEngineInfo>();
        }
    }
}
