using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.ExecutableImage.Net.TextParser;
using RALROVO.SharkPLC.NetDriver.Shared;
using Xunit;
using static RALROVO.Tests.SharkPlc.NetDriverServerTests;

namespace RALROVO.Tests.SharkPlc
{
    /// <summary>
    /// With the text-parser driver over TCP: the net-driver server made as its host makes it
    /// runs an image naming a web text-parser device; the driver asks the device (an HTTP server on
    /// loopback) for its page and reads the value the group's regular expression finds in it; a
    /// device that does not answer is reported with an internal error, as the driver's code says, a
    /// page without the value with the communication error flag.
    /// </summary>
    public class TextParserDriverTests
    {
        // One TCP channel per device port (channel id = 10 + index) with a web text-parser device 1
        // at path "/status": read group 3 whose REAL variable "temp" is capture 1 of "temp=([0-9.]+)".
        private static SharkExecutableImage CreateImage(params int[] devicePorts)
        {
            SharkExecutableImage.SectionFactory.RegisterCreator(new TextParserDriverSectionCreator(null));
            var image = new SharkExecutableImage(Endianness.Little, 1, Guid.NewGuid(), 7);
            image.ExecParamsSection = new ExecutionParamsSection(image, 1);
            var vm = SharkImages.VmImage("temp", "err", "stamp", "block", "force");
            image.VmImageSection = new VmImageSection(image, 1, vm, vm, false);
            image.CommunicationUidSection = new CommunicationUidSection(image, 1);
            image.RealTimePartitionCommunications = new RealTimeCommunicationSection(image, 1);
            image.TasksSection = new TasksSection(image, 1);
            var communications = new IntegrationCommunicationSection(image);
            var channels = new System.Collections.Generic.List<ChannelSection>();
            for (uint i = 0; i < devicePorts.Length; i++)
            {
                var channel = new TcpChannelSection(image, 3, 10 + i);
                var endPoint = new TcpUdpIPEndPoint(channel, 10 + i) { IPAddress = IPAddress.Loopback, Port = (ushort)devicePorts[i] };
                var driver = new WebTextParserSection(endPoint, 3)
                {
                    RegexEvaluators = new[] { new RegexDefinition { Pattern = "temp=([0-9.]+)" } },
                };
                endPoint.DriverSection = driver;
                var device = new IntegrationDevice(driver, FqNameAndOffset.Empty, FqNameAndOffset.Empty,
                    new TextParserDeviceAddress(driver) { DeviceId = 1, Path = "/status", MaxResponseBuffer = 1024, CommunicationTimeout = 5000 });
                var group = new ReadOnlyVariableGroup(driver, TimeSpan.FromSeconds(1), new FqNameAndOffset("err", 0),
                    new FqNameAndOffset("stamp", 0), new FqNameAndOffset("block", 0), new FqNameAndOffset("force", 0));
                group.GroupAddress = new WebTextParserGroupAddress(group, 3)
                {
                    EvaluatorType = TextEvaluatorType.Regex,
                    HttpMethodType = HttpMethodType.Get,
                    WebGroupType = WebGroupType.Response,
                    ExpectedStatusCode = 200,
                };
                group.AddVariables(new VariableAddress[]
                {
                    new TextParserVariableAddress(group, new FqNameAndOffset("temp", 0), null, StTargetType.Real)
                    {
                        Type = TextParserVariableType.ParserValue_Float32, Index = 0, SubIndex = 1,
                    },
                });
                device.AddVariableGroups(new VariableGroup[] { group });
                driver.AddDevice(device);
                channel.AddEndpoints(new TcpUdpEndPoint[] { endPoint });
                channels.Add(channel);
            }
            communications.AddChannels(channels);
            image.IntegrationPartitionCommunications = communications;
            return image;
        }

        private static HttpListener StartDevice(int port, string page)
        {
            var body = Encoding.ASCII.GetBytes(page);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var ctx = listener.GetContext();
                        ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/status" ? 200 : 404;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServerReadsValueFromTextPage()
        {
            int serverPort = FreePort(), devicePort = FreePort(), silentPort = FreePort(), brokenPort = FreePort();
            var workDir = Path.Combine(Path.GetTempPath(), "netdriver-" + Guid.NewGuid().ToString("N"));
            var image = SharkImages.ToBytes(CreateImage(devicePort, silentPort, brokenPort));
            var device = StartDevice(devicePort, "<html>pump 3: temp=21.5 C</html>");
            var broken = StartDevice(brokenPort, "<html>pump 3: temp=n/a</html>");
            var server = StartServer(serverPort, workDir);
            try
            {
                using (var signalingClient = new TcpClient())
                using (var dataClient = new TcpClient())
                {
                    var signaling = OpenChannel(signalingClient, serverPort, ChannelType.Signaling);
                    UploadImage(signaling, image);

                    var data = OpenChannel(dataClient, serverPort, ChannelType.Data);
                    var answer = ReadGroup(data, 10);
                    Assert.Equal(0x8100, FunctionOf(answer));
                    Assert.Equal(0, answer[6]);
                    Assert.Equal(21.5f, BitConverter.ToSingle(BitConverter.GetBytes(BinaryPrimitives.ReadInt32BigEndian(answer.AsSpan(15))), 0));

                    // A device that does not answer: the driver answers the read with an internal error.
                    var silent = ReadGroup(data, 11);
                    Assert.Equal(0xC100, FunctionOf(silent));
                    Assert.Equal((byte)ErrorCode.InternalError, silent[6]);

                    // A page without the value: the group is answered with the communication error flag.
                    var noValue = ReadGroup(data, 12);
                    Assert.Equal(0x8100, FunctionOf(noValue));
                    Assert.Equal(1, noValue[6]);
                }
            }
            finally
            {
                server.Stop().Wait();
                device.Stop();
                broken.Stop();
                Directory.Delete(workDir, true);
            }
        }

        // An XPath selecting two nodes keeps each node's own value.
        [Fact]
        public void XPathKeepsEveryMatchedNode()
        {
            var xpath = new RALROVO.SharkPLC.NetDriver.TextParser.Evaluators.XPathEvaluator(1);
            xpath.InitParser(0, "/pumps/pump/temp");
            xpath.SelectFormula(0);
            Assert.True(xpath.ProcessFormula(Encoding.UTF8.GetBytes("<pumps><pump><temp>21.5</temp></pump><pump><temp>19</temp></pump></pumps>"), 2, false, out _));
            Assert.True(xpath.GetResult(0, 0, out var first));
            Assert.True(xpath.GetResult(1, 0, out var second));
            Assert.Equal(new[] { "21.5", "19" }, new[] { first, second });
        }

        // A stored negative LINT is printed with its sign.
        [Fact]
        public void NegativeInt64PrintsSigned()
        {
            var parser = RALROVO.SharkPLC.NetDriver.TextParser.LegacyTextParser.CreateFromVariableAddress(
                new TextParserVariableAddress(null, FqNameAndOffset.Empty, null, StTargetType.Lint) { Type = TextParserVariableType.Int64 });
            var output = new byte[32];
            Assert.True(parser.WriteToOutput(BitConverter.GetBytes(-5L), output, out var written, false));
            Assert.Equal("-5", Encoding.UTF8.GetString(output, 0, written));
        }
    }
}
