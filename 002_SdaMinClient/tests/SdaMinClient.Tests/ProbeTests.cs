/*
 * Checks the probe text the client sends, with fields joined by '&' as name=value, and how an
 * answer is read. Server fields are matched by name in any order and letter case, and unknown
 * fields are ignored. An answer without them is invalid and leaves its fields null.
 */
using Xunit;

namespace SdaMinClient.Tests
{
    public class ProbeTests
    {
        [Fact]
        public void ProbeIsFormEncoded()
        {
            var probe = new SmartDeviceServiceProbe { ClientHost = "pc1", Request = "SDAProbe" };

            Assert.Equal("ClientHost=pc1&Request=SDAProbe", probe.ToFormEncoded());
        }

        [Fact]
        public void AnswerIsReadField_ByField_InAnyOrderAndCase()
        {
            var answer = new SmartDeviceServiceProbeResponse("servertype=SDA&ServerPort=49001&SERVERHOST=10.0.0.5&Other=x");

            Assert.True(answer.IsValid);
            Assert.Equal("10.0.0.5", answer.ServerHost);
            Assert.Equal("49001", answer.ServerPort);
            Assert.Equal("SDA", answer.ServerType);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("ServerHost=&ServerPort")]
        [InlineData("ClientHost=pc1&Request=SDAProbe")]
        public void AnswerWithoutServerFieldsIsInvalid(string text)
        {
            var answer = new SmartDeviceServiceProbeResponse(text);

            Assert.False(answer.IsValid);
            Assert.Null(answer.ServerHost);
        }
    }
}
