using System.Collections.Generic;
using System.IO;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
using RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix;
using RALROVO.SharkPLC.ImageParser.Utilities;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    public class ExecutableImageTests
    {
        // An image written by 236's writer is read back (its VM image by 257's parser) and
        // printed as text and as ST.
        [Fact]
        public void ImageWrittenIsReadBackAndPrinted()
        {
            var written = SharkImages.Create("dmVuZG9y", 18080);
            var bytes = SharkImages.ToBytes(written);

            var read = SharkExecutableImage.ReadFromStream(new MemoryStream(bytes), false, null, new OemParametersStorage(new Dictionary<string, object>()));

            Assert.Equal(written.ImageGuid, read.ImageGuid);
            var endPoint = (TcpUdpIPEndPoint)((TcpChannelSection)Assert.Single(read.IntegrationPartitionCommunications.Channels)).EndPoints[0];
            Assert.Equal(18080, endPoint.Port);
            var group = Assert.Single(Assert.Single(((ZendetorSection)endPoint.DriverSection).Devices).VariableGroups);
            Assert.Equal("values", ((ZendetorGroupAddress)group.GroupAddress).UriPath); // stored without its leading slash
            Assert.Equal("temp", ((ZendetorVariableAddress)Assert.Single(group.VariableAddresses)).VariableName);

            var st = new ImageToST().Convert(read.VmImageSection.ParsedImage);
            Assert.Contains("namespace Main", st);
            Assert.Contains("temp", st);
            var text = new ImageToText().Convert(read.VmImageSection.ParsedImage, ImageToText.Kind.DOM);
            Assert.Contains("temp", text);
        }

        // Exec exceptions left off in an execution parameters section of version 2 are read back off.
        [Fact]
        public void ExecExceptionsLeftOffAreReadBack()
        {
            var written = SharkImages.Create("dmVuZG9y", 18080);
            written.ExecParamsSection = new ExecutionParamsSection(written, 2, 0, 0, false);

            var read = SharkExecutableImage.ReadFromStream(new MemoryStream(SharkImages.ToBytes(written)), false, null, new OemParametersStorage(new Dictionary<string, object>()));

            Assert.False(read.ExecParamsSection.EnableExecExceptions);
        }

        // An image read back keeps its real-time communication section and can be written again.
        [Fact]
        public void ImageReadBackIsWrittenAgain()
        {
            var bytes = SharkImages.ToBytes(SharkImages.Create("dmVuZG9y"));
            var read = SharkExecutableImage.ReadFromStream(new MemoryStream(bytes), false, null, new OemParametersStorage(new Dictionary<string, object>()));

            Assert.NotNull(read.RealTimePartitionCommunications);
            var again = SharkExecutableImage.ReadFromStream(new MemoryStream(SharkImages.ToBytes(read)), false, null, new OemParametersStorage(new Dictionary<string, object>()));
            Assert.Equal(read.ImageGuid, again.ImageGuid);
        }

        // A simple-parser address of a built-in binary value, as 154's deploy writes it (its 8-entry
        // byte order, then a key) reads back its byte order and its key to its end.
        [Fact]
        public void SimpleParserBinaryAddressIsReadBackAsWritten()
        {
            var image = SharkImages.Create("dmVuZG9y");
            var section = new SimpleParserSection(image, new FqNameAndOffset("err", 0), new FqNameAndOffset("err", 0), 2);
            var group = new ReadOnlyVariableGroup(section, System.TimeSpan.FromSeconds(1), new FqNameAndOffset("err", 0),
                new FqNameAndOffset("stamp", 0), new FqNameAndOffset("block", 0), new FqNameAndOffset("force", 0));
            var written = new SimpleParserVariableAddress(group, new FqNameAndOffset("temp", 0), null, 9, VariableParserType.Binary, 1, new[] { "T1" })
            {
                Binary = new IOBinaryParsingBaseParameters(IOBinaryParsingBaseParameters.VariableType.BuiltIn, 0, 0, 2, 0, false),
                MultiByteOrder = new byte[] { 1, 0, 8, 8, 8, 8, 8, 8 },
            };
            var ms = new MemoryStream();
            written.Write(new BinaryWriter(ms), image.UidMapper, new ImagePartSimpleInfo(2, 0, 1, false));

            var read = new SimpleParserVariableAddress(group, FqNameAndOffset.Empty, null, 0, VariableParserType.None, 0, null);
            var br = new BinaryReader(new MemoryStream(ms.ToArray()));
            read.Read(br, new ImagePartSimpleInfo(2, 0, 1, false));

            Assert.Equal(new byte[] { 1, 0, 8, 8, 8, 8, 8, 8 }, read.MultiByteOrder);
            Assert.Equal(ms.Length, br.BaseStream.Position);
        }

        // A damaged image is refused by its checksum.
        [Fact]
        public void DamagedImageIsRefused()
        {
            var bytes = SharkImages.ToBytes(SharkImages.Create("dmVuZG9y", 18080));
            bytes[bytes.Length - 20] ^= 0xFF;
            var ex = Assert.Throws<ExecutableImageException>(() => SharkExecutableImage.ReadFromStream(new MemoryStream(bytes), true));
            Assert.Contains("CRC", ex.Message);
        }
    }
}
