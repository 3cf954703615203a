using System;
using System.IO;
using System.Linq;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class PlatformIOSectionTests
    {
        class PlatformIOProbe : PlatformIOSection
        {
            public PlatformIOProbe(SharkExecutableImage image) : base(image, "", "", 5) { }

            public byte[] Content(UidMapper uidMapper)
            {
                var ms = new MemoryStream();
                WriteContent(new BinaryWriter(ms), uidMapper);
                return ms.ToArray();
            }
        }

        // A device's configuration registers, written before the section's groups, read back as written.
        [Fact]
        public void SectionDeviceRegistersAreReadBackAsWritten()
        {
            var image = SharkImages.Create("dmVuZG9y");
            var section = new PlatformIOProbe(image);
            var config = new PlatformIODeviceConfiguration();
            config.RegistersContent.Add(new System.Collections.Generic.KeyValuePair<ushort, byte[]>(0x20, new byte[] { 1, 2 }));
            section.DeviceConfiguration.Add(0x48, config);

            var content = section.Content(image.UidMapper);
            var read = new PlatformIOProbe(image);
            read.ReadContent(new BinaryReader(new MemoryStream(content)), (uint)content.Length);
            Assert.Equal(new byte[] { 1, 2 }, read.DeviceConfiguration[0x48].RegistersContent.Single(r => r.Key == 0x20).Value);
        }

        // Two devices written one after the other, the first with a serial port extension, are read back in turn.
        [Fact]
        public void DevicesAreReadBackOneAfterTheOther()
        {
            var image = new SharkExecutableImage(Endianness.Little, 1, Guid.NewGuid(), 7);
            var section = new PlatformIOSectionV5p(image, "", "", 5);
            var info = new ImagePartSimpleInfo(5, 0, 2, false);
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            new PlatformIODeviceAddress(section) { Address = 0x10, DriverExtension = new SerialPortImageDeviceExt(new ushort[] { 1 }) }.Write(bw, info);
            new PlatformIODeviceAddress(section) { Address = 0x48 }.Write(bw, info);

            var br = new BinaryReader(new MemoryStream(ms.ToArray()));
            var first = new PlatformIODeviceAddress(section);
            var second = new PlatformIODeviceAddress(section);
            first.Read(br, info);
            second.Read(br, info);
            Assert.IsType<SerialPortImageDeviceExt>(first.DriverExtension);
            Assert.Equal(0x48ul, second.Address);
        }

        // A group as 404's deploy makes it (an I2C register of
        // its device, read with a status bit) is written with its device's index in the section, its register and
        // length, and the status bit only while a polarity is set.
        [Fact]
        public void GroupIsWrittenWithItsDeviceIndexAndStatusBit()
        {
            var image = new SharkExecutableImage(Endianness.Little, 1, Guid.NewGuid(), 7);
            var section = new PlatformIOSectionV5p(image, "", "", 5);
            var device = new PlatformIODeviceAddress(section) { Address = 0x48 };
            section.AddDevices(new[] { device });
            var group = new ReadOnlyVariableGroup(section, TimeSpan.FromSeconds(1), FqNameAndOffset.Empty, FqNameAndOffset.Empty, FqNameAndOffset.Empty, FqNameAndOffset.Empty);
            section.AddVariableGroups(new VariableGroup[] { group });
            var address = new PlatformIOGroupAddressV5p(group, 0x10, false, 2)
            {
                DeviceAddress = device,
                GroupConfiguration = new PlatformIODeviceConfiguration(),
                StatusBitPolarity = StatusBitPolarity.ActiveLow,
                StatusBit = 3,
            };

            byte[] Write()
            {
                var ms = new MemoryStream();
                address.Write(new BinaryWriter(ms), new ImagePartSimpleInfo(5, 0, 2, false));
                return ms.ToArray();
            }

            var withStatusBit = Write();
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x10, 0, 2, 0, 0, 2, 3, 0 }, withStatusBit.Take(12).ToArray());
            address.StatusBitPolarity = StatusBitPolarity.Disabled;
            Assert.Equal(withStatusBit.Length - 2, Write().Length);
        }
    }
}
