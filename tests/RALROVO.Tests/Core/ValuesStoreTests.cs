/*
 * Checks that when one key in a ValuesStore switches from a plain rate to an average-value rate,
 * another key is still rated. The recount is asynchronous, so the test polls GetInfo every 250 ms
 * until key b reads "10" or 20 seconds pass. The using block disposes the store at the end.
 */
using System;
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
                // The recount runs once a second on its own task; under load it may start late.
                var deadline = DateTime.UtcNow.AddSeconds(20);
                string rated;
                do
                {
                    Thread.Sleep(250);
                    rated = store.GetInfo().MonitoredValues.First(v => v.Id == "b").Value;
                }
                while (rated != "10" && DateTime.UtcNow < deadline);
                Assert.Equal("10", rated);
            }
        }
    }
}
