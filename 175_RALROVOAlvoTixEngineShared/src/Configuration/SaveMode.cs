namespace RALROVO.AlvoTix.Engine.Shared.Configuration
{
	/// <summary>
	/// Chooses which content AlvoTixSettings writes and how it stamps it.
	/// </summary>
	public enum SaveMode
	{
		Runtime = 0,
		Authoring = 1,
		ValuesOnly = 2,
		CurrentValues = ValuesOnly, // the engine's name: the current values file
	}
}
