/*
 * Maps text states to integer codes and back again, with Keys[i] paired with Values[i]. When
 * HasUnknownState is set, entry 0 is the fallback for unmatched text, and its key is never
 * compared. ConsumeValue reads a state from the start of streamed text, UpdateValue matches a
 * whole field, and both encode the mapped integer into output according to OutType. WriteToOutput
 * goes the other way, from an encoded value to prefix, key and suffix. EstimateMaxWriteSize gives
 * an upper bound for that text.
 */
using System;
using System.IO;
using System.Linq;

using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;

using RALROVO.Core.JPath.Utility;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public class StateMappingParser : IGenericParser
    {
        /// <summary>
        /// Keys and Values are parallel arrays, and an index picks the same state in both.
        /// </summary>
        public ShortString[] Keys;
        public int[] Values;
        public bool HasUnknownState;
        public MappingType OutType;

        public override ParserType Type => ParserType.Mapping;

        public ShortString Prefix { get; set; }
        public ShortString Suffix { get; set; }

        protected override void ReadContent(Core.Platforms.Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            OutType = (MappingType)Core.Platforms.GenericBitConverter.ReadUInt8(kind, br);
            byte flags = Core.Platforms.GenericBitConverter.ReadUInt8(kind, br);
            // Only bit 0 of the flags byte is used, and the other bits are ignored.
            HasUnknownState = (flags & 1) == 1;
            // Because the count is a single byte, the table holds at most 255 entries, and a count
            // of zero leaves both arrays empty.
            byte count = Core.Platforms.GenericBitConverter.ReadUInt8(kind, br);

            ShortString[] keys = count > 0 ? new ShortString[count] : Array.Empty<ShortString>();
            int[] vals = count > 0 ? new int[count] : Array.Empty<int>();
            if (count > 0)
            {
                // The layout is all key lengths as uint16, then all key bytes, then all int32
                // values, so each part is read in its own pass.
                ushort[] keyLength = new ushort[count];
                for (int i = 0; i < count; i++)
                    keyLength[i] = Core.Platforms.GenericBitConverter.ReadUInt16(kind, br);
                for (int i = 0; i < count; i++)
                {
                    byte[] keyRaw = Core.Platforms.GenericBitConverter.ReadBytes(br, keyLength[i]);
                    keys[i] = new ShortString(keyRaw);
                }
                for (int i = 0; i < count; i++)
                    vals[i] = Core.Platforms.GenericBitConverter.ReadInt32(kind, br);
            }
            Keys = keys;
            Values = vals;

            // Prefix and suffix follow the table in the stream.
            Prefix = ReadShortText(kind, br);
            Suffix = ReadShortText(kind, br);
        }

        protected override void WriteContent(Core.Platforms.Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            Core.Platforms.GenericBitConverter.WriteUInt8(kind, (byte)OutType, bw);
            byte flags = (byte)(HasUnknownState ? 1 : 0);
            Core.Platforms.GenericBitConverter.WriteUInt8(kind, flags, bw);

            ShortString[] keys = Keys ?? Array.Empty<ShortString>();
            int[] vals = Values ?? Array.Empty<int>();
            // The count written is the length of the shorter array, capped at 255 so it fits in
            // the byte. For example, 300 keys and 4 values writes 4, and the extra keys are
            // dropped.
            int count = Math.Min(255, Math.Min(keys.Length, vals.Length));
            Core.Platforms.GenericBitConverter.WriteUInt8(kind, (byte)count, bw);
            if (count > 0)
            {
                var allKeys = keys.Select(k => k.GetUTF8Memory()).ToArray();
                for (int i = 0; i < count; i++)
                {
                    // Keys longer than 65535 bytes are cut so that the uint16 length and the bytes
                    // written afterwards agree.
                    if (allKeys[i].Length > ushort.MaxValue)
                        allKeys[i] = allKeys[i].Slice(0, ushort.MaxValue);
                    Core.Platforms.GenericBitConverter.WriteUInt16(kind, (ushort)allKeys[i].Length, bw);
                }
                for (int i = 0; i < count; i++)
                    Core.Platforms.GenericBitConverter.WriteBytes(allKeys[i], bw);
                for (int i = 0; i < count; i++)
                    Core.Platforms.GenericBitConverter.WriteInt32(kind, Values[i], bw);
            }

            Prefix.WriteContent(kind, bw);
            Suffix.WriteContent(kind, bw);
        }

        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output, out int bytesWritten)
        {
            ReadOnlySpan<byte> suffix = this.Suffix.GetUTF8Span();
            ReadOnlySpan<byte> prefix = this.Prefix.GetUTF8Span();

            bytesWritten = 0;
            // Data must begin with the prefix. bytesConsumed counts from the start of data and
            // becomes the total consumed on success.
            if (!UTF8Helpers.ConsumePrefixEscaped(data, prefix, out bytesConsumed))
                return false;

            int outCode = -1;
            ShortString[] keys = this.Keys ?? Array.Empty<ShortString>();
            // Keys are tried in order and the first whose key and suffix both match wins, so if
            // one key is a prefix of another, the earlier entry takes precedence.
            for (int i = this.HasUnknownState ? 1 : 0; i < keys.Length; i++)
            {
                ReadOnlySpan<byte> k = keys[i].GetUTF8Span();

                if (UTF8Helpers.ConsumePrefixEscaped(data.Slice(bytesConsumed), k, out int keyConsumed) &&
                    UTF8Helpers.ConsumePrefixEscaped(data.Slice(bytesConsumed + keyConsumed), suffix, out int suffixConsumed))
                {
                    outCode = i;
                    bytesConsumed += keyConsumed + suffixConsumed;
                    break;
                }
            }

            // When no key matched but an unknown state exists, any text up to the next suffix is
            // accepted as state 0.
            if (outCode < 0 && HasUnknownState)
            {
                // With no suffix there is nothing to stop at, so all remaining data is consumed.
                if (suffix.IsEmpty)
                {
                    outCode = 0;
                    bytesConsumed = data.Length;
                }
                else
                {
                    // Candidate positions are those holding the suffix's first lookup character or
                    // a backslash. Each candidate is tested with ConsumePrefixEscaped, and on
                    // failure the scan moves one byte on. If the suffix never matches, the call
                    // fails.
                    byte firstConst = UTF8Helpers.GetFirstLookupCharFromEscaped(suffix);
                    int i = bytesConsumed;
                    while (i < data.Length)
                    {
                        int pos = data.Slice(i).IndexOfAny(firstConst, (byte)'\\');
                        if (pos < 0)
                            break;
                        i += pos;
                        if (UTF8Helpers.ConsumePrefixEscaped(data.Slice(i), suffix, out int suffixConsumed))
                        {
                            outCode = 0;
                            bytesConsumed = i + suffixConsumed;
                            break;
                        }
                        ++i;
                    }
                }
            }

            if (outCode < 0)
                return false;

            // The chosen int is split into sign and magnitude, then encoded into output according
            // to OutType.
            ToSU64(this.Values[outCode], out bool negative, out ulong vOut);
            if (!WriteValueFromSU64(this.OutType, negative, vOut, output, out bytesWritten))
                return false;

            return true;
        }

        /// <summary>
        /// Unlike ConsumeValue, the whole data must be prefix, key and suffix: both ends are
        /// stripped and the middle must equal a key exactly.
        /// </summary>
        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {
            ReadOnlySpan<byte> prefix = Prefix.GetUTF8Span();
            ReadOnlySpan<byte> _suffixSpan = Suffix.GetUTF8Span();

            bytesWritten = 0;
            if (!UTF8Helpers.ConsumePrefixEscaped(data, prefix, out int count))
                return false;
            data = data.Slice(count);
            if (!UTF8Helpers.ConsumeSuffixEscaped(data, _suffixSpan, out count))
                return false;
            data = data.Slice(0, data.Length - count);

            int outCode = -1;
            for (int i = HasUnknownState ? 1 : 0; i < Keys.Length; i++)
            {
                ReadOnlySpan<byte> k = Keys[i].GetUTF8Span();
                if (UTF8Helpers.IsTextEqualEscaped(data, k))
                {
                    outCode = i;
                    break;
                }
            }

            // Text that matches no key falls back to entry 0 only when HasUnknownState is set.
            if (outCode == -1 && HasUnknownState)
                outCode = 0;

            if (outCode == -1)
                return false;

            ToSU64(this.Values[outCode], out bool negative, out ulong vOut);
            if (!WriteValueFromSU64(this.OutType, negative, vOut, output, out bytesWritten))
                return false;

            return true;
        }

        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;
            // The value is decoded according to OutType into an int, and the out-of-range flag is
            // ignored here.
            if (!ReadAsStateValue(value, out int intValue, out _))
                return false;
            // For example, with Values {0, 5, 7}, HasUnknownState set and code 7, the search
            // covers {5, 7}, finds index 1 and ends at key index 2. Code 0 is not in that slice,
            // so it fails.
            int index = Values.AsSpan(HasUnknownState ? 1 : 0).IndexOf(intValue);
            // With HasUnknownState the index is counted from entry 1, so 1 is added to make it
            // absolute.
            if (HasUnknownState)
                index = index < 0 ? index : (index + 1);
            if (index < 0)
                return false;

            ReadOnlySpan<byte> prefix = Prefix.GetUTF8Span();
            ReadOnlySpan<byte> suffix = Suffix.GetUTF8Span();
            ReadOnlySpan<byte> key = Keys[index].GetUTF8Span();

            // Nothing is written if output cannot hold prefix, key and suffix together.
            if (output.Length < prefix.Length + key.Length + suffix.Length)
                return false;

            prefix.CopyTo(output);
            bytesWritten += prefix.Length;

            key.CopyTo(output.Slice(bytesWritten));
            bytesWritten += key.Length;

            suffix.CopyTo(output.Slice(bytesWritten));
            bytesWritten += suffix.Length;

            return true;
        }

        private bool ReadAsStateValue(ReadOnlySpan<byte> value, out int intValue, out bool outOfRange)
        {
            if (ReadValueAsSU64(this.OutType, out bool negative, out ulong magnitude, value))
            {
                // outOfRange reports whether converting to int changed the value, by comparing the
                // magnitude with the result, negated for negative values.
                intValue = CastAndClampSU64<int>(magnitude, negative);
                if (negative)
                    outOfRange = (unchecked((long)magnitude) != -intValue);
                else
                    outOfRange = (unchecked((long)magnitude) != intValue);
                return true;
            }

            outOfRange = false;
            intValue = 0;
            return false;
        }

        /// <summary>
        /// The longest key plus prefix and suffix gives the most bytes WriteToOutput can produce.
        /// </summary>
        public override int EstimateMaxWriteSize()
        {
            int kLen = 0;
            for (int i = 0; i < Keys.Length; i++)
            {
                if (Keys[i].ByteLength > kLen)
                    kLen = Keys[i].ByteLength;
            }

            return Prefix.ByteLength + Suffix.ByteLength + kLen;
        }
    }
}
