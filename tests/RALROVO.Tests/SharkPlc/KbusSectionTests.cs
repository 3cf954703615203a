using System;
using System.IO;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class KbusSectionTests
    {
        // A K-bus variable of a built-in (multi-byte) type is followed by its byte order in the image,
        // an array variable by none (225's test, joined to 236's VariableType).
        [Fact]
        public void ByteOrderFollowsOnlyBuiltInValues()
        {
            var image = SharkImages.Create("dmVuZG9y", 18080);
            var kbus = new KbusSection(image, new FqNameAndOffset("err", 0), new FqNameAndOffset("err", 0), 3, false);
            var group = new ReadOnlyVariableGroup(kbus, TimeSpan.FromSeconds(1), new FqNameAndOffset("err", 0),
                new FqNameAndOffset("stamp", 0), new FqNameAndOffset("block", 0), new FqNameAndOffset("force", 0));

            byte[] Write(IOBinaryParsingBaseParameters.VariableType type)
            {
                var address = new KbusVariableAddress(group, new FqNameAndOffset("temp", 0), null,
                    new IOBinaryParsingBaseParameters(type, 4, 0, 2, 1, false), new byte[] { 1, 0 });
                var ms = new MemoryStream();
                address.Write(new BinaryWriter(ms), image.UidMapper, new ImagePartSimpleInfo(3, 0, 1, false));
                return ms.ToArray();
            }

            var builtIn = Write(IOBinaryParsingBaseParameters.VariableType.BuiltIn);
            Assert.Equal(8 + 4 + 7 + 2, builtIn.Length);   // name UID and offset, mapped count, parameters, order
            Assert.Equal(new byte[] { 1, 0 }, new[] { builtIn[19], builtIn[20] });
            Assert.Equal(8 + 4 + 11, Write(IOBinaryParsingBaseParameters.VariableType.Array).Length);
        }

        // A bit entry (length 0, as Read leaves it) passes the deploy's data area check.
        [Fact]
        public void BitEntryPassesDataAreaCheck()
        {
            var bit = new IOBinaryParsingBaseParameters(IOBinaryParsingBaseParameters.VariableType.Bit, 4, 3, 0, 1, false);
            Assert.True(bit.ValidateAgainstDataArea(16, 1, false, 0, out string message));
            Assert.Equal("", message);
        }

        // A channel with more presets than the format holds writes as many register entries as its count byte says (63).
        [Fact]
        public void RegisterPresetsStopAtTheCountWritten()
        {
            var image = SharkImages.Create("dmVuZG9y", 18080);
            var kbus = new KbusSection(image, new FqNameAndOffset("err", 0), new FqNameAndOffset("err", 0), 3, false);

            byte[] Write(int presets)
            {
                var term = new KbusTerminalDescription(kbus, 1, new KbusType(), 0, 8, 0, 8, KbusDiagnostics.None, 0, 1, KbusDataType.Unknown);
                for (ushort r = 0; r < presets; r++)
                    term.RegisterContent[0].Add(r, 7);
                var ms = new MemoryStream();
                term.Write(new BinaryWriter(ms), new ImagePartSimpleInfo(3, 0, 1, false));
                return ms.ToArray();
            }

            byte[] none = Write(0), full = Write(70);
            Assert.Equal(63, full[none.Length - 1]);
            Assert.Equal(none.Length + 63 * 3, full.Length);   // one byte register number, two bytes value
        }
    }
}
