namespace Mirora.R3D.Common.Graph
{
    /// <summary>
    /// This interface is the base contract for order in nodes algorithms. 
    /// 
    /// In between others this ordering information will be usefull when reconstructing gestures.
    /// </summary>
    public interface IEdgeWeightAlgorithm
    {
        /// <summary>
        /// Sets the weight of a single edge.
        /// </summary>
        void DefineWeight(GraphEdge edge);
        void Recalculate();
        /// <summary>
        /// Restricts recalculation to the given vertex.
        /// </summary>
        void Recalculate(GraphVertex vertex);
    }
}
