/*
 * Time zone source choices; Plc is the zero default and Unknown comes last.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public enum TimeZoneSource
	{
		Plc,
		Utc,
		Unknown
	}
}
