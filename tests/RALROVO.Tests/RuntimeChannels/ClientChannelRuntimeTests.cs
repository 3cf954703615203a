/*
 * Builds one-variable projects programmatically, saves them, and runs them in a copied WinForms
 * host process to check drivers and channel plug-ins against local test peers.
 * ProjectOfOneVariable builds the channel, its driver and one communication variable from XML
 * fragments, using the plug-ins of a given folder. RunProject copies the host and writes the
 * project over the one it ships with. It gives the host a free port, logs in through
 * RuntimeTests.Login and hands the test a polling reader and a writer for the variable. The
 * saved-values test skips the host and round-trips a project and its .vars file through save and
 * load.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.Drivers.SscpParser;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.Tests.Drivers;
using RALROVO.Tests.Sscp;
using Xunit;

namespace RALROVO.Tests.RuntimeChannels
{
    /// <summary>
    /// 367's TCP and serial client channels as the runtime host 383 finds them in Channels/ beside it:
    /// a project with one channel, the Modbus driver (086) on it and a variable on holding register 4,
    /// written with the engine's own SaveToXML from the host's plug-in folders, run by the host
    /// (RUN FORCESTART, under xvfb-run); the variable is read back through DataAccess. The SSCP
    /// driver (322) runs the same way, its variable also written through DataAccess.
    /// </summary>
    [Collection("AlvoTix runtime on 12345")]
    public class ClientChannelRuntimeTests
    {
        /// <summary>
        /// Same relative path to the host build as RuntimeTests, so both depend on the same folder
        /// layout.
        /// </summary>
        static readonly string HostDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../383_RALROVOAlvoTixHostWinForms/bin/Debug/net48"));
        static readonly Guid ModbusDriver = new Guid("5B0C3E9E-6A51-4F7B-9C2D-0D7E2A86B3C1");
        static readonly Guid TcpClientChannel = new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8");

        /// <summary>Runs the host on the project and hands check a reader of the variable that waits (bounded) for a value.</summary>
        static void RunProject(Guid channelType, string channelParams, Action<Func<double, double>> check)
        {
            // This overload fixes the Modbus driver with default parameters, read-only access and
            // holding register 4, and it drops the writer.
            RunProject(channelType, channelParams, ModbusDriver, null, ValueAccess.Read, HoldingRegister4, (read, write) => check(read));
        }

        /// <summary>
        /// Station 1, start address 4, one register, read with ReadHoldingRegisters. The test peers
        /// put their values in register 4.
        /// </summary>
        const string HoldingRegister4 = "<CommParams><Station>1</Station><Read><StartingAddress>4</StartingAddress>"
            + "<QuantityInputs>1</QuantityInputs><FunctionCode>ReadHoldingRegisters</FunctionCode></Read></CommParams>";

        /// <summary>
        /// Each manager loads plug-ins from its subfolder of dir, so the same project can be built
        /// against the host build or a copy of it.
        /// </summary>
        static AlvoTixSettings NewSettings(string dir) => new AlvoTixSettings(new DriversManager(Path.Combine(dir, "Drivers")),
            new ChannelsManager(Path.Combine(dir, "Channels")), new BoxPluginsManipulation(Path.Combine(dir, "FBoxLibrary")), Guid.NewGuid(), Guid.Empty);

        /// <summary>A project of one channel, the driver on it and one variable, with the plug-ins of dir.</summary>
        static AlvoTixSettings ProjectOfOneVariable(string dir, Guid channelType, string channelParams, Guid driverType, string driverParams,
            ValueAccess access, string commParams, out CommunicationVariable variable)
        {
            var settings = NewSettings(dir);
            // The channel is created by type GUID with the instance name "line" and a new instance
            // GUID, which later keys it in settings.Channels.
            IDataUpdateChannel channel = new ChannelsManager(Path.Combine(dir, "Channels")).CreateChannelInstance(channelType, "line", Guid.NewGuid());
            // The fragments carry no root element, so they are wrapped in ChannelParams.
            // MoveToContent moves the reader onto that element before LoadFromXML reads it.
            var reader = XmlReader.Create(new StringReader("<ChannelParams>" + channelParams + "</ChannelParams>"));
            reader.MoveToContent();
            channel.LoadFromXML(reader);
            // The cast throws if the driver type does not create a client-updates driver.
            var driver = (IClientUpdatesDriver)new DriversManager(Path.Combine(dir, "Drivers")).CreateDriverInstance(driverType, channel);
            // A null driverParams leaves the driver with its defaults, as in the Modbus tests.
            if (driverParams != null)
            {
                reader = XmlReader.Create(new StringReader(driverParams));
                reader.MoveToContent();
                driver.LoadFromXML(reader);
            }
            // Registers the channel and its driver with the evaluation's variable storage, so
            // variables added below become part of the evaluation.
            settings.Channels.Add(channel, driver, settings.Evaluation.Variables);
            // The variable is named "v", starts at 0 and takes its access (read or read-write)
            // from the caller.
            variable = new DoubleCommunicationVariable("v", "", access, 0, Guid.NewGuid());
            reader = XmlReader.Create(new StringReader(commParams));
            reader.MoveToContent();
            // The driver parses the comm parameters into the variable, which is how each driver
            // knows what to poll for it.
            driver.LoadCommunicationParametersFromXML(variable, reader);
            // The variable joins the data list of the channel registered above, found by its
            // instance GUID.
            settings.Channels[channel.InstanceGUID].DataList.Add(variable, null);
            return settings;
        }

        /// <summary>
        /// Runs the host on a project of one variable on the driver (its parameters from driverParams when given)
        /// and hands check a reader of the variable that waits (bounded) for a value and a writer of it.
        /// </summary>
        static void RunProject(Guid channelType, string channelParams, Guid driverType, string driverParams, ValueAccess access, string commParams,
            Action<Func<double, double>, Action<double>> check)
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvotix-ch-" + Guid.NewGuid().ToString("N"));
            // Only files are copied, and each file's parent folders are created as needed.
            foreach (string f in Directory.GetFiles(HostDir, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, f.Substring(HostDir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            var settings = ProjectOfOneVariable(dir, channelType, channelParams, driverType, driverParams, access, commParams, out CommunicationVariable variable);
            // The copied plain.splcproj is overwritten, so the host runs this project instead of
            // the one it ships with.
            using (var file = File.Create(Path.Combine(dir, "plain.splcproj")))
                Assert.True(settings.SaveToXML(file, false, false, SaveMode.Authoring));

            // A free port is taken from the OS, so this host never clashes with an in-process
            // device on 12345.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string config = Path.Combine(dir, "alvotix.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"DATA_ACCESS_TCP_PORT\" value=\"12345\"", "\"DATA_ACCESS_TCP_PORT\" value=\"" + port + "\""));
            Process host = Process.Start(new ProcessStartInfo("mono", "WinRuntimeMainForm.exe RUN FORCESTART") { WorkingDirectory = dir, UseShellExecute = false });
            try
            {
                // Login retries until the host listens, for up to about 30 s.
                var dataAccess = RALROVO.Tests.Runtime.RuntimeTests.Login(out SocketClient client, port);
                check(expected =>
                {
                    object value = null;
                    // Up to 100 reads, 100 ms apart, allow 10 s. Equals compares the boxed value
                    // with the boxed expected double, so only a double of that value ends the wait
                    // early.
                    for (int i = 0; i < 100 && !Equals(value, expected); i++, Thread.Sleep(100))
                    {
                        var images = dataAccess.AlvoTixDataStorage.GetVariablesByGUIDs(new[] { variable.GUID });
                        value = images.Count > 0 ? images[0].Value : null; // none until the runtime has loaded the project
                    }
                    return Convert.ToDouble(value);
                }, value =>
                {
                    var imagesToWrite = new VariableImageList();
                    // The write goes through the same SetVariables call as RuntimeTests, by the
                    // variable's GUID with the NowAndGood attributes.
                    imagesToWrite.AddVariable(new VariableImage(variable.GUID, value, VariableType.Double, ValueAttributes.NowAndGood));
                    dataAccess.AlvoTixDataStorage.SetVariables(imagesToWrite, new RemoteVersion(0, 7, 0, 0));
                });
                client.Close();
            }
            finally
            {
                host.Kill();
                host.WaitForExit(5000);
                // The whole copied host folder is removed after the process has been killed and
                // given up to 5 s to exit.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SavedValuesComeBackWithTheirTimeAndQuality()
        {
            // The runtime saves its current values beside the project (.vars) and loads them with it.
            string dir = Path.Combine(Path.GetTempPath(), "alvotix-vars-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Plug-ins come straight from the host build, and nothing runs. The channel points
                // at port 1 and exists only so the project has a communication variable to save.
                var saved = ProjectOfOneVariable(HostDir, TcpClientChannel, "<Host>127.0.0.1</Host><Port>1</Port>", ModbusDriver, null, ValueAccess.Read,
                    HoldingRegister4, out CommunicationVariable variable);
                // The time includes milliseconds, so comparing it after the round trip shows that
                // saving and loading keep them.
                var time = new DateTime(2020, 1, 2, 3, 4, 5, 678);
                IVariable value = saved.Evaluation.Variables[variable.GUID].EngineVariable;
                // Bad quality is chosen so the check shows quality is saved and not reset to good.
                value.SetDoubleValue(21.5, new ValueAttributes(new RuntimeValueAttributes(time, ValueQuality.Bad)));
                // The value is committed before saving, so the saved current value is 21.5.
                value.CommitValue(false, true);
                string project = Path.Combine(dir, "plain.splcproj");
                using (var file = File.Create(project))
                    Assert.True(saved.SaveToXML(file, false, false, SaveMode.Authoring));
                // CurrentValues mode writes the values to plain.vars beside the project, while the
                // project file itself is saved in Authoring mode.
                saved.SaveToXML(Path.Combine(dir, "plain.vars"), false, false, false, SaveMode.CurrentValues);

                var loaded = NewSettings(HostDir);
                // Loading the project also reads plain.vars from beside it, which is how the
                // value, time and quality return.
                Assert.True(loaded.LoadFromXML(project, true, true));
                VariableItem item = loaded.Evaluation.Variables[variable.GUID];
                Assert.Equal(21.5, item.EngineVariable.GetDoubleValue());
                // Time and quality are read from the communication variable's Input selection, not
                // from the engine variable.
                RuntimeValueAttributes attrs = item.CommunicationVariable.GetValueData(ValueSelection.Input);
                Assert.Equal(time, attrs.Time);
                Assert.Equal(ValueQuality.Bad, attrs.Quality);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ModbusTcpDriverOnTheTcpClientChannelRunsInTheRuntime()
        {
            using (var peer = new DriverPluginTests.ModbusPeer())
            {
                // The peer answers reads of register 4 with this value.
                peer.Registers[4] = 1234;
                RunProject(TcpClientChannel, $"<Host>127.0.0.1</Host><Port>{peer.Port}</Port>", read =>
                {
                    Assert.Equal(1234.0, read(1234.0));
                    // Changing the peer's register mid-run shows the runtime keeps polling rather
                    // than reading once.
                    peer.Registers[4] = 4321;
                    Assert.Equal(4321.0, read(4321.0));
                });
            }
        }

        [Fact]
        public void ModbusRtuDriverOnTheSerialClientChannelRunsInTheRuntime()
        {
            // Station 1 answers a read of one holding register (RTU: address, function, count, data, CRC-16 low byte first) with 777.
            byte[] Crc(byte[] frame)
            {
                // Standard Modbus CRC-16: the register starts at 0xFFFF. Each byte is XORed in,
                // then it is shifted right eight times, with the polynomial XORed in whenever the
                // dropped bit was 1.
                int crc = 0xFFFF;
                foreach (byte b in frame)
                {
                    crc ^= b;
                    for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
                // The CRC is appended low byte first, as RTU frames require.
                return frame.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
            }
            // Requests with function 3 get station 1, function 3, a byte count of 2 and 777 split
            // into 3 and 9 (3 × 256 + 9). A request counts as complete at 8 bytes: address,
            // function, two start bytes, two count bytes and the CRC.
            using (var device = new PtySerialDriverTests.PtyDevice(r => r[1] == 3 ? Crc(new byte[] { 1, 3, 2, 777 >> 8, 777 & 0xFF }) : null, f => f.Count >= 8))
                RunProject(new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"), $"<PortName>{device.Port}</PortName><BaudRate>9600</BaudRate>",
                    read => Assert.Equal(777.0, read(777.0)));
        }

        [Fact]
        public void SscpDriverReadsAndWritesAVariableOfAPeerInTheRuntime()
        {
            // The peer checks each request's Modbus CRC-16 (the driver's ChecksumType.ModbusCrc) with 334's parser.
            byte[] Real(float value)
            {
                var bytes = new byte[4];
                // The peer stores each variable as the four bytes BEConverter writes for the
                // float, so expected values are built the same way.
                BEConverter.SetFloat32ToBuffer(bytes, 0, value);
                return bytes;
            }
            using (var peer = new SscpClientTests.SscpPeer(ProtocolParser.ChecksumType.ModbusCrc16))
            {
                // Variable 7 is the CommId the comm parameters below point at.
                peer.Variables[7] = Real(21.5f);
                RunProject(TcpClientChannel, $"<Host>127.0.0.1</Host><Port>{peer.Port}</Port>", new Guid("ADEFB3CA-5C3C-4A71-97E1-8877844AE876"),
                    "<DriverParams><UserName>admin</UserName><Password>secret</Password></DriverParams>", ValueAccess.ReadWrite,
                    "<CommParams><CommId>7</CommId><Length>4</Length><ElementaryType>REAL</ElementaryType></CommParams>", (read, write) =>
                    {
                        Assert.Equal(21.5, read(21.5));
                        // The write goes through DataAccess, and the runtime passes it on to the
                        // peer through the driver.
                        write(42.25);
                        var written = Real(42.25f);
                        // The peer is polled for up to 10 s until its stored bytes equal the
                        // float's encoding.
                        for (int i = 0; i < 100 && !written.SequenceEqual(peer.Variables[7]); i++)
                            Thread.Sleep(100);
                        Assert.Equal(written, peer.Variables[7]);
                    });
            }
        }

        [Fact]
        public void SscpDriverWritesANegativeDintOfAPeerInTheRuntime()
        {
            using (var peer = new SscpClientTests.SscpPeer(ProtocolParser.ChecksumType.ModbusCrc16))
            {
                // Reading these bytes as 5 shows the most significant byte comes first.
                peer.Variables[7] = new byte[] { 0, 0, 0, 5 };
                RunProject(TcpClientChannel, $"<Host>127.0.0.1</Host><Port>{peer.Port}</Port>", new Guid("ADEFB3CA-5C3C-4A71-97E1-8877844AE876"),
                    "<DriverParams><UserName>admin</UserName><Password>secret</Password></DriverParams>", ValueAccess.ReadWrite,
                    "<CommParams><CommId>7</CommId><Length>4</Length><ElementaryType>DINT</ElementaryType></CommParams>", (read, write) =>
                    {
                        // The reader converts 5 to 5.0, and the double that comes back is compared
                        // with the int 5.
                        Assert.Equal(5, read(5));
                        write(-1);
                        // -1 as a 32-bit two's-complement DINT is all bits set, so all four bytes
                        // are 0xFF.
                        var written = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
                        for (int i = 0; i < 100 && !written.SequenceEqual(peer.Variables[7]); i++)
                            Thread.Sleep(100);
                        Assert.Equal(written, peer.Variables[7]);
                    });
            }
        }
    }
}
