using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Input for GetAuditHistory function (method).
    /// </summary>
    public class GetAuditHistoryInput : ILogScopeItems
    {
        /// <summary>
        /// Filter of the audit records.
        /// </summary>
        [JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
        public GetAuditHistoryInputFilter Filter { get; set; }

        /// <summary>
        /// Null meaning no specific order - optimized one is used, options how to sort the output audit records.
        /// </summary>
        [JsonProperty("order", NullValueHandling = NullValueHandling.Ignore)]
        public GetAuditHistoryInputOrder Order { get; set; }

        /// <summary>
        /// Culture in which ProjectHistories, History.Category, History.FormattingStr
        /// must be translated. If this parameter is missing a culture of a current SH2
        /// user executing the operation will be used.
        /// </summary>
        [JsonProperty("culture", NullValueHandling = NullValueHandling.Ignore)]
        public string Culture { get; set; }

        /// <summary>
        /// Offset count to use for getting result.<br/>
        /// </summary>
        [JsonProperty("offset")]
        public int Offset { get; set; }

        /// <summary>
        /// Requested count of audit records. Service can return less records. If this value is equal
        /// to zero service can return any number of records.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// False is better from performance point of view.<br/>
        /// If set to true, estimation of remaining count is returned, that is it says how many audit records are there - so offset could be set beyond doing so.<br/>
        /// It's get by getting number of all indexed documents (message) before the point gotten
        /// by the offset of the requested chunk and number of indexed documents after this point.
        /// </summary>
        [JsonProperty("estimateRemainingCount")]
        public bool EstimateRemainingCount { get; set; }

        /// <inheritdoc />
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Paging values are always logged; Filter and Order are only expanded as sub-items.
            logItems.Add("Offset", Offset, true, true);
            logItems.Add("Count", Count, true, true);
            logItems.Add("Culture", Culture, true, true);
            logItems.Add("EstimateRemainingCount", EstimateRemainingCount, true, true);

            logItems.AddSubItems("Filter", Filter, level, false, false);
            logItems.AddSubItems("Order", Order, level, false, false);
        }
    }
}
