/*
 * Defines lock and unlock messages for the structured storage; LockOutput returns a LockId and an
 * optional timeout, UnlockInput carries a LockId, and each type adds its fields to the log scope.
 */
using System;
using RALROVO.Core.Logging;

namespace RALROVO.StructuredStorage.Shared
{
    public class LockOutput : BaseOutput
    {
        /// <summary>
        /// ID passed to Commit and Rollback.
        /// </summary>
        public string LockId { get; set; }

        public TimeSpan? LockTimeout { get; set; }
        
        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("LockId", LockId);
            // The timeout is logged even when it is null.
            logItems.Add("Timeout", LockTimeout);
        }
    }

    public class UnlockInput : ILogScopeItems
    {
        public string LockId;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("LockId", LockId);
        }
    }

    public class UnlockOutput : BaseOutput
    {
    }
}
