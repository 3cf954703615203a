using RALROVO.StatServer.Shared;
using Xunit;

namespace RALROVO.Tests.Core
{
    public class StatServerTests
    {
        // A statistics URI without a port sends to the documented default port 6000.
        [Fact]
        public void UriWithoutPort_TakesTheDefaultPort()
        {
            Assert.Equal(6000, new StatisticsServiceSettings { Uri = "udp://127.0.0.1?Enabled=true" }.Port);
        }
    }
}
