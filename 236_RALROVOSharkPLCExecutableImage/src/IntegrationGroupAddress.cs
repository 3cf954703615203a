/*
 * Addresses a group by a numeric id alone: Write and Read move just GroupId, as an unsigned 32-bit
 * value in the byte order of the image reached through the owning group.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class IntegrationGroupAddress : GroupAddress
    {
        public UInt32 GroupId { get; set; }

        public IntegrationGroupAddress(VariableGroup group, UInt32 groupId) : base(group)
        {
            this.GroupId = groupId;
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            this.GroupId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt32(Image.Endianness, this.GroupId, bw);
        }
    }
}
