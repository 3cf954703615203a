/*
 * Converts single element values between .NET objects and big-endian bytes for each element type,
 * and reports each type's width in bits. GetRawDataFromAlvotixValue writes a value into a
 * caller-supplied buffer at an offset, and ParseValue reads the same layouts back. Integer types
 * are returned as long, floats as double, time types as TimeSpan or DateTime, and schedules and
 * alarm points as their own structs. The class keeps no state, and every conversion goes through
 * BEConverter or Encoding.
 */
using RALROVO.Core.Time;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    internal class SscpHelpers
    {
        /// <summary>
        /// Returns the bit width of one value of the type. BOOL is 1 bit, the numeric and
        /// bit-string types are 8 to 64 bits, and every time and date type is 64 bits.
        /// BASIC_INT_TPG returns 0, and any type missing from the switch, such as STRING or
        /// ALARM_POINT, returns -1.
        /// </summary>
        public static int GetTypeSizeInBits(ElementType type)
        {
            int result = -1;
            switch (type)
            {
                case ElementType.SINT:
                    result = 8;
                    break;
                case ElementType.INT:
                    result = 16;
                    break;
                case ElementType.DINT:
                    result = 32;
                    break;
                case ElementType.LINT:
                    result = 64;
                    break;
                case ElementType.USINT:
                    result = 8;
                    break;
                case ElementType.UINT:
                    result = 16;
                    break;
                case ElementType.UDINT:
                    result = 32;
                    break;
                case ElementType.ULINT:
                    result = 64;
                    break;
                case ElementType.BOOL:
                    result = 1;
                    break;
                case ElementType.BYTE:
                    result = 8;
                    break;
                case ElementType.WORD:
                    result = 16;
                    break;
                case ElementType.DWORD:
                    result = 32;
                    break;
                case ElementType.LWORD:
                    result = 64;
                    break;
                case ElementType.REAL:
                    result = 32;
                    break;
                case ElementType.LREAL:
                    result = 64;
                    break;
                case ElementType.TIME:
                case ElementType.DATE:
                case ElementType.TOD:
                case ElementType.DT:
                case ElementType.LTIME:
                case ElementType.LDATE:
                case ElementType.LTOD:
                case ElementType.LDT:
                    result = 64;
                    break;
                case ElementType.BASIC_INT_TPG:
                    result = 0;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Writes value big-endian into buffer starting at offset, in the layout ParseValue reads.
        /// The buffer must have room for the type's full width, and types missing from the switch
        /// write nothing. The integer cases accept any value that Convert can turn into Int64.
        /// </summary>
        public static void GetRawDataFromAlvotixValue(byte[] buffer, int offset, object value, ElementType stType)
        {
            switch (stType)
            {
                case ElementType.SINT:
                case ElementType.USINT:
                case ElementType.BYTE:
                    // Converted through Int64 and truncated, so a negative SINT keeps its bit
                    // pattern.
                    buffer[offset] = unchecked((byte)Convert.ToInt64(value));
                    break;
                case ElementType.INT:
                case ElementType.UINT:
                case ElementType.WORD:
                    // Keeps the low 16 bits, so an INT of -2 is stored as 0xFFFE, which ParseValue
                    // sign-extends back to -2.
                    BEConverter.SetUint16ToBuffer(buffer, offset, unchecked((UInt16)Convert.ToInt64(value)));
                    break;
                case ElementType.DINT:
                case ElementType.UDINT:
                case ElementType.DWORD:
                    BEConverter.SetUint32ToBuffer(buffer, offset, unchecked((UInt32)Convert.ToInt64(value)));
                    break;
                case ElementType.LINT:
                case ElementType.ULINT:
                case ElementType.LWORD:
                    // A UInt64 is taken as it is, because Convert.ToInt64 throws an
                    // OverflowException above Int64.MaxValue. Other values go through Int64 and
                    // keep their two's-complement bits.
                    BEConverter.SetUint64ToBuffer(buffer, offset, value is UInt64 ? (UInt64)value : unchecked((UInt64)Convert.ToInt64(value)));
                    break;
                case ElementType.BOOL:
                    // Convert.ToByte turns true into 1 and false into 0. BOOL takes a whole byte
                    // here, even though GetTypeSizeInBits counts it as 1 bit.
                    buffer[offset] = Convert.ToByte(value);
                    break;
                case ElementType.REAL:
                    BEConverter.SetFloat32ToBuffer(buffer, offset, Convert.ToSingle(value));
                    break;
                case ElementType.LREAL:
                    BEConverter.SetDoubleToBuffer(buffer, offset, Convert.ToDouble(value));
                    break;
                case ElementType.TIME:
                case ElementType.DATE:
                case ElementType.TOD:
                case ElementType.DT:
                    {
                        // DateTime and TimeSpan values are stored as their raw 100 ns tick counts.
                        // ParseValue reads them back as TimeSpan for TIME and TOD and as DateTime
                        // for DATE and DT. Any other value is stored as Convert.ToUInt64 returns
                        // it.
                        if (value is DateTime)
                        {
                            BEConverter.SetUint64ToBuffer(buffer, offset, (ulong)(((DateTime)value).Ticks));
                        }
                        else if (value is TimeSpan)
                        {
                            BEConverter.SetUint64ToBuffer(buffer, offset, (ulong)(((TimeSpan)value).Ticks));
                        }
                        else
                        {
                            BEConverter.SetUint64ToBuffer(buffer, offset, Convert.ToUInt64(value));
                        }
                        break;
                    }
                case ElementType.LTIME:
                case ElementType.LDATE:
                case ElementType.LTOD:
                case ElementType.LDT:
                    {
                        if (value is DateTime)
                        {
                            // Stores nanoseconds since DateTimeHelper.EpochStart, since one tick
                            // is 100 ns. For example, a time 1 ms after the epoch is 10,000 ticks
                            // and is written as 1,000,000.
                            BEConverter.SetUint64ToBuffer(buffer, offset, (ulong)((((DateTime)value) - DateTimeHelper.EpochStart).Ticks * 100));
                        }
                        else if (value is TimeSpan)
                        {
                            // A TimeSpan is scaled the same way without an epoch, so 1 s
                            // (10,000,000 ticks) becomes 1,000,000,000.
                            BEConverter.SetUint64ToBuffer(buffer, offset, (ulong)(((TimeSpan)value).Ticks * 100));
                        }
                        else
                        {
                            BEConverter.SetUint64ToBuffer(buffer, offset, Convert.ToUInt64(value));
                        }
                        break;
                    }
                case ElementType.STRING:
                    {
                        // Convert.ToString returns an empty string for null, so a null value only
                        // clears the buffer.
                        string text = Convert.ToString(value);
                        // Either branch zeroes the whole buffer from index 0. The bytes after the
                        // encoded text therefore read back as NUL characters, which ParseValue
                        // uses to end the string.
                        if (buffer.Length > 8)
                            Array.Clear(buffer, 0, buffer.Length);
                        else
                        {
                            for (int i = 0; i < buffer.Length; i++)
                            {
                                buffer[i] = 0;
                            }
                        }
                        // Each character takes two bytes in UTF-16 big-endian, so "AB" fills four
                        // bytes from offset. GetBytes throws if the buffer is too short.
                        Encoding.BigEndianUnicode.GetBytes(text, 0, text.Length, buffer, offset);
                        break;
                    }
                case ElementType.BASIC_INT_TPG:
                    {
                        // The cast throws InvalidCastException unless value is a BasicTpgValue.
                        // The schedule takes 42 slots of 4 bytes, 168 bytes in all. Each slot
                        // holds the start time truncated to whole minutes (90.5 becomes 90)
                        // followed by the 16-bit value.
                        BasicTpgValue basicTpgValue = (BasicTpgValue)value;
                        // Items past the 42nd are dropped.
                        int usedSlots = Math.Min(42, basicTpgValue.WeekItems.Length);
                        for (int j = 0; j < usedSlots; j++)
                        {
                            BEConverter.SetUint16ToBuffer(buffer, offset + 4 * j, (ushort)basicTpgValue.WeekItems[j].StartTime.TotalMinutes);
                            BEConverter.SetUint16ToBuffer(buffer, offset + 4 * j + 2, (ushort)basicTpgValue.WeekItems[j].Int16Value);
                        }
                        // Unused slots get a start of 0xFFFF and a value of 0. Since 0xFFFF is
                        // above the 10080 limit ParseValue checks, reading stops at the first
                        // padding slot. For example, 3 items fill slots 0 to 2, and slots 3 to 41
                        // become padding.
                        for (; usedSlots < 42; usedSlots++)
                        {
                            BEConverter.SetUint16ToBuffer(buffer, offset + 4 * usedSlots, ushort.MaxValue);
                            BEConverter.SetUint16ToBuffer(buffer, offset + 4 * usedSlots + 2, 0);
                        }
                        break;
                    }
                case ElementType.ALARM_POINT:
                    {
                        // The layout is 40 bytes. State is 4 bytes at offset and Priority 1 byte
                        // at offset+4, with bytes 5 to 7 left untouched. The raise, cancel,
                        // acknowledged and reset times follow as 8-byte nanosecond counts since
                        // EpochStart at offsets 8, 16, 24 and 32.
                        AlarmPointValue alarmPointValue = (AlarmPointValue)value;
                        BEConverter.SetUint32ToBuffer(buffer, offset, alarmPointValue.State);
                        buffer[offset + 4] = Convert.ToByte(alarmPointValue.Priority);
                        BEConverter.SetUint64ToBuffer(buffer, offset + 8, (ulong)((alarmPointValue.RaiseTime - DateTimeHelper.EpochStart).Ticks * 100));
                        BEConverter.SetUint64ToBuffer(buffer, offset + 16, (ulong)((alarmPointValue.CancelTime - DateTimeHelper.EpochStart).Ticks * 100));
                        BEConverter.SetUint64ToBuffer(buffer, offset + 24, (ulong)((alarmPointValue.AckedTime - DateTimeHelper.EpochStart).Ticks * 100));
                        BEConverter.SetUint64ToBuffer(buffer, offset + 32, (ulong)((alarmPointValue.ResetTime - DateTimeHelper.EpochStart).Ticks * 100));
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads one value of stType from data at offset and returns null for any type missing from
        /// the switch. SINT, INT and DINT are sign-extended and the unsigned 8 to 32 bit types
        /// zero-extended into long. The three 64-bit integer types are reinterpreted as long, and
        /// REAL is widened to double.
        /// </summary>
        public static object? ParseValue(byte[] data, ElementType stType, int offset = 0)
        {
            object? result = null;
            switch (stType)
            {
                case ElementType.SINT:
                    // A byte of 0xFF gives -1 here, but 255 for USINT and BYTE.
                    result = (long)(sbyte)data[offset];
                    break;
                case ElementType.INT:
                    result = (long)(short)BEConverter.GetUint16FromBuffer(data, offset);
                    break;
                case ElementType.DINT:
                    result = (long)(int)BEConverter.GetUint32FromBuffer(data, offset);
                    break;
                case ElementType.LINT:
                case ElementType.ULINT:
                case ElementType.LWORD:
                    result = (long)BEConverter.GetUint64FromBuffer(data, offset);
                    break;
                case ElementType.USINT:
                case ElementType.BYTE:
                    result = (long)data[offset];
                    break;
                case ElementType.UINT:
                case ElementType.WORD:
                    result = (long)BEConverter.GetUint16FromBuffer(data, offset);
                    break;
                case ElementType.UDINT:
                case ElementType.DWORD:
                    result = (long)BEConverter.GetUint32FromBuffer(data, offset);
                    break;
                case ElementType.BOOL:
                    // Any nonzero byte reads as true.
                    result = (data[offset] != 0);
                    break;
                case ElementType.REAL:
                    result = (double)BEConverter.GetFloat32FromBuffer(data, offset);
                    break;
                case ElementType.LREAL:
                    result = BEConverter.GetDoubleFromBuffer(data, offset);
                    break;
                case ElementType.TIME:
                case ElementType.TOD:
                    // The stored value is used as a raw 100 ns tick count with no scaling,
                    // matching how the writer stores TimeSpan and DateTime values for these types.
                    result = new TimeSpan((long)BEConverter.GetUint64FromBuffer(data, offset));
                    break;
                case ElementType.DATE:
                case ElementType.DT:
                    result = new DateTime((long)BEConverter.GetUint64FromBuffer(data, offset));
                    break;
                case ElementType.LTIME:
                case ElementType.LTOD:
                    // Divides by 100 to turn nanoseconds back into 100 ns ticks, the reverse of
                    // the scaling in GetRawDataFromAlvotixValue.
                    result = new TimeSpan((long)BEConverter.GetUint64FromBuffer(data, offset) / 100);
                    break;
                case ElementType.LDATE:
                case ElementType.LDT:
                    // Adds the stored nanoseconds, divided by 100 into ticks, to EpochStart, so
                    // any remainder below 100 ns is dropped.
                    result = DateTimeHelper.EpochStart.AddTicks((long)BEConverter.GetUint64FromBuffer(data, offset) / 100);
                    break;
                case ElementType.STRING:
                    {
                        // Decodes everything from offset to the end of data as UTF-16 big-endian
                        // and keeps only the text before the first NUL. A zero-padded buffer thus
                        // yields just the written text, while with no NUL the whole tail is
                        // returned.
                        string text = Encoding.BigEndianUnicode.GetString(data, offset, data.Length - offset);
                        if (text != null)
                        {
                            var index = text.IndexOf('\0');
                            if(index >= 0)
                                text = text.Remove(index);
                        }

                        result = text;
                        break;
                    }
                case ElementType.BASIC_INT_TPG:
                    {
                        int itemCount = 0;
                        // This scan and the item reads below start at offset, where the schedule
                        // is expected.
                        for (int i = offset; i < data.Length; i += 4)
                        {
                            // Counts 4-byte slots until one has a start minute above 10080, such
                            // as 0xFFFF padding. Without such a slot the count runs to the end of
                            // data.
                            if (BEConverter.GetUint16FromBuffer(data, i) > 10080)
                            {
                                break;
                            }
                            itemCount++;
                        }
                        BasicTpgValueItem[] weekItems = new BasicTpgValueItem[itemCount];
                        for (int j = 0; j < itemCount; j++)
                        {
                            BasicTpgValueItem basicTpgValueItem = default;
                            // The start minute becomes a TimeSpan, so 450 gives 7:30. The value is
                            // read as signed 16-bit and copied into Float32Value and BoolValue,
                            // the latter true only above zero, so 0 and negative values give
                            // false.
                            basicTpgValueItem.StartTime = TimeSpan.FromMinutes(BEConverter.GetUint16FromBuffer(data, offset + 4 * j));
                            basicTpgValueItem.Int16Value = (short)BEConverter.GetUint16FromBuffer(data, offset + 4 * j + 2);
                            basicTpgValueItem.Float32Value = basicTpgValueItem.Int16Value;
                            basicTpgValueItem.BoolValue = basicTpgValueItem.Int16Value > 0;
                            weekItems[j] = basicTpgValueItem;
                        }
                        // When no item comes before the first padding slot, the shared
                        // BasicTpgValue.Empty is returned instead of a new instance.
                        if (itemCount == 0)
                        {
                            result = BasicTpgValue.Empty;
                        }
                        else
                        {
                            result = new BasicTpgValue
                            {
                                WeekItems = weekItems
                            };
                        }
                        break;
                    }
                case ElementType.ALARM_POINT:
                    {
                        AlarmPointValue alarmPointValue;
                        // Reads the same 40-byte layout, building each time with the DateTime
                        // constructor from the stored 64-bit value taken as a tick count. Command
                        // parameters and user are not in the data and are set to empty.
                        alarmPointValue.State = BEConverter.GetUint32FromBuffer(data, offset);
                        alarmPointValue.Priority = data[offset + 4];
                        alarmPointValue.RaiseTime = new DateTime((long)BEConverter.GetUint64FromBuffer(data, offset + 8));
                        alarmPointValue.CancelTime = new DateTime((long)BEConverter.GetUint64FromBuffer(data, offset + 16));
                        alarmPointValue.AckedTime = new DateTime((long)BEConverter.GetUint64FromBuffer(data, offset + 24));
                        alarmPointValue.ResetTime = new DateTime((long)BEConverter.GetUint64FromBuffer(data, offset + 32));
                        alarmPointValue.CommandParams = AlarmCommandParams.Empty;
                        alarmPointValue.AlarmCommandUser = string.Empty;
                        result = alarmPointValue;
                        break;
                    }
            }
            return result;
        }
    }
}
