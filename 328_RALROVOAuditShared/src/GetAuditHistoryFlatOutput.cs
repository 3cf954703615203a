using System;
using System.Collections.Generic;
using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Output for GetFlatAuditHistory function (method).
    /// </summary>
    public class GetAuditHistoryFlatOutput : ILogScopeItems
    {
        /// <summary>
        /// Offset that can be used to get next records by invoking GetFlatAuditHistory function with the offset field set by this value.
        /// </summary>
        [JsonProperty("nextOffset", NullValueHandling = NullValueHandling.Ignore)]
        public int NextOffset;


        /// <summary>
        /// If the EstimateRemainingCount input value is set this field is set to number of remaining records. If value is null the count could not
        /// be estimated (for example because of reached max offset or page files of the index are being used).
        /// </summary>
        [JsonProperty("estimatedRemainingCount", NullValueHandling = NullValueHandling.Ignore)]
        public Nullable<int> EstimatedRemainingCount;


        /// <summary>
        /// Audit records of the filtered history.
        /// </summary>
        [JsonProperty("history")]
        public List<AuditRecord> History;

        /// <inheritdoc />
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("NextOffset", NextOffset, false, false);
            logItems.Add("EstimatedRemainingCount", EstimatedRemainingCount, false, false);
            // A missing history is logged as 0 records.
            logItems.Add("TotalRecordCount", History?.Count ?? 0, true, true);
        }
    }
}
