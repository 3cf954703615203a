/*
 * Stores a raw parser as a 32-bit byte order followed by the base parameters, which read and write
 * their own fields.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers
{
    public class RawParser : IGenericParser
    {
        public override ParserType Type => ParserType.Raw;

        public uint ByteOrder;
        public IOBinaryParsingBaseParameters BaseParameters;

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            ByteOrder = GenericBitConverter.ReadUInt32(kind, br);
            // BaseParameters is read after ByteOrder, matching the order that WriteContent uses.
            BaseParameters.Read(kind, br);
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt32(kind, ByteOrder, bw);
            BaseParameters.Write(kind, bw);
        }
    }
}
