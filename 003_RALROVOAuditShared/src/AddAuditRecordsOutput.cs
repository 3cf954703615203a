/*
 * Reports the outcome of adding audit records as an overall flag plus saved and skipped counts.
 * All three are written to the log scope by AddLogScopeItems.
 */
using RALROVO.Core.Logging;

namespace RALROVO.Audit.Shared
{
    public class AddAuditRecordsOutput : ILogScopeItems
    {
        public bool Result { get; set; }

        public int SavedRecordCount { get; set; }
        public int SkippedRecordCount { get; set; }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add(nameof(Result), Result, true, true);
            logItems.Add(nameof(SavedRecordCount), SavedRecordCount, true, true);
            logItems.Add(nameof(SkippedRecordCount), SkippedRecordCount, true, true);
        }
    }
}
