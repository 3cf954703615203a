/*
 * Holds one context entry's key, value and key flag, filled by configuration binding.
 */
using Microsoft.Extensions.Configuration;

namespace RALROVO.StatServer.Shared.Configuration
{
    public class MonitoringContext
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool IsKey { get; set; }
    }
}
