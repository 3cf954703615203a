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
		StopFailed,
		// The names the server (292) and its host (423) set, for the same states
		NotStarted = None,
		Configure = Starting,
		InProgress = Starting,
		Running = Started,
		CompletedWithWarnings = StartedWithWarnings,
		Error = StartFailed,
		ConfigurationError = StartFailed,
		FailedProject = StartFailed,
		InternalException = StartFailed,
		StopError = StopFailed,
		StoppedWithError = StopFailed,
		// the plug-ins' names: a sub-plugin marked Precreated, StartProcess or Ok (232) is
		// started next only while it still counts as starting
		Precreated = Starting,
		StartProcess = Starting,
		Ok = Starting,
		Runs = Started,
		Inited = Started,
		Alert = StartFailed,
		StartingError = StartFailed,
		Finished = Stopped,
		Terminated = Stopped,
		StoppingError = StopFailed,
		ErrorFinish = StopFailed,
		LogonlyError = StopFailed,
		Failure = StopFailed
	}





}
