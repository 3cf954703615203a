using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Output of Add function (method).
    /// </summary>
    public class AddAuditRecordsOutput : ILogScopeItems
    {
        /// <summary>
        /// Returned when function succeed (no exception).
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Number of new audit records stored into database. Doesn't include duplicates of existing audit records that were skipped.
        /// </summary>
        public int SavedRecordCount { get; set; }

        /// <summary>
        /// Number of duplicities of audit records that were not added into database.
        /// </summary>
        public int SkippedRecordCount { get; set; }

        /// <inheritdoc />
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // All three values are logged whatever the level, so a caller can see how many records
            // were saved and how many were skipped as duplicates.
            logItems.Add("Result", Result, true, true);
            logItems.Add("SavedRecordCount", SavedRecordCount, true, true);
            logItems.Add("SkippedRecordCount", SkippedRecordCount, true, true);
        }
    }
}
