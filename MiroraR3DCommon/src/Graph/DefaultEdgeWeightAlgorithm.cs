using System.Linq;
using Mirora.R3D.Common;

namespace Mirora.R3D.Common.Graph
{
    /// <summary>
    /// Calculate a weight, that later is used to calculate the order between two obj Vertxies
    /// </summary>
    public class DefaultEdgeWeightAlgorithm : IEdgeWeightAlgorithm
    {
        /// <summary>
        /// Sets the weight of the edge to the number of outgoing edges of its source
        /// </summary>
        /// <param name="edge"></param>
        public void DefineWeight(GraphEdge edge)
        {
            // Weight is the source's current count of outgoing edges, so it depends on how many
            // edges the source had when this was called.
            edge.Weight = edge.Source.OutgoingEdgesCount;
        }

        public void Recalculate()
        {
        }

        /// <summary>
        /// Renumbers the vertex's outgoing edges 1, 2, 3... in ascending order of their current
        /// weight; for example weights 5, 2, 9 become 2, 1, 3.
        /// </summary>
        public void Recalculate(GraphVertex vertex)
        {
            var weight = 1.0;

            var edgesByWeight = vertex.OutgoingEdges.OrderBy(e => (e.Weight));

            foreach (var edge in edgesByWeight)
            {
                edge.Weight = weight++;
            }
        }
    }
}
