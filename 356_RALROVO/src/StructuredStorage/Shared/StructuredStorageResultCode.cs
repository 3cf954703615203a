namespace RALROVO.StructuredStorage.Shared
{
	public enum StructuredStorageResultCode
	{
		OK = 0,

		// Generic
		InvalidParameters = 1,
		InternalError = 2,
		Cancelled = 3,
		TemporarilyUnavailable = 4,
		LockIdNotFound = 5,
		TransactionIdNotFound = 6,
		InvalidUsage = 7,

		// StructuredStorage specific
		SchemaNeeded = 100,
		LimitationExceeded = 101,

		// Errors for result > 300
		None = 300,

		/// <summary>
		/// Returned when a write would repeat an existing entry, not as a generic failure.
		/// </summary>
		DuplicateEntry = 301,

		// the structured-storage engine's (254) own codes
		Error = 302,
		UnexpectedException = 303,
		DBError = 304,
		UnknownFailure = 305,
		DefinitionError = 306,
		ClientError = 307,

		// the structured-storage client's (412) own codes
		ClientCodeError = 309,
		ClientMethodError = 310,
		Warning = 311,
	}
}
