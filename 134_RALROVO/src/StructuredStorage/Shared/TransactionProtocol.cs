/*
 * Defines begin, commit and rollback messages for structured-storage transactions.
 * BeginTransactionOutput returns a TransactionId and an optional timeout, the commit and rollback
 * inputs carry a TransactionId, and the begin output and both inputs log the id under the key
 * "TranId".
 */
using System;
using RALROVO.Core.Logging;

namespace RALROVO.StructuredStorage.Shared
{
    public class BeginTransactionInput : BaseInput
    {
    }

    public class BeginTransactionOutput : BaseOutput
    {
        /// <summary>
        /// ID passed to Commit and Rollback.
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// The timeout is logged under "Timeout" even when it is null.
        /// </summary>
        public TimeSpan? TransactionTimeout { get; set; }
        
        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("TranId", TransactionId);
            logItems.Add("Timeout", TransactionTimeout);
        }
    }

    public class CommitTransactionInput : ILogScopeItems
    {
        public string TransactionId;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("TranId", TransactionId);
        }
    }

    public class CommitTransactionOutput : BaseOutput
    {
    }

    public class RollbackTransactionInput : ILogScopeItems
    {
        public string TransactionId;

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("TranId", TransactionId);
        }
    }

    public class RollbackTransactionOutput : BaseOutput
    {
    }
}
