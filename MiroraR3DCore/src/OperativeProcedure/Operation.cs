using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mirora.R3D.Common.Graph;
using Mirora.R3D.Core.OperativeProcedure.Managers;

namespace Mirora.R3D.Core.OperativeProcedure
{
    /// <summary>
    /// Principal class of operation domain object.
    /// </summary>
    public class Operation : BaseNode
    {
        /// <summary>
        /// Serialización del nombre de la operación
        /// </summary>
        internal const string OPERATION_XML_ELEMENT_NAME = "operation";

        #region properties

        /// <summary>
        /// Set of steps for this operation
        /// </summary>
        public IEnumerable<Step> Steps
        {
            get
            {
                // FindDescendants is re-run on each enumeration, and only descendants that are Step
                // are yielded. Any other node type below the operation is skipped.
                return FindDescendants().OfType<Step>();
            }
        }

        public OperationInfo Info
        {
            get
            {
                return GetValue<OperationInfo>("Info");
            }
            set
            {
                SetValue<OperationInfo>("Info", value);
            }
        }

        #endregion

        public Operation()
        {
            this.Initialize();
        }

        public Operation(string givenId)
            : base(givenId)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initialize de graph
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Info is replaced after base.Initialize and is never left null, which Serialize and
            // Deserialize depend on.
            this.Info = new OperationInfo();
        }

        /// <summary>
        /// Check para las operaciones
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ErrorInfo> Check()
        {
            return null;
        }

        /// <summary>
        /// Returns a string that represents the current operation.
        /// </summary>
        /// <returns>A string that represents the current operation.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Operation");
            sb.AppendLine(base.ToString());

            // The sequence is enumerated twice, by Count and by foreach, so the descendants are
            // walked twice.
            IEnumerable<Step> steps = this.Steps;
            sb.AppendLine(string.Format("Steps ({0}):", steps.Count()));
            foreach (var s in steps)
            {
                sb.AppendLine(string.Format("\t{0}", s.ToString()));
            }

            sb.AppendLine("###########################################");

            return sb.ToString();
        }

        /// <summary>
        /// Serialize an operation for xml persistence.
        /// </summary>
        public override System.Xml.Linq.XElement Serialize()
        {
            var attributes = new List<XAttribute>();
            // node_type goes first, then the base attributes, then the Info attributes, all on one
            // element. If two of them share a name, the XElement constructor throws
            // InvalidOperationException.
            attributes.Add(new XAttribute(XName.Get("node_type"),
                GraphElementSpecification.NodeOperation));
            // Only the attributes of the base element are copied. Any child elements it held are
            // not carried over.
            attributes.AddRange(base.Serialize().Attributes());
            attributes.AddRange(this.Info.Serialize().Attributes());

            return new XElement(OPERATION_XML_ELEMENT_NAME, attributes.ToArray());
        }

        /// <summary>
        /// Deserialize an operation from xml persistence.
        /// </summary>
        public override void Deserialize(System.Xml.Linq.XElement element)
        {
            base.Deserialize(element);
            // Info reads from the same element, because Serialize flattened its attributes onto
            // it.
            this.Info.Deserialize(element);
        }
    }
}
