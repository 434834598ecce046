using System;
using System.Collections.Generic;
using System.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Graph;
using Mirora.R3D.Resource.OperativeProcedureObject;

namespace Mirora.R3D.Core.OperativeProcedure.Managers
{
    /// <summary>
    /// <para>
    /// Classe que representa um Gerenciador de Procedimentos Operativos
    /// </para>
    /// </summary>
    public sealed class ProcedureManager : BaseManager
    {
        #region Backing Fields


        /// <summary>
        /// Every node and edge of the current procedure, keyed by its ID; the procedure itself is
        /// not stored here and is matched by comparing against its ID instead.
        /// </summary>
        private Dictionary<Handle, GraphObject> handles;

        private Procedure currentProcedure;

        #endregion

        #region Public Members


        /// <summary>
        /// Obtem o procedimento atual
        /// </summary>
        public Procedure CurrentProcedure
        {
            get { return currentProcedure; }
        }

        #endregion

        #region Constructors


        /// <summary>
        /// Construtor padrão. Usado na criação da instancia padrão da classe <see cref="ProcedureManager"/>
        /// </summary>
        internal ProcedureManager()
        { }

        #endregion

        #region Operations


        /// <summary>
        /// Define o procedimento atual
        /// </summary>
        /// <param name="procedure">Procedimento a ser definido como atual</param>
        internal void SetCurrentProcedure(Procedure procedure)
        {
            this.currentProcedure = procedure;
            // The weight algorithm is set up before any edge is added, since add() uses it to give
            // each new relation its weight.
            this.currentProcedure.InitializeWeightAlgorithm();

            if (this.handles != null)
                this.handles.Clear();

            var collection = new List<GraphObject>();
            collection.AddRange(procedure.Nodes.Cast<GraphObject>());
            collection.AddRange(procedure.Edges.Cast<GraphObject>());
            // ToDictionary throws if two nodes or edges share an ID, so a procedure with duplicate
            // IDs cannot be made current.
            this.handles = collection.ToDictionary(i => i.ID);
        }

        /// <summary>
        /// Cria um procedimento
        /// </summary>
        /// <returns>Procedimento</returns>
        internal Procedure CreateProcedure()
        {
            // The handle table is left as it is, so entries from an earlier procedure stay
            // reachable by handle until SetCurrentProcedure or Initialize replaces them.
            this.currentProcedure = ProcedureLocator.CreateProcedure() as Procedure;
            return this.currentProcedure;
        }

        /// <summary>
        /// Inicializa o gerenciador, definindo o status como <see cref="ManagerState.Ok">Ok</see>.
        /// </summary>
        public override void Initialize()
        {
            // Must run before Create, Add or Remove, which dereference this table without a null
            // check.
            this.handles = new Dictionary<Handle, GraphObject>(100);
            this.Status = ManagerState.Ok;
        }

        /// <summary>
        /// Cria uma instancia de um elemento gráfico (nó, relação e estrutura) e retorna seu <see cref="Handle">manipulador</see>
        /// </summary>
        /// <param name="type">Tipo do elemento</param>
        /// <param name="specification">Especificação do elemento</param>
        /// <param name="order">Indica se o barramento de objetos dinâmicos esta ordenado. Critérios para <c>true</c> tem mais performance.</param>
        /// <param name="features">Características inicias</param>
        /// <returns>O manipulador do elemento gráfico</returns>
        public Handle Create(GraphElementType type, GraphElementSpecification specification, bool order = true, params object[] features)
        {
            var item = ProcedureLocator.Create(type, specification, order, features);
            // Registered before being attached to the procedure; a duplicate ID throws here,
            // before the graph is touched.
            this.handles.Add(item.ID, item);

            switch (type)
            {
                case GraphElementType.Node:
                    this.currentProcedure.AddVertex(item as GraphVertex);
                    break;
                case GraphElementType.Relation:
                    this.currentProcedure.AddEdge(item as GraphEdge);
                    break;
                case GraphElementType.Structure:
                    this.currentProcedure.AddGroup(item as GraphGroup);
                    break;
                // Undefined or unknown types are still registered by handle but are not attached
                // to the procedure graph.
                case GraphElementType.Undefined:
                default:
                    break;
            }            

            return item.ID;
        }

