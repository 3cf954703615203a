namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers
{
	/// <summary>
	/// CRC-16-CCITT (polynomial 0x1021, start 0, most significant bit first) over a part of a
	/// buffer, as the serial drivers (064 IChecker, 128 VantageMeteo) check their frames.
	/// </summary>
	public static class CRC16CCIT
	{
		public static ushort CalculateCrc(byte[] buffer, int offset, int length)
		{
			int crc = 0;
			for (int i = offset; i < offset + length; i++)
			{
				crc ^= buffer[i] << 8;
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
			}
			return (ushort)crc;
		}
	}
}
