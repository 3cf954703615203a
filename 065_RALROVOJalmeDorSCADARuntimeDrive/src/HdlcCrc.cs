namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
	/// <summary>
	/// The HDLC frame check sequence (FCS-16 of IEC 62056-46): CRC-16, polynomial 0x1021 taken
	/// LSB first, start 0xFFFF, complemented; Hdlc sends it low byte first.
	/// </summary>
	internal static class HdlcCrc
	{
		public static ushort Calculate(byte[] buffer, int offset, int count)
		{
			ushort fcs = 0xFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				fcs ^= buffer[i];
				for (int bit = 0; bit < 8; bit++)
					fcs = (ushort)((fcs & 1) != 0 ? (fcs >> 1) ^ 0x8408 : fcs >> 1);
			}
			return (ushort)~fcs;
		}
	}

	/// <summary>
	/// COSEM data type tags (IEC 62056-62) of the numeric values CosemHdlc reads.
	/// </summary>
	public enum DataType
	{
		DoubleLong = 5,
		DoubleLongUnsigned = 6,
		Integer = 15,
		Long = 16,
		Unsigned = 17,
		LongUnsigned = 18,
		Float32 = 23,
		Float64 = 24
	}
}
