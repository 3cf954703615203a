/*
 * A storage operation that holds locks and also serves as a context for data steps. It carries a
 * lock id, an optional project id, and the tables it locks shared or exclusive. Transactions are
 * opened from it, and EndOperation returns the unlock result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
 public interface ISSOperation : ISSContext
 {
  string LockId { get; }
  Guid? ProjectId { get; }
  IReadOnlyCollection<string> TablesToSharedLock { get; }
  IReadOnlyCollection<string> TablesToExclusiveLock { get; }
  CancellationToken CancellationToken { get; }
  /// <summary>
  /// UnlockTimeout is the only settable member, so it can be changed before EndOperation is called.
  /// </summary>
  TimeSpan UnlockTimeout { get; set; }

  Task<StructuredStorageMethodClientResult<ISSTransaction>> BeginTransactionAsync();
  Task<StructuredStorageMethodClientResult<UnlockOutput>> EndOperation();
 }
}
