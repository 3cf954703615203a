/*
 * Client view of a structured, table-based storage that has one central store and a store per
 * project. Callers can wait until a store is ready and can open an operation on one store, naming
 * the tables to lock shared or exclusive. Results come wrapped in
 * StructuredStorageMethodClientResult.
 */
using RALROVO.StructuredStorage.Shared;
using System;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Persistence.Storage.StructuredStorage
{
    public interface IStructuredStorage
    {
        SSTables Tables { get; }
        SSErrorHandling ErrorHandling { get; }


        /// <param name="projectId">null = central storage</param>
        Task<StructuredStorageCheckResult> WaitToReadinessAsync(Guid? projectId, System.Threading.CancellationToken? cancellationToken = null);

        /// <summary>
        /// Both lock lists and the token default to null; the project form differs only in taking a
        /// projectId.
        /// </summary>
        Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForCentralStorageAsync(string[] tablesToSharedLock = null, string[] tablesToExclusiveLock = null,
            System.Threading.CancellationToken? cancellationToken = null);
        Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForProjectStorageAsync(Guid projectId, string[] tablesToSharedLock = null, string[] tablesToExclusiveLock = null,
            System.Threading.CancellationToken? cancellationToken = null);

    }
}
