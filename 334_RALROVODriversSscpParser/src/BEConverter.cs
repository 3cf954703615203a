/*
 * Reads and writes big-endian integers, floating-point values, tick-based dates, length-prefixed
 * byte blocks and a 7-bit variable-length integer format in caller-supplied byte arrays. Readers
 * take an offset and return the value. Writers return the offset just past the bytes they wrote,
 * so calls can be chained to lay out fields one after another. 64-bit fields are handled as two
 * 32-bit halves with the high half first, and DateTime and TimeSpan travel as 64-bit tick counts.
 * Apart from the maxLength limit in Get7BitUint, no method checks array bounds.
 */
using System;

namespace RALROVO.Drivers.SscpParser
{
    public static class BEConverter
    {
        #region Uint16

        public static UInt16 GetUint16FromBuffer(Byte[] buffer, Int32 offset)
        {
            // The first byte is the high byte, so 0x12 0x34 reads as 0x1234.
            var uint16 = (UInt16) ((buffer[offset]<<8) + buffer[offset + 1]);
            return uint16;
        }

        #endregion

        #region Uint32

        public static UInt32 GetUint32FromBuffer(Byte[] buffer, Int32 offset)
        {
            // Each byte is moved to its place, most significant first, so 0x01 0x02 0x03 0x04
            // reads as 0x01020304.
            var uint32 = (UInt32) (buffer[offset] << 24) + 
                         (UInt32)(buffer[offset + 1] << 16) + 
                         (UInt32)(buffer[offset + 2] << 8) + 
                         buffer[offset + 3];
            return uint32;
        }

        #endregion

        #region Uint64

        public static UInt64 GetUint64FromBuffer(Byte[] buffer, Int32 offset)
        {
            var residue = (UInt64) GetUint32FromBuffer(buffer, offset);
            var integral = GetUint32FromBuffer(buffer, offset + sizeof(UInt32));
            // The first four bytes become the upper 32 bits, so 00 00 00 01 00 00 00 02 reads as
            // 0x0000000100000002.
            var uint64 = (residue << (sizeof(UInt32)*8)) + integral;
            return uint64;
        }

        #endregion

        #region DateTime

        public static DateTime GetDateTimeFromBuffer(Byte[] buffer, Int32 offset)
        {
            // The value is used as a tick count for a DateTime whose Kind is Unspecified; a value
            // above DateTime.MaxValue.Ticks makes the constructor throw.
            return new DateTime((Int64)GetUint64FromBuffer(buffer, offset));
        }

        public static TimeSpan GetTimeSpanFromBuffer(Byte[] buffer, Int32 offset)
        {
            // TimeSpan accepts any Int64, so a stored value with its top bit set reads back as a
            // negative span.
            return new TimeSpan((Int64)GetUint64FromBuffer(buffer, offset));
        }

        #endregion

        #region Set value

        public static Int32 SetUint16ToBuffer(Byte[] buffer, Int32 offset, UInt16 value)
        {
            buffer[offset] = (Byte)(value >> 8);
            buffer[offset + 1] = (Byte)(value & 0x00FF);
            return offset + sizeof(UInt16);
        }

        public static Int32 SetUint32ToBuffer(Byte[] buffer, Int32 offset, UInt32 value)
        {
            buffer[offset] = (Byte)(value >> 24);
            buffer[offset + 1] = (Byte)((value >> 16) & (UInt32)0xFF);
            buffer[offset + 2] = (Byte)((value >> 8) & (UInt32)(0xFF));
            buffer[offset + 3] = (Byte)(value & (UInt32)0xFF);
            return offset + sizeof(UInt32);
        }

        /// <summary>
        /// Only the low 16 bits of value are stored: -2 writes 0xFF 0xFE, and larger values lose
        /// their upper bits.
        /// </summary>
        public static Int32 SetSint16ToBuffer(Byte[] buffer, Int32 offset, Int32 value)
        {
            buffer[offset] = (Byte)(value >> 8);
            buffer[offset + 1] = (Byte)(value & 0x00FF);
            return offset + 2;
        }

        public static Int32 SetSint32ToBuffer(Byte[] buffer, Int32 offset, Int32 value)
        {
            buffer[offset] = (Byte)(value >> 24);
            buffer[offset + 1] = (Byte)((value >> 16) & 0xFF);
            buffer[offset + 2] = (Byte)((value >> 8) & 0xFF);
            buffer[offset + 3] = (Byte)(value & 0xFF);
            return offset + 4;
        }

        public static Int32 SetUint64ToBuffer(Byte[] buffer, Int32 offset, UInt64 value)
        {
            offset = SetUint32ToBuffer(buffer, offset, (UInt32)(value >> 32));
            offset = SetUint32ToBuffer(buffer, offset, (UInt32)((value & 0xFFFFFFFF)));
            return offset; 
        }

