/*
 * Compile-time route and content constants for the structured storage HTTP API. BaseAndAPIRootPath
 * evaluates to "structured-storage/api". JsonContentType and JsonPartName have the same values as
 * their project storage counterparts.
 */
namespace RALROVO.StructuredStorage.Shared
{
	public static class StructuredStorageConstants
	{
		public const string ServerType = "StructuredStorage";
		public const string JsonContentType = "application/json";
		public const string JsonPartName = "jsonData";

		public const string BasePath = "structured-storage";
		public const string APIRootPath = "api";
		public const string BaseAndAPIRootPath = BasePath + "/" + APIRootPath;

		/// <summary>
		/// Relative route segments with no leading slash; they mirror the IStructuredStorageClient
		/// method names.
		/// </summary>
		public const string APIPing = "ping";
		public const string APILock = "lock";
		public const string APIUnlock = "unlock";
		public const string APIBeginTransaction = "transaction/begin";
		public const string APICommitTransaction = "transaction/commit";
		public const string APIRollbackTransaction = "transaction/rollback";
		public const string APISetSchema = "schema/set";
		public const string APISelect = "data/select";
		public const string APIInsert = "data/insert";
		public const string APIUpdate = "data/update";
		public const string APIDelete = "data/delete";
	}
}
