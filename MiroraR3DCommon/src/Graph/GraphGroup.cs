using System.Collections.Generic;

namespace Mirora.R3D.Common.Graph
{
    /// <summary>
    /// Graph considered as a group of verticies and edges with a containership type
    /// </summary>
    public class GraphGroup : GraphObject
    {
        /// <summary>
        /// Represents a child as a graph verticies group
        /// </summary>
        public IEnumerable<GraphVertex> ChildNodes
        {
            get
            {
                // Assumes Owner is set; an unowned group throws here, and so does a group ID
                // absent from GroupToNodes.
                if (this.Owner.GroupToNodes != null)
                    return this.Owner.GroupToNodes[this.ID];
                else
                    return new List<GraphVertex>();
            }
        }

        /// <summary>
        /// Represents a child as a graph groups group
        /// </summary>
        public IEnumerable<GraphGroup> ChildGroups { get; }

        /// <summary>
        /// A collection of edges in a graph group
        /// </summary>
        public IEnumerable<GraphEdge> ContainmentLinks { get; }

        /// <summary>
        /// Gets or sets the label element of a graph
        /// </summary>
        public string Label { get; set; }

        public bool IsEmpty { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphGroup"/> class.
        /// </summary>
        public GraphGroup() { }

        /// <summary>
        /// Empty, so ClearAllProperties has no effect on groups.
        /// </summary>
        public override void Initialize()
        {
        }
    }

    public class IndistinctGroup : GraphGroup
    {
        public IndistinctGroup() : base()
        {
        }
    }

    public class TogetherGroup : GraphGroup
    {
        public TogetherGroup() : base()
        {
        }
    }

    public class ConditionalGroup : GraphGroup
    {
        public ConditionalGroup() : base()
        {
        }
    }


}
