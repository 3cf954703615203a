/*
 * Adds byte order, case, padding and prefix settings to the shared numeric parser fields. They are
 * written after the base fields as a 32-bit ByteOrder and one flags byte.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers
{
    public class HexadecimalParser : NumericParser
    {
        public enum HexPrefix : byte
        {
            None,
            LowerCase,
            UpperCase
        }

        public override ParserType Type => ParserType.Hexadecimal;

        public bool UpperCase { get; set; }

        public bool PadSpaces { get; set; }

        public HexPrefix PrefixMode { get; set; }

        public uint ByteOrder { get; set; }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.ReadContent(kind, br, partInfo);

            // ByteOrder comes before the flags byte, matching WriteContent.
            ByteOrder = GenericBitConverter.ReadUInt32(kind, br);
            ParseFlags(GenericBitConverter.ReadUInt8(kind, br), out bool padSpaces, out bool upperCase, out HexPrefix prefixMode);
            PadSpaces = padSpaces;
            UpperCase = upperCase;
            PrefixMode = prefixMode;
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.WriteContent(kind, bw, partInfo);

            GenericBitConverter.WriteUInt32(kind, ByteOrder, bw);
            GenericBitConverter.WriteUInt8(kind, CreateFlags(PadSpaces, UpperCase, PrefixMode), bw);
        }

        public static byte CreateFlags(bool padSpaces, bool upperCase, HexPrefix prefixMode)
        {
            // Bit 0 is padSpaces, bit 1 is upperCase, and bits 2 and 3 hold the prefix mode.
            // Example: upperCase with HexPrefix.UpperCase (2) gives 2 | (2 << 2) = 10.
            return (byte)((padSpaces ? 1 : 0) | (upperCase ? 2 : 0) | ((byte)prefixMode << 2));
        }

        public static void ParseFlags(byte flags, out bool padSpaces, out bool upperCase, out HexPrefix prefixMode)
        {
            padSpaces = ((flags & 1) > 0);
            upperCase = ((flags & 2) > 0);
            // Masking with 12 keeps bits 2 and 3; for 10 this gives (10 & 12) >> 2 = 2, which is
            // HexPrefix.UpperCase.
            prefixMode = (HexPrefix)(byte)((flags & 12) >> 2);
        }
    }
}
