/*
 * Classifies debug information into three kinds: RX, TX and Error.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
	public enum DebugInfoType
	{
		RX,
		TX,
		Error
	}
}
