namespace RALROVO.SharkPLC.IDE.Definitions.Events
{
	/// <summary>
	/// Whether debugging starts or stops.
	/// </summary>
	public enum DebugMode
	{
		Start,
		Stop,
		// The debug engine (371) announces the remote debug's start and the return to local work
		RemoteDebug = Start,
		Local = Stop
	}
}
