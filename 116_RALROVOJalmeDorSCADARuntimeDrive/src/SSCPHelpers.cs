/*
 * Converts between SSCP elementary types and runtime values. GetTypeSizeInBits and GetAlvoTixType
 * map an ElementarySTType to a bit width and to the .NET type used on the runtime side. Every
 * integer type widens to Int64, REAL and LREAL become Double, and the four time types become
 * DateTime. GetRawDataFromAlvotixValue encodes a runtime value into big-endian bytes for writing,
 * and ParseValue decodes raw bytes back, so the two must stay mirror images for each type.
 * GetRealTPGFromByteArray turns a packed array of seconds/float records into a TPGValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
    public class SSCPHelpers
    {
        private static readonly TimeSpan MinutesInWeekTs = TimeSpan.FromDays(7);
        /// <summary>
        /// Seven days come to 10080 minutes, which fits in UInt16.
        /// </summary>
        private static readonly UInt16 MinutesInWeek = (UInt16)MinutesInWeekTs.TotalMinutes;

        #region Public methods

        /// <summary>
        /// Any type not listed, such as STRING, returns -1, so a caller must check for a negative
        /// width before sizing a buffer from it. The four time types report 64 bits because they
        /// are carried as DateTime ticks.
        /// </summary>
        public static int GetTypeSizeInBits(ElementarySTType type)
        {
            int bits = -1;

            switch (type)
            {
                case ElementarySTType.SINT:
                    bits = 8;
                    break;
                case ElementarySTType.INT:
                    bits = 16;
                    break;
                case ElementarySTType.DINT:
                    bits = 32;
                    break;
                case ElementarySTType.LINT:
                    bits = 64;
                    break;
                case ElementarySTType.USINT:
                    bits = 8;
                    break;
                case ElementarySTType.UINT:
                    bits = 16;
                    break;
                case ElementarySTType.UDINT:
                    bits = 32;
                    break;
                case ElementarySTType.ULINT:
                    bits = 64;
                    break;
                case ElementarySTType.BOOL:
                    bits = 1;
                    break;
                case ElementarySTType.BYTE:
                    bits = 8;
                    break;
                case ElementarySTType.WORD:
                    bits = 16;
                    break;
                case ElementarySTType.DWORD:
                    bits = 32;
                    break;
                case ElementarySTType.LWORD:
                    bits = 64;
                    break;
                case ElementarySTType.REAL:
                    bits = 32;
                    break;
                case ElementarySTType.LREAL:
                    bits = 64;
                    break;
                case ElementarySTType.TIME:
                case ElementarySTType.DATE:
                case ElementarySTType.TOD:
                case ElementarySTType.DT:
                    bits = 64;
                    break;
            }

            return bits;
        }

        /// <summary>
        /// Any type not listed returns null.
        /// </summary>
        public static Type GetAlvoTixType(ElementarySTType stType)
        {
            switch (stType)
            {
                #region INT

                case ElementarySTType.SINT:
                case ElementarySTType.INT:
                case ElementarySTType.DINT:
                case ElementarySTType.LINT:
                case ElementarySTType.USINT:
                case ElementarySTType.UINT:
                case ElementarySTType.UDINT:
                case ElementarySTType.ULINT:
                case ElementarySTType.BYTE:
                case ElementarySTType.WORD:
                case ElementarySTType.DWORD:
                case ElementarySTType.LWORD:
                    return typeof(Int64);

                #endregion

                #region BOOL

                case ElementarySTType.BOOL:
                    return typeof(Boolean);

                #endregion

                #region REAL

                case ElementarySTType.REAL:
                case ElementarySTType.LREAL:
                    return typeof(Double);

                #endregion

                #region DATETIME

                case ElementarySTType.TIME:
                case ElementarySTType.DATE:
                case ElementarySTType.TOD:
                case ElementarySTType.DT:
                    return typeof(DateTime);

                #endregion

                #region STRING

                case ElementarySTType.STRING:
                    return typeof(String);

                #endregion

                #region Default

                default:
                    return null;

                #endregion
            }
        }

        /// <summary>
        /// Every case writes from index 0 of buffer in big-endian order, so buffer must hold at
        /// least the type's width in whole bytes (one byte for BOOL). An unlisted type writes
        /// nothing.
        /// </summary>
        public static void GetRawDataFromAlvotixValue(byte[] buffer, int offset, object value, ElementarySTType stType)
        {
            switch (stType)
            {
                #region 1 byte integers

                case ElementarySTType.SINT:
                case ElementarySTType.USINT:
                case ElementarySTType.BYTE:
                    {
                        // Converted through Int64 and truncated, so any numeric type is accepted
                        // and a negative SINT keeps its bit pattern.
                        buffer[0] = unchecked((byte)Convert.ToInt64(value));
                        break;
                    }

                #endregion

                #region 2 byte integers

                case ElementarySTType.INT:
                case ElementarySTType.UINT:
                case ElementarySTType.WORD:
                    {
                        // A negative INT such as -1 is written as its unsigned bit pattern, 65535.
                        BEConverter.SetUint16ToBuffer(buffer, 0, unchecked((UInt16)Convert.ToInt64(value)));
                        break;
                    }

                #endregion

                #region 4 byte integers

                case ElementarySTType.DINT:
                case ElementarySTType.UDINT:
                case ElementarySTType.DWORD:
                    {
                        BEConverter.SetUint32ToBuffer(buffer, 0, unchecked((UInt32)Convert.ToInt64(value)));
                        break;
                    }

                #endregion

                #region 8 byte integers

                case ElementarySTType.LINT:
                case ElementarySTType.ULINT:
                case ElementarySTType.LWORD:
                    {
                        // A UInt64 is unboxed directly because Convert.ToInt64 throws for values
                        // above Int64.MaxValue. Other numerics go through Int64, so -1 becomes
                        // 0xFFFFFFFFFFFFFFFF.
                        BEConverter.SetUint64ToBuffer(buffer, 0, value is UInt64 ? (UInt64)value : unchecked((UInt64)Convert.ToInt64(value)));
                        break;
                    }

                #endregion

                #region BOOL

                case ElementarySTType.BOOL:
                    {
                        // Convert.ToByte turns true into 1 and false into 0.
                        buffer[0] = Convert.ToByte(value);
                        break;
                    }

                #endregion

                #region 4 byte REAL

                case ElementarySTType.REAL:
                    {
                        // A Double is narrowed to float here, so digits beyond single precision
                        // are lost.
                        BEConverter.SetFloat32ToBuffer(buffer, 0, Convert.ToSingle(value));
                        break;
                    }

                #endregion

                #region 8 byte REAL

                case ElementarySTType.LREAL:
                    {
                        BEConverter.SetDoubleToBuffer(buffer, 0, Convert.ToDouble(value));
                        break;
                    }

                #endregion

                #region DATETIME

                case ElementarySTType.TIME:
                case ElementarySTType.DATE:
                case ElementarySTType.TOD:
                case ElementarySTType.DT:
                    {
                        // Use Ticks as internal 64 bit representation
                        BEConverter.SetUint64ToBuffer(buffer, 0, (UInt64)((DateTime)value).Ticks);
                        break;
                    }

                #endregion

                #region STRING

                case ElementarySTType.STRING:
                    {
                        String strValue = (String)value;

                        // Zero-filled first so that a string shorter than the buffer leaves
                        // trailing zeros, which ParseValue uses to find the end.
                        for (int i = 0; i < buffer.Length; i++)
                            buffer[i] = 0x00;

                        // Two bytes per UTF-16 code unit, high byte first, so "AB" becomes 00 41
                        // 00 42. GetBytes throws if the encoded string needs more room than the
                        // buffer has.
                        System.Text.Encoding.BigEndianUnicode.GetBytes(strValue, 0, strValue.Length, buffer, 0);

                        break;
                    }

                #endregion
            }
        }

        /// <summary>
        /// Reads big-endian bytes from index 0 and returns a boxed Int64, Boolean, Double, DateTime
        /// or String, matching GetAlvoTixType. An unlisted type returns null.
        /// </summary>
        public static object ParseValue(byte[] data, ElementarySTType stType)
        {
            Object outputObject = null;

            switch (stType)
            {
                #region SINT

                case ElementarySTType.SINT:
                    {
                        // Casting through sbyte sign-extends, so 0xFF reads as -1; the USINT/BYTE
                        // case below reads the same byte as 255.
                        outputObject = (Int64)(sbyte)data[0];
                        break;
                    }

                #endregion

                #region INT

                case ElementarySTType.INT:
                    {
                        // The same rule at 16 bits: 0xFFFF reads as -1 for INT but as 65535 for
                        // UINT/WORD.
                        outputObject = (Int64)(Int16)BEConverter.GetUint16FromBuffer(data, 0);
                        break;
                    }

                #endregion

                #region DINT

                case ElementarySTType.DINT:
                    {
                        outputObject = (Int64)(Int32)BEConverter.GetUint32FromBuffer(data, 0);
                        break;
                    }

                #endregion

                #region LINT, ULINT, LWORD

                case ElementarySTType.LINT:
                case ElementarySTType.ULINT:
                case ElementarySTType.LWORD:
                    {
                        // All three 64-bit types reinterpret the bits as signed, so an ULINT above
                        // Int64.MaxValue comes back negative. Writing that value back through
                        // GetRawDataFromAlvotixValue restores the same bits.
                        outputObject = (Int64)BEConverter.GetUint64FromBuffer(data, 0);
                        break;
                    }

                #endregion

                #region USINT, BYTE

                case ElementarySTType.USINT:
                case ElementarySTType.BYTE:
                    {
                        outputObject = (Int64)data[0];
                        break;
                    }

                #endregion

                #region UINT, WORD

                case ElementarySTType.UINT:
                case ElementarySTType.WORD:
                    {
                        outputObject = (Int64)BEConverter.GetUint16FromBuffer(data, 0);
                        break;
                    }

                #endregion

                #region UDINT, DWORD

                case ElementarySTType.UDINT:
                case ElementarySTType.DWORD:
                    {
                        outputObject = (Int64)BEConverter.GetUint32FromBuffer(data, 0);
                        break;
                    }

                #endregion

                #region BOOL

                case ElementarySTType.BOOL:
                    {
                        // Any nonzero byte reads as true.
                        outputObject = (data[0] != 0x00);
                        break;
                    }

                #endregion

                #region REAL

                case ElementarySTType.REAL:
                    {
                        // Widening float to double is exact, although the result shows float
                        // precision.
                        outputObject = (Double)BEConverter.GetFloat32FromBuffer(data, 0);
                        break;
                    }

                #endregion

                #region LREAL

                case ElementarySTType.LREAL:
                    {
                        outputObject = (Double)BEConverter.GetDoubleFromBuffer(data, 0);
                        break;
                    }

                #endregion

                #region DATETIME

                case ElementarySTType.TIME:
                case ElementarySTType.DATE:
                case ElementarySTType.TOD:
                case ElementarySTType.DT:
                    {
                        // Use Ticks as internal 64 bit representation
                        outputObject = new DateTime((Int64)(BEConverter.GetUint64FromBuffer(data, 0)));
                        break;
                    }

                #endregion

                #region STRING

                case ElementarySTType.STRING:
                    {
                        // Decodes the whole buffer as big-endian UTF-16 and then cuts at the first
                        // NUL, which drops the zero padding written on encode; 00 41 00 42 00 00
                        // gives "AB".
                        String strValue = System.Text.Encoding.BigEndianUnicode.GetString(data);

                        if (strValue != null)
                        {
                            int index = strValue.IndexOf('\0');
                            if (index >= 0)
                                strValue = strValue.Remove(index);
                        }

                        outputObject = strValue;
                        break;
                    }

                #endregion
            }
            return outputObject;
        }

        public static TPGValue GetRealTPGFromByteArray(byte[] buffer, int offset, int length)
        {

            /* data as array of [value; seconds] -> TPG
             * [c008c7b5][01020304]   [c008c7b5][XXXXXXXX]   [c008c7b5][yyyyyyyy]
             * |------------------| + |------------------| + |------------------| + ... =
             * tpg-value                seconds of change    next tpg-value
             * | 4 byte float value |   32 bit unsigned int (in seconds)
             *                        |     integer seconds of value =    |
             *                        |     seconds within x days         |
             *                        | x /7 for integer division | x % 7 |
             */

            int count = length / 8;
            // Each record is 8 bytes, and integer division ignores a partial tail: a length of 20
            // gives 2 items and skips the last 4 bytes.
            TPGItem[] items = new TPGItem[count];
            for (int i = 0; i < count; ++i)
            {
                // In the code, the float value sits in the second 4 bytes of the record and the
                // uint seconds in the first 4.
                items[i].DoubleValue = BEConverter.GetFloat32FromBuffer(buffer, offset + (i * 8 + 4));
                items[i].Start = TimeSpan.FromSeconds(BEConverter.GetUint32FromBuffer(buffer, offset + (i * 8)));
                // An item ends where the next one starts: with records at seconds 0 and 3600, item
                // 0 runs from 0 to 3600 s. The last item's End is left at its default.
                if (i != (count - 1))
                {
                    items[i].End = TimeSpan.FromSeconds(BEConverter.GetUint32FromBuffer(buffer, offset + ((i + 1) * 8)));
                }
            }
            return TPGValue.CreateWellDefined(items);
        }
        #endregion
    }
}
