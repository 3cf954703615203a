/*
 * Adds padding and sign flags to the shared numeric parser fields, stored as one byte after the
 * base fields using FloatParser's flag layout.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers
{
    public class IntegerParser : NumericParser
    {
        public override ParserType Type => ParserType.Integer;

        public bool ForceSign { get; set; }

        public bool PadSpaces { get; set; }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.ReadContent(kind, br, partInfo);

            // The flags byte goes through FloatParser's helpers, so bit 0 is padding and bit 1 is
            // the forced sign. Unlike FloatParser, there is no precision byte.
            FloatParser.ParseFlags(GenericBitConverter.ReadUInt8(kind, br), out var padSpaces, out var forceSign);
            PadSpaces = padSpaces;
            ForceSign = forceSign;
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.WriteContent(kind, bw, partInfo);

            GenericBitConverter.WriteUInt8(kind, FloatParser.CreateFlags(padSpaces: PadSpaces, forceSign: ForceSign), bw);
        }
    }
}
