/*
 * Holds one transaction's id and operation, together with commit and rollback delegates supplied
 * when the object is built. CommitAsync and RollbackAsync call their delegate only when both an id
 * and that delegate are present. When both are missing, they return a client-side OK result. Any
 * other mismatch returns a ClientMethodError result without making a call. After a real call, the
 * facade's error-handling mode decides whether a failed result may surface as an exception.
 */
namespace RALROVO.StructuredStorage.Client
{
    using RALROVO.StructuredStorage.Shared;
    using System;
    using System.Threading.Tasks;

    public class SSTransaction : ISSTransaction, ISSContext
    {
        private ISSOperation m_Operation;
        private string m_TransactionId;

        /// <summary>
        /// Read only for its ErrorHandling setting, after each delegate call.
        /// </summary>
        internal IStructuredStorageClientFacade m_ClientFacade;
        /// <summary>
        /// Invoked only by CommitAsync, and only when a transaction id is also present.
        /// </summary>
        private Func<Task<StructuredStorageMethodClientResult<CommitTransactionOutput>>> m_Commit;
        private Func<Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>>> m_Rollback;

        public ISSOperation Operation { get { return m_Operation; } }
        public string TransactionId { get { return m_TransactionId; } }

        internal SSTransaction(IStructuredStorageClientFacade clientFacade, ISSOperation operation, string transactionId, Func<Task<StructuredStorageMethodClientResult<CommitTransactionOutput>>> commit, Func<Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>>> rollback)
        {
            this.m_ClientFacade = clientFacade;
            this.m_Operation = operation;
            this.m_TransactionId = transactionId;
            this.m_Commit = commit;
            this.m_Rollback = rollback;
        }

        public async Task<StructuredStorageMethodClientResult<CommitTransactionOutput>> CommitAsync()
        {
            // The id and the delegate give four cases. Both present makes the real call. Both
            // absent is a no-op returning code 0 with an empty output. Delegate null with an id
            // gives the BeginTransaction error. Delegate set without an id gives the nesting
            // error.
            if (!string.IsNullOrEmpty(this.m_TransactionId) && this.m_Commit != null)
            {
                var result = await m_Commit();
                // Applied only to results of real calls; the client-built results below never go
                // through this check.
                if (this.m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowByFacade) StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
                return result;
            }
            else if (string.IsNullOrEmpty(this.m_TransactionId) && this.m_Commit == null) return new StructuredStorageMethodClientResult<CommitTransactionOutput>(StructuredStorageResultSource.Client, 0, "OK", null, new CommitTransactionOutput());
            else if (this.m_Commit == null) return new StructuredStorageMethodClientResult<CommitTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientMethodError, "Bad Commit method call (without successful BeginTransaction).");
            else return new StructuredStorageMethodClientResult<CommitTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientMethodError, "Bad Commit method call (nesting problem).");
        }

        public async Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>> RollbackAsync()
        {
            // Same four-way choice as CommitAsync, using the rollback delegate instead.
            if (!string.IsNullOrEmpty(this.m_TransactionId) && this.m_Rollback != null)
            {
                var result = await m_Rollback();
                if (this.m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowByFacade) StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
                return result;
            }
            else if (string.IsNullOrEmpty(this.m_TransactionId) && this.m_Rollback == null) return new StructuredStorageMethodClientResult<RollbackTransactionOutput>(StructuredStorageResultSource.Client, 0, "OK", null, new RollbackTransactionOutput());
            else if (this.m_Rollback == null) return new StructuredStorageMethodClientResult<RollbackTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientMethodError, "Bad Rollback method call (without successful BeginTransaction).");
            else return new StructuredStorageMethodClientResult<RollbackTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientMethodError, "Bad Rollback method call (nesting problem).");
        }
    }
}
