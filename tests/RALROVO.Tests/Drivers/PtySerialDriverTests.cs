using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// Serial drivers loaded from plugins/Drivers poll and write through the serial client channel
    /// over a socat pseudo-terminal whose other end is a loopback TCP port where a stand-in device
    /// answers the protocol. Mono's SerialPort opens the pty only with ptymodemlines.c preloaded
    /// (LD_PRELOAD, as .ci/run sets it for the test run).
    /// </summary>
    public class PtySerialDriverTests
    {
        static readonly Guid DeltaDriver = new Guid("4c210091-777c-49ea-ade9-8dd8eb93c795");
        static readonly Guid CommLynxDriver = new Guid("6c090b18-ebe5-4d34-b17e-8cebc5e82c0a");
        static readonly Guid EesaDriver = new Guid("B7C8D258-36B8-4c4c-805F-53246A961348");
        static readonly Guid KostalDriver = new Guid("211e34c1-f3e3-45c1-a923-64a460a0a042");
        static readonly Guid MastervoltDriver = new Guid("686d9f5b-bd3c-4ea1-8e99-de9cd8a335c6");

        static XmlReader Xml(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        static string PluginFolder(string kind)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "plugins", kind)))
                    return Path.Combine(dir.FullName, "plugins", kind) + Path.DirectorySeparatorChar;
            throw new DirectoryNotFoundException("plugins/" + kind);
        }

        /// <summary>
        /// A socat pty linked to a TCP port on 127.0.0.1; the device thread reads what the driver
        /// sends, and for each complete request (answer returns non-null) writes the answer back.
        /// </summary>
        internal sealed class PtyDevice : IDisposable
        {
            readonly Process m_Socat;
            readonly TcpClient m_Line = new TcpClient();
            public readonly string Port = Path.Combine(Path.GetTempPath(), "ralrovo-pty-" + Guid.NewGuid().ToString("N"));
            public readonly List<byte[]> Requests = new List<byte[]>();

            public PtyDevice(Func<byte[], byte[]> answer, Func<List<byte>, bool> complete)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int tcp = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                m_Socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} tcp-listen:{tcp},bind=127.0.0.1,reuseaddr") { UseShellExecute = false });
                for (int i = 0; i < 50 && !m_Line.Connected; i++)
                {
                    try { m_Line.Connect(IPAddress.Loopback, tcp); } catch (SocketException) { Thread.Sleep(100); }
                }
                new Thread(() =>
                {
                    var stream = m_Line.GetStream();
                    var frame = new List<byte>();
                    var buffer = new byte[256];
                    try
                    {
                        for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0;)
                        {
                            frame.AddRange(buffer.Take(n));
                            if (!complete(frame)) continue;
                            byte[] request = frame.ToArray();
                            frame.Clear();
                            lock (Requests) Requests.Add(request);
                            byte[] reply = answer(request);
                            if (reply != null) stream.Write(reply, 0, reply.Length);
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public IClientUpdatesDriver Driver(Guid driverGuid)
            {
                IDataUpdateChannel channel = new SerialClientUpdateChannel { Name = "com", InstanceGUID = Guid.NewGuid() };
                channel.LoadFromXML(Xml($"<ChannelParams><PortName>{Port}</PortName><BaudRate>9600</BaudRate></ChannelParams>"));
                return (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(driverGuid, channel);
            }

            public void Dispose()
            {
                m_Line.Close();
                if (!m_Socat.HasExited) { m_Socat.Kill(); m_Socat.WaitForExit(5000); }
            }
        }

        static UpdaterItem Register(IClientUpdatesDriver driver, UpdaterItemsList items, string name, double value, string commParams)
        {
            var variable = new DoubleCommunicationVariable(name, "", ValueAccess.ReadWrite, value, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams>" + commParams + "</CommParams>"));
            var item = new UpdaterItem(variable);
            items.Add(item);
            return item;
        }

        static double Input(UpdaterItem item) => item.CommVariable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None);

        /// <summary>Delta frames: STX, type, address, length, command (2), data, CRC-16 (ARC, low byte first) over type..data, ETX.</summary>
        static byte[] DeltaFrame(byte type, byte address, ushort command, byte[] data, bool breakCrc = false)
        {
            var frame = new List<byte> { 2, type, address, (byte)(data.Length + 2), (byte)(command >> 8), (byte)command };
            frame.AddRange(data);
            int crc = 0;
            foreach (byte b in frame.Skip(1))
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            if (breakCrc) crc ^= 0x0100;
            frame.AddRange(new[] { (byte)crc, (byte)(crc >> 8), (byte)3 });
            return frame.ToArray();
        }

        static bool DeltaComplete(List<byte> f) => f.Count >= 4 && f.Count >= f[3] + 7;

        [Fact]
        public void DeltaDriverPollsAMonitoringValueAndWritesASetpointOverAPty()
        {
            // The inverter at address 1 answers monitoring (0x6001) with six data bytes: the value
            // 0x0A1B = 2587 at data offset 2.
            byte[] monitoring = { 0, 0, 0x0A, 0x1B, 0, 0 };
            using (var device = new PtyDevice(r => r[1] == 5 && r[3] == 2 ? DeltaFrame(6, r[2], (ushort)(r[4] << 8 | r[5]), monitoring) : DeltaFrame(6, r[2], (ushort)(r[4] << 8 | r[5]), new byte[0]), DeltaComplete))
            {
                var driver = device.Driver(DeltaDriver);
                Assert.True(driver.SupportsChannel(new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE")));
                var items = new UpdaterItemsList();
                var power = Register(driver, items, "pac", 0, "<Address>1</Address><CommandCode>24577</CommandCode><Offset>2</Offset><Length>2</Length><ValueKind>Number</ValueKind>");
                var limit = Register(driver, items, "limit", 0, "<Address>1</Address><CommandCode>2560</CommandCode><Offset>0</Offset><Length>2</Length><ValueKind>Number</ValueKind>");
                driver.RegisterData(items);
                driver.InitDriver(null);
                try
                {
                    driver.UpdateItem(power);
                    Assert.Equal(2587.0, Input(power));
                    // The poll went out as the 9-byte read telegram with a valid CRC.
                    Assert.Equal(DeltaFrame(5, 1, 0x6001, new byte[0]), device.Requests[0]);

                    limit.CommVariable.SetDoubleValue(ValueSelection.Output, 300, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                    Assert.True(driver.WriteItem(limit));
                    Thread.Sleep(200);
                    lock (device.Requests)
                        Assert.Equal(DeltaFrame(5, 1, 0x0A00, new byte[] { 0x01, 0x2C }), device.Requests.Last());
                }
                finally { driver.StopDriver(); }
            }
        }

        [Fact]
        public void DeltaDriverRejectsAReplyWithABadCrcAndKeepsTheValue()
        {
            using (var device = new PtyDevice(r => DeltaFrame(6, r[2], 0x6001, new byte[] { 0, 0, 0x0A, 0x1B }, breakCrc: true), DeltaComplete))
            {
                var driver = device.Driver(DeltaDriver);
                var items = new UpdaterItemsList();
                var power = Register(driver, items, "pac", 7, "<Address>1</Address><CommandCode>24577</CommandCode><Offset>2</Offset><Length>2</Length>");
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);
                try { driver.UpdateItem(power); } finally { driver.StopDriver(); }
                Assert.Same(power, failed);
                Assert.Equal(7.0, Input(power));
                // Every one of the three attempts was answered and refused.
                Assert.Equal(3, device.Requests.Count);
            }
        }

        /// <summary>HDLC frame check sequence (CRC-16/X.25), low byte first.</summary>
        static ushort Fcs(IEnumerable<byte> bytes)
        {
            int crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
            return (ushort)~crc;
        }

        /// <summary>
        /// A CommLynx node answering a parameter read in HDLC framing (0x7E, 0xFF, 0x03, frame,
        /// FCS, 0x7E, with 0x7E/0x7D escaped as 0x7D, b ^ 0x20): addresses swapped, the reply bit
        /// set in the message type, an Unsigned16 of 0x017E, or an application error (bit 0x40).
        /// </summary>
        static byte[] CommLynxAnswer(byte[] stuffed, bool applicationError)
        {
            var request = new List<byte>();
            for (int i = 0; i < stuffed.Length; i++)
                request.Add(stuffed[i] == 0x7D ? (byte)(stuffed[++i] ^ 0x20) : stuffed[i]);
            Assert.Equal(Fcs(request.Skip(1).Take(request.Count - 4)), (ushort)(request[request.Count - 3] | request[request.Count - 2] << 8));
            var reply = new List<byte> { 0xFF, 0x03, request[5], request[6], request[3], request[4], 0x0A,
                (byte)(request[8] | 0x80 | (applicationError ? 0x40 : 0)), 200, request[10], 208, request[12], request[13], 0x06, 0x7E, 0x01, 0, 0 };
            ushort fcs = Fcs(reply);
            reply.Add((byte)fcs);
            reply.Add((byte)(fcs >> 8));
            var frame = new List<byte> { 0x7E };
            foreach (byte b in reply)
                frame.AddRange(b == 0x7E || b == 0x7D ? new[] { (byte)0x7D, (byte)(b ^ 0x20) } : new[] { b });
            frame.Add(0x7E);
            return frame.ToArray();
        }

        [Fact]
        public void CommLynxDriverReadsAnHdlcFramedParameterAndReportsAnApplicationError()
        {
            bool error = false;
            using (var device = new PtyDevice(r => CommLynxAnswer(r, error), f => f.Count > 1 && f[f.Count - 1] == 0x7E))
            {
                var driver = device.Driver(CommLynxDriver);
                driver.LoadFromXML(Xml("<DriverParams><ResponseTimeout>1000</ResponseTimeout></DriverParams>"));
                var items = new UpdaterItemsList();
                var item = Register(driver, items, "grid", 0, "<Network>1</Network><Subnet>2</Subnet><Address>3</Address><Index>1</Index>"
                    + "<SubIndex>2</SubIndex><ModuleId>8</ModuleId><VariableKindFlag>ReadOnly</VariableKindFlag><WriteVariableType>Unsigned16</WriteVariableType>");
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);
                try
                {
                    driver.UpdateItem(item);
                    Assert.Null(failed);
                    Assert.Equal(0x017E, Input(item));

                    error = true;
                    driver.UpdateItem(item);
                    Assert.Same(item, failed);
                }
                finally { driver.StopDriver(); }
            }
        }

        /// <summary>
        /// An Eesa heat meter on BitBus: address, length n, value id, the value in ASCII, then at
        /// index n the two's complement of the XOR of indices 1..n-1.
        /// </summary>
        [Fact]
        public void EesaDriverReadsABitBusValueOverAPty()
        {
            byte[] reply = { 2, 7, 2, (byte)'1', (byte)'2', (byte)'.', (byte)'5', 0 };
            byte xor = 0;
            for (int i = 1; i < 7; i++) xor ^= reply[i];
            reply[7] = (byte)(~xor + 1);
            using (var device = new PtyDevice(r => reply, f => f.Count >= 5))
            {
                var driver = device.Driver(EesaDriver);
                var items = new UpdaterItemsList();
                var heat = Register(driver, items, "heat", 3, "<Address>2</Address><ValueId>2</ValueId><CommType>BitBus</CommType>");
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);
                try { driver.UpdateItem(heat); } finally { driver.StopDriver(); }
                Assert.Null(failed);
                Assert.Equal(12.5, Input(heat));
            }
        }

        /// <summary>
        /// A Kostal inverter's total-energy answer: 12 bytes whose first byte starts the chain of
        /// increments that must end on the closing zero at byte 11; the energy 0x012345 is at
        /// offset 2, low byte first.
        /// </summary>
        [Fact]
        public void KostalDriverReportsAnOffsetPastTheResponseWithThePortMonitorOff()
        {
            byte[] reply = { 11, 0, 0x45, 0x23, 0x01, 0, 0, 0, 0, 0, 0, 0 };
            using (var device = new PtyDevice(r => reply, f => f.Count >= 9))
            {
                var driver = device.Driver(KostalDriver);
                var items = new UpdaterItemsList();
                var energy = Register(driver, items, "etotal", 7, "<Address>1</Address><TelegramType>TotalEnergy</TelegramType><ValueKind>Energy</ValueKind><Offset>2</Offset>");
                // Four bytes from offset 9 run past the 12-byte answer.
                var beyond = Register(driver, items, "beyond", 7, "<Address>1</Address><TelegramType>TotalEnergy</TelegramType><ValueKind>Energy</ValueKind><Offset>9</Offset>");
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);
                try
                {
                    driver.UpdateItem(energy);
                    Assert.Null(failed);
                    Assert.Equal(0x012345, Input(energy));

                    driver.UpdateItem(beyond);
                    Assert.Same(beyond, failed);
                    Assert.Equal(7.0, Input(beyond));
                }
                finally { driver.StopDriver(); }
            }
        }

        [Fact]
        public void KostalDriverRejectsAnAnswerWhoseLastByteIsNotZeroWithThePortMonitorOff()
        {
            // The chain of increments runs 0, 1, 11 and ends on a 5 instead of the closing zero.
            byte[] reply = { 1, 10, 0x45, 0x23, 0x01, 0, 0, 0, 0, 0, 0, 5 };
            using (var device = new PtyDevice(r => reply, f => f.Count >= 9))
            {
                var driver = device.Driver(KostalDriver);
                var items = new UpdaterItemsList();
                var energy = Register(driver, items, "etotal", 7, "<Address>1</Address><TelegramType>TotalEnergy</TelegramType><ValueKind>Energy</ValueKind><Offset>2</Offset>");
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);
                try { driver.UpdateItem(energy); } finally { driver.StopDriver(); }
                Assert.Same(energy, failed);
                Assert.Equal(7.0, Input(energy));
            }
        }

        /// <summary>
        /// A Mastervolt bus with one inverter at device 3 holding two units, sub 1 and sub 2: a
        /// frame is target, source (each low byte first, the address as device &lt;&lt; 4 | sub),
        /// command, data, and the sum of the bytes before it. The broadcast query (193) gets the
        /// inverter's address; the serial number (180) reads "AB12C345" and the sub; the monitor
        /// data (182) holds 100 for sub 1 and 200 for sub 2 at offset 6.
        /// </summary>
        static byte[] MastervoltBus(byte[] r)
        {
            int sub = r[0] & 0x0F;
            List<byte> frame;
            if (r[4] == 193)
                frame = new List<byte> { r[2], r[3], 0x31, 0x00, 193, 1, 0, 0 };
            else if ((r[0] >> 4 | r[1] << 4) != 3 || (sub != 1 && sub != 2))
                return null;
            else if (r[4] == 180)
                frame = new List<byte> { r[2], r[3], r[0], r[1], 180, 0, 0, (byte)'A', (byte)'B', 0x12, (byte)'C', 0x34, (byte)(0x50 | sub) };
            else
                frame = new List<byte> { r[2], r[3], r[0], r[1], r[4], 0, (byte)(100 * sub), 0 };
            frame.Add((byte)frame.Sum(b => b));
            return frame.ToArray();
        }

        [Fact]
        public void MastervoltDriverAsksTheUnitItDetectedWithTheSerialNumber()
        {
            using (var device = new PtyDevice(MastervoltBus, f => f.Count >= 9))
            {
                var driver = device.Driver(MastervoltDriver);
                driver.LoadFromXML(Xml("<DriverParams><SerialNumbersAddressing>true</SerialNumbersAddressing></DriverParams>"));
                var items = new UpdaterItemsList();
                // The serial number is the one of sub 2; the address keeps the first unit.
                var power = Register(driver, items, "pac", 0, "<DeviceId>1</DeviceId><SubId>1</SubId><CommandId>CurrentMonitorData</CommandId>"
                    + "<Offset>6</Offset><ValueKind>UInt16</ValueKind><SerialNumber>AB12C3452</SerialNumber>");
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);
                try { driver.UpdateItem(power); } finally { driver.StopDriver(); }
                Assert.Null(failed);
                Assert.Equal(200.0, Input(power));
                lock (device.Requests)
                    Assert.Equal(0x32, device.Requests.Last()[0]);
            }
        }
    }
}
