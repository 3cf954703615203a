using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Output for GetAuditHistory function (method).
    /// </summary>
    public class GetAuditHistoryOutput : ILogScopeItems
    {
        /// <summary>
        /// Offset that can be used to get next records by invoking GetAuditHistory function with the offset field set by this value.
        /// </summary>
        [JsonProperty("nextOffset", NullValueHandling = NullValueHandling.Ignore)]
        public int NextOffset;


        /// <summary>
        /// When estimation is requested and computed successfully, number of remaining records that match the filter.<br/>
        /// Otherwise null.
        /// </summary>
        [JsonProperty("estimatedRemainingCount", NullValueHandling = NullValueHandling.Ignore)]
        public Nullable<int> EstimatedRemainingCount;


        /// <summary>
        /// List of groups where project equality and single group list ordering by these group fields is guaranteed.<br/>
        /// Means that for example the first ProjectHistories item contains records of single or with null project sorted by history criteria (timestamp ascending),
        /// next subsequent project histories can contain records of null projects (If any) or some other projects histories.
        /// ProjectHistories[0].History[0] must be first in timeline order (also across all ProjectHistories) and
        /// also ProjectHistories[0].History[0] timestamp must be less than ProjectHistories[1].History[0].
        /// And all histories durain the iteration maust be sorted in timeline. Only single history in ProjectHistories item can contain null project id.
        /// </summary>
        [JsonProperty("projectHistories")]
        public List<GetAuditHistoryOutputProject> ProjectHistories;
        
        /// <inheritdoc />
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("NextOffset", NextOffset, false, false);
            logItems.Add("EstimatedRemainingCount", EstimatedRemainingCount, false, false);
            // The group count is null when ProjectHistories is missing.
            logItems.Add("ProjectGroupsCount", ProjectHistories?.Count, true, true);
            // Null groups and null histories count as zero, and a missing list gives a total of 0
            // rather than null.
            logItems.Add("TotalRecordCount", ProjectHistories?.Sum(o => o?.History?.Count ?? 0) ?? 0, true, true);
        }
    }
}
