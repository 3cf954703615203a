namespace RALROVO.SharkPLC.IDE.Definitions.Events
{
	/// <summary>
	/// Whether debugging starts or stops.
	/// </summary>
	public enum DebugMode
	{
		Start,
		Stop
	}
}
