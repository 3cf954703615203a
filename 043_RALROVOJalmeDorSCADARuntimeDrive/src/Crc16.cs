namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta
{
	/// <summary>
	/// CRC-16 of the Delta inverter frames (written from DeltaProtocolLayer's calls): polynomial
	/// 0x8005 bit-reversed (0xA001), start 0, least significant bit first; the frames carry it low
	/// byte first.
	/// </summary>
	public static class Crc16
	{
		public static ushort CalculateCrc(byte[] buffer, int offset, int length)
		{
			int crc = 0;
			for (int i = offset; i < offset + length; i++)
			{
				crc ^= buffer[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
			}
			return (ushort)crc;
		}
	}
}
