/*
 * Low-level client contract for the structured storage API, with one async method per remote call.
 * Each method returns its output wrapped in StructuredStorageMethodClientResult. The input and
 * output type names mirror the routes in StructuredStorageConstants: ping, lock, unlock,
 * transaction begin/commit/rollback, schema set and data select/insert/update/delete. The client
 * is IDisposable, so its owner must dispose it.
 */
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.Clients;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.Rest.Shared;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
 public interface IStructuredStorageClient : IDisposable
 {
  /// <summary>
  /// The returned struct has separate connection and readiness flags, so a reachable server that is
  /// not yet ready can be told apart from an unreachable one.
  /// </summary>
  Task<StructuredStorageCheckResult> CheckStatus(bool waitToReadiness, TimeSpan checkInterval, CancellationToken cancellationToken);
  /// <summary>
  /// Takes module and method names plus an input, and a callback that receives a LogScope and
  /// produces the response; the response comes back in the same result wrapper as the remote calls.
  /// </summary>
  Task<StructuredStorageMethodClientResult<TResp>> CallLocalEngineMethodAsync<TReq, TResp>(string moduleName, string mainMethodName, TReq input, CancellationToken cancellationToken, Func<LogScope, Task<TResp>> processMethod);
  /// <summary>
  /// The token defaults to default(CancellationToken), which is CancellationToken.None, so calls
  /// made without one cannot be cancelled.
  /// </summary>
  Task<StructuredStorageMethodClientResult<PingOutput>> PingAsync(PingInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<LockOutput>> LockAsync(LockInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<UnlockOutput>> UnlockAsync(UnlockInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<BeginTransactionOutput>> BeginTransactionAsync(BeginTransactionInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<CommitTransactionOutput>> CommitTransactionAsync(CommitTransactionInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>> RollbackTransactionAsync(RollbackTransactionInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<SetSchemaOutput>> SetSchemaAsync(SetSchemaInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<SelectOutput>> SelectAsync(SelectInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<InsertOutput>> InsertAsync(InsertInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<UpdateOutput>> UpdateAsync(UpdateInput input, CancellationToken cancellationToken = default);
  Task<StructuredStorageMethodClientResult<DeleteOutput>> DeleteAsync(DeleteInput input, CancellationToken cancellationToken = default);
 }
}
