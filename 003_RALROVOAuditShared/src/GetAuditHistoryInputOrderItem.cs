/*
 * One sort key: the field name under "k" and the direction under "d", ascending when false or
 * absent.
 */
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    public class GetAuditHistoryInputOrderItem
    {
        [JsonProperty("k", NullValueHandling = NullValueHandling.Ignore)]
        public string Key { get; set; }
        [JsonProperty("d", NullValueHandling = NullValueHandling.Ignore)]
        public bool Descending { get; set; }
    }
}
