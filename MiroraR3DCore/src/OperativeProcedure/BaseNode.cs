/*
 * A graph vertex that records which kinds of graph element may follow it. The list is kept in the
 * vertex's named value store and is filled through AddPossibleDestination.
 */
using System.Collections.Generic;
using System.Linq;
using Mirora.R3D.Common.Graph;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class BaseNode : GraphVertex
    {
        public IEnumerable<GraphElementSpecification> PossibleDestinations { get { return this.GetValue<IEnumerable<GraphElementSpecification>>("PossibleDestinations"); } private set { this.SetValue("PossibleDestinations", value); } }

        public BaseNode() : base()
        {
        }

        public BaseNode(string givenId)
            : base(givenId)
        {
        }

        public override void Initialize()
        {
            // Must run before AddPossibleDestination, which casts the stored value to a List in
            // order to append to it.
            PossibleDestinations = new List<GraphElementSpecification>();
        }

        public void AddPossibleDestination(GraphElementSpecification possibleDestination)
        {
            // Rejects Undefined and any value ordered after NodeRoot in the enum. Values already
            // in the list are skipped below, so each kind appears at most once.
            if (possibleDestination == GraphElementSpecification.Undefined || possibleDestination > GraphElementSpecification.NodeRoot)
                return;

            if(!PossibleDestinations.Contains(possibleDestination))
                (PossibleDestinations as List<GraphElementSpecification>).Add(possibleDestination);
        }
    }
}
