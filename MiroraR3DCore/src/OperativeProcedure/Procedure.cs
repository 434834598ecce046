using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mirora.R3D.Common.Graph;
using Mirora.R3D.Core.Inventory;
using Mirora.R3D.Core.OperativeProcedure.Managers;

namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Principal class of operative procedure domain object.
    /// Is a Mirora.R3D.Common.Graph.Graph type.
    /// </summary>
    public class Procedure : Graph
    {
        /// <summary>
        /// Serialización del nombre del procedimiento.
        /// </summary>
        public const string PROCEDURE_XML_ELEMENT_NAME = "procedure";

        #region properties

        /// <summary>
        /// Operation Set.
        /// Los nodos de este grafo son del tipo Operation. NO ESTÁ TIPADA LA RELACIÓN
        /// ya que utilizar además de una relación propia 
        /// para establecer tipado crearia el grafo desde constructores internos de Graph
        /// </summary>
        public IEnumerable<Operation> Operations
        {
            get
            {
                // Only nodes that are Operation are yielded. Other node types in the graph are
                // ignored, and the filter re-runs on each enumeration.
                return this.Nodes.OfType<Operation>();
            }
        }

        /// <summary>
        /// Warehouse of Procedure
        /// </summary>
        public Warehouse Warehouse
        {
            get
            {
                return GetValue<Warehouse>("Warehouse");
            }
            // The setter is private, so only Initialize replaces the warehouse. It is never null
            // after construction.
            private set
            {
                SetValue<Warehouse>("Warehouse", value);
            }
        }

        public OperativeProcedureInfo Info
        {
            get
            {
                return GetValue<OperativeProcedureInfo>("Info");
            }
            set
            {
                SetValue<OperativeProcedureInfo>("Info", value);
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the Procedure class.
        /// </summary>
        public Procedure()
        {
            this.Initialize();
        }

        public Procedure(string givenId)
            : base(givenId)
        {
            this.Initialize();
        }
        #endregion 

        #region methods
        
        /// <summary>
        /// Initialize the algorithm to weight an edge.
        /// </summary>
        public override void InitializeWeightAlgorithm()
        {
            WeightAlgorithm = new DefaultEdgeWeightAlgorithm();
        }

        /// <summary>
        /// Get graph edge.
        /// </summary>
        protected override GraphEdge GetAvailableEdge(params object[] features)
        {

            // Only features[0] is used, and it must be a GraphElementSpecification or the cast
            // throws InvalidCastException. A null or empty array falls back to Undefined, and
            // extra entries are ignored.
            GraphElementSpecification edgeSpecification =
                (features != null && features.Count() > 0) ? (GraphElementSpecification)features[0] :
                GraphElementSpecification.Undefined;

            // With "as", a created element that is not a GraphEdge comes back as null rather than
            // throwing.
            return ProcedureLocator.Create(GraphElementType.Edge, edgeSpecification, true) as GraphEdge;
        }

        /// <summary>
        /// Check para los procedure
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ErrorInfo> Check()
        {
            return null;
        }

        /// <summary>
        /// Returns a string that represents the current procedure.
        /// </summary>
        /// <returns>A string that represents the current procedure.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Procedure");
            sb.AppendLine(base.ToString());

            var ops = this.Operations;
            // The Operations query is run twice, once for Count and once for the loop.
            sb.AppendLine(string.Format("Operations ({0}):", ops.Count()));
            foreach (var op in ops)
            {
                sb.AppendLine(string.Format("\t{0}", op.ToString()));
            }

            sb.AppendLine("-----------------------------------------");

            return sb.ToString();
        }

        /// <summary>
        /// Initialize a new instance of a Procedure
        /// </summary>
        public override void Initialize()
        {
            // base.Initialize runs first, then Info and Warehouse are recreated. Serialize and
            // Deserialize dereference both without null checks.
            base.Initialize();
            this.Info = new OperativeProcedureInfo();
            this.Warehouse = new Warehouse();
        }

        /// <summary>
        /// Serializes the corresponding instance of the entity in an XML format.
        /// </summary>
        /// <returns> The XML-formated serialized data.</returns>
        public override System.Xml.Linq.XElement Serialize()
        {
            var attributes = new List<XAttribute>();
            // Base and Info attributes are merged onto one element. A repeated attribute name
            // makes the XElement constructor throw InvalidOperationException.
            attributes.AddRange(base.Serialize().Attributes());
            attributes.AddRange(this.Info.Serialize().Attributes());

            var result = new XElement(PROCEDURE_XML_ELEMENT_NAME,
                    attributes.ToArray());

            // The warehouse is the only child element written. Base content survives only as
            // attributes.
            result.Add(Warehouse.Serialize());
            return result;
        }

        /// <summary>
        /// Deserializes the specified XML.
        /// </summary>
        /// <param name="element">The XML.</param>
        public override void Deserialize(System.Xml.Linq.XElement element)
        {
            base.Deserialize(element);
            this.Info.Deserialize(element);
            // The warehouse is given the whole procedure element, whose child is the one Serialize
            // appended.
            this.Warehouse.Deserialize(element);
        }
        #endregion
    }
}
