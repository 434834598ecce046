/*
 * One descriptive layer asset: a reference type, a string value and an AR target, all publicly
 * settable.
 */
using Mirora.R3D.Common.Graph;
using Mirora.R3D.Resource.OperativeProcedureObject;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class DescriptiveLayerAssetValue
    {
        public ItemReferenceType ReferenceType { get; set; }

        public string Value { get; set; }

        public ARTarget ARTarget { get; set; }
    }
}
