/*
 * Low-level client for the structured storage server, disposable. CheckStatus can poll at
 * checkInterval until the server is ready. CallLocalEngineMethodAsync runs processMethod with a
 * LogScope and wraps its TResp. The remaining methods each take one request type and return its
 * matching output inside StructuredStorageMethodClientResult, and their names follow the route
 * constants in StructuredStorageConstants. Operation code in this document uses these calls as
 * lock, begin transaction, data calls, commit or rollback, then unlock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.StructuredStorage.Shared
{
    public interface IStructuredStorageClient : IDisposable
    {
        /// <summary>
        /// This method has no default for cancellationToken, unlike the endpoint methods below.
        /// </summary>
        Task<StructuredStorageCheckResult> CheckStatus(bool waitToReadiness, TimeSpan checkInterval, CancellationToken cancellationToken);

        /// <summary>
        /// moduleName and mainMethodName identify the call, and processMethod produces the response
        /// inside the given log scope.
        /// </summary>
        Task<StructuredStorageMethodClientResult<TResp>> CallLocalEngineMethodAsync<TReq, TResp>(string moduleName, string mainMethodName, TReq input, CancellationToken cancellationToken, Func<LogScope, Task<TResp>> processMethod);

        /// <summary>
        /// Each default(CancellationToken) equals CancellationToken.None, so a call made without a
        /// token cannot be cancelled.
        /// </summary>
        Task<StructuredStorageMethodClientResult<PingOutput>> PingAsync(PingInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<LockOutput>> LockAsync(LockInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<UnlockOutput>> UnlockAsync(UnlockInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<BeginTransactionOutput>> BeginTransactionAsync(BeginTransactionInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<CommitTransactionOutput>> CommitTransactionAsync(CommitTransactionInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<RollbackTransactionOutput>> RollbackTransactionAsync(RollbackTransactionInput input, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Schema upload; the facade's CallAPIMethodWithSchemaUploadAsync is named after this step.
        /// </summary>
        Task<StructuredStorageMethodClientResult<SetSchemaOutput>> SetSchemaAsync(SetSchemaInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<SelectOutput>> SelectAsync(SelectInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<InsertOutput>> InsertAsync(InsertInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<UpdateOutput>> UpdateAsync(UpdateInput input, CancellationToken cancellationToken = default(CancellationToken));
        Task<StructuredStorageMethodClientResult<DeleteOutput>> DeleteAsync(DeleteInput input, CancellationToken cancellationToken = default(CancellationToken));
    }
}
