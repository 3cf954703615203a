using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO
{
	/// <summary>
	/// Checksums of the KACO inverter replies (written from the driver's checks).
	/// </summary>
	public static class KACOCrc
	{
		/// <summary>
		/// Powador ASCII reply "&lt;LF&gt;*... &lt;sum&gt;&lt;CR&gt;": the byte before the CR
		/// (its position is returned in <paramref name="crcPos"/>) is the 8-bit sum of the bytes
		/// from '*' up to it.
		/// </summary>
		public static byte CalculateASCIICrc(byte[] buffer, int length, out int crcPos)
		{
			if (length < 4 || length > buffer.Length)
				throw new ArgumentException("Response check error : CRC calculation - Too short response");
			crcPos = length - 2;
			byte sum = 0;
			for (int i = 1; i < crcPos; i++)
				sum += buffer[i];
			return sum;
		}

		/// <summary>CRC-16-CCITT (polynomial 0x1021, start 0xFFFF, most significant bit first).</summary>
		public static ushort CalculateCrc16_CCITT(byte[] buffer, int offset, int length)
		{
			int crc = 0xFFFF;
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
