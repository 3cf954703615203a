namespace RALROVO
{
    /// <summary>
    /// The CRC-16 of Modbus RTU frames (polynomial 0xA001 reflected, start 0xFFFF), sent low byte first.
    /// Both calls take the length of the whole frame with its two CRC bytes at the end.
    /// </summary>
    public static class CRC
    {
        private static ushort Compute(byte[] buffer, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ 0xA001) : (crc >> 1));
            }
            return crc;
        }

        public static void CalculateCRC(byte[] buffer, int frameLength, byte[] crc)
        {
            ushort value = Compute(buffer, frameLength - 2);
            crc[0] = (byte)(value & 0xFF);
            crc[1] = (byte)(value >> 8);
        }

        public static bool CheckCrc(byte[] buffer, int frameLength)
        {
            ushort value = Compute(buffer, frameLength - 2);
            return buffer[frameLength - 2] == (byte)(value & 0xFF) && buffer[frameLength - 1] == (byte)(value >> 8);
        }
    }
}
