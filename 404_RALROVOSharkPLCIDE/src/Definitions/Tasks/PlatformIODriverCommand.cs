namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// Enumerates all the commands that can be executed by the driver from the
	/// background tasks.
	/// </summary>
	public enum PlatformIODriverCommand
	{
        /// <summary>
        /// Gets available known one wire masters
        /// </summary>
        GetAvailableOneWireMasters = 0x01,

        /// <summary>
        /// Gets available one wire sensors
        /// </summary>
        GetOneWireSensors = 0x02,
    }
}
