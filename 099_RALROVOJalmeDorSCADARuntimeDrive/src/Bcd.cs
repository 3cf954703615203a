/*
 * Converts packed BCD bytes to values and back: 0x42 becomes 42, and 42 becomes 0x42.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	internal static class Bcd
	{
		public static int ToInt(byte bcd)
		{
			return 10 * (bcd >> 4) + (bcd & 0xf);
		}

		public static byte ToBcd(byte bt)
		{
			return (byte)(((bt / 10) << 4) + bt % 10);
		}
	}
}
