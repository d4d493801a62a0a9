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

        [Theory]
        [InlineData("10.0.0.5", "https://10.0.0.5/")]
        [InlineData("::1", "https://[::1]/")]
        [InlineData("sda.example", "https://sda.example/")]
        [InlineData("https://10.0.0.5:49001", "https://10.0.0.5:49001/")]
        [InlineData("http://127.0.0.1:8080", "http://127.0.0.1:8080/")]
        public void BareAddressIsReachedOverHttps_UrlStaysAsItIs(string serverAddress, string expected)
        {
            Assert.Equal(expected, MinClientController.ServerUri(serverAddress).ToString());
        }
    }
}
