using System.Xml.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Serialization;
using Xunit;

namespace Mirora.R3D.Common.Tests
{
    public class ConditionTests
    {
        [Fact]
        public void ConditionTextRoundTrips()
        {
            Assert.True(Condition.TryParse("D_Temperature >= M_40 W_True", out Condition condition));
            Assert.Equal(ValuesSourceType.DataProvider, condition.LeftOperand.Type);
            Assert.Equal("Temperature", condition.LeftOperand.Key);
            Assert.Equal(">=", condition.Operator.Symbol);
            Assert.Equal("40", condition.RightOperand.Value);
            Assert.True(condition.WaitUntil);
            Assert.Equal("D_Temperature >= M_40 W_True", condition.ToFunction());
        }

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
            Assert.True(Handle.TryParse(handle.ToString(), out Handle parsed));
            Assert.True(handle == parsed);
            Assert.False(Handle.TryParse("not a guid", out parsed));
            Assert.Null(parsed);
        }

        [Fact]
        public void GlobalInfoReadsBackFromItsElement()
        {
            IStructure info = new GlobalInfo { Code = "C1", Name = "Pump", DeviceSerialNumber = "SN9", Description = "d", ShortDescription = "s", PreConditions = "D_T > M_1" };
            var copy = new GlobalInfo();
            copy.Deserialize(XElement.Parse(info.Serialize().ToString()));
            Assert.Equal("C1|Pump|SN9|d|s|D_T > M_1", string.Join("|", copy.Code, copy.Name, copy.DeviceSerialNumber, copy.Description, copy.ShortDescription, copy.PreConditions));
        }

        [Fact]
        public void ErrorCodeDescriptionComesFromTheTable()
        {
            Assert.Equal("Session is closed", ErrorCode.SESSION_CLOSED.ToDescriptionString());
            Assert.Equal(string.Empty, ((ErrorCode)12345).ToDescriptionString());
        }

        public class Settings
        {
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
}
