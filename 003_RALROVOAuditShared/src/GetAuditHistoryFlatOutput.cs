/*
 * One page of audit history as a single flat list. It also carries the offset for the next page
 * and an optional estimate of remaining records.
 */
using RALROVO.Core.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class GetAuditHistoryFlatOutput : ILogScopeItems
    {
        [JsonProperty("nextOffset", NullValueHandling = NullValueHandling.Ignore)]
        public int NextOffset;

        [JsonProperty("estimatedRemainingCount", NullValueHandling = NullValueHandling.Ignore)]
        public int? EstimatedRemainingCount;

        [JsonProperty("history")]
        public List<AuditRecord> History;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("NextOffset", NextOffset, false, false);
            logItems.Add("EstimatedRemainingCount", EstimatedRemainingCount, false, false);
            // A null history list logs as a total of zero, marked with the same flags as the
            // request's main counts.
            logItems.Add("TotalRecordCount", History?.Count ?? 0, true, true);
        }
    }
}
