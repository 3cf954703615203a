/*
 * Eight interface kinds numbered 0 to 7 in declaration order.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
	public enum RcInterfaceType
	{
		Analog,
		Digital,
		RegTime,
		TPG,
		String,
		Mask,
		ByteArray,
		Button
	}
}
