/*
 * Flow control modes; the later aliases reuse existing values.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
	public enum SerialPortFlowControl
	{
		None = 0,
		RtsCts,
		RtsCtsX,
		XonXoff,
		// the IDE's (419) names
		RtsCtsWithSW = RtsCtsX, XOnXOff = XonXoff, XON_XOFF = XonXoff
	}
}
