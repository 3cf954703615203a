namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
	/// <summary>
	/// Modbus RTU CRC-16 (polynomial 0xA001, start 0xFFFF, low byte sent first). The length given
	/// is the frame's length with its two CRC bytes, as ModbusSerialTelegramParsing passes it.
	/// </summary>
	internal static class CRC
	{
		internal static void CalculateCRC(byte[] frame, int length_with_crc, byte[] crc)
		{
			int value = 0xFFFF;
			for (int i = 0; i < length_with_crc - 2; i++)
			{
				value ^= frame[i];
				for (int bit = 0; bit < 8; bit++)
					value = (value & 1) != 0 ? (value >> 1) ^ 0xA001 : value >> 1;
			}
			crc[0] = (byte)(value & 0xFF);
			crc[1] = (byte)(value >> 8);
		}

		internal static bool CheckCrc(byte[] frame, int length_with_crc)
		{
			byte[] crc = new byte[2];
			CalculateCRC(frame, length_with_crc, crc);
			return frame[length_with_crc - 2] == crc[0] && frame[length_with_crc - 1] == crc[1];
		}
	}
}
