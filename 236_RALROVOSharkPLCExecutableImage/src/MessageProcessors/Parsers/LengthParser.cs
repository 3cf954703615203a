/*
 * Measures the input instead of parsing it: the length of the data, counted in the unit chosen by
 * LengthType, is written through WriteValueFromSU64 as a value of OutType. Character counts stop
 * at the first zero byte or zero code unit, which is neither counted nor consumed, and malformed
 * text makes the whole call fail. The parser only works on input; WriteToOutput always reports
 * failure and EstimateMaxWriteSize reserves nothing.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using RALROVO.Core.Platforms;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.IGenericParser;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public class LengthParser : IGenericParser
    {
        public override ParserType Type => ParserType.Length;

        public MappingType OutType { get; set; }

        public MeasureType LengthType { get; set; }

        protected override void ReadContent(Endianness kind, System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            OutType = (MappingType) GenericBitConverter.ReadUInt8(kind, br);
            LengthType = (MeasureType) GenericBitConverter.ReadUInt8(kind, br);
        }

        protected override void WriteContent(Endianness kind, System.IO.BinaryWriter bw,
            ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(kind, (byte) OutType, bw);
            GenericBitConverter.WriteUInt8(kind, (byte) LengthType, bw);
        }

        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output,
            out int bytesWritten)
        {
            bytesConsumed = 0;
            bytesWritten = 0;
            var length = 0;

            switch (LengthType)
            {
                case MeasureType.BufferLength:
                    // The whole buffer counts, so bytesConsumed equals the reported length.
                    bytesConsumed = length = data.Length;
                    break;
                case MeasureType.AsciiChars:
                {
                    while (length < data.Length)
                    {
                        var a = data[length];
                        if (a == 0) break;
                        if (a > 127) return false;
                        length++;
                    }

                    // Stops at a NUL or at the end; "AB\0C" gives length 2 and consumes 2 bytes.
                    bytesConsumed = length;
                    break;
                }
                case MeasureType.Utf16BEChars:
                {
                    var i = 0;
                    // Each unit needs two whole bytes; an odd trailing byte is neither counted nor
                    // consumed.
                    while (i + 1 < data.Length)
                    {
                        var val = BinaryPrimitives.ReadUInt16BigEndian(data.Slice(i));
                        if (val == 0) break;

                        // A surrogate pair counts as one character
                        if (val >= 0xD800 && val <= 0xDBFF)
                        {
                            // A high surrogate needs its partner unit, bytes i+2 and i+3, inside
                            // the data, or the call fails; D8 3D DE 00 counts as 1 character and
                            // consumes 4 bytes.
                            if (i + 3 >= data.Length) return false;
                            i += 2;
                        }

                        i += 2;
                        length += 1;
                    }

                    bytesConsumed = i;
                    break;
                }
                case MeasureType.Utf16LEChars:
                {
                    var i = 0;
                    while (i + 1 < data.Length)
                    {
                        // Same walk as the big-endian case, reading each unit low byte first.
                        var val = BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(i));
                        if (val == 0) break;

                        // A surrogate pair counts as one character
                        if (val >= 0xD800 && val <= 0xDBFF)
                        {
                            if (i + 3 >= data.Length) return false;
                            i += 2;
                        }

                        i += 2;
                        length += 1;
                    }

                    bytesConsumed = i;
                    break;
                }
                case MeasureType.Utf8Chars:
                {
                    var i = 0;
                    while (i < data.Length)
                    {
                        var a = data[i];
                        if (a == 0) break;

                        // Determine length of current character, skip it.
                        if ((a & (1 << 7)) == 0) i += 1;
                        else if ((a & ((1 << 7) | (1 << 6) | (1 << 5))) == ((1 << 7) | (1 << 6)))
                            i += 2;
                        else if ((a & ((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4))) ==
                                 ((1 << 7) | (1 << 6) | (1 << 5)))
                            i += 3;
                        else if ((a & ((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4) | (1 << 3))) ==
                                 ((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4)))
                            i += 4;
                        else return false;

                        // A sequence cut off by the end of the data fails instead of being
                        // counted.
                        if (data.Length < i) return false;

                        length += 1;
                    }

                    bytesConsumed = i;
                    break;
                }
                default:
                    bytesConsumed = 0;
                    bytesWritten = 0;
                    return false;
            }

            // Converts the count, which is never negative here, into the sign-and-magnitude pair
            // WriteValueFromSU64 takes.
            ToSU64(length, out var isNegative, out var value);
            return WriteValueFromSU64(OutType, isNegative, value, output, out bytesWritten);
        }

        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {
            // Unlike BlobParser and IntegerParser, bytes left after a terminator do not fail an
            // update.
            return ConsumeValue(data, out _, output, out bytesWritten);
        }

        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten,
            bool doLogicalOr)
        {
            bytesWritten = 0;
            return false;
        }

        public override int EstimateMaxWriteSize()
        {
            return 0;
        }

        /// <summary>
        /// ReadContent stores the member as one byte, so the declaration order fixes the numbers
        /// saved in an image, and reordering changes what stored images mean.
        /// </summary>
        public enum MeasureType
        {
            BufferLength,
            AsciiChars,
            Utf8Chars,
            Utf16BEChars,
            Utf16LEChars,
        }
    }
}
