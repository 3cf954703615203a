/*
 * Abstract base for variable addresses that add a target type, a byte offset and a bit offset to
 * the common VariableAddress fields. Write appends them as 1 + 4 + 1 bytes after the base fields,
 * and Read consumes them in that order. Any change to the order or widths has to be made on both
 * sides.
 */
using RALROVO.Core.Platforms;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
    public abstract class IntegrationNetVariableAddress : VariableAddress
    {
        /// <summary>
        /// Settable only through the constructor and Read.
        /// </summary>
        public StTargetType TargetType { get; private set; }
        public int DataOffset { get; set; }
        public byte BitOffset { get; set; }

        public IntegrationNetVariableAddress(VariableGroup group,
            FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables,
            StTargetType targetType, int dataOffset, byte bitOffset)
            : base(group, variableAndOffset, userMappedVariables)
        {
            this.TargetType = targetType;
            this.DataOffset = dataOffset;
            this.BitOffset = bitOffset;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);

            // TargetType is stored as a single byte, DataOffset as a signed 32-bit value and
            // BitOffset as one byte, all in the image's endianness.
            RALROVO.Core.Platforms.GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)this.TargetType, bw);
            RALROVO.Core.Platforms.GenericBitConverter.WriteInt32(this.Image.Endianness, this.DataOffset, bw);
            RALROVO.Core.Platforms.GenericBitConverter.WriteUInt8(this.Image.Endianness, this.BitOffset, bw);
        }
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);

            // The byte read back is cast directly to StTargetType, so it must match the value
            // written above.
            this.TargetType = (StTargetType)RALROVO.Core.Platforms.GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
            this.DataOffset = RALROVO.Core.Platforms.GenericBitConverter.ReadInt32(this.Image.Endianness, br);
            this.BitOffset = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
        }
    }
}
