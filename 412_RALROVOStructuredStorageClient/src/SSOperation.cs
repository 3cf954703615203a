/*
 * Represents one client-side storage operation. It holds an optional lock id, the tables locked
 * for it, a cancellation source, and two delegates from the facade: one starts a transaction and
 * one releases the lock. BeginTransactionAsync passes the operation itself to the transaction
 * delegate, so the transaction reads its lock id and project id. EndOperation releases the lock if
 * one was taken and disposes the cancellation source, after which CancellationToken no longer
 * comes from that source.
 */
using RALROVO.StructuredStorage.Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Client
{
    public class SSOperation : ISSOperation
    {
        private string m_LockId;
        public string LockId => m_LockId;
        private Guid? m_ProjectId;
        public Guid? ProjectId => m_ProjectId;
        private IReadOnlyCollection<string> m_TablesToSharedLock;
        public IReadOnlyCollection<string> TablesToSharedLock => m_TablesToSharedLock;
        private IReadOnlyCollection<string> m_TablesToExclusiveLock;
        public IReadOnlyCollection<string> TablesToExclusiveLock => m_TablesToExclusiveLock;
        private CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// Once EndOperation has cleared the source, each read returns the token of a fresh source
        /// that cancels after three seconds, so late callers still get a token that ends.
        /// </summary>
        public CancellationToken CancellationToken => m_CancellationTokenSource == null ? new CancellationTokenSource(TimeSpan.FromSeconds(3)).Token : m_CancellationTokenSource.Token;
        /// <summary>
        /// Passed to the unlock delegate, which the facade turns into a separate token, so
        /// unlocking is not cut short by this operation's own token.
        /// </summary>
        public TimeSpan UnlockTimeout { get; set; } = TimeSpan.FromSeconds(30);
        private Func<TimeSpan, Task<StructuredStorageMethodClientResult<UnlockOutput>>> m_Unlock;
        private Func<ISSOperation, Task<StructuredStorageMethodClientResult<ISSTransaction>>> m_BeginTransaction;
        internal IStructuredStorageClientFacade m_ClientFacade;

        public SSOperation(
            IStructuredStorageClientFacade clientFacade,
            string lockId,
            Func<TimeSpan, Task<StructuredStorageMethodClientResult<UnlockOutput>>> unlock,
            Func<ISSOperation, Task<StructuredStorageMethodClientResult<ISSTransaction>>> beginTransaction,
            Guid? projectId,
            CancellationTokenSource cancellationTokenSource,
            string[] tablesToSharedLock,
            string[] tablesToExclusiveLock
        )
        {
            m_LockId = lockId;
            // A lock id without an unlock delegate is rejected, because the lock could never be
            // released. A null or empty lock id allows a null delegate.
            if (!string.IsNullOrEmpty(m_LockId) && unlock == null)
                throw new StructuredStorageException("Argument unlock cannot be null when lockId se specified.");
            if (beginTransaction == null)
                throw new StructuredStorageException("Argument beginTransaction cannot be null.");
            if (cancellationTokenSource == null)
                throw new StructuredStorageException("Argument cancellationTokenSource cannot be null.");

            m_ClientFacade = clientFacade;
            m_Unlock = unlock;
            m_BeginTransaction = beginTransaction;
            m_ProjectId = projectId;
            m_CancellationTokenSource = cancellationTokenSource;

            // Duplicates are dropped through a HashSet, so ["A","B","A"] yields two entries. A
            // null or empty array leaves the property null, which EndOperation reads as nothing
            // locked.
            if (tablesToSharedLock?.Length > 0)
                m_TablesToSharedLock = new List<string>(new HashSet<string>(tablesToSharedLock)).AsReadOnly();
            if (tablesToExclusiveLock?.Length > 0)
                m_TablesToExclusiveLock = new List<string>(new HashSet<string>(tablesToExclusiveLock)).AsReadOnly();
        }

        public async Task<StructuredStorageMethodClientResult<ISSTransaction>> BeginTransactionAsync()
        {
            var beginTransactionResult = await m_BeginTransaction(this);
            // In ThrowByFacade mode a failed result becomes an exception; otherwise the caller
            // must inspect the returned result.
            if (m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowByFacade)
            {
                StructuredStorageException.ThrowOnStructuredStorageFailedResult(beginTransactionResult);
            }
            return beginTransactionResult;
        }

        public async Task<StructuredStorageMethodClientResult<UnlockOutput>> EndOperation()
        {
            try
            {
                if (m_Unlock != null)
                {
                    // Unlock runs only when a delegate exists and at least one table list is set.
                    // An operation started without tables falls through to the client-side OK
                    // result below.
                    if (m_TablesToSharedLock != null || m_TablesToExclusiveLock != null)
                    {
                        var unlockResult = await m_Unlock(UnlockTimeout);
                        // If this throws, m_Unlock stays set, but the finally block still disposes
                        // the cancellation source.
                        if (m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowByFacade)
                        {
                            StructuredStorageException.ThrowOnStructuredStorageFailedResult(unlockResult);
                        }
                        // Clearing the delegate keeps a later call from sending the unlock request
                        // again.
                        m_Unlock = null;
                        return unlockResult;
                    }
                }
            }
            finally
            {
                m_CancellationTokenSource.Dispose();
                m_CancellationTokenSource = null;
            }
            return new StructuredStorageMethodClientResult<UnlockOutput>(StructuredStorageResultSource.Client, 0, "OK", null, new UnlockOutput());
        }
    }
}
