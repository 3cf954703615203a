/*
 * Selects raw output, decoded output, or both together.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.PortMonitor
{
	public enum PortMonitorDecodeLevel
	{
		Raw = 0,
		Decoded = 1,
		RawAndDecoded = 2
	}
}
