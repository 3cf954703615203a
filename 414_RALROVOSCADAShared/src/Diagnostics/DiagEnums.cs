namespace RALROVO.SCADA.Shared.Diagnostics
{

	public interface IDiagCancelation
	{
		/// <summary>
		/// Null means no cancel time is set.
		/// </summary>
		System.DateTime? CancelAfter { get; set; }
	}

	public enum DiagMessageType
	{
		OK,
		Warning,
		Error
	}

	public enum DiagStatus
	{
		None,
		Starting,
		Started,
		StartedWithWarnings,
		StartFailed,
		Stopping,
		Stopped,
		StopFailed
	}

	public enum DiagProjectLoadStatus
	{
		None,
		Loaded,
		LoadFailed
	}

	/// <summary>
	/// Tells how an exception met during diagnostics is to be treated.
	/// </summary>
	public enum DiagExceptionMeaning
	{
		Error,
		Warning,
		Cancel,
		Skip
	}

	public enum DiagPluginPhase
	{
		None,
		Prepared,
		Inited,
		Started,
		Eval
	}

	public enum DiagDatapointPhase
	{
		None,
		Inited,
		Started
	}

	public enum DiagExpectedStatus
	{
		None,
		Started,
		Stopped
	}
}