        /// <summary>
        /// Destroi uma instancia de um elemento gráfico
        /// </summary>
        /// <param name="handle">O <see cref="Handle">manipulador</see> do elemento</param>
        /// <returns></returns>
        public Boolean Destroy(Handle handle)
        {
            GraphObject item;
            if (!this.handles.TryGetValue(handle, out item))
                return false;
            this.Remove(handle);
            return true;
        }

        /// <summary>
        /// Adiciona um elemento a outro elemento
        /// </summary>
        /// <param name="handleRoot">O <see cref="Handle">manipulador</see> do elemento que receberá ao outro (elemnto raiz)</param>
        /// <param name="handleChild">O <see cref="Handle">manipulador</see> do elemento que sera adicionado (filho)</param>
        /// <param name="handleRelation">O <see cref="Handle">manipulador</see> da relação dos elementos</param>
        /// <returns>O <see cref="Handle">manipulador</see> da relação</returns>
        public Handle Add(Handle handleRoot, Handle handleChild, Handle handleRelation = null)
        {
            // With no relation given, a consecutive relation is created and registered first, so
            // it exists even if the root or child handle turns out to be unknown.
            if (handleRelation == null)
                handleRelation = Create(GraphElementType.Relation, GraphElementSpecification.RelationConsecutive);

            return add(handleRoot, handleChild, handleRelation);
        }

        /// <summary>
        /// The relation handle is returned whether or not the link succeeded, so callers cannot
        /// tell from the result alone whether any handle was missing.
        /// </summary>
        private Handle add(Handle handleRoot, Handle handleChild, Handle handleRelation)
        {
            GraphObject root;
            if (!this.handles.TryGetValue(handleRoot, out root))
                return handleRelation;

            GraphObject child;
            if (!this.handles.TryGetValue(handleChild, out child))
                return handleRelation;

            GraphObject relation;
            if (!this.handles.TryGetValue(handleRelation, out relation))
                return handleRelation;

            // Source and target are set before the weight is defined, because the weight may
            // depend on the edge's endpoints.
            relation["Source"] = root;
            relation["Target"] = child;

            // Define Peso
            this.currentProcedure.WeightAlgorithm?.DefineWeight(relation as GraphEdge);
            return handleRelation;
        }

        /// <summary>
        /// Remove um elemento do gerenciador
        /// </summary>
        /// <param name="handle">O <see cref="Handle">manipulador</see> do elemento</param>
        /// <returns>Os <see cref="Handle">manipuladores</see> dos elementos que também foram destruidos</returns>
        public IEnumerable<Handle> Remove(Handle handle)
        {
            IEnumerable<Handle> result = new List<Handle>();
            GraphObject item;
            if (this.handles.TryGetValue(handle, out item))
            {
                if (item is GraphEdge)
                {
                    // Se for um edge
                    var edge = item as GraphEdge;
                    // Handles returned for an edge removal are not removed from the table; only
                    // the edge's own handle is.
                    result = this.currentProcedure.RemoveEdge(edge);

                }
                else
                {
                    // É um node
                    result = this.currentProcedure.RemoveVertex(item as GraphVertex);
                    // Removing a node also drops every handle the procedure reports as removed
                    // with it, such as its edges, so they stop resolving.
                    foreach (var i in result)
                        this.handles.Remove(i);
                }
                this.handles.Remove(handle);
            }
            return result;
        }

        /// <summary>
        /// Obtem a propriedade dinâmica de um elemento
        /// </summary>
        /// <typeparam name="T">O tipo do retorno</typeparam>
        /// <param name="handle">O <see cref="Handle">manipulador</see> do procedimento atual</param>
        /// <param name="propertyName">O nome da propriedade</param>
        /// <returns>O valor da propriedade</returns>
        public T Get<T>(Handle handle, String propertyName)
        {
            GraphObject item;
            T result = default(T);
            // The procedure's own ID resolves to the procedure, which is not in the handle table.
            if (handle == this.currentProcedure.ID)
                item = currentProcedure;
            else
                this.handles.TryGetValue(handle, out item);

            if (item != null)
            {
                T value = item.GetValue<T>(propertyName);
                // An unknown handle, or a property whose value is null, yields default(T).
                if (value != null)
                    result = value;

            }
            return result;
        }


