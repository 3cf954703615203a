namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// The meaning of the exception - how do further process of the diagnostics continue?
	/// </summary>
	public enum DiagExceptionMeaning
	{
		/// <summary>
		/// An error that shall halt further execution of the diagnose.
		/// </summary>
		Error,

		/// <summary>
		/// An error that shall *not* halt further warning of the diagnose.
		/// </summary>
		Warning,

		/// <summary>
		/// A cancellation - diagnose shall terminate quickly (without delay).
		/// </summary>
		Cancel,

		/// <summary>
		/// Process to skip the processing of other checks for the phase that is being processed at the momment (but the diagnose shall continue in other phase).
		/// </summary>
		Skip,
	}
}
