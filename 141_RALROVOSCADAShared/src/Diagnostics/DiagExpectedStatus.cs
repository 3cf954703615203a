namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// The status expected by the diagnose.
	/// </summary>
	public enum DiagExpectedStatus
	{
		/// <summary>
		/// Nothing.
		/// </summary>
		None,

		/// <summary>
		/// Started.
		/// </summary>
		Started,

		/// <summary>
		/// Stopped.
		/// </summary>
		Stopped
	}
}
