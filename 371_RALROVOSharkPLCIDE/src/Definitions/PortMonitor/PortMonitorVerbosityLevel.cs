/*
 * Ordered levels numbered 0 for Error up to 4 for Verbose.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.PortMonitor
{
	public enum PortMonitorVerbosityLevel
	{
		Error = 0,
		Warning = 1,
		Information = 2,
		Debug = 3,
		Verbose = 4
	}
}
