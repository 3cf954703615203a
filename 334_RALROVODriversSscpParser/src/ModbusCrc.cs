using System.IO;

namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// The Modbus CRC-16 (polynomial 0xA001 reflected, start 0xFFFF) the SSCP frames and file
    /// transfers are checked with. A running CRC continues from the value given.
    /// </summary>
    public static class ModbusCrc
    {
        public static ushort CalculateCrc(byte[] data, int offset, int count, ushort crc = 0xFFFF)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ 0xA001) : (crc >> 1));
            }
            return crc;
        }

        /// <summary>
        /// The CRC of the whole stream; its position is left where it was.
        /// </summary>
        public static ushort CalculateCrcStream(Stream data)
        {
            long position = data.Position;
            data.Position = 0;
            ushort crc = 0xFFFF;
            var buffer = new byte[4096];
            int read;
            while ((read = data.Read(buffer, 0, buffer.Length)) > 0)
                crc = CalculateCrc(buffer, 0, read, crc);
            data.Position = position;
            return crc;
        }
    }
}
