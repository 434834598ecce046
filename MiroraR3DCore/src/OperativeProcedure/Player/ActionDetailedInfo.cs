/*
 * Groups an action's descriptive layers, needed stuff and info under the inherited owner handle;
 * internal setters let only this assembly fill them.
 */
using Mirora.R3D.Common;
using System.Collections.Generic;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class ActionDetailedInfo : DetailedInfo
    {
        public IList<DescriptiveLayerAssetInfo> DescriptiveLayers { get; internal set; }

        public IList<StuffAssetInfo> NecessaryStuff { get; internal set; }

        public ActionInfo Info { get; internal set; }
    }
}
