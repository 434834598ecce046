/*
 * Unit checks of the common library, each building its objects directly. They cover condition and
 * operand text round trips, handle parsing, GlobalInfo XML and text output, clearing a
 * DynamicObject, error-code descriptions, XML deserialization of a plain class, and graph group
 * membership and edge loading. The two culture-sensitive checks here and the core procedure checks
 * swap CurrentCulture and restore it in finally.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Graph;
using Mirora.R3D.Common.Serialization;
using Xunit;

namespace Mirora.R3D.Common.Tests
{
    public class ConditionTests
    {
        [Fact]
        public void ConditionTextRoundTrips()
        {
            // The text is left operand, operator, right operand and a wait flag, separated by
            // spaces. D_Temperature gives a data-provider operand keyed Temperature, M_40 gives
            // value 40, W_True sets WaitUntil, and ToFunction rebuilds the same text.
            Assert.True(Condition.TryParse("D_Temperature >= M_40 W_True", out Condition condition));
            Assert.Equal(ValuesSourceType.DataProvider, condition.LeftOperand.Type);
            Assert.Equal("Temperature", condition.LeftOperand.Key);
            Assert.Equal(">=", condition.Operator.Symbol);
            Assert.Equal("40", condition.RightOperand.Value);
            Assert.True(condition.WaitUntil);
            Assert.Equal("D_Temperature >= M_40 W_True", condition.ToFunction());
        }

        /// <summary>
        /// A missing right operand, and a wait flag that is not a boolean, each make TryParse
        /// return false.
        /// </summary>
        [Theory]
        [InlineData("M_5 ==")]
        [InlineData("M_5 == M_6 W_maybe")]
        public void MalformedConditionIsRejected(string text)
        {
            Assert.False(Condition.TryParse(text, out _));
        }

        [Fact]
        public void UnknownOperandKeepsItsSpacesThroughUnderscores()
        {
            // Underscores after the prefix become spaces in Description and turn back into
            // underscores in ToFunction: U_Door_A gives "Door A" and back.
            Assert.True(Operand.TryParse("U_Door_A", out Operand operand));
            Assert.Equal("Door A", operand.Description);
            Assert.Equal("U_Door_A", operand.ToFunction());
        }
    }

    public class StructureTests
    {
        [Fact]
        public void HandleReadsBackFromItsText()
        {
            var handle = Handle.Create();
            // The handle's text parses back into an equal handle; a non-GUID string fails and
            // leaves the out value null rather than a stale handle.
            Assert.True(Handle.TryParse(handle.ToString(), out Handle parsed));
            Assert.True(handle == parsed);
            Assert.False(Handle.TryParse("not a guid", out parsed));
            Assert.Null(parsed);
        }

        [Fact]
        public void GlobalInfoReadsBackFromItsElement()
        {
            // Typed as IStructure so Serialize goes through the interface; reparsing the element
            // from its text means only what survives serialization is compared.
            IStructure info = new GlobalInfo { Code = "C1", Name = "Pump", DeviceSerialNumber = "SN9", Description = "d", ShortDescription = "s", PreConditions = "D_T > M_1" };
            var copy = new GlobalInfo();
            copy.Deserialize(XElement.Parse(info.Serialize().ToString()));
            Assert.Equal("C1|Pump|SN9|d|s|D_T > M_1", string.Join("|", copy.Code, copy.Name, copy.DeviceSerialNumber, copy.Description, copy.ShortDescription, copy.PreConditions));
        }

        [Fact]
        public void GlobalInfoTextKeepsBraces()
        {
            // The braces of the name appear literally, and the Name line ends in CRLF.
            Assert.StartsWith("Name: Valve {A}\r\n", new GlobalInfo { Name = "Valve {A}" }.ToString());
        }

        class Bag : DynamicObject { }

        [Fact]
        public void ClearAllPropertiesGoesPastANullValue()
        {
            // The null value sits between two set values; clearing must go on past it, so c, an
            // int, ends up 0.
            var bag = new Bag { ["a"] = 1, ["b"] = null, ["c"] = 5 };
            bag.ClearAllProperties();
            Assert.Equal(0, bag["c"]);
        }

        [Fact]
        public void ErrorCodeDescriptionComesFromTheTable()
        {
            Assert.Equal("Session is closed", ErrorCode.SESSION_CLOSED.ToDescriptionString());
            // A code with no table entry gives an empty string instead of throwing.
            Assert.Equal(string.Empty, ((ErrorCode)12345).ToDescriptionString());
        }

        public class Settings
        {
            /// <summary>
            /// Public fields, read from child elements of the same names in the XML text.
            /// </summary>
            public string Name;
            public int Period;
        }

        [Fact]
        public void XmlSerializerReadsXmlText()
        {
            var settings = XmlSerializer<Settings>.Deserialize("<Settings><Name>rc</Name><Period>20</Period></Settings>");
            Assert.Equal("rc", settings.Name);
            Assert.Equal(20, settings.Period);
        }
    }

    public class GraphTests
    {
        class Vertex : GraphVertex { public override void Initialize() { } }
        class Edge : GraphEdge { public override void Initialize() { } }
        /// <summary>
        /// The graph asks this override for new edges; here every request returns a plain Edge.
        /// </summary>
        class TestGraph : Graph.Graph { protected override GraphEdge GetAvailableEdge(params object[] features) => new Edge(); }

        [Fact]
        public void RemovedVertexOrGroupLeavesNoMembership()
        {
            var graph = new TestGraph();
            Vertex v1 = new Vertex(), v2 = new Vertex();
            GraphGroup g1 = new GraphGroup(), g2 = new GraphGroup();
            graph.AddVertex(v1); graph.AddVertex(v2); graph.AddGroup(g1); graph.AddGroup(g2);
            graph.AddToGroup(v1, g1);
            graph.AddToGroup(v2, g2);
            graph.RemoveVertex(v1);
            graph.AddToGroup(v2, g1);
            graph.RemoveGroup(g2);
            Assert.Same(g1, v2.ParentGroups.Single());
            Assert.Same(v2, g1.ChildNodes.Single());
        }

        [Fact]
        public void EdgeWeightLoadsUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as the decimal separator, while the attribute holds "2.5";
            // reading 2.5 back shows the weight is parsed independently of the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var edge = new Edge();
                edge.Deserialize(new XElement(GraphEdge.GRAPH_EDGE_XML_ELEMENT_NAME, new XAttribute("order", -1), new XAttribute(GraphEdge.GRAPH_EDGE_WEIGHT, 2.5)));
                Assert.Equal(2.5, edge.Weight);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }
}
