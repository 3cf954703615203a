/*
 * Models a value packed as bit fields inside Size bytes. Each BitFlagRecord names a field, gives
 * its bit offset and length counted from bit 0 of the buffer's first byte, and gives the type of
 * its value. Decoding copies each field's bits into a byte-aligned scratch buffer and lets the
 * field's own type decode them, producing a composite Value whose sub-values follow record order.
 * Encoding runs the other way: each field type encodes into scratch, and the bits are then ORed
 * into a zeroed destination. SubData must therefore supply one value per record, in the same
 * order.
 */
using RALROVO.Core.Platforms;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    public class BitFlagsType : RuntimeType, IBitFlagsType
    {
        private readonly Value m_DefaultValue;

        private BitFlagRecord[] m_BitFlags;

        public ReadOnlySpan<BitFlagRecord> BitFlags => m_BitFlags;

        public override Value DefaultValue => m_DefaultValue;

        public override int Size { get; }

        public BitFlagsType(Compiler.Utilities.IIdentifier name, IEnumerable<BitFlagRecord> bitFlags, int byteSize, ReadOnlySpan<byte> defaultValue = default, Endianness defaultValueKind = default)
            : base(name)
        {
            m_BitFlags = bitFlags.ToArray();
            Size = byteSize;
            m_DefaultValue = GetBlobValue(this, defaultValue, defaultValueKind);
        }

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
        {
            var bitFlags = m_BitFlags.AsSpan();
            var values = new Value[bitFlags.Length];
            for (int i = 0; i < bitFlags.Length; i++)
            {
                values[i] = DecodeBitFlagValue(buffer, bitFlags[i].BitOffset, bitFlags[i].BitLength, kind, valueOffset, bitFlags[i].ValueType);
            }
            value = Value.Create(values, this, null, valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
        {
            var bitFlags = m_BitFlags.AsSpan();
            var values = value.SubData;
            // Fields are merged with OR, so the Size bytes are zeroed first; otherwise stale bits
            // from an earlier value would survive.
            var destination = buffer.Slice(0, Size);
            destination.Fill(0);
            for (int i = 0; i < bitFlags.Length; i++)
            {
                var bitFlag = bitFlags[i];
                EncodeBitFlagValue(destination, bitFlag.BitOffset, bitFlag.BitLength, kind, bitFlag.ValueType, values[i]);
            }
        }

        public override string FormatData(Value value)
        {
            var buffer = new StringBuilder();
            FormatDataToBuffer(buffer, value);
            return buffer.ToString();
        }

        /// <summary>
        /// Writes "(name=value,...)" with names lower-cased and each value formatted by its field's
        /// type, so records Run and Mode give "(run=…,mode=…)".
        /// </summary>
        public override void FormatDataToBuffer(StringBuilder buffer, Value value)
        {
            buffer.Append('(');
            for (int i = 0; i < m_BitFlags.Length; i++)
            {
                if (i != 0)
                    buffer.Append(',');
                buffer.Append(m_BitFlags[i].Name.ToLowerInvariant());
                buffer.Append('=');
                m_BitFlags[i].ValueType.FormatDataToBuffer(buffer, value.SubData[i]);
            }
            buffer.Append(')');
        }

        /// <summary>
        /// Throws when the field needs more bytes than its type holds: 9 bits round up to 2 bytes,
        /// so a 1-byte type fails. Types of up to 64 bytes use stack scratch space; larger ones use
        /// a pooled array that is returned in finally.
        /// </summary>
        public static void EncodeBitFlagValue(Span<byte> destination, int bitOffset, int bitLength, Endianness kind, ITypeDefinition valueType, Value value)
        {
            var valueTypeSize = valueType.Size;
            if (((bitLength + 7) >> 3) > valueTypeSize)
                ThrowBitLengthExceedsValueSize();
            var arr = valueTypeSize <= 64 ? null : ArrayPool<byte>.Shared.Rent(valueTypeSize);
            var tempBuffer = arr != null ? arr.AsSpan(0, valueTypeSize) : stackalloc byte[64];
            try
            {
                valueType.EncodeData(kind, tempBuffer, value);

                int reminder = 0;
                // subOffset is the bit position inside the start byte and destIndex is that byte.
                // Bytes of the encoded field are consumed from index 0, so its first byte supplies
                // the lowest bits.
                int subOffset = bitOffset & 7;
                int destIndex = bitOffset >> 3;
                int currentFlagBitLength = bitLength;

                // Each full byte is split: its low 8 - subOffset bits land in the current byte and
                // the rest spill into the next. With bitOffset 12, byte 0 goes to bits 4-7 of byte
                // 1 and bits 0-3 of byte 2.
                while (currentFlagBitLength >= 8)
                {
                    destination[destIndex++] |= (byte)(tempBuffer[reminder] << subOffset);
                    if (subOffset > 0)
                        destination[destIndex] |= (byte)(tempBuffer[reminder] >> (8 - subOffset));
                    currentFlagBitLength -= 8;
                    reminder++;
                }
                // The last 1-7 bits are masked to their length. With bitOffset 6 and length 3, two
                // bits fill bits 6-7 of byte 0, and remainingBitCount 1 puts the third into bit 0
                // of byte 1.
                if (currentFlagBitLength > 0)
                {
                    var mask = (byte)(0xff >> (8 - currentFlagBitLength));
                    byte value0 = (byte)(tempBuffer[reminder] & mask);
                    destination[destIndex] |= (byte)((value0 << subOffset) & (mask << subOffset));
                    var remainingBitCount = subOffset > 0 ? currentFlagBitLength + subOffset - 8 : 0;
                    if (remainingBitCount > 0)
                    {
                        mask = (byte)(0xff >> (8 - remainingBitCount));
                        destination[destIndex + 1] |= (byte)((value0 >> (8 - subOffset)) & mask);
                    }
                }
            }
            finally
            {
                if (arr != null)
                    ArrayPool<byte>.Shared.Return(arr);
            }
        }

        public static Value DecodeBitFlagValue(ReadOnlySpan<byte> source, int bitOffset, int bitLength, Endianness kind, int valueOffset, ITypeDefinition valueType)
        {
            var valueTypeSize = valueType.Size;
            var dataLength = (bitLength + 7) >> 3;
            if (dataLength > valueTypeSize)
                ThrowBitLengthExceedsValueSize();
            var arr = valueTypeSize <= 64 ? null : ArrayPool<byte>.Shared.Rent(valueTypeSize);
            var tempBuffer = arr != null ? arr.AsSpan(0, valueTypeSize) : stackalloc byte[64];
            // Bytes past the field's length must read as zero to the value type, and a pooled
            // array may still hold earlier data.
            tempBuffer.Clear();

            int reminder = 0;
            int subOffset = bitOffset & 7;
            int srcIndex = bitOffset >> 3;
            int currentFlagBitLength = bitLength;

            // Reverses the encode split: each output byte joins the current source byte shifted
            // down with the next source byte shifted up.
            while (currentFlagBitLength >= 8)
            {
                tempBuffer[reminder] = (byte)(source[srcIndex++] >> subOffset);
                if (subOffset > 0)
                    tempBuffer[reminder] |= (byte)(source[srcIndex] << (8 - subOffset));
                currentFlagBitLength -= 8;
                reminder++;
            }
            if (currentFlagBitLength > 0)
            {
                byte input = 0;
                var remainingBitCount = subOffset > 0 ? currentFlagBitLength + subOffset - 8 : 0;
                if (remainingBitCount > 0)
                    input = (byte)((source[srcIndex + 1] & (0xff >> (8 - remainingBitCount))) << (8 - subOffset));
                input |= (byte)(source[srcIndex++] >> subOffset);
                // (dataLength << 3) - bitLength is the number of unused high bits in the last
                // byte; for length 3 that is 5, which gives mask 0x07.
                tempBuffer[reminder] |= (byte)(input & (0xff >> ((dataLength << 3) - bitLength)));
            }

            try
            {
                valueType.DecodeData(kind, tempBuffer, valueOffset, out var value);
                return value;
            }
            finally
            {
                if (arr != null)
                    ArrayPool<byte>.Shared.Return(arr);
            }
        }

        private static void ThrowBitLengthExceedsValueSize()
        {
            throw new ArgumentOutOfRangeException("bitLength", "The bitLength cannot exceed the number of bits in the underlying value");
        }
    }
}
