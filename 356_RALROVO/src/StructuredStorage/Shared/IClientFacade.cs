/*
 * Three client facade contracts, each extending the one before. The central-only interface begins
 * operations on central storage. The next adds operations scoped to a project id. The internal one
 * adds cancellation linking, a schema version check and a generic API call wrapper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
    public interface IStructuredStorageClientFacadeCentralOnly
        : IDisposable
    {
        SSTables Tables { get; }
        SSErrorHandling ErrorHandling { get; }

        /// <summary>
        /// projectId is nullable, so the same wait can target central storage or a single project.
        /// </summary>
        Task<StructuredStorageCheckResult> WaitToReadinessAsync(Guid? projectId, CancellationToken? cancellationToken = null);
        /// <summary>
        /// Both lock lists default to null, and the token is a nullable CancellationToken rather
        /// than default(CancellationToken).
        /// </summary>
        Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForCentralStorageAsync(
            string[] tablesToSharedLock = null,
            string[] tablesToExclusiveLock = null,
            CancellationToken? cancellationToken = null);
    }

    public interface IStructuredStorageClientFacade
        : IStructuredStorageClientFacadeCentralOnly
    {
        Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForProjectStorageAsync(Guid projectId,
            string[] tablesToSharedLock = null,
            string[] tablesToExclusiveLock = null,
            CancellationToken? cancellationToken = null);
    }

    public interface IStructuredStorageClientFacadeInternal
        : IStructuredStorageClientFacade
    {
        CancellationTokenSource CreateLinkedCancellationTokenSourceForMethod(CancellationToken? clientCancellationToken);
        void CheckServerSchemaVersion(BaseInput input, BaseOutput output);

        /// <summary>
        /// Takes a delegate that receives the client and returns a wrapped result, plus an optional
        /// project id and a client token.
        /// </summary>
        Task<StructuredStorageMethodClientResult<TResp>> CallAPIMethodWithSchemaUploadAsync<TResp>(
            Func<IStructuredStorageClient, Task<StructuredStorageMethodClientResult<TResp>>> method,
            Guid? projectId, CancellationToken? clientCancellationToken);
    }
}
