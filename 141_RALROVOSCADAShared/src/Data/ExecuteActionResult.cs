using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Structure used to return information about the result of executing action on a data point.
    /// </summary>
    public struct ExecuteActionResult
    {
        /// <summary>
        /// if set to <c>true</c>, then the action was executed as a default action for DP.
        /// </summary>
        public bool Executed;

        /// <summary>
        /// if set to <c>true</c>, then the log was written in AuditBackend
        /// </summary>
        public bool LogWritten;

        /// <summary>
        /// Detailed results of executing the action.
        /// </summary>
        public IRalrovoSerializable DetailedResult;

        /// <summary>
        /// Used when no action was executed on DP.
        /// </summary>
        public static readonly ExecuteActionResult Nothing = new ExecuteActionResult
        {
            Executed = false, LogWritten = false, DetailedResult = null
        };

        /// <summary>
        /// When executed with neither log nor detailed result.
        /// </summary>
        public static readonly ExecuteActionResult ExecutedInDefaultMannerBase = new ExecuteActionResult
        {
            Executed = true, LogWritten = false, DetailedResult = null
        };
    }
}
