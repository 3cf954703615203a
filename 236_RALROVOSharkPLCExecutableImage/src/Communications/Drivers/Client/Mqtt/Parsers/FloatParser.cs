/*
 * Adds a write precision and two formatting flags to the shared numeric parser fields, reading and
 * writing them after the base fields.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers
{
    public class FloatParser : NumericParser
    {
        public override ParserType Type => ParserType.FloatingPoint;

        public byte WritePrecision { get; set; }

        public bool ForceSign { get; set; }

        public bool PadSpaces { get; set; }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.ReadContent(kind, br, partInfo);

            WritePrecision = GenericBitConverter.ReadUInt8(kind, br);
            // Precision comes before the flags byte, in the same order that WriteContent writes
            // them.
            ParseFlags(GenericBitConverter.ReadUInt8(kind, br), out bool padSpaces, out bool forceSign);
            PadSpaces = padSpaces;
            ForceSign = forceSign;
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.WriteContent(kind, bw, partInfo);

            GenericBitConverter.WriteUInt8(kind, WritePrecision, bw);
            GenericBitConverter.WriteUInt8(kind, CreateFlags(padSpaces: PadSpaces, forceSign: ForceSign), bw);
        }

        /// <summary>
        /// Bit 0 holds padSpaces and bit 1 holds forceSign. For example, both true give 3, and
        /// ParseFlags turns 3 back into both true. IntegerParser and FormatStringParser reuse this
        /// layout.
        /// </summary>
        public static byte CreateFlags(bool padSpaces, bool forceSign)
        {
            return (byte)((padSpaces ? 1 : 0) | (forceSign ? 2 : 0));
        }

        public static void ParseFlags(byte flags, out bool padSpaces, out bool forceSign)
        {
            padSpaces = ((flags & 1) > 0);
            forceSign = ((flags & 2) > 0);
        }
    }
}
