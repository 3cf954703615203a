/*
 * Holds the fields shared by the integer, float and hexadecimal parsers and writes them first.
 * Each subclass calls the base method and then adds its own fields.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers
{
    public abstract class NumericParser : IGenericParser
    {
        public MappingType OutType { get; set; }

        public byte MinLength { get; set; }

        public string Suffix { get; set; }
        public string Prefix { get; set; }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            OutType = (MappingType)GenericBitConverter.ReadUInt8(kind, br);
            // Prefix and suffix use the short text form with a one-byte length. Null or empty text
            // reads back as null, and text longer than 255 encoded bytes is cut.
            Prefix = IGenericParser.ReadShortText(kind, br);
            Suffix = IGenericParser.ReadShortText(kind, br);
            MinLength = GenericBitConverter.ReadUInt8(kind, br);
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(kind, (byte)OutType, bw);
            IGenericParser.WriteShortText(kind, Prefix, bw);
            IGenericParser.WriteShortText(kind, Suffix, bw);
            GenericBitConverter.WriteUInt8(kind, MinLength, bw);
        }
    }
}
