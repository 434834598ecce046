/*
 * Groups stuff items under one action object type; both members can be set only inside this
 * assembly.
 */
using System.Collections.Generic;
using Mirora.R3D.Common;
using Mirora.R3D.Core.Inventory;
using Mirora.R3D.Resource.OperativeProcedureObject;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class StuffAssetInfo
    {
        public ActionObjectType Type { get; internal set; }

        public IList<StuffItem> Stuff { get; internal set; }
    }
}
