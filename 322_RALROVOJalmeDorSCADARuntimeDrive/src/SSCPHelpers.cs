/*
 * Converts values between SSCP wire bytes and runtime types for each elementary type, in
 * big-endian order through BEConverter. GetTypeSizeInBits and GetAlvoTixType describe a type.
 * GetRawDataFromAlvotixValue encodes a runtime value into a buffer, and ParseValue decodes bytes
 * back into one. All integer kinds travel as long, REAL and LREAL as double, and the four time
 * kinds as DateTime built from a 64-bit tick count. The basic integer time program uses 42
 * four-byte slots, each a start minute and a 16-bit value. GetRealTPGFromByteArray reads
 * eight-byte real time-program entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
    public class SSCPHelpers
    {
        static readonly TimeSpan MinutesInWeekTs = TimeSpan.FromDays(7);
        /// <summary>
        /// 7 × 24 × 60 = 10080, which fits in a ushort; ParseValue uses it as the largest valid
        /// slot start minute.
        /// </summary>
        static readonly ushort MinutesInWeek = (ushort)MinutesInWeekTs.TotalMinutes;
        /// <summary>
        /// Returns -1 for any type without a case: STRING, BASIC_REAL_TPG, BASIC_BOOL_TPG and
        /// ALARM_POINT. BASIC_INT_TPG gives 0. The time kinds give 64 because they are sent as
        /// 8-byte tick counts.
        /// </summary>
        public static int GetTypeSizeInBits(ElementarySTType type)
        {
            int length = -1;
            switch (type)
            {
                case ElementarySTType.BASIC_INT_TPG:
                    length = 0;
                    break;
                case ElementarySTType.SINT:
                    length = 8;
                    break;
                case ElementarySTType.INT:
                    length = 16;
                    break;
                case ElementarySTType.DINT:
                    length = 32;
                    break;
                case ElementarySTType.LINT:
                    length = 64;
                    break;
                case ElementarySTType.USINT:
                    length = 8;
                    break;
                case ElementarySTType.UINT:
                    length = 16;
                    break;
                case ElementarySTType.UDINT:
                    length = 32;
                    break;
                case ElementarySTType.ULINT:
                    length = 64;
                    break;
                case ElementarySTType.BOOL:
                    length = 1;
                    break;
                case ElementarySTType.BYTE:
                    length = 8;
                    break;
                case ElementarySTType.WORD:
                    length = 16;
                    break;
                case ElementarySTType.DWORD:
                    length = 32;
                    break;
                case ElementarySTType.LWORD:
                    length = 64;
                    break;
                case ElementarySTType.REAL:
                    length = 32;
                    break;
                case ElementarySTType.LREAL:
                    length = 64;
                    break;
                case ElementarySTType.TIME:
                case ElementarySTType.DATE:
                case ElementarySTType.TOD:
                case ElementarySTType.DT:
                    length = 64;
                    break;

            }
            return length;
        }

        /// <summary>
        /// Returns null for the time-program kinds and ALARM_POINT. Unsigned 64-bit kinds also map
        /// to long, so values above long.MaxValue appear negative once parsed.
        /// </summary>
        public static Type GetAlvoTixType(ElementarySTType stType)
        {
            switch (stType)
            {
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
                    return typeof(long);
                case ElementarySTType.BOOL:
                    return typeof(bool);
                case ElementarySTType.REAL:
                case ElementarySTType.LREAL:
                    return typeof(double);
                case ElementarySTType.TIME:
                case ElementarySTType.DATE:
                case ElementarySTType.TOD:
                case ElementarySTType.DT:
                    return typeof(DateTime);
                case ElementarySTType.STRING:
                    return typeof(string);
            }
            return null;
        }

        /// <summary>
        /// Writes the value big-endian starting at offset. The caller must size the buffer for the
        /// type. Types without a case leave the buffer untouched.
        /// </summary>
        public static void GetRawDataFromAlvotixValue(byte[] buffer, int offset, object value, ElementarySTType stType)
        {

            switch (stType)
            {
                case ElementarySTType.SINT:
                case ElementarySTType.USINT:
                case ElementarySTType.BYTE:
                    // The cast keeps the low 8 bits without checking, so 300 is written as 44 and
                    // -1 as 0xFF.
                    buffer[offset] = unchecked((byte)Convert.ToInt64(value));
                    break;
                case ElementarySTType.INT:
                case ElementarySTType.UINT:
                case ElementarySTType.WORD:
                    // Keeps the low 16 bits, so -2 is written as 0xFFFE.
                    BEConverter.SetUint16ToBuffer(buffer, offset, unchecked((UInt16)Convert.ToInt64(value)));
                    break;
                case ElementarySTType.DINT:
                case ElementarySTType.UDINT:
                case ElementarySTType.DWORD:
                    BEConverter.SetUint32ToBuffer(buffer, offset, unchecked((UInt32)Convert.ToInt64(value)));
                    break;
                case ElementarySTType.LINT:
                case ElementarySTType.ULINT:
                case ElementarySTType.LWORD:
                    // A boxed UInt64 is used as is, because Convert.ToInt64 would throw
                    // OverflowException for values above long.MaxValue.
                    BEConverter.SetUint64ToBuffer(buffer, offset, value is UInt64 ? (UInt64)value : unchecked((UInt64)Convert.ToInt64(value)));
                    break;
                case ElementarySTType.BOOL:
                    buffer[0] = Convert.ToByte(value);
                    break;

                case ElementarySTType.REAL:
                    BEConverter.SetFloat32ToBuffer(buffer, offset, Convert.ToSingle(value));
                    break;
                case ElementarySTType.LREAL:
                    BEConverter.SetDoubleToBuffer(buffer, offset, Convert.ToDouble(value));
                    break;
                case ElementarySTType.TIME:
                case ElementarySTType.DATE:
                case ElementarySTType.TOD:
                case ElementarySTType.DT:
                    // Stores the DateTime tick count; ParseValue rebuilds the DateTime from the
                    // same count, and DateTimeKind is not kept.
                    BEConverter.SetUint64ToBuffer(buffer, offset, (UInt64)((DateTime)value).Ticks);
                    break;
                case ElementarySTType.STRING:
                    // The whole buffer is zeroed first, so the bytes after the text are NUL, which
                    // ParseValue treats as the end of the string. The buffer must hold offset plus
                    // two bytes per character, or GetBytes throws.
                    string stringValue = (string)value;
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        buffer[i] = 0x00;
                    }
                    Encoding.BigEndianUnicode.GetBytes(stringValue, 0, stringValue.Length, buffer, offset);
                    break;
                case ElementarySTType.BASIC_INT_TPG:
                    BasicTpgValue basTpg = (BasicTpgValue)value;
                    // Only the first 42 items are written, each in 4 bytes, so the layout is 168
                    // bytes from offset. The start time is truncated to whole minutes, so 90.5
                    // minutes is sent as 90.
                    var len = Math.Min(42, basTpg.WeekItems.Length);
                    for (int i = 0; i < len; i++)
                    {
                        BEConverter.SetUint16ToBuffer(buffer, offset + 4 * i, (ushort)basTpg.WeekItems[i].StartTime.TotalMinutes);
                        BEConverter.SetUint16ToBuffer(buffer, offset + 4 * i + 2, (ushort)basTpg.WeekItems[i].Int16Value);
                    }

                    // Unused slots get start 0xFFFF (65535), which is above the 10080-minute
                    // limit, so ParseValue stops counting at the first padded slot.
                    for (; len < 42; len++)
                    {
                        BEConverter.SetUint16ToBuffer(buffer, offset + 4 * len, (ushort)0xFFFF);
                        BEConverter.SetUint16ToBuffer(buffer, offset + 4 * len + 2, (ushort)0x00);
                    }
                    break;
            }
        }

        /// <summary>
        /// Always decodes from index 0 of data and returns null for types without a case.
        /// </summary>
        public static object ParseValue(byte[] data, ElementarySTType stType)
        {
            object result = null;
            switch (stType)
            {
                case ElementarySTType.SINT:
                    // Casting through sbyte sign-extends, so 0xFF becomes -1, while USINT below
                    // turns the same byte into 255.
                    result = (long)((sbyte)data[0]);
                    break;
                case ElementarySTType.INT:
                    // 0xFFFE becomes -2 through the Int16 cast, while UINT turns it into 65534.
                    result = (long)((Int16)BEConverter.GetUint16FromBuffer(data, 0));
                    break;

                case ElementarySTType.DINT:
                    result = (long)((Int32)BEConverter.GetUint32FromBuffer(data, 0));
                    break;
                case ElementarySTType.LINT:
                case ElementarySTType.ULINT:
                case ElementarySTType.LWORD:
                    // Unsigned values above long.MaxValue wrap, so a ULINT of all 0xFF bytes
                    // becomes -1.
                    result = (long)BEConverter.GetUint64FromBuffer(data, 0);
                    break;
                case ElementarySTType.USINT:
                case ElementarySTType.BYTE:
                    result = (long)data[0];
                    break;
                case ElementarySTType.UINT:
                case ElementarySTType.WORD:
                    result = (long)BEConverter.GetUint16FromBuffer(data, 0);
                    break;
                case ElementarySTType.UDINT:
                case ElementarySTType.DWORD:
                    result = (long)BEConverter.GetUint32FromBuffer(data, 0);
                    break;
                case ElementarySTType.BOOL:
                    // Any non-zero first byte counts as true.
                    result = data[0] != 0;
                    break;
                case ElementarySTType.REAL:
                    result = (double)BEConverter.GetFloat32FromBuffer(data, 0);
                    break;
                case ElementarySTType.LREAL:
                    result = BEConverter.GetDoubleFromBuffer(data, 0);
                    break;
                case ElementarySTType.TIME:
                case ElementarySTType.DATE:
                case ElementarySTType.TOD:
                case ElementarySTType.DT:
                    // The DateTime constructor throws ArgumentOutOfRangeException if the count is
                    // above DateTime.MaxValue.Ticks.
                    result = new DateTime((Int64)BEConverter.GetUint64FromBuffer(data, 0));
                    break;
                case ElementarySTType.STRING:
                    // Decodes the whole array as UTF-16 big-endian and cuts at the first NUL, so
                    // the bytes 00 41 00 42 00 00 give "AB".
                    string resString = Encoding.BigEndianUnicode.GetString(data);
                    if (resString != null)
                    {
                        var endiIndex = resString.IndexOf('\0');
                        if (endiIndex >= 0)
                        {
                            resString = resString.Remove(endiIndex);
                        }
                    }
                    result = resString;
                    break;
                case ElementarySTType.BASIC_INT_TPG:
                    // Counts the leading slots whose start minute is at most 10080, stopping at
                    // the first larger one. Three real slots followed by 0xFFFF padding give a
                    // count of 3.
                    int cnt = 0;
                    for (int i = 0; i < data.Length; i += 4)
                    {
                        if (BEConverter.GetUint16FromBuffer(data, i) > MinutesInWeek)
                        {
                            break;
                        }

                        cnt++;
                    }

                    BasicTpgValueItem[] tpgItems = new BasicTpgValueItem[cnt];
                    for (int i = 0; i < cnt; i++)
                    {
                        BasicTpgValueItem item = new BasicTpgValueItem();
                        item.StartTime = TimeSpan.FromMinutes(BEConverter.GetUint16FromBuffer(data, 4 * i));
                        item.Int16Value = (Int16)BEConverter.GetUint16FromBuffer(data, 4 * i + 2);
                        // Float and bool forms are derived from the 16-bit value: -5 gives -5.0
                        // and false, and 1 gives 1.0 and true.
                        item.Float32Value = item.Int16Value;
                        item.BoolValue = item.Int16Value > 0;
                        tpgItems[i] = item;
                    }
                    result = new BasicTpgValue { WeekItems = tpgItems };
                    break;
            }
            return result;
        }

        /// <summary>
        /// Each entry is 8 bytes: a 4-byte start in seconds followed by a 4-byte float. A length
        /// that is not a multiple of 8 drops the remainder, so 20 bytes give 2 entries.
        /// </summary>
        public static TPGValue GetRealTPGFromByteArray(byte[] buffer, int offset, int length)
        {
            int elementCount = length / 8;
            TPGItem[] items = new TPGItem[elementCount];
            for (int i = 0; i < elementCount; i++)
            {
                items[i].DoubleValue = BEConverter.GetFloat32FromBuffer(buffer, offset + i * 8 + 4);
                items[i].Start = TimeSpan.FromSeconds(BEConverter.GetUint32FromBuffer(buffer, offset + i * 8));
                if (i != elementCount - 1)
                {
                    // An entry ends where the next one starts; the last entry's End is not set
                    // here.
                    items[i].End = TimeSpan.FromSeconds(BEConverter.GetUint32FromBuffer(buffer, offset + (i + 1) * 8));
                }

            }
            return TPGValue.CreateWellDefined(items);
        }
    }
}
