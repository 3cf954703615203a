namespace RALROVO.SCADA.ProjectStorage.Shared
{
	public enum ProjectStorageResultCode
	{
		OK = 0,

		// Generic
		InvalidParameters = 1,
		InternalError = 2,
		Cancelled = 3,
		TemporarilyUnavailable = 4,

		// Errors for result > 300
		None = 300,

		Storage_WrongRecordId = 301,
		Storage_RecordNotFound = 302,
		Storage_RecordAlreadyExists = 303,
		Storage_RecordIsAmbiguous = 304,
		/// <summary>
		/// Value 305 is not assigned; keep numbers stable because both sides exchange them as
		/// integers.
		/// </summary>
		Storage_RecordNotModified = 306,
		Storage_RecordExternallyChanged = 307,

		// the names the project-storage client (401) sets or tests
		NoError = OK,
		CommunicationError = TemporarilyUnavailable,
		Unknown = None,
	}
}
