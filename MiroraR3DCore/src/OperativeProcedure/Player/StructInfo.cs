/*
 * Holds an element handle and its node specification, which only subclasses set; the generic form
 * adds typed GlobalInfo data.
 */
using Mirora.R3D.Common;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class StructInfo
    {
        public Handle ID { get; internal set; }

        public GraphElementSpecification NodeType { get; protected set; }
    }

    public class StructInfo<T> : StructInfo where T : GlobalInfo
    {
        public T Info { get; internal set; }
    }
}
