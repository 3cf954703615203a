/*
 * Transport choice numbered from 1, so the default value 0 matches no named member.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	public enum SbusTransport
	{
		UDP = 1,
		Serial = 2
	}
}
