namespace Mirora.R3D.Common.Graph
{
    /// <summary>
    /// Represents the assignment of a vertex to a group
    /// </summary>
    public class GroupVertexElement
    {
        /// <summary>
        /// The handle of the Group's node
        /// </summary>
        public Handle GroupHandle { get; set; }

        /// <summary>
        /// The handle of the Vertex's node
        /// </summary>
        public Handle VertexHandle { get; set; }

        /// <summary>
        /// Initializes a new instance of the GroupVertexElement class.
        /// </summary>
        /// <param name="vertexHandle">The vertex handle.</param>
        /// <param name="groupHandle">The group handle.</param>
        public GroupVertexElement(Handle vertexHandle, Handle groupHandle)
        {
            // The parameter order is vertex then group, the reverse of the property order. Callers
            // must not swap the handles.
            VertexHandle = vertexHandle;
            GroupHandle = groupHandle;
        }
    }
}
