using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Single order criterion of GetAuditHistory function (method).
    /// </summary>
    public class GetAuditHistoryInputOrderItem
    {
        /// <summary>
        /// Message key name.
        /// </summary>
        [JsonProperty("k", NullValueHandling = NullValueHandling.Ignore)]
        public string Key { get; set; }

        /// <summary>
        /// Descending (true) or ascending order.
        /// </summary>
        [JsonProperty("d", NullValueHandling = NullValueHandling.Ignore)]
        public bool Descending { get; set; }
    }
}
