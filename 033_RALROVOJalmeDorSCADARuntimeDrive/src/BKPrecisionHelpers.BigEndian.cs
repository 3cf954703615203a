using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
	public delegate void CommErrorPassingDelegate();

    public enum CommunicationType
    { 
        CommandOnly = 0,
        StructRW = 1,
        SimpleRW = 2,
        StructR = 3
    };

    
	/// <summary>
	/// Pomocné funkce pro práci s telegramy
	/// </summary>
	public class BKPrecisionHelpers
	{
        /// <summary>
        /// Metoda vracející výpočtenou kontrolku
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static byte CalculateCrc(byte[] buf)
        {
            // Byte arithmetic wraps, giving the sum modulo 256: bytes 0xAA and 0x60 sum to 0x0A.
            byte crc = 0;
            for (int i = 0; i < 25; i++)
                crc += buf[i];
            
            return crc;
        }

        /// <summary>
        /// Ulozit hodnotu do bufferu
        /// </summary>
        /// <param name="type">Datovy typ hodnoty</param>
        /// <param name="offset">Index v bufferu</param>
        /// <param name="buffer">Buffer pro plneni</param>
        /// <param name="value">Hodnota k vlozeni do bufferu</param>
        public static void SetValueToBuffer(int offset, long value, byte[] buffer, DataType type)
        {
            switch (type)
            {
                case DataType.BOOL:
                    // BOOL keeps the low nibble in the byte at offset and also writes it into a
                    // nibble of a neighbouring byte.
                    buffer[offset] = (byte)(value & 0xF);

                    byte valueTemp;
                    // At offset 3 the upper nibble of byte 5 is kept; elsewhere the value goes
                    // into the upper nibble of byte offset - 2, keeping its lower nibble.
                    if (offset == 3)
                    {
                        valueTemp = (byte)(buffer[offset + 2] & 0xF0);
                        buffer[offset + 2] = (byte)(valueTemp | (byte)(value & 0xF));
                    }
                    else
                    {
                        valueTemp = (byte)(buffer[offset - 2] & 0x0F);
                        buffer[offset - 2] = (byte)(valueTemp | (byte)((value & 0xF) << 4));
                    }
                    break;
                case DataType.BYTE:
                    buffer[offset] = (byte)value;
                    break;
                case DataType.SHORT:
                    // SHORT and INT are stored big-endian: 0x1234 becomes 0x12, 0x34.
                    buffer[offset] = (byte)((value >> 8) & 0xFF);
                    buffer[offset + 1] = (byte)(value & 0xFF);
                    break;           
                case DataType.INT:
                    buffer[offset] = (byte)((value >> 24) & 0xFF);
                    buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
                    buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
                    buffer[offset + 3] = (byte)(value & 0xFF);
                    break;
            }    
        }

        /// <summary>
        /// Načíst hodnotu z bufferu
        /// </summary>
        /// <param name="offset">Offset v bufferu</param>
        /// <param name="buffer">Buffer s daty</param>
        /// <param name="type">TYpen hodnoty k načtení</param>
        /// <returns></returns>
        public static long GetValueFromBuffer(int offset, byte[] buffer, DataType type)
        {
            long value = 0;

            switch (type)
            {
                case DataType.BOOL:
                    // Read mirrors the write: offset 3 uses the low nibble of byte 5; other
                    // offsets use the high nibble of byte offset - 2.
                    if (offset == 3)
                        value = buffer[offset + 2] & 0xF;
                    else
                        value = (buffer[offset - 2] >> 4) & 0xF;
                    break;

                case DataType.BYTE:
                    value = buffer[offset] & 0xFF;
                    break;

                case DataType.SHORT:
                    value = ((buffer[offset] << 8) + buffer[offset + 1]) & 0xFFFF;
                    break;

                case DataType.INT:
                    // Masks keep each shifted byte positive in the long; 0xFF,0,0,1 gives
                    // 4278190081, never negative.
                    value = ((buffer[offset] << 24) & 0xFF000000) + ((buffer[offset + 1] << 16) & 0xFF0000) +
                        ((buffer[offset + 2] << 8) & 0xFF00) + (buffer[offset + 3] & 0xFF);
                    break;
            }

            return value;
        }
	}
}
