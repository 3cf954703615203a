namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// A type of a diagnose message.
	/// </summary>
	public enum DiagMessageType
	{
		/// <summary>
		/// Nothing wrong - this is just an informative message.
		/// </summary>
		OK,

		/// <summary>
		/// Warning - something bad can happen.
		/// </summary>
		Warning,

		/// <summary>
		/// Error - already did.
		/// </summary>
		Error
	}
}