        /// <summary>
        /// Atualiza uma propriedade dinâmica de um elemento
        /// </summary>
        /// <param name="handle">O <see cref="Handle">manipulador</see> do procedimento atual</param>
        /// <param name="propertyName">O nome da propriedade</param>
        /// <param name="value">O valor da propriedade</param>
        /// <returns><see langword="true"/> se o elemento existe; <see langword="false"/> e o elemento não existir</returns>
        public Boolean Update(Handle handle, String propertyName, Object value)
        {
            // The result reports only whether the handle exists; the value may still be ignored
            // below.
            var result = this.currentProcedure.ID == handle || this.handles.ContainsKey(handle);

            // Only value types and strings are stored; other objects, including null, leave the
            // property unchanged while the method still returns true for a known handle.
            if (value is ValueType || value is String)
            {
                GraphObject item;
                if (handle == this.currentProcedure.ID)
                    item = currentProcedure;
                else
                    this.handles.TryGetValue(handle, out item);

                if (item != null)
                {
                    item[propertyName] = value;
                }
            }
            return result;
        }

        public bool IsValidHandle(string handle)
        {
            return false;
        }

        /// <summary>
        /// Obtem o elemento gráfico a partir do respectivo <see cref="Handle">manipulador</see>
        /// </summary>
        /// <param name="handle"><see cref="Handle">Manipulador</see> do elemento</param>
        /// <returns>O elemento</returns>
        public GraphObject GetObjectByHandle(Handle handle)
        {
            GraphObject item = null;

            if (handle == this.currentProcedure.ID)
            {
                return this.currentProcedure;
            }
            else
                this.handles.TryGetValue(handle, out item);

            return item;
        }

        /// <summary>
        /// Obtem os elementos gráficos que não possuem relacionamento no gráfico
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Handle> GetOrphans()
        {
            // Union also removes duplicate IDs between orphan nodes and orphan edges.
            return this.currentProcedure?.OrphanNodes.Select(o => o.ID)
                .Union(this.currentProcedure?.OrphanEdges.Select(e => e.ID)).ToList();
        }

        /// <summary>
        /// Obtem os nós na trilha do procedimento, baseado na especificação
        /// </summary>
        /// <param name="elementSpecification">Especificação dos nós</param>
        /// <returns>Os manipuladores dos nós</returns>
        public IEnumerable<Handle> GetNodes(GraphElementSpecification elementSpecification)
        {
            var result = new List<Handle>();
            switch (elementSpecification)
            {
                case GraphElementSpecification.NodeOperation:
                    // With no current procedure the null reaches AddRange, which throws
                    // ArgumentNullException.
                    result.AddRange(this.currentProcedure?.Operations.Select(o => o.ID).ToList());
                    break;
                case GraphElementSpecification.NodeStep:
                    result.AddRange(this.currentProcedure?.Nodes.OfType<Step>().Select(o => o.ID).ToList());
                    break;
                case GraphElementSpecification.NodeAction:
                    result.AddRange(this.currentProcedure?.Nodes.OfType<Action>().Select(o => o.ID).ToList());
                    break;
                case GraphElementSpecification.NodeRoot:
                    result.AddRange(this.currentProcedure?.Nodes.OfType<Root>().Select(o => o.ID).ToList());
                    break;
                // Any unlisted specification returns every node, the same as Undefined.
                default:
                case GraphElementSpecification.Undefined:
                    result.AddRange(this.currentProcedure?.Nodes.Select(o => o.ID).ToList());
                    break;
            }

            return result;
        }

        /// <summary>
        /// Obtem todos os nós na trilha do procedimento
        /// </summary>
        /// <returns>Os manipuladores dos nós</returns>
        public IEnumerable<Handle> GetNodes()
        {
            var result = new List<Handle>();

            result.AddRange(this.currentProcedure?.Nodes.Select(o => o.ID).ToList());
            return result;
        }

