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
