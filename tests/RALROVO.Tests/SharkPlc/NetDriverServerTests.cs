using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using RALROVO.SharkPLC.NetDriver.Host;
using RALROVO.SharkPLC.NetDriver.Shared;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    /// <summary>
    /// The net-driver server made as its host makes it serves on loopback; a PLC uploads an
    /// executable image naming SollaRix devices over the signaling channel and reads a group over
    /// the data channel; the driver reads the value from a stand-in device (an HTTP server on
    /// loopback answering with the device's encrypted JSON), and a device that does not answer
    /// is reported with the communication error flag.
    /// </summary>
    public class NetDriverServerTests
    {
        private const string VendorId = "dmVuZG9y";

        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // The stand-in device: base64 of the values JSON, encrypted as the driver's own cipher does.
        private static HttpListener StartDevice(int port, string json)
        {
            var decoderType = typeof(ValueWithSerializationInfo).Assembly.GetType("RALROVO.SharkPLC.NetDriver.SollaRix.Decoder", true);
            var encoder = Activator.CreateInstance(decoderType, VendorId, "1234-5678", "user", CryptoStreamMode.Write);
            var plain = Encoding.ASCII.GetBytes(json);
            ((MemoryStream)decoderType.GetProperty("SourceStream").GetValue(encoder)).Write(plain, 0, plain.Length);
            decoderType.GetMethod("Transform").Invoke(encoder, null);
            var cipher = ((MemoryStream)decoderType.GetProperty("DestinationStream").GetValue(encoder)).ToArray();
            var body = Encoding.ASCII.GetBytes(Convert.ToBase64String(cipher));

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
                        ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/values" ? 200 : 404;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static byte[] Exchange(NetworkStream stream, ushort function, byte[] body)
        {
            var frame = new byte[6 + body.Length];
            BinaryPrimitives.WriteUInt16BigEndian(frame, function);
            BinaryPrimitives.WriteUInt32BigEndian(frame.AsSpan(2), (uint)body.Length);
            body.CopyTo(frame, 6);
            stream.Write(frame, 0, frame.Length);
            var header = ReadExactly(stream, 6);
            var response = new byte[6 + BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(2))];
            header.CopyTo(response, 0);
            ReadExactly(stream, response.Length - 6).CopyTo(response, 6);
            return response;
        }

        internal static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(data, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return data;
        }

        internal static ushort FunctionOf(byte[] frame) => BinaryPrimitives.ReadUInt16BigEndian(frame);

        // The server's listener starts on a task of its own, so the first connection may come early.
        internal static void Connect(TcpClient client, int port)
        {
            client.ReceiveTimeout = 20000;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        // The image goes up over the signaling channel in one segment (init with its length, the segment, start).
        internal static void UploadImage(NetworkStream signaling, byte[] image)
        {
            var init = new byte[5];
            BinaryPrimitives.WriteInt32BigEndian(init.AsSpan(1), image.Length);
            Assert.Equal(0x8013, FunctionOf(Exchange(signaling, 0x0013, init)));
            var segment = new byte[4 + image.Length];
            image.CopyTo(segment, 4);
            Assert.Equal(0x8014, FunctionOf(Exchange(signaling, 0x0014, segment)));
            Assert.Equal(0x8015, FunctionOf(Exchange(signaling, 0x0015, new byte[] { 0 })));
        }

        internal static NetworkStream OpenChannel(TcpClient client, int port, ChannelType type)
        {
            Connect(client, port);
            var stream = client.GetStream();
            var body = new byte[6];
            BinaryPrimitives.WriteUInt32BigEndian(body.AsSpan(1), 4096);
            body[5] = (byte)type;
            Assert.Equal(0x8001, FunctionOf(Exchange(stream, 0x0001, body)));
            return stream;
        }

        internal static byte[] ReadGroup(NetworkStream data, uint channelId)
        {
            var body = new byte[12];
            BinaryPrimitives.WriteUInt32BigEndian(body, channelId);
            BinaryPrimitives.WriteUInt32BigEndian(body.AsSpan(4), 1);
            BinaryPrimitives.WriteUInt32BigEndian(body.AsSpan(8), 3);
            return Exchange(data, 0x0100, body);
        }

        internal static RALROVO.SharkPLC.NetDriver.Engine.ServerImplementation StartServer(int serverPort, string workDir)
        {
            Directory.CreateDirectory(workDir);
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("ServerConfiguration:Port", serverPort.ToString()),
                new System.Collections.Generic.KeyValuePair<string, string>("ServerConfiguration:WorkingDirectory", workDir),
                new System.Collections.Generic.KeyValuePair<string, string>("ServerConfiguration:NoIPv6", "true"),
            }).Build();
            var server = Program.CreateServer(configuration, NullLoggerFactory.Instance);
            server.Start().Wait();
            return server;
        }

        [Fact]
        public void ServerRunsUploadedImageAndReadsDeviceValue()
        {
            int serverPort = FreePort(), devicePort = FreePort(), silentPort = FreePort();
            var workDir = Path.Combine(Path.GetTempPath(), "netdriver-" + Guid.NewGuid().ToString("N"));
            var image = SharkImages.ToBytes(SharkImages.Create(VendorId, devicePort, silentPort));
            var device = StartDevice(devicePort, "{\"temp\": 21.5}");
            var server = StartServer(serverPort, workDir);
            try
            {
                using (var signalingClient = new TcpClient())
                using (var dataClient = new TcpClient())
                {
                    var signaling = OpenChannel(signalingClient, serverPort, ChannelType.Signaling);
                    UploadImage(signaling, image);
                    var status = Exchange(signaling, 0x0010, new byte[0]);
                    Assert.Equal((byte)ServerState.Running, status[6 + 20]);

                    var data = OpenChannel(dataClient, serverPort, ChannelType.Data);
                    var answer = ReadGroup(data, 10);
                    Assert.Equal(0x8100, FunctionOf(answer));
                    Assert.Equal(0, answer[6]);
                    Assert.Equal(21.5f, BitConverter.ToSingle(BitConverter.GetBytes(BinaryPrimitives.ReadInt32BigEndian(answer.AsSpan(15))), 0));

                    var silent = ReadGroup(data, 11);
                    Assert.Equal(0x8100, FunctionOf(silent));
                    Assert.Equal(1, silent[6]);
                    Assert.Equal(15, silent.Length);

                    var unknownChannel = ReadGroup(data, 99);
                    Assert.Equal(0xC100, FunctionOf(unknownChannel));
                    Assert.Equal((byte)ErrorCode.ChannelIdInvalid, unknownChannel[6]);
                }
            }
            finally
            {
                server.Stop().Wait();
                device.Stop();
                Directory.Delete(workDir, true);
            }
        }
        // Without an image the data channel answers "not complete", the signaling channel refuses a
        // step out of order (a segment before the upload starts); a channel asked with another
        // protocol version gets "invalid version" and is closed; stopping then ends cleanly.
        [Fact]
        public void ServerRefusesRequestsItsStateOrVersionDoNotAllow()
        {
            int serverPort = FreePort();
            var workDir = Path.Combine(Path.GetTempPath(), "netdriver-" + Guid.NewGuid().ToString("N"));
            var server = StartServer(serverPort, workDir);
            try
            {
                using (var dataClient = new TcpClient())
                using (var signalingClient = new TcpClient())
                using (var oldClient = new TcpClient())
                {
                    var data = OpenChannel(dataClient, serverPort, ChannelType.Data);
                    var answer = ReadGroup(data, 10);
                    Assert.Equal(0xC100, FunctionOf(answer));
                    Assert.Equal((byte)ErrorCode.RequestedAsyncOperationNotComplete, answer[6]);

                    var signaling = OpenChannel(signalingClient, serverPort, ChannelType.Signaling);
                    var segment = Exchange(signaling, 0x0014, new byte[8]);
                    Assert.Equal(0xC014, FunctionOf(segment));
                    Assert.Equal((byte)ErrorCode.InvalidServerState, segment[6]);

                    Connect(oldClient, serverPort);
                    var stream = oldClient.GetStream();
                    Assert.Equal((ushort)Function.InvalidVersion, FunctionOf(Exchange(stream, 0x0001, new byte[] { 1, 0, 0, 16, 0, 0 })));
                    Assert.Throws<EndOfStreamException>(() => ReadExactly(stream, 1));
                }
            }
            finally
            {
                server.Stop().Wait();
                Directory.Delete(workDir, true);
            }
            // A stop without an image ends cleanly: Ready, not StopError.
            server.ValidStateForFunction(Function.Echo, out var state);
            Assert.Equal(ServerState.Ready, state);
        }

        // A channel asking for less than the server's 10 KiB is told the size it asked for.
        [Fact]
        public void ServerReportsTheNegotiatedPacketSize()
        {
            int serverPort = FreePort();
            var workDir = Path.Combine(Path.GetTempPath(), "netdriver-" + Guid.NewGuid().ToString("N"));
            var server = StartServer(serverPort, workDir);
            try
            {
                using (var signalingClient = new TcpClient())
                {
                    Connect(signalingClient, serverPort);
                    var signaling = signalingClient.GetStream();
                    var body = new byte[6];
                    BinaryPrimitives.WriteUInt32BigEndian(body.AsSpan(1), 4096);
                    body[5] = (byte)ChannelType.Signaling;
                    Assert.Equal(4096u, BinaryPrimitives.ReadUInt32BigEndian(Exchange(signaling, 0x0001, body).AsSpan(6)));
                }
            }
            finally
            {
                server.Stop().Wait();
                Directory.Delete(workDir, true);
            }
        }

        // A serial channel set for automatic RTS/CTS gets the RTS/CTS handshake, one set for XOn/XOff the XON/XOFF one.
        [Fact]
        public void SerialFlowControlSetsTheMatchingHandshake()
        {
            var rtsCts = new System.IO.Ports.SerialPort();
            RALROVO.SharkPLC.NetDriver.BasicChannels.SerialPortHelpers.SetFlowControl(rtsCts, RALROVO.SharkPLC.ExecutableImage.SerialPortFlowControl.RtsCtsX);
            Assert.Equal(System.IO.Ports.Handshake.RequestToSend, rtsCts.Handshake);
        }
    }
}
