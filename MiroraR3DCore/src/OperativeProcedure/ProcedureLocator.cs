using System.Collections.Generic;
using System.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Creates procedures and the node or relation class each GraphElementSpecification names:
    /// NodeOperation gives an Operation, RelationRepeated a RepeatedRelation, and so on.
    /// </summary>
    public static class ProcedureLocator
    {
        public static Graph CreateProcedure()
        {
            return new Procedure();
        }

        public static Graph CreateProcedure(string id)
        {
            return new Procedure(id);
        }

        /// <summary>
        /// Creates the element with a new ID. Features given as KeyValuePair&lt;string, object&gt;
        /// become its initial dynamic properties, e.g. ("Count", 3) on a repeated relation; other
        /// features, and order, change nothing here.
        /// </summary>
        public static GraphObject Create(GraphElementType type, GraphElementSpecification specification, bool order = true, params object[] features)
        {
            GraphObject item = Create(type, specification, Handle.Create().ID);

            if (features != null)
            {
                foreach (var feature in features.OfType<KeyValuePair<string, object>>())
                    item[feature.Key] = feature.Value;
            }

            return item;
        }

        /// <summary>
        /// Creates the element with the given ID, as a loaded file names it. A Structure is a plain
        /// group; an Undefined specification gives a plain node or a plain relation.
        /// </summary>
        public static GraphObject Create(GraphElementType type, GraphElementSpecification specification, string givenId)
        {
            if (type == GraphElementType.Structure)
            {
                Handle id;
                GraphGroup group = new GraphGroup();
                if (Handle.TryParse(givenId, out id))
                    group.ID = id;
                return group;
            }

            switch (specification)
            {
                case GraphElementSpecification.NodeOperation:
                    return new Operation(givenId);
                case GraphElementSpecification.NodeStep:
                    return new Step(givenId);
                case GraphElementSpecification.NodeAction:
                    return new Action(givenId);
                case GraphElementSpecification.NodeRoot:
                    return new Root(givenId);
                case GraphElementSpecification.RelationConsecutive:
                    return new ConsecutiveRelation(givenId);
                case GraphElementSpecification.RelationContemporary:
                    return new ContemporaryRelation(givenId);
                case GraphElementSpecification.RelationIndistinct:
                    return new IndistinctRelation(givenId);
                case GraphElementSpecification.RelationRepeated:
                    return new RepeatedRelation(givenId);
                case GraphElementSpecification.RelationConditional:
                    return new ConditionalRelation(givenId);
                case GraphElementSpecification.Undefined:
                default:
                    if (type == GraphElementType.Node)
                        return new BaseNode(givenId);
                    return new Relation(givenId);
            }
        }
    }
}
