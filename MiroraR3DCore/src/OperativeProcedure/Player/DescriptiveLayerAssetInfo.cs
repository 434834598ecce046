/*
 * Pairs a descriptive layer type with its asset values; only this assembly can assign the list.
 */
using System.Collections.Generic;
using Mirora.R3D.Resource.OperativeProcedureObject;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class DescriptiveLayerAssetInfo
    {
        public DescriptiveLayerType Type { get; set; }

        public IList<DescriptiveLayerAssetValue> Assets { get; internal set; }
    }
}
