/*
 * Holds the settings of the IEC 104 TCP server section and converts them to and from the image.
 * WriteContent and ReadContent walk the same fixed sequence: scalar settings, timing values in
 * milliseconds, the local-time flag, the metadata group table, and only then the base server
 * driver content. Any new field must be added at the same position in both methods. Metadata
 * groups refer to variables by name in memory but by uid in the image. Names are mapped to uids on
 * write, and uids are looked up through the image's uid mapper on read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870
{
    public class Iec104TcpServer : ServerDriverSection
    {
        /// <summary>
        /// Created empty by the constructor and replaced wholesale by ReadMetadataGroups.
        /// </summary>
        public IList<Iec104MetadataGroup> MetadataGroups { get; private set; }
        public byte ConfirmMessage { get; set; }
        public ushort SendBufferLength { get; set; }
        public TimeSpan AcknowledgeTimeout { get; set; }
        public TimeSpan CommunicationTimeout { get; set; }
        public TimeSpan KeepAlivePeriod { get; set; }
        public TimeSpan UpdatePeriod { get; set; }
        public TimeSpan ShortPulseInterval { get; set; }
        public TimeSpan LongPulseInterval { get; set; }
        public bool SetTimeIsLocal { get; set; }

        public Iec104TcpServer(SharkExecutableImage image, ulong sectionCustomDataLikeVersion)
            : base(image, sectionCustomDataLikeVersion, 0x3531_3034)
        {
            MetadataGroups = new List<Iec104MetadataGroup>();
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, ConfirmMessage, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, SendBufferLength, bw);
            // Each TimeSpan is stored as whole milliseconds in 32 bits with any fraction dropped,
            // so 1.5 ms is written as 1.
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)AcknowledgeTimeout.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)CommunicationTimeout.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)KeepAlivePeriod.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)UpdatePeriod.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)ShortPulseInterval.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)LongPulseInterval.TotalMilliseconds, bw);
            // The flag takes one byte: 1 for true and 0 for false. ReadContent treats any non-zero
            // byte as true.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)(SetTimeIsLocal ? 1 : 0), bw);
            this.WriteMetadataGroups(bw, uidMapper);
            // Base content comes after all driver-specific fields. ReadContent calls the base at
            // the same point.
            base.WriteContent(bw, uidMapper);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            ConfirmMessage = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            SendBufferLength = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            AcknowledgeTimeout = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            CommunicationTimeout = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            KeepAlivePeriod = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            UpdatePeriod = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            ShortPulseInterval = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            LongPulseInterval = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            SetTimeIsLocal = (GenericBitConverter.ReadUInt8(Image.Endianness, br) > 0);
            this.ReadMetadataGroups(br);
            base.ReadContent(br, sectionLength, strippedImage);
        }

        protected override ServerDeviceAddress CreateServerDeviceAddress()
        {
            return new Iec104ServerDeviceAddress(Image, 0);
        }

        /// <summary>
        /// Returns 2 whatever the section version is.
        /// </summary>
        protected override uint GetInfrastructureSubPartVersion(ulong sectionVersion)
        {
            return 2;
        }

        #region Utility Methods

        /// <summary>
        /// Writes a 16-bit group count, then each group's flag byte followed by its optional
        /// references. Flag value 2 adds the comm-error uid and offset, and flag value 4 adds the
        /// timestamp uid and offset, in that order. Other bits add no data. With Flags = 6 a group
        /// takes 1+8+8 = 17 bytes; with Flags = 0 it takes just 1.
        /// </summary>
        private void WriteMetadataGroups(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)MetadataGroups.Count, bw);
            for (int i = 0; i < MetadataGroups.Count; ++i)
            {
                var group = MetadataGroups[i];
                GenericBitConverter.WriteUInt8(Image.Endianness, group.Flags, bw);
                if ((group.Flags & 2) != 0)
                {
                    // The variable name is mapped to a uid, with uint.MaxValue passed as the
                    // second argument.
                    var uid = uidMapper.GetUidByFqName(group.CommError.VariableFqName, uint.MaxValue);
                    GenericBitConverter.WriteUInt32(Image.Endianness, uid, bw);
                    GenericBitConverter.WriteUInt32(Image.Endianness, group.CommError.Offset, bw);
                }
                if ((group.Flags & 4) != 0)
                {
                    var uid = uidMapper.GetUidByFqName(group.TimeStamp.VariableFqName, uint.MaxValue);
                    GenericBitConverter.WriteUInt32(Image.Endianness, uid, bw);
                    GenericBitConverter.WriteUInt32(Image.Endianness, group.TimeStamp.Offset, bw);
                }
            }
        }

        /// <summary>
        /// Reads the table in the same order that WriteMetadataGroups writes it, and replaces
        /// MetadataGroups with a new list.
        /// </summary>
        private void ReadMetadataGroups(BinaryReader br)
        {
            var groupCount = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            MetadataGroups = new List<Iec104MetadataGroup>(groupCount);
            for (int i = 0; i < groupCount; ++i)
            {
                var item = new Iec104MetadataGroup();
                item.Flags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                if ((item.Flags & 2) != 0)
                {
                    uint uid = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                    uint offset = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                    // The raw uid is kept on the entry alongside the name looked up for it, so
                    // both are available afterwards.
                    item.CommError = new FqNameAndOffset() { Uid = uid, VariableFqName = Image.UidMapper.TryGetFqNameByUid(uid), Offset = offset };
                }
                else
                {
                    // A reference whose flag bit is clear becomes FqNameAndOffset.Empty instead of
                    // staying unset.
                    item.CommError = FqNameAndOffset.Empty;
                }
                if ((item.Flags & 4) != 0)
                {
                    uint uid = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                    uint offset = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                    item.TimeStamp = new FqNameAndOffset() { Uid = uid, VariableFqName = Image.UidMapper.TryGetFqNameByUid(uid), Offset = offset };
                }
                else
                {
                    item.TimeStamp = FqNameAndOffset.Empty;
                }
                MetadataGroups.Add(item);
            }
        }
        #endregion
    }
}
