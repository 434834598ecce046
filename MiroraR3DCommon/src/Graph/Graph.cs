namespace Mirora.R3D.Common.Graph
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Nodes, edges and groups are kept in dictionaries keyed by Handle. Group membership lives
    /// only as rows in groupNodes, and both lookups are rebuilt from those rows.
    /// </summary>
    public abstract class Graph: GraphObject
    {
        private Dictionary<Handle, GraphVertex> nodes;
        private Dictionary<Handle, GraphEdge> edges;
        private Dictionary<Handle, GraphGroup> groups;

        // Grupos de nodos de cada grupo en forma tabular
        private List<GroupVertexElement> groupNodes;

        //
        // Summary:
        //     Gets or sets a dictionary whose keys are the groups and
        //     whose values are the nodes on each group.
        //
        //
        // Summary:
        //     Gets or sets a dictionary whose keys are the nodes and
        //     whose values are the groups to which the node belongs.
        //
        private ILookup<Handle, GraphVertex> groupToNodes;
        private ILookup<Handle, GraphGroup> nodeToGroups;

        public Graph() : base()
        {
            Initialize();
        }

        public Graph(string givenId) : base(givenId)
        {
            Initialize();
        }

        /// <summary>
        /// Runs from both constructors. Calling it again discards every node, edge, group and
        /// membership row.
        /// </summary>
        public override void Initialize()
        {
            this.nodes = new Dictionary<Handle, GraphVertex>();
            this.edges = new Dictionary<Handle, GraphEdge>();
            this.groups = new Dictionary<Handle, GraphGroup>();
            this.groupNodes = new List<GroupVertexElement>();
            this.groupToNodes = null;
            this.nodeToGroups = null;
        }

        #region Edges

        public IEnumerable<GraphEdge> Edges => this.edges.Values;

        /// <summary>
        /// Gets the orphan edges.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<GraphEdge> OrphanEdges => this.edges.Values.Where(e => e.Source == null || e.Target == null);

		protected abstract GraphEdge GetAvailableEdge(params object[] features);

		public void AddEdge(GraphEdge edge)
		{
			edge.Owner = this;
			// A duplicate ID makes Dictionary.Add throw, and by then Owner has already been set to
			// this graph.
			this.edges.Add(edge.ID, edge);
		}

		/// <summary>
		/// Adds the edge.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		public GraphEdge AddEdge(GraphVertex source, GraphVertex target, params object[] features)
		{
			// Weight defaults to 0.0 when none is given.
			return AddEdge(source, target, 0.0, features);
		}

		/// <summary>
		/// Adds the edge.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		public GraphEdge AddEdge(GraphVertex source, GraphVertex target, double weight, params object[] features)
		{
			// The subclass supplies the edge instance, and its ID must not already be in this
			// graph. The features passed in are not forwarded.
			var edge = this.GetAvailableEdge();
			edge.Source = source;
			edge.Target = target;
			edge.Weight = weight;
			this.AddEdge(edge);
			return edge;
		}

		public IEnumerable<Handle> RemoveEdge(GraphEdge edge)
		{
			bool removed = this.edges.Remove(edge.ID);
			// Recalculation runs only if the edge was actually stored, has a source and a weight
			// algorithm is set. Removing an unknown edge changes nothing.
			if (removed && edge.Source != null && this.WeightAlgorithm != null)	
				this.WeightAlgorithm.Recalculate(edge.Source);
			return new List<Handle>();
		}

		public bool RemoveEdge(GraphVertex from, GraphVertex to)
		{
			return false;
		}

		#endregion

		#region Nodes

		public IEnumerable<GraphVertex> Nodes => this.nodes.Values;

        /// <summary>
        /// Gets the orphan nodes.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<GraphVertex> OrphanNodes => this.nodes.Values.Where(n => n.AllEdges.Count() == 0); 

        public void AddVertex(GraphVertex vertex)
        {
            vertex.Owner = this;
            this.nodes.Add(vertex.ID, vertex);
        }

        public IEnumerable<Handle> RemoveVertex(GraphVertex vertex)
        {
            var removedEdges = new List<Handle>();

            // Si tiene arcos relacionados
            if (vertex.AllEdges.Count() > 0)
            {
                // The edges are copied first so the loop does not enumerate AllEdges while they
                // are being removed. Each removed edge may trigger a weight recalculation on its
                // source.
                var edgesToRemove = vertex.AllEdges.ToList();
                foreach (var edge in edgesToRemove)
                {
                    this.RemoveEdge(edge);
                    removedEdges.Add(edge.ID);
                }
            }

            // Eliminar por ultimo el vertice
            this.nodes.Remove(vertex.ID);
            if (this.groupNodes.RemoveAll(e => e.VertexHandle == vertex.ID) > 0)
                UpdateGroupsStructures();
            return removedEdges;
        }
        #endregion

        #region Graph Algorithms

        /// <summary>
        /// Depths the first traversal.
        /// </summary>
        /// <param name="start">The starting node.</param>
        /// <returns></returns>
        // https://stackoverflow.com/questions/12687674/how-to-implement-depth-first-search-for-non-binary-tree
        public IEnumerable<GraphVertex> DepthFirstTraversal(GraphVertex start)
        {
            // Lista de Nodos visitados
            // Un conjunto Hash son usados para visitar cada nodo una unica vez
            // https://en.wikipedia.org/wiki/Hash_table
            // Un conjunto Hash es una coleccion que contiene items unicos (es una relacion)
            // Los nodos visitados son guardados para evitar loops co
            // mo se verá a continuación
            HashSet<GraphVertex> visited = new HashSet<GraphVertex>();

            // Una pila es usada para evitar una llamada recursiva de funciones
            Stack<GraphVertex> stack = new Stack<GraphVertex>();

            stack.Push(start);

            // This is an iterator: nothing runs until the result is enumerated, and it reads the
            // graph as it stands at each step.
            while (stack.Count != 0)
            {
                GraphVertex current = stack.Pop();

                // Si current no ha sido visitado ya, un intento de agregarlo al conjunto Hash
                // dara como retorno el valor true
                if (visited.Add(current))
                {
                    // Imprimir el nodo, ya que ha sido visitado
                    yield return current;

                    // Los vecinos son nodos descendiente con los cuales current esta enlazado por medio de una arista
                    // no deben ser expuestos para siempre
                    IEnumerable<GraphVertex> unexposedNeighbors = current.FindDescendants().Where(n => !visited.Contains(n));

                    // Ingresando a la pila los nodos que requieren inspeccion
                    foreach (var node in unexposedNeighbors.Reverse())
                    {
                        // Pushed in reverse so the first descendant is popped first. For
                        // descendants B, C, D the pushes are D, C, B, so B is visited next. A node
                        // can be pushed more than once, but visited.Add lets it be yielded only
                        // once.
                        stack.Push(node);
                    }
                }
            }
        }
        #endregion

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine(base.ToString());
            strBuilder.AppendLine(String.Format("Nodes: {0}", this.Nodes.Count()));
            strBuilder.AppendLine(String.Format("OrphanNodes: {0}", this.OrphanNodes.Count()));
            strBuilder.AppendLine(String.Format("Edges: {0}", this.Edges.Count()));
            return strBuilder.ToString();
        }

		#region Group Management

		public IEnumerable<GraphGroup> AllGroups => this.groups.Values;

		public IEnumerable<GraphGroup> FirstLevelGroups { get; }

		/// <summary>
		/// Null until group membership first changes through AddToGroup or RemoveFromGroup. Both
		/// lookups are rebuilt in full on every change.
		/// </summary>
		internal ILookup<Handle, GraphVertex> GroupToNodes => this.groupToNodes;

		internal ILookup<Handle, GraphGroup> NodeToGroups => this.nodeToGroups;

		public void AddToGroup(GraphVertex node, GraphGroup group)
        {
            if (this.nodes.ContainsKey(node.ID) && this.groups.ContainsKey(group.ID))
            {
                // A node or group that is not in this graph is ignored without error. An existing
                // pair is also ignored, so each pair is stored at most once.
                if (this.groupNodes.Any(e => e.GroupHandle == group.ID && e.VertexHandle == node.ID))
                    return;

                this.groupNodes.Add(new GroupVertexElement(node.ID, group.ID));
                UpdateGroupsStructures();
            }
        }

        public bool RemoveFromGroup(GraphVertex node, GraphGroup group)
        {
            bool result = false;

            if (this.nodes.ContainsKey(node.ID) && this.groups.ContainsKey(group.ID))
            {
                var element = this.groupNodes.FirstOrDefault(e => (e.GroupHandle == group.ID && e.VertexHandle == node.ID));
                if (element != null)
                {
                    result = this.groupNodes.Remove(element);
                    UpdateGroupsStructures();
                }
            }

            return result;
        }

        public void AddGroup(GraphGroup group)
        {
            group.Owner = this;
            this.groups.Add(group.ID, group);
        }

        public void RemoveGroup(GraphGroup group)
        {
            this.groups.Remove(group.ID);
            if (this.groupNodes.RemoveAll(e => e.GroupHandle == group.ID) > 0)
                UpdateGroupsStructures();
        }

        private void UpdateGroupsStructures()
        {
            // Every row must name a node and a group still present in the dictionaries, or the
            // indexer throws KeyNotFoundException.
            this.groupToNodes = this.groupNodes.ToLookup(i => i.GroupHandle, v => this.nodes[v.VertexHandle]);
            this.nodeToGroups = this.groupNodes.ToLookup(i => i.VertexHandle, v => this.groups[v.GroupHandle]);
        }

        #endregion

        #region Strategies

        /// <summary>
        /// Null until a subclass sets it. While it is null, RemoveEdge skips recalculation.
        /// </summary>
        public IEdgeWeightAlgorithm WeightAlgorithm { get; protected set; }

        public virtual void InitializeWeightAlgorithm() { }

        #endregion
    }
}
