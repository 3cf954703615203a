/*
 * Runs serial drivers end to end over a pair of linked pseudo-terminals: the driver opens one
 * symlinked end, and a background thread reads the other end and writes a protocol answer back.
 * Line starts socat in a private temp directory, waits for both links, and passes every prefix of
 * incoming bytes to an answer function; the first non-null result marks a whole request, which is
 * recorded and answered. Each test configures a SerialClientUpdateChannel and a driver from
 * DriversManager with DriverParams and CommParams, runs UpdateItem or WriteItem, and stops the
 * driver in a finally block. The test then checks the delivered value, its quality or error event,
 * and the recorded requests. MBusMeter and CosemMeter build meter replies, and Fcs supplies the
 * HDLC check sequence that CosemMeter both verifies and writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    /// Serial drivers as the runtime makes them (DriversManager over plugins/Drivers, the serial
    /// client channel of 367) on one end of a socat pty pair; a stand-in meter answers on the other.
    /// The test run preloads the pty modem-line shim (ptymodemlines.c) so Mono's SerialPort opens a pty.
    /// </summary>
    public class SerialLineDriverTests
    {
        /// <summary>
        /// The three GUIDs pick driver plugins through DriversManager.CreateDriverInstance.
        /// </summary>
        static readonly Guid MBusDriver = new Guid("E442736F-2689-41b4-B9C5-EA4C6B5C8B27");
        static readonly Guid LuxmateDriver = new Guid("5C796D11-9546-4d75-84A3-D7BD2F3998AD");
        static readonly Guid CosemDriver = new Guid("819B58AC-8280-400E-A270-E8CB283ED0D1");

        static XmlReader Xml(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        /// <summary>
        /// Takes the nearest ancestor of the test binaries' directory that holds plugins/Drivers,
        /// with a trailing separator; it throws when none exists.
        /// </summary>
        static string PluginFolder()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "plugins", "Drivers")))
                    return Path.Combine(dir.FullName, "plugins", "Drivers") + Path.DirectorySeparatorChar;
            throw new DirectoryNotFoundException("plugins/Drivers");
        }

        /// <summary>
        /// socat's pty pair: the driver's port and the meter's end. The meter reads the line and,
        /// whenever the bytes read so far make a request, writes what Answer returns for it.
        /// </summary>
        sealed class Line : IDisposable
        {
            readonly Process m_socat;
            /// <summary>
            /// One directory per Line holds both pty symlinks, and Dispose deletes it recursively.
            /// </summary>
            readonly string m_dir = Path.Combine(Path.GetTempPath(), "ralrovo-pty-" + Guid.NewGuid().ToString("N"));
            public readonly List<byte[]> Requests = new List<byte[]>();
            /// <summary>
            /// Symlink the driver's channel opens as its port name.
            /// </summary>
            public string Port => Path.Combine(m_dir, "driver");

            public Line(Func<List<byte>, byte[]> answer)
            {
                Directory.CreateDirectory(m_dir);
                string meter = Path.Combine(m_dir, "meter");
                // Two pty addresses in raw mode without echo, linked to each other; -d -d makes
                // socat log to standard error, which is redirected.
                m_socat = Process.Start(new ProcessStartInfo("socat", $"-d -d pty,raw,echo=0,link={Port} pty,raw,echo=0,link={meter}") { UseShellExecute = false, RedirectStandardError = true });
                // Waits up to 5 s, in 100 ms steps, for socat to create both symlinks; the
                // FileStream opens below fail if they are still missing.
                for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(meter)); i++)
                    Thread.Sleep(100);
                // Apart: Mono's FileStream open for both would write back what it had read.
                var input = new FileStream(meter, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var output = new FileStream(meter, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                new Thread(() =>
                {
                    var pending = new List<byte>();
                    try
                    {
                        // Reading one byte at a time lets answer decide after every byte whether
                        // the bytes so far are a complete request.
                        for (int b; (b = input.ReadByte()) >= 0;)
                        {
                            pending.Add((byte)b);
                            byte[] reply = answer(pending);
                            if (reply == null) continue;
                            // Any non-null answer, even an empty array, records the bytes and
                            // clears the buffer; an empty array then writes nothing back, which is
                            // how a request with a bad FCS goes unanswered.
                            lock (Requests) Requests.Add(pending.ToArray());
                            pending.Clear();
                            output.Write(reply, 0, reply.Length);
                            output.Flush();
                        }
                    }
                    catch (IOException) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // socat is killed before the directory is deleted, so its symlinks are gone by
                // then or go with the directory.
                if (!m_socat.HasExited) m_socat.Kill();
                m_socat.WaitForExit(5000);
                Directory.Delete(m_dir, true);
            }
        }

        /// <summary>
        /// An M-Bus meter at primary address 5: E5 to SND_NKE, and to REQ_UD2 an RSP_UD whose
        /// first record (DIF 04, VIF 13: 32-bit volume) holds 12345; badChecksum spoils its checksum.
        /// </summary>
        static byte[] MBusMeter(List<byte> r, bool badChecksum)
        {
            // Handles only short frames (0x10, C, A, checksum, 0x16); a buffer that is not yet one
            // of them returns null, so reading continues.
            if (r.Count < 5 || r[0] != 0x10 || r[r.Count - 1] != 0x16) return null;
            // C = 0x40 is SND_NKE, answered with the single byte E5; any other short frame, here
            // REQ_UD2, gets the long frame below.
            if (r[1] == 0x40) return new byte[] { 0xE5 };
            // Body bytes are C, A, CI, then the fixed header; the record 04 13 carries 39 30 00
            // 00, which is 0x3039 = 12345 low byte first. In the full frame the DIF sits at index
            // 19, after the four bytes 68 L L 68, which matches the Offset the reading configures.
            var body = new List<byte> { 0x08, 0x05, 0x72, 0x78, 0x56, 0x34, 0x12, 0x24, 0x40, 0x01, 0x07, 0x13, 0x00, 0x00, 0x00,
                0x04, 0x13, 0x39, 0x30, 0x00, 0x00 };
            // The checksum is the byte-wide sum of the body (C through the data); adding 1 spoils
            // it.
            byte sum = (byte)(body.Sum(b => b) + (badChecksum ? 1 : 0));
            return new byte[] { 0x68, (byte)body.Count, (byte)body.Count, 0x68 }.Concat(body).Concat(new byte[] { sum, 0x16 }).ToArray();
        }

        static (IClientUpdatesDriver, UpdaterItem, DoubleCommunicationVariable) MBusReading(Line line)
        {
            IDataUpdateChannel channel = new SerialClientUpdateChannel { Name = "mbus", InstanceGUID = Guid.NewGuid() };
            // 2400 baud with even parity for the M-Bus line.
            channel.LoadFromXML(Xml($"<ChannelParams><PortName>{line.Port}</PortName><BaudRate>2400</BaudRate><Parity>Even</Parity></ChannelParams>"));
            var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder()).CreateDriverInstance(MBusDriver, channel);
            // With AttempsBeforeErrorState 1, a single bad reply is enough for the error case.
            driver.LoadFromXML(Xml("<DriverParams><AttempsBeforeErrorState>1</AttempsBeforeErrorState><FastRead>true</FastRead></DriverParams>"));
            // Starts at -1, so a value that was never delivered stays visible as -1.
            var variable = new DoubleCommunicationVariable("volume", "l", ValueAccess.Read, -1, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams><Address>5</Address><Offset>19</Offset><DivVif>0413</DivVif>"
                + "<TelegramCount>1</TelegramCount><TelegramTimeout>1000</TelegramTimeout></CommParams>"));
            var item = new UpdaterItem(variable);
            var items = new UpdaterItemsList();
            items.Add(item);
            driver.RegisterData(items);
            driver.InitDriver(null);
            return (driver, item, variable);
        }

        [Fact]
        public void MBusDriverReadsAMeterOverTheSerialLine()
        {
            using (var line = new Line(r => MBusMeter(r, false)))
            {
                var (driver, item, variable) = MBusReading(line);
                try { driver.UpdateItem(item); } finally { driver.StopDriver(); }

                // The reading must deliver 12345 with Good quality, not just some value.
                Assert.Equal(12345.0, variable.GetDouble(ValueSelection.Input, out var attributes, ValueTransformation.None));
                Assert.Equal(ValueQuality.Good, attributes.Quality);
                // SND_NKE then REQ_UD2 to address 5, each with its checksum (C + A).
                Assert.Equal(new byte[] { 0x10, 0x40, 0x05, 0x45, 0x16 }, line.Requests[0]);
                // Each checksum is C + A: 0x40 + 0x05 = 0x45 and 0x7B + 0x05 = 0x80.
                Assert.Equal(new byte[] { 0x10, 0x7B, 0x05, 0x80, 0x16 }, line.Requests[1]);
            }
        }

        [Fact]
        public void MBusDriverRejectsAReplyWithABadChecksum()
        {
            using (var line = new Line(r => MBusMeter(r, true)))
            {
                var (driver, item, variable) = MBusReading(line);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                try { driver.UpdateItem(item); } finally { driver.StopDriver(); }

                Assert.Same(item, failed);
                // The refused reply leaves the initial -1 in place.
                Assert.Equal(-1.0, variable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
            }
        }

        [Fact]
        public void LuxmateDriverWritesASceneThatTheBusAcknowledges()
        {
            // The lighting bus takes a telegram STX ... ETX and acknowledges it with ACK.
            using (var line = new Line(r => r[r.Count - 1] == 0x03 ? new byte[] { 0x06 } : null))
            {
                IDataUpdateChannel channel = new SerialClientUpdateChannel { Name = "bms", InstanceGUID = Guid.NewGuid() };
                channel.LoadFromXML(Xml($"<ChannelParams><PortName>{line.Port}</PortName><BaudRate>9600</BaudRate></ChannelParams>"));
                var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder()).CreateDriverInstance(LuxmateDriver, channel);
                var variable = new Int64CommunicationVariable("scene", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
                driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams><DefaultTLR>true</DefaultTLR><Room>3</Room><Group>5</Group>"
                    + "<DefaultOutput>true</DefaultOutput><DefaultDeviceType>true</DefaultDeviceType><ReadCommand>WriteOnly</ReadCommand>"
                    + "<WriteCommand>CallUpScene</WriteCommand></CommParams>"));
                var item = new UpdaterItem(variable);
                var items = new UpdaterItemsList();
                items.Add(item);
                driver.RegisterData(items);
                driver.InitDriver(null);
                // The Output value 4 is what WriteItem sends, as the scene number in the telegram.
                variable.SetInt64Value(ValueSelection.Output, 4, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                try { Assert.True(driver.WriteItem(item)); } finally { driver.StopDriver(); }

                // Room 3, group 5 and scene 4 from the CommParams and the Output value appear as
                // R3, G5 and S4 between STX and ETX.
                Assert.Equal("\u0002R3G5S4!\u0003", System.Text.Encoding.ASCII.GetString(line.Requests.Single()));
                // A write-only item takes the acknowledged value as its value.
                Assert.Equal(4, variable.GetInt64(ValueSelection.Input, out _, ValueTransformation.None));
            }
        }

        /// <summary>The HDLC frame check sequence of IEC 62056-46 (CRC-16/X.25), sent low byte first.</summary>
        static ushort Fcs(IEnumerable<byte> bytes)
        {
            // CRC-16/X.25: start 0xFFFF, reflected polynomial 0x8408, result complemented.
            int fcs = 0xFFFF;
            foreach (byte b in bytes)
            {
                fcs ^= b;
                for (int bit = 0; bit < 8; bit++)
                    fcs = (fcs & 1) != 0 ? (fcs >> 1) ^ 0x8408 : fcs >> 1;
            }
            return (ushort)~fcs;
        }

        /// <summary>
        /// A COSEM meter on HDLC: a request frame whose FCS holds gets an I-frame with the
        /// GET response "double-long-unsigned 12345", addresses swapped; any other gets nothing.
        /// </summary>
        static byte[] CosemMeter(List<byte> r)
        {
            // The low three bits of the format byte and the byte after it hold the frame length
            // without the two flags, so the frame is whole at that length + 2.
            if (r.Count < 3 || r.Count < ((r[1] & 7) << 8 | r[2]) + 2) return null;
            // HDLC address bytes end with a byte whose lowest bit is 1; the first loop walks the
            // destination from index 3 and the second walks the source, leaving i on the control
            // byte.
            int i = 3;
            while ((r[i++] & 1) == 0) ;
            int source = i;
            while ((r[i++] & 1) == 0) ;
            // The FCS covers index 1 up to the two bytes before the closing flag; on a mismatch
            // the empty array records the request and sends nothing.
            if (Fcs(r.Skip(1).Take(r.Count - 4)) != (r[r.Count - 3] | r[r.Count - 2] << 8)) return new byte[0];
            // LLC bytes E6 E7 00, then the GET response header, 0x06 for double-long-unsigned and
            // 00 00 30 39, which is 0x3039 = 12345.
            var info = new byte[] { 0xE6, 0xE7, 0x00, 0xC4, 0x01, 0x81, 0x00, 0x06, 0x00, 0x00, 0x30, 0x39 };
            // The length counts format (2), addresses (i - 3), control (1), HCS (2), info and FCS
            // (2), which is 4 + i + info.Length; it has to fit the single length byte.
            var frame = new List<byte> { 0x7E, 0xA0, (byte)(4 + i + info.Length) };
            // The request's source becomes the reply's destination, and the request's destination
            // becomes the reply's source.
            frame.AddRange(r.Skip(source).Take(i - source));
            frame.AddRange(r.Skip(3).Take(source - 3));
            frame.Add(0x30); // I-frame, N(R) 1, N(S) 0, final
            // The HCS covers format, addresses and control, skipping the opening flag.
            ushort hcs = Fcs(frame.Skip(1));
            frame.AddRange(new[] { (byte)hcs, (byte)(hcs >> 8) }.Concat(info));
            // The FCS covers everything after the opening flag, HCS and information included.
            ushort fcs = Fcs(frame.Skip(1));
            return frame.Concat(new byte[] { (byte)fcs, (byte)(fcs >> 8), 0x7E }).ToArray();
        }

        [Fact]
        public void Iec62056DriverReadsARegisterInFramesWhoseCheckSequencesHold()
        {
            // Checking the standard check value first makes sure the meter side computes the same
            // CRC the driver has to match.
            Assert.Equal(0x906E, Fcs(System.Text.Encoding.ASCII.GetBytes("123456789"))); // the CRC's check value
            using (var line = new Line(CosemMeter))
            {
                IDataUpdateChannel channel = new SerialClientUpdateChannel { Name = "iec", InstanceGUID = Guid.NewGuid() };
                channel.LoadFromXML(Xml($"<ChannelParams><PortName>{line.Port}</PortName><BaudRate>9600</BaudRate></ChannelParams>"));
                var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder()).CreateDriverInstance(CosemDriver, channel);
                var variable = new DoubleCommunicationVariable("energy", "Wh", ValueAccess.Read, -1, Guid.NewGuid());
                driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams><DestinationAddress>17</DestinationAddress><Class>Register</Class>"
                    + "<OBIS>1.0.1.8.0.255</OBIS><Attribute>2</Attribute></CommParams>"));
                var item = new UpdaterItem(variable);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);
                try { driver.UpdateItem(item); } finally { driver.StopDriver(); }

                Assert.Null(failed);
                Assert.Equal(12345.0, variable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
                // The GET request for register 1.0.1.8.0.255, attribute 2, went to server address 17.
                byte[] request = line.Requests.Single();
                // A one-byte server address is shifted left by one with the end bit set: 17 gives
                // 0x23.
                Assert.Equal(17 << 1 | 1, request[3]);
                // The GET request starts at index 11, after flag (1), format (2), destination (1),
                // source (1), control (1), HCS (2) and LLC (3): C0 01 81, class 00 03, the six
                // OBIS bytes, attribute 2 and 00 for no selective access.
                Assert.Equal(new byte[] { 0xC0, 0x01, 0x81, 0x00, 0x03, 1, 0, 1, 8, 0, 255, 2, 0 }, request.Skip(11).Take(13).ToArray());
            }
        }

        [Fact]
        public void Iec62056DriverSendsAFourByteHdlcAddressSevenBitsABytePerHalf()
        {
            // Upper HDLC address 1 and lower 145 (above 127), stored as upper << 16 | lower.
            using (var line = new Line(CosemMeter))
            {
                IDataUpdateChannel channel = new SerialClientUpdateChannel { Name = "iec", InstanceGUID = Guid.NewGuid() };
                channel.LoadFromXML(Xml($"<ChannelParams><PortName>{line.Port}</PortName><BaudRate>9600</BaudRate></ChannelParams>"));
                var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder()).CreateDriverInstance(CosemDriver, channel);
                var variable = new DoubleCommunicationVariable("energy", "Wh", ValueAccess.Read, -1, Guid.NewGuid());
                driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams><DestinationAddress>65681</DestinationAddress><Class>Register</Class>"
                    + "<OBIS>1.0.1.8.0.255</OBIS><Attribute>2</Attribute></CommParams>"));
                driver.InitDriver(null);
                // The item is read without RegisterData, the same as in the test before.
                try { driver.UpdateItem(new UpdaterItem(variable)); } finally { driver.StopDriver(); }

                // 65681 is 1 << 16 | 145. Each half is split into its high and low 7 bits, each
                // shifted left by one: upper 1 gives 0x00, 0x02, lower 145 gives 1 and 17, that is
                // 0x02 and 0x23, with the end bit only on the last byte.
                Assert.Equal(new byte[] { 0x00, 0x02, 0x02, 0x23 }, line.Requests.Single().Skip(3).Take(4).ToArray());
                Assert.Equal(12345.0, variable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
            }
        }

        [Fact]
        public void Iec62056SerialDriverReadsTheDataThatArrivesWithTheStartCharacter()
        {
            // At one rate throughout, the meter answers "/?!001" CR LF with its identification
            // line and, straight after it, STX, the data lines, ETX and the block check.
            using (var line = new Line(r => r.Count > 1 && r[r.Count - 1] == '\n' ? System.Text.Encoding.ASCII.GetBytes(
                "/EMU5\r\n\u00021.8.0(001234.5*kWh)\r\n!\r\n\u0003\u0001") : null))
            {
                IDataUpdateChannel channel = new SerialClientUpdateChannel { Name = "emu", InstanceGUID = Guid.NewGuid() };
                channel.LoadFromXML(Xml($"<ChannelParams><PortName>{line.Port}</PortName><BaudRate>9600</BaudRate></ChannelParams>"));
                var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder()).CreateDriverInstance(new Guid("B95A4550-A488-4ed1-8E95-DE77B9C09144"), channel);
                // The same rate for both phases means no baud-rate change is needed on the pty;
                // the zero pauses keep the test short.
                driver.LoadFromXML(Xml("<DriverParams><InitialBaudRate>9600</InitialBaudRate><FastBaudRate>9600</FastBaudRate><ReadTimeout>2000</ReadTimeout>"
                    + "<ByteTimeout>300</ByteTimeout><PauseBetweenTelegrams>0</PauseBetweenTelegrams><ErrorPause>0</ErrorPause></DriverParams>"));
                var variable = new DoubleCommunicationVariable("energy", "kWh", ValueAccess.Read, -1, Guid.NewGuid());
                driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams><Address>001</Address><VariableID>1.8.0</VariableID>"
                    + "<VariableOrder>1</VariableOrder></CommParams>"));
                var item = new UpdaterItem(variable);
                var items = new UpdaterItemsList();
                items.Add(item);
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);
                try { driver.UpdateItem(item); } finally { driver.StopDriver(); }

                Assert.Null(failed);
                Assert.Equal(1234.5, variable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
                // The first recorded request is the sign-on line up to its LF, carrying the
                // configured address 001.
                Assert.Equal("/?!FECE001\r\n", System.Text.Encoding.ASCII.GetString(line.Requests.First()));
            }
        }
    }
}
