/*
 * Paged audit history query with an optional filter and sort order, a culture, an offset and page
 * size, and a flag asking for an estimate of remaining records. The scalar settings are logged
 * directly, while the filter and order add their own entries as sub-items.
 */
using RALROVO.Core.Logging;
using Newtonsoft.Json;


namespace RALROVO.Audit.Shared
{
    public class GetAuditHistoryInput : ILogScopeItems
    {
        [JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
        public GetAuditHistoryInputFilter Filter { get; set; }
        [JsonProperty("order", NullValueHandling = NullValueHandling.Ignore)]
        public GetAuditHistoryInputOrder Order { get; set; }
        [JsonProperty("culture", NullValueHandling = NullValueHandling.Ignore)]
        public string Culture { get; set; }
        /// <summary>
        /// Offset and Count are always serialized, and both default to 0 when absent from incoming
        /// JSON.
        /// </summary>
        [JsonProperty("offset")]
        public int Offset { get; set; }
        [JsonProperty("count")]
        public int Count { get; set; }
        /// <summary>
        /// Always serialized; false when absent from incoming JSON.
        /// </summary>
        [JsonProperty("estimateRemainingCount")]
        public bool EstimateRemainingCount { get; set; }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("Offset", Offset, true, true);
            logItems.Add("Count", Count, true, true);
            logItems.Add("Culture", Culture, true, true);
            logItems.Add("EstimateRemainingCount", EstimateRemainingCount, true, true);
            // A null filter or order is passed through as is to AddSubItems.
            logItems.AddSubItems("Filter", Filter, level, false, false);
            logItems.AddSubItems("Order", Order, level, false, false);
        }
    }
}
