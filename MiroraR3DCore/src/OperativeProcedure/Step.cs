/*
 * Step is a graph node that keeps a StepInfo in its value store and exposes the Action nodes found
 * among its descendants. Both constructors run Initialize, so Info exists before Serialize or
 * Deserialize touches it. Serialize flattens node_type, the base node's attributes and Info's
 * attributes onto one "step" element, and Deserialize reads that same element back through base
 * and Info.
 */
using Mirora.R3D.Core.OperativeProcedure.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class Step : BaseNode
    {
        internal const string STEP_XML_ELEMENT_NAME = "step";

        public IEnumerable<Action> Actions
        {
            // The query is deferred, so each enumeration walks the descendants again; ToString
            // walks them twice, once for Count and once for the loop.
            get { return from node in FindDescendants() where node is Action select node as Action; }
        }

        public StepInfo Info
        {
            get { return GetValue<StepInfo>("Info"); }
            set { SetValue("Info", value); }
        }

        public Step()
        {
            Initialize();
        }

        public Step(string givenId) : base(givenId)
        {
            Initialize();
        }

        public override void Initialize()
        {
            base.Initialize();
            // Deserialize calls into Info, so it must already be set here.
            Info = new StepInfo();
        }

        public IEnumerable<ErrorInfo> Check() { return null; }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();

            output.AppendLine("Step");
            output.AppendLine(base.ToString());

            IEnumerable<Action> actions = Actions;
            output.AppendLine(string.Format("Actions ({0}):", actions.Count()));
            foreach (Action a in actions) output.AppendLine(string.Format("\t{0}", a.ToString()));

            output.AppendLine("|||||||||||||||||||||||||||||||||||||||||");

            return output.ToString();
        }

        public override XElement Serialize()
        {
            List<XAttribute> attributes = new List<XAttribute>();
            attributes.Add(new XAttribute(XName.Get("node_type"), GraphElementSpecification.NodeStep));
            // Only attributes are copied from the base element; any child elements it holds are
            // dropped.
            attributes.AddRange(base.Serialize().Attributes());
            attributes.AddRange(Info.Serialize().Attributes());

            // XElement throws if two attributes share a name, so base and Info must not emit the
            // same attribute.
            return new XElement(XName.Get(STEP_XML_ELEMENT_NAME), attributes.ToArray());
        }

        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);
            Info.Deserialize(element);
        }
    }
}
