/*
 * Handles binary fields whose byte order is given by a packed nibble list. ConsumeValue and
 * WriteToOutput both first expand ByteOrder into an eight-entry table limited to
 * BaseParameters.MultiByteLen. Either fails if any entry points past that length; otherwise it
 * hands the table to BaseParameters to decode or encode the value.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers.PackedOrder;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public class RawParser : IGenericParser
    {
        /// <summary>
        /// Packed nibbles, lowest first, each a byte index within the MultiByteLen-byte value.
        /// </summary>
        public uint ByteOrder;
        /// <summary>
        /// Supplies the field's offset, type, byte length and array length, and does the decoding
        /// and encoding.
        /// </summary>
        public IOBinaryParsingBaseParameters BaseParameters;
        public override ParserType Type => ParserType.Raw;

        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output,
            out int bytesWritten)
        {
            Span<byte> byteOrder = stackalloc byte[8];
            if (!TryGetByteOrder(byteOrder, ByteOrder, BaseParameters.MultiByteLen))
            {
                bytesConsumed = 0;
                bytesWritten = 0;
                return false;
            }
            return BaseParameters.TryDecodeValue(data, output, byteOrder, out bytesConsumed, out bytesWritten);
        }

        /// <summary>
        /// Extracts individual bytes from a packed order. Resulting span starts with the lowest byte order and fills the rest with EmptyOrderIndex
        /// </summary>
        /// <param name="byteOrder">Span to output the byte order</param>
        /// <param name="packedOrder">Packed 32 order values</param>
        public static void GetPartOrder(Span<byte> byteOrder, uint packedOrder)
        {
            // Positions past the last nonzero nibble stay EmptyOrderIndex: 0x0210 gives 0, 1, 2
            // and then 0xFF for the rest, and 0 gives all 0xFF.
            byteOrder.Fill(EmptyOrderIndex);
            for (var i = 0; i < byteOrder.Length && packedOrder > 0; packedOrder >>= 4)
                byteOrder[i++] = (byte) (packedOrder & 0x0F);

        }
        public static bool TryGetByteOrder(Span<byte> byteOrder, uint packedOrder, int byteLength)
        {
            // Entries left unfilled stay 0: for byteLength 4, 0x0123 gives 3, 2, 1 and a 0 from
            // the fill, while any nibble of 4 or more fails.
            byteOrder.Fill(0);
            for (var i = 0; i < byteLength && packedOrder > 0; i++)
            {
                byteOrder[i] = (byte) (packedOrder & 0x0F);
                if (byteOrder[i] < byteLength) packedOrder >>= 4;
                else return false;
            }

            return true;
        }

        public override int EstimateMaxWriteSize()
        {
            long result = BaseParameters.DataOffset;
            // A bit field reserves one byte after DataOffset; an array of 3 four-byte items at
            // offset 2 needs 14.
            if (BaseParameters.Type == IOBinaryParsingBaseParameters.VariableType.Bit)result++;
            else if (BaseParameters.Type == IOBinaryParsingBaseParameters.VariableType.Array) result += BaseParameters.MultiByteLen * BaseParameters.ArrayLength;
            else result += BaseParameters.MultiByteLen;
            return (int)result;
        }

        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {
            return ConsumeValue(data, out _, output, out bytesWritten);
        }

        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten,
            bool doLogicalOr)
        {
            Span<byte> byteOrder = stackalloc byte[8];
            if (!TryGetByteOrder(byteOrder, ByteOrder, BaseParameters.MultiByteLen))
            {
                bytesWritten = 0;
                return false;
            }
            // doLogicalOr is passed unchanged to the encoder.
            return BaseParameters.TryEncodeValue(value, output, byteOrder, doLogicalOr, out bytesWritten, out _);
        }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Field order must match WriteContent: the 32-bit packed order, then the base
            // parameters.
            ByteOrder = GenericBitConverter.ReadUInt32(kind, br);
            BaseParameters.Read(kind, br);
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt32(kind, ByteOrder, bw);
            BaseParameters.Write(kind, bw);
        }
        public const byte EmptyOrderIndex = 0xFF;
        public const int MaxByteOrderLength = 8;
    }
}
