/*
 * Client-side handle for one transaction. It holds a transaction id and two delegates, one for
 * commit and one for rollback, all given at construction. CommitAsync and RollbackAsync call their
 * delegate only when both the id and that delegate are present. If both are absent, they return a
 * client-made Success and make no call. Any other mix returns a LibraryError result with a
 * message. After a delegate runs, the facade's ErrorHandling setting decides whether the result
 * also goes through StructuredStorageException.ThrowOnStructuredStorageFailedResult before it is
 * returned.
 */
using System.Threading.Tasks;
using System;
using RALROVO.SCADA.Backend;
using RALROVO.Core.Rest;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.StructuredStorage.Shared;
using RALROVO.Core.Extensions;
using RALROVO.StatServer.Shared;
using RALROVO.Core.Rest.Client;
using System.Net.Http;
using RALROVO.Core.Serialization;

namespace RALROVO.StructuredStorage.Client {
    public class SSTransaction : ISSTransaction, ISSContext {
        private readonly ISSOperation m_Operation;
        private readonly string m_TransactionId;
        /// <summary>
        /// Not readonly and internal. Its ErrorHandling is read on every commit or rollback, so a
        /// change to that setting affects later calls on an existing transaction.
        /// </summary>
        internal IStructuredStorageClientFacade m_ClientFacade;
        private readonly Func<Task<StructuredStorageMethodClientResult<CommitTransactionOutput>>> m_Commit;
        private readonly Func<Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>>> m_Rollback;

        public ISSOperation Operation {
            get { return m_Operation; }
        }

        public string TransactionId {
            get { return m_TransactionId; }
        }

        /// <summary>
        /// Internal, so only this assembly can build transactions. The id and either delegate may
        /// be null or empty, and the commit and rollback methods branch on exactly that.
        /// </summary>
        internal SSTransaction(IStructuredStorageClientFacade clientFacade, ISSOperation operation, string transactionId,
            Func<Task<StructuredStorageMethodClientResult<CommitTransactionOutput>>> commit,
            Func<Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>>> rollback) {
            m_ClientFacade = clientFacade;
            m_Operation = operation;
            m_TransactionId = transactionId;
            m_Commit = commit;
            m_Rollback = rollback;
        }

        public async Task<StructuredStorageMethodClientResult<CommitTransactionOutput>> CommitAsync() {
            if (!string.IsNullOrEmpty(m_TransactionId) && m_Commit != null) {
                var result = await m_Commit();
                // The throw check only happens on this path. The locally built results below are
                // returned even when ErrorHandling is ThrowException.
                if (m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowException) StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
                return result;
            } else if (String.IsNullOrEmpty(m_TransactionId) && m_Commit == null) {
                return new StructuredStorageMethodClientResult<CommitTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.Success, null);
            } else if (m_Commit == null) {
                return new StructuredStorageMethodClientResult<CommitTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.LibraryError, "Bad Commit method call (without successful BeginTransaction).");
            }
            // The only remaining case is an empty id with a non-null delegate, for example id ""
            // with a commit delegate, which is reported as a nesting problem.
            return new StructuredStorageMethodClientResult<CommitTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.LibraryError, "Bad Commit method call (nesting problem).");
        }

        /// <summary>
        /// Same four-way decision as CommitAsync, using the rollback delegate instead.
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>> RollbackAsync() {
            if (!string.IsNullOrEmpty(m_TransactionId) && m_Rollback != null) {
                var result = await m_Rollback();
                if (m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowException) StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
                return result;
            } else if (String.IsNullOrEmpty(m_TransactionId) && m_Rollback == null) {
                return new StructuredStorageMethodClientResult<RollbackTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.Success, null);
            } else if (m_Rollback == null) {
                return new StructuredStorageMethodClientResult<RollbackTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.LibraryError, "Bad Rollback method call (without successful BeginTransaction).");
            }
            return new StructuredStorageMethodClientResult<RollbackTransactionOutput>(StructuredStorageResultSource.Client, StructuredStorageResultCode.LibraryError, "Bad Rollback method call (nesting problem).");
        }
    }
}
