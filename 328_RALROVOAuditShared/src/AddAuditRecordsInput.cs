using System.Collections.Generic;
using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Input for Add function (method).
    /// </summary>
    public class AddAuditRecordsInput : ILogScopeItems
    {
        /// <summary>
        /// List of audit records to store.
        /// </summary>
        [JsonProperty("records")]
        public List<AuditRecord> Records { get; set; }

        /// <inheritdoc />
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Only the count is logged, never the record contents; "null" is logged when the list
            // is missing.
            logItems.Add("Records.Count", Records == null ? "null" : Records.Count.ToString(), true, true);
        }
    }
}
