/*
 * One page of audit history grouped by project, where each group pairs an optional project id with
 * its records. It also carries the next offset and an optional estimate of remaining records.
 */
using RALROVO.Core.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Audit.Shared
{
    public class GetAuditHistoryOutput : ILogScopeItems
    {
        [JsonProperty("nextOffset", NullValueHandling = NullValueHandling.Ignore)]
        public int NextOffset;

        [JsonProperty("estimatedRemainingCount", NullValueHandling = NullValueHandling.Ignore)]
        public int? EstimatedRemainingCount;

        [JsonProperty("projectHistories")]
        public List<GetAuditHistoryOutputProject> ProjectHistories;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("NextOffset", NextOffset, false, false);
            logItems.Add("EstimatedRemainingCount", EstimatedRemainingCount, false, false);
            // ProjectGroupsCount logs null when the group list is absent.
            logItems.Add("ProjectGroupsCount", ProjectHistories?.Count, true, true);
            // Sums record counts across groups, counting null groups or null histories as zero.
            // E.g. groups with 3 records, a null history and 2 records give 5.
            logItems.Add("TotalRecordCount", ProjectHistories?.Sum(o => o?.History?.Count ?? 0) ?? 0, true, true);
        }
    }
    public class GetAuditHistoryOutputProject
    {
        /// <summary>
        /// Omitted from JSON when null, i.e. for records with no project.
        /// </summary>
        [JsonProperty("projectId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProjectId;

        [JsonProperty("history")]
        public List<AuditRecord> History;
    }
}
