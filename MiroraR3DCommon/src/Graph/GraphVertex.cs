/*
 * Gives a graph vertex its edges, neighbours and group membership without storing any of them.
 * Each query filters the owner's Edges by comparing Source or Target ID with this vertex's ID and
 * sorts by OrderIndex. Every access therefore rescans all of the owner's edges and reflects their
 * current state. Groups come from the owner's NodeToGroups lookup by ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mirora.R3D.Common.Graph
{
    public abstract class GraphVertex : GraphObject
    {
        #region Properties

        public const string NODE_TYPE = "node_type";

        public IEnumerable<GraphEdge> AllEdges
        {
            // Union yields the incoming edges first, then each outgoing edge not already yielded.
            // A self-loop therefore counts once, so this count can be less than incoming plus
            // outgoing.
            get { return IncomingEdges.Union(OutgoingEdges); }
        }

        public IEnumerable<GraphEdge> IncomingEdges
        {
            get
            {
                // Edges with a null Target are skipped. Matching is by ID, so any vertex object
                // with the same ID matches.
                return Owner.Edges.
                    Where<GraphEdge>(n => n.Target != null && n.Target.ID == this.ID).
                    OrderBy(e => e.OrderIndex);
            }
        }

        public IEnumerable<GraphEdge> OutgoingEdges
        {
            get
            {
                return Owner.Edges.
                    Where(n => n.Source != null && n.Source.ID == this.ID).
                    OrderBy(e => e.OrderIndex);
            }
        }

        public int OutgoingEdgesCount
        {
            get
            {
                // Count enumerates the whole filtered scan again on every call.
                return OutgoingEdges.Count();
            }
        }

        public bool HasParentGroup
        {
            get { return ParentGroups.Count() > 0; }
        }

        public IEnumerable<GraphGroup> ParentGroups
        {
            get 
            {
                // When the owner has no map, an empty list is returned, so HasParentGroup is
                // false.
                if (Owner.NodeToGroups != null)
                    return Owner.NodeToGroups[this.ID];
                else
                    return new List<GraphGroup>();
            }
        }
        #endregion

        #region Constructors
        public GraphVertex() : base()
        {
        }

        public GraphVertex(string givenId) : base(givenId)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Finds immediate ancestors.
        /// </summary>
        public IEnumerable<GraphVertex> FindAncestors()
        {
            // Incoming edges are checked only for a non-null Target, so an edge with a null Source
            // yields a null entry here. Results keep the OrderIndex order.
            return IncomingEdges.Select(oe => oe.Source);
        }
        /// <summary>
        /// Finds immediate ancestors matching a given predicate.
        /// </summary>
        /// <param name="predicate">The predicate function.</param>
        public IEnumerable<GraphVertex> FindAncestors(System.Predicate<GraphVertex> predicate)
        {
            // The predicate runs lazily on each ancestor, including any null entry.
            return FindAncestors().Where(a => predicate(a));
        }
        /// <summary>
        /// Finds immediate descendats.
        /// </summary>
        public IEnumerable<GraphVertex> FindDescendants()
        {
            // Outgoing edges are checked only for a non-null Source, so a null Target yields a
            // null entry here.
            return OutgoingEdges.Select(oe => oe.Target);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Each of the three counts below triggers its own full scan of the owner's edges.
            builder.AppendLine(base.ToString());
            builder.AppendLine(string.Format("AllEdges: {0}", this.AllEdges.Count()));
            builder.AppendLine(string.Format("IncomingEdges: {0}", this.IncomingEdges.Count()));
            builder.AppendLine(string.Format("OutgoingEdges: {0}", this.OutgoingEdges.Count()));
            return builder.ToString();
            
        }

        #endregion
    }
}
