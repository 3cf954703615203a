/*
 * CAN port bit rates, each enum value equal to its rate in bits per second, plus two 32-bit marker
 * constants.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Can
{
	 public enum CanPortBitRates : uint
	 {
		CBR_125000 = 125000,
		CBR_250000 = 250000
	 };

	public static class Constants
	{
		public const uint Marker_CanChannel = 0x4343414E;
		public const uint Marker_Can = 0x4443414E;
	}
}
