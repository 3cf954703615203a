using System;
using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Serialized version of message filter is sent by Indexer plugin. Message matches only if all inner filters are met.
    /// IMPORTANT: All string are restored when null.
    /// </summary>
    public class GetAuditHistoryInputFilter : ILogScopeItems
    {
        #region Obsolete

        /// <summary>
        /// Obsolete - single filter.
        /// </summary>
        [Obsolete]
        [JsonProperty("st", NullValueHandling = NullValueHandling.Ignore)]
        public string SourceType
        {
            // The getter always returns null, so the old single-value field is never written out,
            // while reading it still fills the plural array.
            get { return null; }
            // Setting this replaces any SourceTypes already read, so the result depends on which
            // JSON property comes last.
            set { SourceTypes = new[] { value }; }
        }

        /// <summary>
        /// Obsolete - single filter.
        /// </summary>
        [Obsolete]
        [JsonProperty("si", NullValueHandling = NullValueHandling.Ignore)]
        public string SourceId
        {
            get { return null; }
            set { SourceIds = new[] { value }; }
        }


        /// <summary>
        /// Obsolete - single filter.
        /// </summary>
        [Obsolete]
        [JsonProperty("c", NullValueHandling = NullValueHandling.Ignore)]
        public string Category
        {
            get { return null; }
            set { Categories = new[] { value }; }
        }

        /// <summary>
        /// Obsolete - single filter.
        /// </summary>
        [Obsolete]
        [JsonProperty("u", NullValueHandling = NullValueHandling.Ignore)]
        public string User
        {
            get { return null; }
            set { Users = new[] { value }; }
        }

        #endregion




        /// <summary>
        /// Source types to filter by OR.
        /// </summary>
        [JsonProperty("sts", NullValueHandling = NullValueHandling.Ignore)]
        public string[] SourceTypes { get; set; }

        /// <summary>
        /// Source ids to filter by OR.
        /// </summary>
        [JsonProperty("sis", NullValueHandling = NullValueHandling.Ignore)]
        public string[] SourceIds { get; set; }

        /// <summary>
        /// Int enum values of <see cref="AuditRecordCategory"/> to filter by OR.
        /// </summary>
        [JsonProperty("cs", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Categories { get; set; }

        /// <summary>
        /// Domains to filter by OR.
        /// </summary>
        [JsonProperty("do", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Domains { get; set; }

        /// <summary>
        /// Users to filter by OR.
        /// </summary>
        [JsonProperty("us", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Users { get; set; }

        /// <summary>
        /// Project ids to filter by OR.
        /// </summary>
        [JsonProperty("projectIds", NullValueHandling = NullValueHandling.Ignore)]
        public Guid[] ProjectIds { get; set; }





        /// <summary>
        /// Boundary (from) UTC DateTime of events to return.
        /// </summary>
        [JsonProperty("utcFrom", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UtcFrom { get; set; }

        /// <summary>
        /// Boundary (to) UTC DateTime of events to search.
        /// </summary>
        [JsonProperty("utcTo", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UtcTo { get; set; }

        /// <summary>
        /// Filter for details of messages - all filters much be true for event to return.
        /// </summary>
        [JsonProperty("detailsAll", NullValueHandling = NullValueHandling.Ignore)]
        public AuditDetailItemFilterDetails DetailsAll { get; set; }

        /// <summary>
        /// Filter for details of messages - any of filters must be true for event to return.
        /// </summary>
        [JsonProperty("detailsAny", NullValueHandling = NullValueHandling.Ignore)]
        public AuditDetailItemFilterDetails DetailsAny { get; set; }




        /// <inheritdoc />
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Lists are joined with commas, so a value that contains a comma cannot be told apart
            // in the log.
            logItems.Add("SourceTypes", SourceTypes == null ? null : string.Join(",", SourceTypes), false, true);
            logItems.Add("SourceIds", SourceIds == null ? null : string.Join(",", SourceIds), false, true);
            logItems.Add("Categories", Categories == null ? null : string.Join(",", Categories), false, true);
            logItems.Add("Users", Users == null ? null : string.Join(",", Users), false, true);
            logItems.Add("UtcFrom", UtcFrom, false, false);
            logItems.Add("UtcTo", UtcTo, false, false);
            logItems.Add("Domains", Domains == null ? null : string.Join(",", Domains), false, true);
            // Only the number of project ids is logged, not the ids themselves.
            logItems.Add("ProjectIds.Count", ProjectIds?.Length, false, false);

            logItems.AddSubItems("DetailsAll", DetailsAll, level, false, false);
            logItems.AddSubItems("DetailsAny", DetailsAny, level, false, false);
        }
    }
}
