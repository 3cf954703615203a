/*
 * Stores the channel, device and group numbers of a variable group and serializes them as three
 * unsigned 32-bit values in the image's endianness.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
    public class RtNetGroupAddress : GroupAddress
    {
        public uint NetChannelId { get; set; }
        public uint DeviceId { get; set; }
        public uint GroupId { get; set; }

        public RtNetGroupAddress(VariableGroup group, uint netChannelId, uint deviceId, uint groupId)
            : base(group)
        {
            this.NetChannelId = netChannelId;
            this.DeviceId = deviceId;
            this.GroupId = groupId;
        }

        /// <summary>
        /// Writes exactly 12 bytes (channel, then device, then group) with no base GroupAddress
        /// fields in front. Read expects the same 12 bytes in the same order.
        /// </summary>
        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            RALROVO.Core.Platforms.GenericBitConverter.WriteUInt32(this.Image.Endianness, this.NetChannelId, bw);
            RALROVO.Core.Platforms.GenericBitConverter.WriteUInt32(this.Image.Endianness, this.DeviceId, bw);
            RALROVO.Core.Platforms.GenericBitConverter.WriteUInt32(this.Image.Endianness, this.GroupId, bw);
        }
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Overwrites all three ids, so values passed to the constructor do not survive a Read.
            this.NetChannelId = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
            this.DeviceId = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
            this.GroupId = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
        }
    }
}
