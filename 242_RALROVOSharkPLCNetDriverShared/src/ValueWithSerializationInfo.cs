/*
 * Holds one typed value together with its position in a byte buffer: a byte offset, and a bit
 * offset for Bool. Every typed accessor reads and writes the same 64-bit slot, so setting one view
 * replaces what the other views return. StoreValue writes the value at Offset using the HiLo write
 * helpers and reports how many bytes that type occupies. RetrieveValue reads it back through the
 * matching read helpers. The value type decides the width: 8 bytes for Real64, Int64, String and
 * Custom, 4 for Real32, Int32, UInt32 and Time, 2 for the 16-bit types and TimeOfDay, and 1 for
 * the 8-bit types, Date and Bool.
 */
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public class ValueWithSerializationInfo
    {
        private const int c_Length64 = 8;
        private const int c_Length32 = 4;
        private const int c_Length16 = 2;
        private const int c_Length8 = 1;

        /// <summary>
        /// The slot is kept in a one-element array, not a field, so it can be returned by ref and
        /// exposed as a byte span by GetValueSpan.
        /// </summary>
        private readonly ulong[] m_ValueStorage = new ulong[1];
        private ref ulong m_Value => ref m_ValueStorage[0];

        public readonly StTargetType ValueType;
        public readonly int Offset;
        public readonly byte BitOffset;
        public object Value;

        public ulong UInt64Value
        {
            get => m_Value;
            set => m_Value = value;
        }

        public long Int64Value
        {
            get => (long)m_Value;
            set => m_Value = (ulong)value;
        }

        public uint UInt32Value
        {
            get => (uint)(m_Value & uint.MaxValue);
            // Assigning a uint zero-extends it, so any bits left in the upper half by a wider
            // earlier value are cleared.
            set => m_Value = value;
        }

        public int Int32Value
        {
            get => (int)(m_Value & uint.MaxValue);
            // The cast to uint keeps a negative value from sign-extending. For example, -1 is
            // stored as 0x00000000FFFFFFFF, and the getter's mask and cast give -1 back.
            set => m_Value = (uint)value;
        }

        public ushort UInt16Value
        {
            get => (ushort)(m_Value & ushort.MaxValue);
            set => m_Value = value;
        }

        public short Int16Value
        {
            get => (short)(m_Value & ushort.MaxValue);
            // The cast to ushort likewise stores -2 as 0xFFFE, and the getter turns the low 16
            // bits back into -2.
            set => m_Value = (ushort)value;
        }

        public byte ByteValue
        {
            get => (byte)(m_Value & byte.MaxValue);
            set => m_Value = value;
        }

        public double LRealValue
        {
            // Unsafe.As reinterprets the 64 bits as a double without any numeric conversion.
            get => Unsafe.As<ulong, double>(ref m_Value);
            set => m_Value = Unsafe.As<double, ulong>(ref value);
        }

        public float RealValue
        {
            get
            {
                // A float uses only the low 32 bits of the slot, and the setter clears the upper
                // half through UInt32Value.
                var tmp = UInt32Value;
                return Unsafe.As<uint, float>(ref tmp);
            }
            set
            {
                UInt32Value = Unsafe.As<float, uint>(ref value);
            }
        }

        public bool BoolValue
        {
            // Only bit 0 counts, so a slot holding 2 reads as false.
            get => (m_Value & 0x01) == 0x01;
            set => m_Value = (ulong)(value ? 1 : 0);
        }

        /// <summary>
        /// The value's 8 bytes in machine order, for a parser that writes a value in place.
        /// </summary>
        public Span<byte> GetValueSpan() => MemoryMarshal.AsBytes(m_ValueStorage.AsSpan());

        public ValueWithSerializationInfo(StTargetType valueType, int offset, byte bitOffset)
        {
            // BitOffset is used only for Bool values, where it selects one bit of the byte at
            // Offset.
            if (bitOffset > 7 || bitOffset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bitOffset), $"{nameof(bitOffset)} must be between 0 and 7");
            }

            ValueType = valueType;
            Offset = offset;
            BitOffset = bitOffset;

            m_Value = 0;
            Value = null;
        }

        /// <summary>
        /// On success dataLen is the width of the type, and on any failure it is 0. The bytes
        /// before Offset are not touched.
        /// </summary>
        public bool StoreValue(Span<byte> valueBufferStart, out int dataLen)
        {
            int length;
            bool writeResult;
            switch (ValueType)
            {
                case StTargetType.Real64:
                    length = c_Length64;
                    // Slice throws when Offset is past the end of the span. When Offset is in
                    // range and too few bytes remain, the failure comes from the helper's return
                    // value.
                    writeResult = valueBufferStart.Slice(Offset).WriteHiLoFloat64(LRealValue);
                    break;
                case StTargetType.Real32:
                    length = c_Length32;
                    writeResult = valueBufferStart.Slice(Offset).WriteHiLoFloat32(RealValue);
                    break;
                case StTargetType.Int64:
                // String and Custom are written as the raw 8 bytes of the slot, the same way as
                // Int64.
                case StTargetType.String:
                case StTargetType.Custom:
                    length = c_Length64;
                    writeResult = valueBufferStart.Slice(Offset).WriteHiLoUInt64(UInt64Value);
                    break;
                case StTargetType.Int32:
                case StTargetType.UInt32:
                case StTargetType.Time:
                    length = c_Length32;
                    writeResult = valueBufferStart.Slice(Offset).WriteHiLoUInt32(UInt32Value);
                    break;
                case StTargetType.Int16:
                case StTargetType.UInt16:
                case StTargetType.TimeOfDay:
                    length = c_Length16;
                    writeResult = valueBufferStart.Slice(Offset).WriteHiLoUInt16(UInt16Value);
                    break;
                case StTargetType.Int8:
                case StTargetType.UInt8:
                case StTargetType.Date:
                    length = c_Length8;

                    // The single-byte cases check the bounds themselves, so a too-short buffer
                    // returns false rather than throwing.
                    if (valueBufferStart.Length > Offset)
                    {
                        valueBufferStart[Offset] = ByteValue;
                        writeResult = true;
                    }
                    else
                    {
                        writeResult = false;
                    }

                    break;
                case StTargetType.Bool:
                    length = c_Length8;

                    if (valueBufferStart.Length > Offset)
                    {
                        // Only the selected bit changes, so Bool values packed into one byte keep
                        // each other's bits. For example, 0b0101 with BitOffset 1 set to true
                        // gives 0b0111, and with BitOffset 2 set to false gives 0b0001. dataLen is
                        // still 1.
                        if (BoolValue)
                        {
                            valueBufferStart[Offset] |= (byte)(1 << BitOffset);
                        }
                        else
                        {
                            valueBufferStart[Offset] &= (byte)~(1 << BitOffset);
                        }

                        writeResult = true;
                    }
                    else
                    {
                        writeResult = false;
                    }

                    break;
                // Any type not listed writes nothing and fails.
                default:
                    dataLen = 0;
                    return false;
            }

            if (writeResult)
            {
                dataLen = length;
                return true;
            }

            dataLen = 0;
            return false;
        }

        /// <summary>
        /// The reverse of StoreValue. It reads the value at Offset into the matching typed view,
        /// which also clears the upper bits of the slot. The result is the helper's success flag.
        /// </summary>
        public bool RetrieveValue(ReadOnlySpan<byte> valueBufferStart)
        {
            switch (ValueType)
            {
                case StTargetType.Real32:
                    // The property is assigned even when the helper's flag reports failure, so the
                    // slot holds whatever the helper returned.
                    RealValue = valueBufferStart.Slice(Offset).ReadHiLoFloat32(out var retVal8);
                    return retVal8;

                case StTargetType.Real64:
                    LRealValue = valueBufferStart.Slice(Offset).ReadHiLoFloat64(out var retVal9);
                    return retVal9;

                case StTargetType.Int64:
                case StTargetType.String:
                case StTargetType.Custom:
                    UInt64Value = valueBufferStart.Slice(Offset).ReadHiLoUInt64(out var retVal0);
                    return retVal0;

                case StTargetType.Int32:
                case StTargetType.UInt32:
                case StTargetType.Time:
                    UInt32Value = valueBufferStart.Slice(Offset).ReadHiLoUInt32(out var retVal1);
                    return retVal1;

                case StTargetType.Int16:
                case StTargetType.UInt16:
                case StTargetType.TimeOfDay:
                    UInt16Value = valueBufferStart.Slice(Offset).ReadHiLoUInt16(out var retVal2);
                    return retVal2;

                case StTargetType.Int8:
                case StTargetType.UInt8:
                case StTargetType.Date:
                    if (valueBufferStart.Length <= Offset)
                    {
                        return false;
                    }

                    ByteValue = valueBufferStart[Offset];
                    return true;

                case StTargetType.Bool:
                    if (valueBufferStart.Length <= Offset)
                    {
                        return false;
                    }

                    // Only the bit at BitOffset is read, and the other bits of that byte are
                    // ignored.
                    BoolValue = (valueBufferStart[Offset] & (1 << BitOffset)) != 0;
                    return true;
            }

            // For a type not listed the slot is left unchanged.
            return false; // invalid value type
        }
    }
}
