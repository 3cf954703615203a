namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// Status of the <see cref="Data.Project"/> diagnostics processing.
	/// </summary>
	public enum DiagStatus
	{
		/// <summary>
		/// Nothing.
		/// </summary>
        None,

		/// <summary>
		/// Diagnose start in progress (project, plugins, datapoints...).
		/// </summary>
		Starting,

		/// <summary>
		/// Diagnose started successfully (project, plugins, datapoints...) - i.e. no error or warning.
		/// </summary>
        Started,

		/// <summary>
		/// Diagnose started, but at least one phase encountered a warning.
		/// </summary>
        StartedWithWarnings,

		/// <summary>
		/// Diagnose could not be started (project, plugins, datapoints...) - i.e. there are one or more error(s).
		/// </summary>
        StartFailed,

		/// <summary>
		/// Diagnose stop in progress (project, plugins, datapoints...).
		/// </summary>
		Stopping,

		/// <summary>
		/// Diagnose stopped successfully (project, plugins, datapoints...) - i.e. no error.
		/// </summary>
        Stopped,

		/// <summary>
		/// Diagnose could not be stopped (project, plugins, datapoints...) - i.e. there are one or more error(s).
		/// </summary>
		StopFailed
	}
}
