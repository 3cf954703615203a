/*
 * Writes an M-Bus driver section with two meters and a variable group into memory, then reads it
 * back field by field in the order the controller expects it after the section header. A nested
 * subclass exposes the section's protected version fields and WriteContent, so the test can call
 * the same Read and Write the part types use. The group's address is written by itself to check
 * that it names its meter by its position in the section's device list.
 */
using System;
using System.IO;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class MbusSectionTests
    {
        /// <summary>The section's own fields, as the controller reads them after the section header.</summary>
        class MbusProbe : MbusSection
        {
            /// <summary>
            /// The base constructor gets version 9, and PartInfo passes the section's version
            /// fields on, so meters and group addresses are read and written in that version's
            /// layout.
            /// </summary>
            public MbusProbe(SharkExecutableImage image) : base(image, "err", "err", 9) { }

            public ImagePartSimpleInfo PartInfo => new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, false);

            /// <summary>
            /// WriteContent writes only the section's own fields, without the header, so the reader
            /// starts at the retry count.
            /// </summary>
            public byte[] Content(UidMapper uidMapper)
            {
                var ms = new MemoryStream();
                WriteContent(new BinaryWriter(ms), uidMapper);
                return ms.ToArray();
            }
        }

        // 323's deploy writes an M-Bus driver section (version 9): its meters in the section's device list, read back as
        // written (236's MbusDeviceAddress), and each group naming its meter by the meter's index in that list.
        [Fact]
        public void Meters_are_listed_in_the_section_and_groups_name_theirs_by_index()
        {
            var image = SharkImages.Create("dmVuZG9y", 18080);
            var section = new MbusProbe(image) { NumberOfRetries = 2, CollisionDetection = MbusCollisionDetection.CTS };
            var primary = new MbusDeviceAddress(section) { PrimaryAddress = 5, ResponseTimeout = TimeSpan.FromMilliseconds(1500) };
            var secondary = new MbusDeviceAddress(section) { PrimaryAddress = 253, SecondaryAddress = 0x12345678, UseSecondaryAddress = true, ResponseTimeout = TimeSpan.FromSeconds(2) };
            section.AddDevices(new[] { primary, secondary });
            var group = new ReadOnlyVariableGroup(section, TimeSpan.FromSeconds(10), new FqNameAndOffset("err", 0),
                new FqNameAndOffset("stamp", 0), new FqNameAndOffset("block", 0), new FqNameAndOffset("force", 0));
            var groupAddress = new MbusGroupAddressV2(group) { TelegramNo = 0, ResponseStructure = MbusCommunicationType.VariableStructureWithSelection, DeviceAddress = secondary };
            group.GroupAddress = groupAddress;
            section.AddVariableGroups(new[] { group });

            var br = new BinaryReader(new MemoryStream(section.Content(image.UidMapper)));
            // The layout is a 16-bit retry count, one byte for collision detection, then a 16-bit
            // count of meters, in that order.
            Assert.Equal(2, br.ReadUInt16());                                   // retries
            Assert.Equal((byte)MbusCollisionDetection.CTS, br.ReadByte());
            Assert.Equal(2, br.ReadUInt16());                                   // meters
            var meters = new[] { new MbusDeviceAddress(section), new MbusDeviceAddress(section) };
            foreach (var meter in meters)
                meter.Read(br, section.PartInfo);
            // Response timeouts come back in milliseconds, 1500 and 2 s as 2000; the primary
            // meter's secondary address was never set and reads back as 0.
            Assert.Equal("5 0 False 1500 253 12345678 True 2000", string.Join(" ", meters[0].PrimaryAddress, meters[0].SecondaryAddress.ToString("X"),
                meters[0].UseSecondaryAddress, meters[0].ResponseTimeout.TotalMilliseconds, meters[1].PrimaryAddress, meters[1].SecondaryAddress.ToString("X"),
                meters[1].UseSecondaryAddress, meters[1].ResponseTimeout.TotalMilliseconds));
            // The test never sets these two words, so 1000 and 1500 are the values the section
            // writes when nothing was set.
            Assert.Equal(new ushort[] { 1000, 1500 }, new[] { br.ReadUInt16(), br.ReadUInt16() });    // commissioning select wait, read timeout

            var written = new MemoryStream();
            groupAddress.Write(new BinaryWriter(written), section.PartInfo);
            // The secondary meter was the second device added, so the group address names it by
            // index 1.
            Assert.Equal(new byte[] { 0, 1, 2, 1, 0, 0, 0 }, written.ToArray());   // telegram, structure, offsets flag, meter 1
        }
    }
}
