using System.Linq;
using System.Threading;
using RALROVO.Core.ServerMonitor.Core;
using Xunit;

namespace RALROVO.Tests.Core
{
    public class ValuesStoreTests
    {
        [Fact]
        public void A_key_changing_its_rate_kind_leaves_the_other_keys_rated()
        {
            using (var store = new ValuesStore("Server", 100))
            {
                store.CalculateAverageValueRateMinute("b", 10);
                store.CalculateRateMinute("a", 1);
                store.CalculateAverageValueRateMinute("a", 4);
                Thread.Sleep(2500);
                var values = store.GetInfo().MonitoredValues.ToDictionary(v => v.Id, v => v.Value);
                Assert.Equal("10", values["b"]);
            }
        }
    }
}