        /// <summary>
        /// Obtem as relações na trilha do procedimento, baseado na especificação
        /// </summary>
        /// <param name="elementSpecification">Especificação das relações</param>
        /// <returns>Os manipuladores das relações</returns>
        public IEnumerable<Handle> GetEdges(GraphElementSpecification elementSpecification)
        {
            var result = new List<Handle>();

            // Specifications that are not relation kinds fall through and give an empty list.
            switch (elementSpecification)
            {
                case GraphElementSpecification.RelationConsecutive:
                    result.AddRange(this.currentProcedure?.Edges.OfType<ConsecutiveRelation>().Select(r => r.ID));
                    break;
                case GraphElementSpecification.RelationContemporary:
                    result.AddRange(this.currentProcedure?.Edges.OfType<ContemporaryRelation>().Select(r => r.ID));
                    break;
                case GraphElementSpecification.RelationIndistinct:
                    result.AddRange(this.currentProcedure?.Edges.OfType<IndistinctRelation>().Select(r => r.ID));
                    break;
                case GraphElementSpecification.RelationRepeated:
                    result.AddRange(this.currentProcedure?.Edges.OfType<RepeatedRelation>().Select(r => r.ID));
                    break;
                case GraphElementSpecification.RelationConditional:
                    result.AddRange(this.currentProcedure?.Edges.OfType<ConditionalRelation>().Select(r => r.ID));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Obtem todos as relações na trilha do procedimento
        /// </summary>
        /// <returns>Os manipuladores das relações</returns>
        public IEnumerable<Handle> GetEdges()
        {
            var result = new List<Handle>();
            result.AddRange(this.currentProcedure?.Edges.Select(r => r.ID));

            return result;
        }

        /// <summary>
        /// Swaps the weights of two edges found by handle; if either handle is unknown the result
        /// carries only the two handles and no values.
        /// </summary>
        public SwapEdgeWeightResult SwapWeight(Handle edgeHandle1, Handle edgeHandle2)
        {
            var result = new SwapEdgeWeightResult { Source = edgeHandle1, Target = edgeHandle2 };

            GraphObject edge1, edge2;
            if (this.handles.TryGetValue(edgeHandle1, out edge1) && this.handles.TryGetValue(edgeHandle2, out edge2))
            {
                SwapWeight(edge1, edge2, ref result);
                return result;
            }

            return result;
        }
        /// <summary>
        /// Gives the edge the value newValue by swapping with the sibling edge, leaving the same
        /// source, that already has that weight; nothing changes if no sibling has exactly that
        /// value.
        /// </summary>
        public SwapEdgeWeightResult SwapWeight(Handle edgeHandle, double newValue)
        {
            var result = new SwapEdgeWeightResult { Source = edgeHandle };
            GraphObject edge;

            if (this.handles.TryGetValue(edgeHandle, out edge))
            {
                // Pega o edge de destino com o mesmo valor de peso
                var target = (edge as GraphEdge).Source.OutgoingEdges.FirstOrDefault(oe => oe.Weight == newValue);

                if (target != null)
                {
                    result.Target = target.ID;
                    SwapWeight(edge, target, ref result);
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Atualiza o ID do procedimento;
        /// </summary>
        internal void UpdateProcedureID()
        {
            var newID = Handle.Create();
            // Any node carrying the procedure's ID, such as its root, gets the new ID too, so
            // procedure and node stay equal; the handle table is not re-keyed.
            this.currentProcedure.Nodes.Where(n => n.ID == this.currentProcedure.ID).ToList().ForEach(n => n.ID = newID);
            this.currentProcedure.ID = newID;
        }

        /// <summary>
        /// OldValue is edge1's weight before the swap and NewValue is edge2's; e.g. weights 1.0 and
        /// 2.0 give OldValue 1.0, NewValue 2.0, and the edges end at 2.0 and 1.0.
        /// </summary>
        private void SwapWeight(GraphObject edge1, GraphObject edge2, ref SwapEdgeWeightResult result)
        {
            // The casts throw if either edge's Weight is missing or not a boxed double.
            result.OldValue = (Double)edge1["Weight"];
            result.NewValue = (Double)edge2["Weight"];
            var oldValue = (Double)edge1["Weight"];
            edge1["Weight"] = edge2["Weight"];
            edge2["Weight"] = oldValue;
        }
        #endregion
    }
}
