namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers
{
	/// <summary>
	/// The HDLC frame check sequence (CRC-16/X.25: polynomial 0x1021 bit-reversed, start 0xFFFF,
	/// complemented), as the HDLC framing of 038 CommLynx and 065 IEC 62056 computes it; the
	/// frames carry it low byte first.
	/// </summary>
	public static class HdlcCrc
	{
		public static ushort Calculate(byte[] buffer, int offset, int length)
		{
			int crc = 0xFFFF;
			for (int i = offset; i < offset + length; i++)
			{
				crc ^= buffer[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
			}
			return (ushort)~crc;
		}
	}
}
