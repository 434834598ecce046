namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Backed by short; default zero value is Node, not Undefined.
    /// </summary>
    public enum GraphElementType : short
    {
        Undefined = -1,
        Node = 0,
        Structure = 1,
        // The graph's own names for the node and relation kinds.
        Vertex = Node,
        Edge = Relation,
        Relation = 2
    }
}
