/*
 * Two modes, Parity and Data, numbered 0 and 1.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	public enum DriverMode
	{
		Parity,
		Data
	}
}
