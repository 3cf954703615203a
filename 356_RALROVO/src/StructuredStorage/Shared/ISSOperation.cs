/*
 * A storage operation identified by LockId over sets of shared- and exclusive-locked tables. It
 * acts as a context itself, begins transactions within it, and ends with an unlock result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
    public interface ISSOperation
        : ISSContext
    {
        string LockId { get; }
        Guid? ProjectId { get; }

        IReadOnlyCollection<string> TablesToSharedLock { get; }
        IReadOnlyCollection<string> TablesToExclusiveLock { get; }

        CancellationToken CancellationToken { get; }
        /// <summary>
        /// The only settable member; it is the timeout value for unlocking.
        /// </summary>
        TimeSpan UnlockTimeout { get; set; }

        Task<StructuredStorageMethodClientResult<ISSTransaction>> BeginTransactionAsync();
        Task<StructuredStorageMethodClientResult<UnlockOutput>> EndOperation();
    }
}
