/*
 * Stores two one-byte settings for the length parser, the output mapping type and the unit to
 * measure in, and reads them back in the same order.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers
{
    public class LengthParser : IGenericParser
    {
        public enum MeasureType : int
        {
            BufferLength = 0,
            AsciiChars = 1,
            Utf8Chars = 2,
            Utf16BEChars = 3,
            Utf16LEChars = 4
        }

        public override ParserType Type => ParserType.Length;

        public MappingType OutType { get; set; }
        public MeasureType LengthType { get; set; }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            OutType = (MappingType)GenericBitConverter.ReadUInt8(kind, br);
            // MeasureType is int-based but kept in a single byte, and its defined values 0 to 4
            // fit in it.
            LengthType = (MeasureType)GenericBitConverter.ReadUInt8(kind, br);
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(kind, (byte)OutType, bw);
            GenericBitConverter.WriteUInt8(kind, (byte)LengthType, bw);
        }
    }
}
