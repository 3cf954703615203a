/*
 * Higher-level entry point over the storage client. It exposes Tables and an error-handling mode,
 * waits for readiness for an optional project, and opens locked operations either for central
 * storage or for one project by id.
 */
using RALROVO.Core.Entities.FileStore;
using RALROVO.Core.Rest.RemoteData;
using System;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Rest.Clients;
using RALROVO.Core.Rest.Shared;

namespace RALROVO.StructuredStorage.Shared
{
 public interface IStructuredStorageClientFacade : IDisposable
 {
  SSTables Tables { get; }
  SSErrorHandling ErrorHandling { get; }
  Task<StructuredStorageCheckResult> WaitToReadinessAsync(Guid? projectId, CancellationToken? cancellationToken = null);
  /// <summary>
  /// The lock arrays default to null, and cancellation is nullable rather than defaulted.
  /// </summary>
  Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForCentralStorageAsync(string[] tablesToSharedLock = null, string[] tablesToExclusiveLock = null, CancellationToken? cancellationToken = null);
  Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForProjectStorageAsync(Guid projectId, string[] tablesToSharedLock = null, string[] tablesToExclusiveLock = null, CancellationToken? cancellationToken = null);
 }

 /// <summary>
 /// Values reported by ErrorHandling.
 /// </summary>
 public enum SSErrorHandling
 {
  ThrowByFacade,
  HandledByClient,
 }
}
