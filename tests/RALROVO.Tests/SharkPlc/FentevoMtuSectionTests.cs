using System;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class FentevoMtuSectionTests
    {
        // An MTU CAN client section as 151's deploy builds it (the
        // protocol's master address, the device's address and management frame period/timeout, a read group on a CAN id
        // and mux with an array data point and its 8-byte order) is written with its own fields first, and the section's
        // reader (its group and variable address factories) reads it back to the section's end.
        [Fact]
        public void MtuCanSectionReadsBackAsWritten()
        {
            var image = SharkImages.Create("dmVuZG9y");
            var section = new MtuCanSection(image, new FqNameAndOffset("err", 0), new FqNameAndOffset("err", 0), 1)
            {
                MasterAddress = 0x10, DeviceAddress = 0x21, MgmFramePeriod = TimeSpan.FromSeconds(2), MgmTimeout = TimeSpan.FromMilliseconds(500),
            };
            var group = new ReadOnlyVariableGroup(section, TimeSpan.FromSeconds(1), new FqNameAndOffset("err", 0),
                new FqNameAndOffset("stamp", 0), new FqNameAndOffset("block", 0), new FqNameAndOffset("force", 0));
            group.GroupAddress = new MtuCanGroupAddress(group) { CanIdentifier = 0x18FF0021, Mux = 3 };
            var arrayParameters = new IOBinaryParsingBaseParameters(IOBinaryParsingBaseParameters.VariableType.Array, 4, 0, 2, 3, false);
            group.AddVariables(new VariableAddress[] { new MtuCanVariableAddress(group, new FqNameAndOffset("temp", 0), null, arrayParameters, new byte[] { 1, 0, 8, 8, 8, 8, 8, 8 }) });
            section.AddVariableGroups(new VariableGroup[] { group });

            var ms = new MemoryStream();
            section.Write(new BinaryWriter(ms), image.UidMapper);
            var written = ms.ToArray();
            var br = new BinaryReader(new MemoryStream(written));
            var info = SharkExecutableImage.ReadSectionInfo(Endianness.Little, br, true);
            var read = new MtuCanSection(image, FqNameAndOffset.Empty, FqNameAndOffset.Empty, info.SectionCustomDataLikeVersion);
            read.ReadContent(br, info.SectionLength, false);

            Assert.Equal("16 33 2000 500", string.Join(" ", read.MasterAddress, read.DeviceAddress, read.MgmFramePeriod.TotalMilliseconds, read.MgmTimeout.TotalMilliseconds));
            var readGroup = Assert.Single(read.VariableGroups);
            var groupAddress = (MtuCanGroupAddress)readGroup.GroupAddress;
            Assert.Equal("18FF0021 3", groupAddress.CanIdentifier.ToString("X") + " " + groupAddress.Mux);
            Assert.Single(readGroup.VariableAddresses);
            Assert.Equal(written.Length, br.BaseStream.Position);  // the array point's byte order read to the section's end
        }
    }
}
