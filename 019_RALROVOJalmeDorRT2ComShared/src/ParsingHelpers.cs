using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.Linq;
using System.Text;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// A static class with helper functions for parsing buffers and raw data.
    /// </summary>
    public static class ParsingHelpers
    {
        /// <summary>
        /// Converts a buffer into 16-bit words, two bytes per word. A trailing odd byte is dropped,
        /// so 5 bytes give 2 words. A null buffer or one shorter than 2 bytes returns null, not an
        /// empty array.
        /// </summary>
        public static ushort[] ConvertToUInt16Array(byte[] buffer, bool bigEndian)
        {
            if ((buffer != null) && (buffer.Length > 1))
            {
                ushort[] retVal = new ushort[buffer.Length / 2];
                for (int i = 0; i < retVal.Length; ++i)
                {
                    retVal[i] = ParsingHelpers.GetUInt16FromBuffer(buffer, i * 2, bigEndian);
                }
                return retVal;
            }

            return null;
        }

        /// <summary>
        /// Places an UInt32 value into bufer at given offset.
        /// </summary>
        /// <param name="buffer">Buffer where the values should be placed.</param>
        /// <param name="offset">Offset where UInt32 should be placed.</param>
        /// <param name="bigEndian">Whether the Endianness of the value that should be placed is bigEndian or not.</param>
        /// <param name="value">The value that should be placed.</param>
        /// <returns>Index of next unused position in the buffer.</returns>
        public static int PlaceUInt32ToBuffer(byte[] buffer, int offset, bool bigEndian, UInt32 value)
        {
            // Writes exactly 4 bytes at offset. The caller must make sure offset + 4 fits in the
            // buffer. Example: 0x11223344 big endian gives 11 22 33 44, and little endian gives 44
            // 33 22 11.
            if (bigEndian)
            {
                buffer[offset + 0] = (byte)((value >> 24) & 0xFF);
                buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
                buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
                buffer[offset + 3] = (byte)(value & 0xFF);
            }
            else
            {
                buffer[offset + 0] = (byte)(value & 0xFF);
                buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
                buffer[offset + 2] = (byte)((value >> 16) & 0xFF);
                buffer[offset + 3] = (byte)((value >> 24) & 0xFF);
            }

            return offset + 4;
        }

        /// <summary>
        /// Places an UInt64 value into bufer at given offset.
        /// </summary>
        /// <param name="buffer">Buffer where the values should be placed.</param>
        /// <param name="offset">Offset where UInt64 value should be placed.</param>
        /// <param name="bigEndian">Whether the Endianness of the value that should be placed is bigEndian or not.</param>
        /// <param name="value">The value that should be placed.</param>
        /// <returns>Index of next unused position in the buffer.</returns>
        public static int PlaceUInt64ToBuffer(byte[] buffer, int offset, bool bigEndian, UInt64 value)
        {
            // The big-endian form puts the high 32-bit half first. The little-endian form puts the
            // low half first, so each whole 8-byte sequence is a clean byte reversal of the other.
            if (bigEndian)
            {
                ParsingHelpers.PlaceUInt32ToBuffer(buffer, offset + 0, true, (UInt32)(value >> 32));
                ParsingHelpers.PlaceUInt32ToBuffer(buffer, offset + 4, true, (UInt32)(value & 0xFFFFFFFF));
            }
            else
            {
                ParsingHelpers.PlaceUInt32ToBuffer(buffer, offset + 0, false, (UInt32)(value & 0xFFFFFFFF));
                ParsingHelpers.PlaceUInt32ToBuffer(buffer, offset + 4, false, (UInt32)(value >> 32));
            }

            return offset + 8;
        }

        /// <summary>
        /// Places an UInt16 value into bufer at given offset.
        /// </summary>
        /// <param name="buffer">Buffer where the values should be placed.</param>
        /// <param name="offset">Offset where UInt16 value should be placed.</param>
        /// <param name="bigEndian">Whether the Endianness of the value that should be placed is bigEndian or not.</param>
        /// <param name="value">The value that should be placed.</param>
        /// <returns>Index of next unused position in the buffer.</returns>
        public static int PlaceUInt16ToBuffer(byte[] buffer, int offset, bool bigEndian, UInt16 value)
        {
            if (bigEndian)
            {
                buffer[offset + 0] = (byte)(value >> 8);
                buffer[offset + 1] = (byte)(value & 0xFF);
            }
            else
            {
                buffer[offset + 0] = (byte)(value & 0xFF);
                buffer[offset + 1] = (byte)(value >> 8);
            }

            return offset + 2;
        }

        /// <summary>
        /// Places a float value into bufer at given offset.
        /// </summary>
        /// <param name="buffer">Buffer where the values should be placed.</param>
        /// <param name="offset">Offset where float value should be placed.</param>
        /// <param name="bigEndian">Whether the Endianness of the value that should be placed is bigEndian or not.</param>
        /// <param name="value">The value that should be placed.</param>
        /// <returns>Index of next unused position in the buffer.</returns>
        public static int PlaceFloatToBuffer(byte[] buffer, int offset, bool bigEndian, float value)
        {
            // BitConverter yields bytes in the platform's native order, which is little endian on
            // usual hosts despite the variable name.
            byte[] floatBufferLE = BitConverter.GetBytes(value);

            // The value is true on a big-endian host. The copy is kept as-is when the requested
            // order matches the host order, and reversed otherwise.
            bool parserIsLittleEndian = !BitConverter.IsLittleEndian;

            if (bigEndian == parserIsLittleEndian)
            {
                buffer[offset + 0] = floatBufferLE[0];
                buffer[offset + 1] = floatBufferLE[1];
                buffer[offset + 2] = floatBufferLE[2];
                buffer[offset + 3] = floatBufferLE[3];
            }
            else
            {
                buffer[offset + 0] = floatBufferLE[3];
                buffer[offset + 1] = floatBufferLE[2];
                buffer[offset + 2] = floatBufferLE[1];
                buffer[offset + 3] = floatBufferLE[0];
            }

            return offset + 4;
        }

        /// <summary>
        /// Places a double value into bufer at given offset.
        /// </summary>
        /// <param name="buffer">Buffer where the values should be placed.</param>
        /// <param name="offset">Offset where double value should be placed.</param>
        /// <param name="bigEndian">Whether the Endianness of the value that should be placed is bigEndian or not.</param>
        /// <param name="value">The value that should be placed.</param>
        /// <returns>Index of next unused position in the buffer.</returns>
        public static int PlaceDoubleToBuffer(byte[] buffer, int offset, bool bigEndian, double value)
        {
            // Uses the same host-order test as PlaceFloatToBuffer, applied to all 8 bytes of the
            // double.
            byte[] doubleBufferLE = BitConverter.GetBytes(value);

            bool parserIsLittleEndian = !BitConverter.IsLittleEndian;

            if (bigEndian == parserIsLittleEndian)
            {
                buffer[offset + 0] = doubleBufferLE[0];
                buffer[offset + 1] = doubleBufferLE[1];
                buffer[offset + 2] = doubleBufferLE[2];
                buffer[offset + 3] = doubleBufferLE[3];
                buffer[offset + 4] = doubleBufferLE[4];
                buffer[offset + 5] = doubleBufferLE[5];
                buffer[offset + 6] = doubleBufferLE[6];
                buffer[offset + 7] = doubleBufferLE[7];
            }
            else
            {
                buffer[offset + 0] = doubleBufferLE[7];
                buffer[offset + 1] = doubleBufferLE[6];
                buffer[offset + 2] = doubleBufferLE[5];
                buffer[offset + 3] = doubleBufferLE[4];
                buffer[offset + 4] = doubleBufferLE[3];
                buffer[offset + 5] = doubleBufferLE[2];
                buffer[offset + 6] = doubleBufferLE[1];
                buffer[offset + 7] = doubleBufferLE[0];
            }

            return offset + 8;
        }

        /// <summary>
        /// Places a string into buffer.
        /// </summary>
        /// <param name="buffer">Buffer where string should be placed.</param>
        /// <param name="offset">Buffer offset where string should be placed.</param>
        /// <param name="value">String value that should be placed.</param>
        /// <param name="nullTerminated">true if value of the string should be ended with null termination character. Default to value true.</param>
        /// <param name="encoding">String encoding to use. Default to value "ascii"</param>
        /// <returns>Index of next unused position in the buffer.</returns>
        public static int PlaceStringToBuffer(byte[] buffer, int offset, string value, bool nullTerminated = true, string encoding = "ascii")
        {
            // lastIndex is the position of the terminator when one is written, or else the last
            // character's position. The returned next offset is always lastIndex + 1. The check
            // counts the encoded bytes of the string in the requested encoding.
            Encoding stringEncoding = Encoding.GetEncoding(encoding);
            int byteCount = stringEncoding.GetByteCount(value);
            int lastIndex = nullTerminated ? byteCount + offset : byteCount + offset - 1;

            // If lastIndex equals buffer.Length, this check passes and the terminator write below
            // then throws IndexOutOfRangeException rather than ArgumentException.
            if (lastIndex > buffer.Length)
            {
                throw new ArgumentException("Allocated buffer is too short for the input string.");
            }

            // A null value throws before this line when value.Length is read above.
            stringEncoding.GetBytes(value, 0, value.Length, buffer, offset);

            if (nullTerminated)
            {
                buffer[lastIndex] = 0;
            }

            return lastIndex + 1;
        }

        /// <summary>
        /// Gets a string from buffer.
        /// </summary>
        /// <param name="buffer">Buffer where string is placed.</param>
        /// <param name="offset">Offset in a buffer where string is placed.</param>
        /// <param name="nextOffset">Offset value where next unused position in the buffer is.</param>
        /// <param name="encoding">String encoding that should be used. Default value is "acii".</param>
        /// <returns>Decoded string from buffer.</returns>
        public static string GetNullTerminatedStringFromBuffer(byte[] buffer, int offset, out int nextOffset, string encoding = "ascii")
        {
            // The scan starts at offset. A terminator found there gives an empty string and
            // nextOffset = offset + 1.
            int zeroIndex = 0;
            // If offset is at or past the buffer end, the loop never runs and zeroIndex stays 0,
            // so strLength goes negative and the empty string is returned.
            for (int i = offset; i < buffer.Length; ++i)
            {
                if (buffer[i] == 0)
                {
                    zeroIndex = i;
                    break;
                }
                else if (i == buffer.Length - 1)
                {
                    // This is reached only when the last byte is checked and is not zero, so a
                    // buffer without a terminator always throws.
                    throw new ArgumentException("Buffer doesn't contain null character.");
                }
            }

            nextOffset = zeroIndex + 1;

            int strLength = zeroIndex - offset;

            string retVal = string.Empty;
            if (strLength > 0)
            {
                try
                {
                    retVal = Encoding.GetEncoding(encoding).GetString(buffer, offset, strLength);
                }
                catch (Exception exc)
                {
                    // Decoding errors are rethrown as ArgumentException with only the inner
                    // message kept. The original exception is not attached.
                    throw new ArgumentException(string.Format("Cannot parse null terminated string from buffer. {0}", exc.Message));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets Int16 value from buffer at given offset.
        /// </summary>
        /// <param name="buffer">Buffer with value.</param>
        /// <param name="offset">Offset in buffer where Int16 value is.</param>
        /// <param name="bigEndian">True if Int16 value is in bigEndian order.</param>
        /// <returns>Int16 value from buffer.</returns>
        public static Int16 GetInt16FromBuffer(byte[] buffer, int offset, bool bigEndian)
        {
            // The unsigned result is reinterpreted as signed. Bytes FF FE read big endian give
            // 0xFFFE, which becomes -2.
            return (Int16)ParsingHelpers.GetUInt16FromBuffer(buffer, offset, bigEndian);
        }

        /// <summary>
        /// Gets UInt16 value from buffer at offset.
        /// </summary>
        /// <param name="buffer">Buffer containing UInt16 value.</param>
        /// <param name="offset">Offset in buffer where UInt16 value is.</param>
        /// <param name="bigEndian">True if UInt16 value is in bigEndian order.</param>
        /// <returns>UInt16 value from buffer.</returns>
        public static UInt16 GetUInt16FromBuffer(byte[] buffer, int offset, bool bigEndian)
        {
            if (bigEndian)
            {
                // The shift and add happen in int and are then truncated to 16 bits. Example: 12
                // 34 big endian gives 0x1234.
                return (UInt16)((buffer[offset] << 8) + (buffer[offset + 1]));
            }
            else
            {
                return (UInt16)((buffer[offset]) + (buffer[offset + 1] << 8));
            }
        }

        /// <summary>
        /// Gets Int32 value from buffer at offset.
        /// </summary>
        /// <param name="buffer">Buffer containing Int32 value.</param>
        /// <param name="offset">Offset in buffer where Int32 value is.</param>
        /// <param name="bigEndian">True if Int32 value is in bigEndian order.</param>
        /// <returns>Int32 value from buffer.</returns>
        public static Int32 GetInt32FromBuffer(byte[] buffer, int offset, bool bigEndian)
        {
            // The unsigned result is reinterpreted as two's complement. For example, 0xFFFFFFFF
            // becomes -1.
            return (Int32)ParsingHelpers.GetUInt32FromBuffer(buffer, offset, bigEndian);
        }

        /// <summary>
        /// Gets UInt32 value from buffer at offset.
        /// </summary>
        /// <param name="buffer">Buffer containing UInt32 value.</param>
        /// <param name="offset">Offset in buffer where UInt32 value is.</param>
        /// <param name="bigEndian">True if UInt32 value is in bigEndian order.</param>
        /// <returns>UInt32 value from buffer.</returns>
        public static UInt32 GetUInt32FromBuffer(byte[] buffer, int offset, bool bigEndian)
        {
            if (bigEndian)
            {
                // Shifting a byte left by 24 in int can produce a negative value when the top bit
                // is set. The cast back to UInt32 keeps the original bit pattern.
                return (UInt32)((buffer[offset] << 24) + (buffer[offset + 1] << 16) + (buffer[offset + 2] << 8) + (buffer[offset + 3]));
            }
            else
            {
                return (UInt32)((buffer[offset]) + (buffer[offset + 1] << 8) + (buffer[offset + 2] << 16) + (buffer[offset + 3] << 24));
            }
        }

        /// <summary>
        /// Gets UInt64 value from buffer at offset.
        /// </summary>
        /// <param name="buffer">Buffer containing UInt64 value.</param>
        /// <param name="offset">Offset in buffer where UInt64 value is.</param>
        /// <param name="bigEndian">True if the value is in bigEndian order.</param>
        /// <returns>UInt64 value from buffer.</returns>
        public static UInt64 GetUInt64FromBuffer(byte[] buffer, int offset, bool bigEndian)
        {
            UInt32 upper;
            UInt32 lower;

            if (bigEndian)
            {
                upper = GetUInt32FromBuffer(buffer, offset, true);
                lower = GetUInt32FromBuffer(buffer, offset + 4, true);
            }
            else
            {
                // In little-endian order the upper half is in the second four bytes. This mirrors
                // how PlaceUInt64ToBuffer writes it.
                upper = GetUInt32FromBuffer(buffer, offset + 4, false);
                lower = GetUInt32FromBuffer(buffer, offset, false);
            }

            return ((UInt64)upper << 32) | lower;
        }

        /// <summary>
        /// Gets float value from given buffer at given offset.
        /// </summary>
        /// <param name="buffer">Buffer containing float value.</param>
        /// <param name="offset">Offset is buffer where float value is placed.</param>
        /// <param name="bigEndian">True if the placed data is bigEndian.</param>
        /// <returns>float value from buffer.</returns>
        public static float GetFloatFromBuffer(byte[] buffer, int offset, bool bigEndian)
        {
            // A temporary copy is built in host order so that BitConverter.ToSingle reads it
            // correctly.
            byte[] floatBufferLE = new byte[4];

            bool parserIsLittleEndian = !BitConverter.IsLittleEndian;

            if (bigEndian == parserIsLittleEndian)
            {
                floatBufferLE[0] = buffer[offset];
                floatBufferLE[1] = buffer[offset + 1];
                floatBufferLE[2] = buffer[offset + 2];
                floatBufferLE[3] = buffer[offset + 3];
            }
            else
            {
                floatBufferLE[0] = buffer[offset + 3];
                floatBufferLE[1] = buffer[offset + 2];
                floatBufferLE[2] = buffer[offset + 1];
                floatBufferLE[3] = buffer[offset + 0];
            }

            return BitConverter.ToSingle(floatBufferLE, 0);
        }

        /// <summary>
        /// Creates a string containing a formatted hex dump of data.
        /// </summary>
        /// <param name="bytes">The buffer from which to extract the dump.</param>
        /// <param name="offset">Start index in the buffer.</param>
        /// <param name="length">No. of bytes to use for dump.</param>
        /// <param name="bytesPerLine">Number of bytes in a dump line.</param>
        /// <returns>String containing a formatted hex dump of data.</returns>
        public static string HexDump(byte[] bytes, int offset = 0, int length = 0, int bytesPerLine = 16)
        {
            if (bytes == null)
            {
                // A null buffer gives a readable placeholder instead of throwing.
                return "<null>";
            }

            const int addressCharsCount = 11; // 8 for address and 3 spaces

            int bytesLength = bytes.Length;

            // A length of 0 means the whole buffer. A nonzero length counts bytes from offset,
            // because the loop below starts at offset and stops at bytesLength.
            if (length != 0)
            {
                bytesLength = Math.Min(offset + length, bytes.Length);
            }

            char[] HexChars = "0123456789ABCDEF".ToCharArray();

            int firstCharColumn = addressCharsCount;
            // Each line is laid out as 8 address characters and 3 spaces, then 3 columns per byte,
            // one extra space per group of 8 bytes, and 2 spaces before the character column.
            // Example: with 16 bytes per line, 11 + 48 + 1 + 2 gives column 62.
            int firstBlockColumn = firstCharColumn + bytesPerLine * 3 + (bytesPerLine - 1) / 8 + 2;
            int lineLength = firstBlockColumn + bytesPerLine + Environment.NewLine.Length;
            // The line buffer is reused for every row. Every column written in the inner loop is
            // overwritten each row, so no stale characters carry over.
            char[] line = (new String(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();
            StringBuilder result = new StringBuilder((bytesLength + bytesPerLine - 1) / bytesPerLine * lineLength);

            for (int i = offset; i < bytesLength; i += bytesPerLine)
            {
                // The address is the absolute buffer index, not a position relative to offset,
                // printed as 8 hex digits.
                line[0] = HexChars[(i >> 28) & 0xF];
                line[1] = HexChars[(i >> 24) & 0xF];
                line[2] = HexChars[(i >> 20) & 0xF];
                line[3] = HexChars[(i >> 16) & 0xF];
                line[4] = HexChars[(i >> 12) & 0xF];
                line[5] = HexChars[(i >> 8) & 0xF];
                line[6] = HexChars[(i >> 4) & 0xF];
                line[7] = HexChars[(i >> 0) & 0xF];

                int hexColumn = firstCharColumn;
                int charColumn = firstBlockColumn;

                for (int j = 0; j < bytesPerLine; j++)
                {
                    // This adds the extra separator space before every eighth byte, matching the
                    // one counted in firstBlockColumn.
                    if (j > 0 && (j & 7) == 0) hexColumn++;
                    // Positions past the data on the last row are filled with blanks so the
                    // character column stays aligned.
                    if (i + j >= bytesLength)
                    {
                        line[hexColumn] = ' ';
                        line[hexColumn + 1] = ' ';
                        line[charColumn] = ' ';
                    }
                    else
                    {
                        byte b = bytes[i + j];
                        line[hexColumn] = HexChars[(b >> 4) & 0xF];
                        line[hexColumn + 1] = HexChars[b & 0xF];
                        line[charColumn] = (char)(b < 32 ? 0xb7 : b); // arbitrary to make control characters "visible"
                    }
                    hexColumn += 3;
                    charColumn++;
                }
                result.Append(line);
            }
            return result.ToString();
        }

        /// <summary>
        /// Converts a number represented by a single bcd coded byte to an integer.
        /// </summary>
        /// <param name="bcd">BCD coded byte to convert.</param>
        /// <returns>Integer value of a given BCD byte.</returns>
        public static int BcdToInt(byte bcd)
        {
            // There is no validation; nibbles above 9 still add up. For example, 0x1A gives 20.
            // Example: 0x42 gives 42.
            return 10 * (bcd >> 4) + (bcd & 0x0F);
        }

        /// <summary>
        /// Converts a byte value to a byte value represented by a single bcd coded byte.
        /// </summary>
        /// <param name="bt">Byte-value to convert.</param>
        /// <returns>BCD coded byte.</returns>
        public static byte ByteToBcd(byte bt)
        {
            // This is only meaningful for 0 to 99. Values of 100 or more overflow the high nibble.
            // Example: 42 gives 0x42.
            return (byte)(((bt / 10) << 4) + (bt % 10));
        }
    }
}
