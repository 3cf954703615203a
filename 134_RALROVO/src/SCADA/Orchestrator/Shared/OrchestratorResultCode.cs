namespace RALROVO.SCADA.Orchestrator.Shared
{
    /// <summary>
    /// Result codes of orchestrator
    /// </summary>
    public enum OrchestratorResultCode
    {
        /// <summary>Success</summary>
        OK = 0,
        /// <summary>Invalid parameters</summary>
        InvalidParameters = 1,
        /// <summary>Internal error</summary>
        InternalError = 2,
        /// <summary>Operation cancelled</summary>
        Cancelled = 3,
        /// <summary>Operation is temporarily unavailable</summary>
        TemporarilyUnavailable = 4,
        /// <summary>Base code for DS2 errors</summary>
        DS2BaseCode = 100,
        /// <summary>No result</summary>
        None = 300,
        /// <summary>Bad format of record ID</summary>
        Storage_WrongRecordId = 301,
        /// <summary>Record not found</summary>
        Storage_RecordNotFound = 302,
        /// <summary>Record already exists</summary>
        Storage_RecordAlreadyExists = 303,
        /// <summary>Record is ambiguous</summary>
        Storage_RecordIsAmbiguous = 304,
        /// <summary>Error described by message</summary>
        ErrorByMessage = 333,
    }
}
