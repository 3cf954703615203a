using RALROVO.Core.License;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    public class Crc16Helper
    {
        protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
        private ushort[] m_CrcTable;

        /// <summary>
        /// Each instance builds its own table for a CRC-16 that is processed MSB first, with
        /// initial value 0 and no final XOR.
        /// </summary>
        public static Crc16Helper GetInstance(ushort polynomial)
        {
            var res = new Crc16Helper();
            res.CalculateTable(polynomial);
            return res;
        }

        private void CalculateTable(ushort polynomial)
        {
            m_CrcTable = new ushort[256];
            // A ushort can hold 256, so this loop ends.
            for (ushort byteValue = 0; byteValue < 256; ++byteValue)
            {
                ushort crc = unchecked((ushort)(byteValue << 8));
                for (int i = 0; i < 8; ++i)
                {
                    if ((crc & 0x8000) > 0)
                    {
                        crc = unchecked((ushort)((crc << 1) ^ polynomial));
                    }
                    else
                    {
                        crc = unchecked((ushort)(crc << 1));
                    }
                }
                m_CrcTable[byteValue] = crc;
            }
        }

        private ushort CrcCalc(ushort crc, byte b)
        {
            // crc >> 8 is 0..255, so the index always fits the 256-entry table.
            return unchecked((ushort)(m_CrcTable[((crc >> 8) ^ b)] ^ (crc << 8)));
        }

        /// <summary>
        /// Just fills the buffer after stopIndexInclusive with the two CRC bytes. Make sure the buffer has enough space there!
        /// </summary>
        public void CalcCrcAndWriteResultToTheBuffer(byte[] buffer, int startIndex, int stopIndexInclusive)
        {
            var crc = ComputeCrcOnBuffer(buffer, startIndex, stopIndexInclusive);
            // Writes the CRC big-endian. Example: 0x1234 becomes 0x12 then 0x34. The buffer needs
            // two bytes after stopIndexInclusive, or IndexOutOfRangeException is thrown.
            buffer[++stopIndexInclusive] = unchecked((byte)((crc & 0xff00) >> 8));
            buffer[++stopIndexInclusive] = unchecked((byte)(crc & 0x00ff));
        }

        /// <summary>
        /// Computes crc on a byte buffer within certain index boundaries (both indexes are included)
        /// </summary>
        private ushort ComputeCrcOnBuffer(byte[] buffer, int startIndex, int stopIndexInclusive)
        {
            // buffer[startIndex] is always read, even when startIndex > stopIndexInclusive.
            var crc = CrcCalc(0, buffer[startIndex]);

            for (int i = startIndex + 1; i <= stopIndexInclusive; ++i)
            {
                crc = CrcCalc(crc, buffer[i]);
            }
            return crc;
        }

        /// <summary>
        /// The buffer including the Lsb and Msb and an index range without CRC bytes successfully computes the CRC of the buffer and the specified index range
        /// </summary>
        public bool CrcCheck(byte[] buffer, int startIndex, int stopIndexInclusive, ushort transmittedCrc)
        {
            // transmittedCrc must be assembled as (first byte << 8) | second byte to match the
            // write order.
            var calculatedCrc = ComputeCrcOnBuffer(buffer, startIndex, stopIndexInclusive);

            return (calculatedCrc == transmittedCrc);
        }
    }
}
