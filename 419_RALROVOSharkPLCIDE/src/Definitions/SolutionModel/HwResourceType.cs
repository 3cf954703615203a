namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public enum HwResourceType
	{
		/// <summary>
		/// Kinds of hardware resources.
		/// </summary>
		Ram,
		Nvram,
		Communication,
		StatCounters,
		SystemResources,
		LicencedFeature
	}
}
