namespace RALROVO.SCADA.Shared.RemoteAccess
{
	/// <summary>
	/// The numeric values are explicit and may be stored or transferred, so existing ones must not
	/// be renumbered.
	/// </summary>
	public enum ProjectStateCommand
	{
		Stop = 0,
		ReloadDataAndStart = 1,
		ReloadProperties = 2,
		ReloadData = 3, // running kernel will stop, reload data (properties are left the same) and start
		Start = 4,
		Unload = 5,
	}
}
