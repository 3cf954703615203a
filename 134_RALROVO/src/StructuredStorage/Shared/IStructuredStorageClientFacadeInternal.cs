/*
 * Extra facade members used inside the client layer. One links the caller's optional token into a
 * per-method cancellation source, one checks the server schema version from an input and output
 * pair, and one runs a client call with schema upload for an optional project.
 */
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.RemoteData;
using System;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Rest.Shared;
using RALROVO.Core.Rest.Clients;

namespace RALROVO.StructuredStorage.Shared
{
 public interface IStructuredStorageClientFacadeInternal : IStructuredStorageClientFacade
 {
  /// <summary>
  /// CancellationTokenSource is IDisposable, so the caller owns and must dispose the returned
  /// source.
  /// </summary>
  CancellationTokenSource CreateLinkedCancellationTokenSourceForMethod(CancellationToken? clientCancellationToken);
  void CheckServerSchemaVersion(BaseInput input, BaseOutput output);
  Task<StructuredStorageMethodClientResult<TResp>> CallAPIMethodWithSchemaUploadAsync<TResp>(Func<IStructuredStorageClient, Task<StructuredStorageMethodClientResult<TResp>>> method, Guid? projectId, CancellationToken? clientCancellationToken);
 }
}
