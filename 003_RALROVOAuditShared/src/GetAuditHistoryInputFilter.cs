/*
 * Audit history filter in which each array lists accepted values for one record field. It also
 * holds an optional UTC time window and a list of detail conditions. The single-valued SourceType,
 * SourceId, Category and User properties are marked obsolete but are still deserialized and
 * logged.
 */
using RALROVO.Core.Logging;
using Newtonsoft.Json;
using System;

namespace RALROVO.Audit.Shared
{
    public class GetAuditHistoryInputFilter : ILogScopeItems
    {
        [Obsolete]
        [JsonProperty("st", NullValueHandling = NullValueHandling.Ignore)]
        public string SourceType { get; set; }
        [Obsolete]
        [JsonProperty("si", NullValueHandling = NullValueHandling.Ignore)]
        public string SourceId { get; set; }
        [Obsolete]
        [JsonProperty("c", NullValueHandling = NullValueHandling.Ignore)]
        public string Category { get; set; }
        [Obsolete]
        [JsonProperty("u", NullValueHandling = NullValueHandling.Ignore)]
        public string User { get; set; }

        /// <summary>
        /// Each array is left out of the JSON when null.
        /// </summary>
        [JsonProperty("sts", NullValueHandling = NullValueHandling.Ignore)]
        public string[] SourceTypes { get; set; }
        [JsonProperty("sis", NullValueHandling = NullValueHandling.Ignore)]
        public string[] SourceIds { get; set; }
        [JsonProperty("cs", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Categories { get; set; }
        [JsonProperty("do", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Domains { get; set; }
        [JsonProperty("us", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Users { get; set; }
        /// <summary>
        /// Unlike the other arrays, this one uses a long JSON key.
        /// </summary>
        [JsonProperty("projectIds", NullValueHandling = NullValueHandling.Ignore)]
        public Guid[] ProjectIds { get; set; }

        /// <summary>
        /// Both bounds are optional and omitted from JSON when null. Nothing here checks that they
        /// are UTC or that UtcFrom precedes UtcTo.
        /// </summary>
        [JsonProperty("utcFrom", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UtcFrom { get; set; }
        [JsonProperty("utcTo", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UtcTo { get; set; }

        [JsonProperty("detailsAll", NullValueHandling = NullValueHandling.Ignore)]
        public AuditDetailItemFilterDetails DetailsAll { get; set; }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Arrays are joined with commas for logging, and a null array logs as null rather than
            // empty. E.g. SourceTypes ["a","b"] logs as "a,b".
            logItems.Add("SourceTypes", SourceTypes == null ? null : string.Join(",", SourceTypes), false, true);
            logItems.Add("SourceIds", SourceIds == null ? null : string.Join(",", SourceIds), false, true);
            logItems.Add("Categories", Categories == null ? null : string.Join(",", Categories), false, true);
            logItems.Add("Users", Users == null ? null : string.Join(",", Users), false, true);
            logItems.Add("UtcFrom", UtcFrom, false, false);
            logItems.Add("UtcTo", UtcTo, false, false);
            logItems.Add("Domains", Domains == null ? null : string.Join(",", Domains), false, true);
            // Only the number of project ids is logged, null when the array is absent.
            logItems.Add("ProjectIds.Count", ProjectIds?.Length, false, false);
            // Each detail condition is logged through AuditDetailItemFilterDetails.
            logItems.AddSubItems("DetailsAll", DetailsAll, level, false, false);

            // The obsolete single values are logged after the current ones, under names suffixed
            // "(obsolete)".
            logItems.Add("SourceType(obsolete)", SourceType, false, false);
            logItems.Add("SourceId(obsolete)", SourceId, false, false);
            logItems.Add("Category(obsolete)", Category, false, false);
            logItems.Add("User(obsolete)", User, false, false);
        }
    }
}
