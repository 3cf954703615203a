using RALROVO.StructuredStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage.StructuredStorage
{
	/// <summary>
	/// ScadaConfig and storages use the same single IStructuredStorage instance including running operation instances
	/// </summary>
	public interface IStructuredStorage
	{
		/// <summary>
		/// Table definitions of the shared storage instance.
		/// </summary>
		SSTables Tables { get; }
		/// <summary>
		/// Error handling policy given when the storage was created through
		/// IStructuredStorageCreator.
		/// </summary>
		SSErrorHandling ErrorHandling { get; }
		/// <summary>
		/// Waits until db files are created, created a connection to the database, db tables are created
		/// and waits until in-memory db table content is loaded from db files (which typically contain
		/// the records committed from back to past).
		/// </summary>
		System.Threading.Tasks.Task<StructuredStorageCheckResult> WaitToReadinessAsync(System.Guid? projectId, System.Threading.CancellationToken? cancellationToken = null);
		/// <param name="tablesToSharedLock">Set null or whole-storage wildcard n.n rather than null to see changes made inside the operation before the operation commits to run.</param>
		System.Threading.Tasks.Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForCentralStorageAsync(string[] tablesToSharedLock = null, string[] tablesToExclusiveLock = null, System.Threading.CancellationToken? cancellationToken = null);
		/// <param name="tablesToSharedLock">Set null or whole-storage wildcard n.n rather than null to see changes made inside the operation before the operation commits to run.</param>
		System.Threading.Tasks.Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForProjectStorageAsync(System.Guid projectId, string[] tablesToSharedLock = null, string[] tablesToExclusiveLock = null, System.Threading.CancellationToken? cancellationToken = null);
	}
	/// <summary>
	/// Builds the storage client facade from a schema and an error handling policy.
	/// </summary>
	public interface IStructuredStorageCreator
	{
		IStructuredStorageClientFacade InitStructuredStorage(SSSchemaDef schema, SSErrorHandling errorHandling);
	}
}
