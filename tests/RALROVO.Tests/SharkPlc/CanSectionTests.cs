using System;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Can;
using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Channels;
using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class CanSectionTests
    {
        // A CAN channel as 149's deploy builds it (one
        // endpoint on the channel's port and bit rate, a CAN server with a FenteVo device) is written with its port,
        // bit rate and redundancy fields, and the server's device reads back as written.
        [Fact]
        public void CanServerChannelIsWrittenAsTheDeviceReadsIt()
        {
            var image = new SharkExecutableImage(Endianness.Little, 1, Guid.NewGuid(), 7);
            var channel = new CanChannelSection(image, 2, 0x11223344);
            var server = new CanServer(image, 1);
            server.Devices.Add(new CanDeviceAddress(image, CanDeviceType.FenteVoCan, CanDeviceMode.Receiving, 8,
                new FenteVoCanAddressParameters(image) { DestinationAddress = 0x21, SourceAddress = 0x42, Module = FenteVoCanAddressParameters.ModuleType.Controller }));
            channel.EndPoints.Add(new CanEndPoint(image, 0x11223344) { CanPortParameters = new CanPortParameters(1, CanPortBitRates.CBR_250000), DriverSection = server });

            var ms = new MemoryStream();
            channel.Write(new BinaryWriter(ms), image.UidMapper);
            var br = new BinaryReader(new MemoryStream(ms.ToArray()));

            var info = SharkExecutableImage.ReadSectionInfo(Endianness.Little, br, true);
            Assert.Equal(Constants.Marker_CanChannel, info.Marker);
            Assert.Equal(0x11223344u, br.ReadUInt32());     // the channel
            Assert.Equal(1, br.ReadUInt16());                // one endpoint
            Assert.Equal(0x11223344u, br.ReadUInt32());     // its channel id, port, bit rate, redundancy (version 2) off on port 0
            Assert.Equal(1, br.ReadUInt16());
            Assert.Equal(250000u, br.ReadUInt32());
            Assert.Equal(0, br.ReadByte());
            Assert.Equal(0, br.ReadUInt16());

            var serverInfo = SharkExecutableImage.ReadSectionInfo(Endianness.Little, br, true);
            Assert.Equal(Constants.Marker_Can, serverInfo.Marker);
            var read = new CanServer(image, serverInfo.SectionCustomDataLikeVersion);
            read.ReadContent(br, serverInfo.SectionLength, false);
            var device = (CanDeviceAddress)Assert.Single(read.Devices);
            Assert.Equal(CanDeviceMode.Receiving, device.CanDeviceMode);
            Assert.Equal(8, device.DataLength);
            Assert.True(device.Equals(server.Devices[0]));
        }

        // A null device or variable in a server's lists is left out of the written counts, so the
        // section reads back with only what was written.
        [Fact]
        public void NullServerEntriesAreLeftOutOfTheCounts()
        {
            var image = new SharkExecutableImage(Endianness.Little, 1, Guid.NewGuid(), 7);
            var server = new CanServer(image, 1);
            var device = new CanDeviceAddress(image, CanDeviceType.FenteVoCan, CanDeviceMode.Receiving, 8,
                new FenteVoCanAddressParameters(image) { DestinationAddress = 0x21, SourceAddress = 0x42, Module = FenteVoCanAddressParameters.ModuleType.Controller });
            device.Variables.Add(null);
            server.Devices.Add(null);
            server.Devices.Add(device);

            var ms = new MemoryStream();
            server.Write(new BinaryWriter(ms), image.UidMapper);
            var br = new BinaryReader(new MemoryStream(ms.ToArray()));
            var info = SharkExecutableImage.ReadSectionInfo(Endianness.Little, br, true);
            var read = new CanServer(image, info.SectionCustomDataLikeVersion);
            read.ReadContent(br, info.SectionLength, false);

            Assert.Empty(((CanDeviceAddress)Assert.Single(read.Devices)).Variables);
            Assert.Equal(br.BaseStream.Length, br.BaseStream.Position);
        }
    }
}