        public static Int32 SetSint64ToBuffer(Byte[] buffer, Int32 offset, Int64 value)
        {
            // The arithmetic shift carries the sign into the high half, and the low half is masked
            // before both halves are written big-endian.
            offset = SetSint32ToBuffer(buffer, offset, (Int32)(value >> 32));
            offset = SetSint32ToBuffer(buffer, offset, (Int32)((value & 0xFFFFFFFF)));
            return offset; 
        }

        #endregion

        public static Single GetFloat32FromBuffer(Byte[] buffer, Int32 offset)
        {
            var bytes = new Byte[4];
            // Reversing on little-endian hosts gives BitConverter native byte order, so the result
            // does not depend on the host.
            RotateBytes(bytes, 0, buffer, offset, 4);
            return BitConverter.ToSingle(bytes, 0);
        }

        public static Double GetDoubleFromBuffer(Byte[] buffer, Int32 offset)
        {
            var bytes = new Byte[8];
            RotateBytes(bytes, 0, buffer, offset, 8);
            return BitConverter.ToDouble(bytes, 0);
        }


        public static Int32 SetFloat32ToBuffer(Byte[] buffer, Int32 offset, Single value)
        {
            var bytes = BitConverter.GetBytes(value);
            RotateBytes(buffer, offset, bytes, 0, 4);
            return offset + 4;
        }

        public static Int32 SetDoubleToBuffer(Byte[] buffer, Int32 offset, Double value)
        {
            var bytes = BitConverter.GetBytes(value);
            RotateBytes(buffer, offset, bytes, 0, 8);
            return offset + 8;
        }

        /// <summary>
        /// Copies len bytes, reversed on little-endian hosts, so with len 4 destination gets
        /// source[3] through source[0]. The float and double readers and writers all use it in both
        /// directions.
        /// </summary>
        private static void RotateBytes(Byte[] destination, Int32 destOffset, Byte[] source, Int32 srcOffset, Int32 len)
        {
            if (BitConverter.IsLittleEndian)
                for (var i = 1; i <= len; i++)
                    destination[destOffset + i - 1] = source[srcOffset + len - i];
            else
                for (var i = 0; i < len; i++)
                    destination[destOffset + i] = source[srcOffset + i];
        }

        public static Int32 SetDateTimeToBuffer(Byte[] buffer, Int32 offset, DateTime value)
        {
            var ticks = value.Ticks;
            return SetUint64ToBuffer(buffer, offset, (UInt64)ticks);
        }

        public static Int32 SetRawDataToBuffer(Byte[] buffer, Int32 offset, Byte[] data, Byte length)
        {
            // A one-byte length prefix comes first, so 1 + length bytes are written, and data must
            // hold at least length bytes.
            buffer[offset++] = length;
            for (int i = 0; i < length; i++)
                buffer[offset++] = data[i];
            return offset;
        }

        public static Int32 SetRawDataToBuffer(Byte[] buffer, Int32 offset, Byte[] data, UInt16 length)
        {
            // This overload uses a two-byte big-endian prefix, which allows up to 65535 data
            // bytes.
            offset = SetUint16ToBuffer(buffer, offset, length);
            for (int i = 0; i < length; i++)
                buffer[offset++] = data[i];
            return offset;
        }

        /// <summary>
        /// Groups of 7 bits arrive most significant first, and a set top bit means another byte
        /// follows. Reading stops at a byte with a clear top bit or at maxLength. Because offset is
        /// passed by ref, it ends past the value, so 0x81 0x00 reads as 128 and advances offset by
        /// 2.
        /// </summary>
        public static UInt32 Get7BitUint(Byte[] buffer, ref Int32 offset, Int32 maxLength)
        {
            var length = 0u;
            while (offset < maxLength)
            {
                length = (length << 7) | (uint)(buffer[offset] & 0x7F);
                if ((buffer[offset++] & 0x80) == 0) break;
            }
            return length;
        }

        public static Int32 Set7BitUInt(Byte[] buffer, Int32 offset, UInt32 data)
        {
            // ln becomes the smallest count with data below 2^(7·ln), so 127 needs one byte and
            // 128 needs two. The 1UL keeps the shift for five groups from overflowing.
            var ln = 1;
            while (data >= (1UL << (7 * ln))) ln++;
            for (var i = 0; i < ln; i++)
            {
                // Bytes are filled from last to first. The final byte holds the low 7 bits with
                // the top bit clear, and earlier bytes set 0x80, so 128 is written as 0x81 0x00,
                // which Get7BitUint reads back.
                buffer[offset + ln - i - 1]
                    = (Byte)((data & 0x7F) | (UInt32)(i > 0 ? 0x80 : 0));
                data >>= 7;
            }
            return offset + ln;
        }
    }
}
