/*
 * Computes an MSB-first CRC-16 with polynomial 0x1021 and a zero start value over an inclusive
 * byte range, using a 256-entry table built once in the static constructor. Callers either append
 * the result right after the range, high byte first, or compare it with a received value.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	internal static class Crc
	{

    static ushort[] m_CrcTable;

    static Crc()
    {
      m_CrcTable = new ushort[256];
      for (ushort i = 0; i < 256; i++)
        m_CrcTable[i] = CrcByte(i);
    }

    private static ushort CrcByte(ushort b)
		{
			unchecked
			{
				ushort c = (ushort)(b << 8);
				for (int i = 0; i < 8; i++)
				{
					if ((c & 0x8000) > 0)
					{
						c = (ushort)(((c << 1) ^ 0x1021));
					}
					else
					{
						c <<= 1;
					}
				}
				return (c);
			}
		}

    /// <summary>
    /// The table index is the high CRC byte xor the data byte, so it always lies in 0..255;
    /// shifting left by 8 and casting back to ushort drops the old high byte.
    /// </summary>
    private static ushort CrcCalc(ushort crc, byte b)
    {
      return (ushort)(m_CrcTable[(crc >> 8 ^ b)] ^ crc << 8);
    }

    public static void CalcCrcAndWriteResultToTheBuffer(byte[] buffer, int startIndex, int stopIndexInclusive)
    {
      ushort crc = ComputeCrcOnBuffer(buffer, startIndex, stopIndexInclusive);

      // The buffer needs two free bytes after stopIndexInclusive to hold the result.
      buffer[++stopIndexInclusive] = (byte)((crc & 0xff00) >> 8);
      buffer[++stopIndexInclusive] = (byte)(crc & 0x00ff);
    }

		private static ushort ComputeCrcOnBuffer(byte[] buffer, int startIndex, int stopIndexInclusive)
		{
			// The range must hold at least one byte, because startIndex is read before the loop
			// runs.
			ushort crc = CrcCalc(0, buffer[startIndex]);
			for (int i = startIndex + 1; i <= stopIndexInclusive; i++)
				crc = CrcCalc(crc, buffer[i]);
			return crc;
		}

		public static bool CrcCheck(byte[] buffer, int startIndex, int stopIndexInclusive, ushort transmittedCrc)
		{
			ushort tmpCrc = ComputeCrcOnBuffer(buffer, startIndex, stopIndexInclusive);
			return (tmpCrc == transmittedCrc);
		}
	}
}
