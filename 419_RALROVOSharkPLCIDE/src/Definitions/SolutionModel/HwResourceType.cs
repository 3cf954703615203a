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
		LicencedFeature,
		// A serial port claimed by a deploy (424's SSCP/server deploys, 152's EnOcean setup)
		SerialPort,
		// The HMI data files an HMI export claims (312's template validation)
		HmiData
	}
}
