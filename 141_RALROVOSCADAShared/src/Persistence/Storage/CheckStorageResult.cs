namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	/// <summary>
	/// A result of the <em>check storage accessibility</em> method call - it is a pro-grammer thing.
	/// </summary>
	public struct CheckStorageResult
	{
        /// <summary>
        /// True when the storage runs OK.
        /// </summary>
        public bool IsReady;

        /// <summary>
        /// A text about progress/error during the evaluation.
        /// </summary>
        public string Message;
	}
}
