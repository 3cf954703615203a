/*
 * Drives the AlvoTix runtime end to end: it reads config files, finds plug-in folders, runs the
 * WinForms host as a separate mono process, and starts the Windows service in process. Login and
 * WriteSetpointAndReadOutput are the shared path. Each opens a socket session, logs in, writes
 * Setpoint through data storage and polls Output until the project's copy shows up. In-process
 * devices use the fixed port from alvotix.config, so these tests share one xUnit collection and
 * never run at the same time. The separate host gets a free port of its own. Private state is
 * reached through reflection to check licensing and to age the device past its demo hour.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.Engine;
using RALROVO.AlvoTix.Host.WinService;
using RALROVO.AlvoTix.Licenses.Check;
using RALROVO.EvaluationEngine.FBD.Variables;
using Xunit;

namespace RALROVO.Tests.Runtime
{
    /// <summary>
    /// The AlvoTix runtime with the plain project that ships with it (383's plain.splcproj: its
    /// program copies Setpoint to Output each scan) and its alvotix.config (port 12345).
    /// </summary>
    [Collection("AlvoTix runtime on 12345")]
    public class RuntimeTests
    {
        /// <summary>
        /// Variable GUIDs from the plain project that ships with the runtime; data access addresses
        /// variables by GUID, not by name.
        /// </summary>
        static readonly Guid Setpoint = new Guid("1b0e4a8e-7c2d-4f6a-9e31-5d8c2b7a4f01");
        static readonly Guid Output = new Guid("2c1f5b9f-8d3e-4a7b-8f42-6e9d3c8b5a02");
        static readonly string TestDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Walks five levels up from the test output folder to the host project's Debug build, so
        /// it depends on where the solution's folders sit.
        /// </summary>
        static readonly string HostDir = Path.GetFullPath(Path.Combine(TestDir, "../../../../../383_RALROVOAlvoTixHostWinForms/bin/Debug/net48"));
        // alvotix.config's port; the tests that run a device share one collection, so one at a time.
        const int Port = 12345;

        /// <summary>
        /// The port defaults to the config's port for in-process devices; the out-of-process host
        /// test passes its own free port.
        /// </summary>
        internal static DeviceAccess Login(out SocketClient client, int port = Port)
        {
            client = new SocketClient("127.0.0.1", port);
            // Connect is retried while the device starts listening: 150 failures with 200 ms
            // sleeps allow about 30 s. On the 151st failure the filter is false and the exception
            // propagates.
            for (int i = 0; ; i++)
            {
                try { client.Connect(true); break; }
                catch when (i < 150) { Thread.Sleep(200); }
            }
            DeviceAccess access = new DeviceAccess(client);
            // The login result must report success before any variable access is tried.
            Assert.True(access.AlvoTixDeviceConfiguration.Login(LoginAlgorithm.Normal, "admin", "CHANGE_ME").Success);
            return access;
        }

        /// <summary>Writes Setpoint and returns Output once it equals it (or after 5 s).</summary>
        static double WriteSetpointAndReadOutput(DeviceAccess access, double value)
        {
            VariableImageList list = new VariableImageList();
            // Setpoint is written as a double with the NowAndGood attributes.
            list.AddVariable(new VariableImage(Setpoint, value, VariableType.Double, ValueAttributes.NowAndGood));
            access.AlvoTixDataStorage.SetVariables(list, new RemoteVersion(0, 7, 0, 0));
            // Output starts as NaN, which never equals value, so at least one read always happens.
            double output = double.NaN;
            // Up to 50 reads 100 ms apart give the 5 s bound. The last read is returned even if it
            // never matched, and the caller's assertion reports it.
            for (int i = 0; i < 50 && output != value; i++)
            {
                Thread.Sleep(100);
                output = (double)access.AlvoTixDataStorage.GetVariablesByGUIDs(new[] { Output })[0].Value;
            }
            return output;
        }

        // The host reads its settings through ConfigurationReader; a config written without the XML
        // declaration is as valid and gives the same settings.
        [Fact]
        public void AConfigWithoutAnXmlDeclarationGivesItsSettings()
        {
            // A temporary file holds the config copy so the shared alvotix.config is never
            // changed; the finally block removes it.
            string file = Path.GetTempFileName();
            try
            {
                // Skipping the first line drops the XML declaration and keeps the rest unchanged.
                File.WriteAllLines(file, File.ReadAllLines(Path.Combine(TestDir, "alvotix.config")).Skip(1));
                // The port value comes back as the string "12345", the same as from the original
                // file.
                Assert.Equal("12345", new RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration.ConfigurationReader(file)["DATA_ACCESS_TCP_PORT"]);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void DeviceManagersFindTheDriverAndChannelPluginsBesideTheHost()
        {
            // The folders DeviceConfiguration scans beside RALROVO.dll in the host's bin/.
            var drivers = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager(Path.Combine(HostDir, "Drivers") + Path.DirectorySeparatorChar);
            var channels = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.ChannelsManager(Path.Combine(HostDir, "Channels") + Path.DirectorySeparatorChar);
            // The managers enumerate as DictionaryEntry pairs whose values describe each plug-in;
            // matching is by the plug-in type's short name.
            Assert.Contains(drivers.Cast<System.Collections.DictionaryEntry>(), e => ((RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager.DriverInfo)e.Value).DriverType.Name == "AlvoTixNativeDriver");
            Assert.Contains(channels.Cast<System.Collections.DictionaryEntry>(), e => ((RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.ChannelsManager.ChannelInfo)e.Value).ChannelType.Name == "AlvoTixNativeChannel");
        }

        [Fact]
        public void WinFormsHostRunsThePlainProjectAndServesItsVariables()
        {
            // A unique temporary folder gets a full copy of the host so its config can be
            // rewritten without touching the build output.
            string dir = Path.Combine(Path.GetTempPath(), "alvotix-rt-" + Guid.NewGuid().ToString("N"));
            // Directories are created first so that empty ones are copied too; the file loop
            // creates parents again for each file.
            foreach (string d in Directory.GetDirectories(HostDir, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(dir, d.Substring(HostDir.Length + 1)));
            foreach (string f in Directory.GetFiles(HostDir, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, f.Substring(HostDir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            // The host runs apart on a free port: an in-process device of an earlier test may still hold 12345.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Only the exact DATA_ACCESS_TCP_PORT attribute text is replaced; if the config writes
            // it differently the host stays on 12345.
            File.WriteAllText(Path.Combine(dir, "alvotix.config"), File.ReadAllText(Path.Combine(TestDir, "alvotix.config"))
                .Replace("\"DATA_ACCESS_TCP_PORT\" value=\"12345\"", "\"DATA_ACCESS_TCP_PORT\" value=\"" + port + "\""));
            Process xvfb = null;
            ProcessStartInfo psi = new ProcessStartInfo("mono", "WinRuntimeMainForm.exe RUN FORCESTART") { WorkingDirectory = dir, UseShellExecute = false };
            // With no DISPLAY set, a virtual X server is started on display 97 and handed to the
            // host, since the WinForms host needs a display.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":97 -nolisten tcp") { UseShellExecute = false });
                psi.EnvironmentVariables["DISPLAY"] = ":97";
            }
            Process host = Process.Start(psi);
            try
            {
                // Login's retry loop also covers the time mono takes to start the host.
                DeviceAccess access = Login(out SocketClient client, port);
                // the host may listen before its project runs: the run mode is asked again for up to 10 s
                for (int i = 0; i < 50 && access.AlvoTixDeviceConfiguration.RunMode != DeviceRunMode.Monitor; i++)
                    Thread.Sleep(200);
                Assert.Equal(DeviceRunMode.Monitor, access.AlvoTixDeviceConfiguration.RunMode);
                // A returned value of 42 shows the project copied Setpoint to Output in the
                // separate process.
                Assert.Equal(42.0, WriteSetpointAndReadOutput(access, 42.0));
                client.Close();
            }
            finally
            {
                // The host is killed even on failure so it never outlives the test; Xvfb only
                // exists when it was started above.
                host.Kill();
                host.WaitForExit(5000);
                if (xvfb != null) { xvfb.Kill(); xvfb.WaitForExit(5000); }
            }
        }

        static AlvoTixDevice DeviceOf(AlvoTixService service)
        {
            // Reads the service's private m_alvotix_device field; a rename of that field breaks
            // these tests at this line.
            return (AlvoTixDevice)typeof(AlvoTixService).GetField("m_alvotix_device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
        }

        [Fact]
        public void ServiceStartRunsTheDeviceUnlicensedAndStopHaltsIt()
        {
            AlvoTixService service = new AlvoTixService();
            // StartDevice runs the device in this process on the config's fixed port, which
            // Login's default targets.
            service.StartDevice();
            try
            {
                AlvoTixDevice device = DeviceOf(service);
                // No dongle is configured and no .licact lies beside the service: demo mode.
                LicenseInfo licence = device.AlvoTixDeviceConfiguration.LicensingInfo;
                Assert.False(licence.Authorized);
                // The comment string is compared exactly, so it pins the licensing path the
                // service took.
                Assert.Equal("Windows Service Unauthorized", licence.Comment);
                DeviceAccess access = Login(out SocketClient client);
                // Even unlicensed, the program runs and copies the written value.
                Assert.Equal(7.0, WriteSetpointAndReadOutput(access, 7.0));
                client.Close();
            }
            finally
            {
                // Stopping happens in finally so a failed assertion never leaves the port held for
                // the next test.
                service.StopDevice();
            }
            // After StopDevice the same device object reports RunMode None.
            Assert.Equal(DeviceRunMode.None, DeviceOf(service).AlvoTixDeviceConfiguration.RunMode);
        }

        [Fact]
        public void UnlicensedDeviceOnlySleepsAfterItsDemoHour()
        {
            AlvoTixService service = new AlvoTixService();
            service.StartDevice();
            try
            {
                AlvoTixDevice device = DeviceOf(service);
                DeviceAccess access = Login(out SocketClient client);
                // This first write confirms the program is evaluating before the clock is moved.
                Assert.Equal(1.0, WriteSetpointAndReadOutput(access, 1.0));
                // Up for more than 3600 s: the loop no longer evaluates the program.
                typeof(DeviceStatistics).GetMethod("SetStartupTime", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(device.AlvoTixStatistics, new object[] { DateTime.UtcNow.AddHours(-2) });
                // The pause gives the scan loop time to see the new uptime.
                Thread.Sleep(1500);
                // Setpoint becomes 2, but Output must stay 1. The helper polls for 5 s without a
                // match and returns the last value read.
                Assert.Equal(1.0, WriteSetpointAndReadOutput(access, 2.0));
                client.Close();
            }
            finally
            {
                service.StopDevice();
            }
        }

        [Fact]
        public void ForeignActivationAndMissingDongleLeaveTheServiceUnlicensed()
        {
            // An activation in the .licact layout (length, data, DSA signature) signed by another key.
            string licact = Path.Combine(TestDir, "foreign.licact");
            // A freshly generated DSA key stands for a signer other than the one the loader
            // accepts.
            using (DSACryptoServiceProvider foreign = new DSACryptoServiceProvider())
            using (BinaryWriter w = new BinaryWriter(File.Create(licact)))
            {
                // 64 bytes of zeros are the payload; only the layout and the signature's key
                // matter here.
                byte[] data = new byte[64];
                w.Write(data.Length);
                w.Write(data);
                w.Write(foreign.SignData(data));
            }
            AlvoTixService service = new AlvoTixService();
            try
            {
                using (FileStream f = File.OpenRead(licact))
                    Assert.Null(Activation.LoadFromStream(f));
                Assert.False(HWAuthentication.CheckSerialHWKey(out string key, 9));
                // With no hardware key present, the output key is all zero groups, and the service
                // reports that same number as its licence number.
                Assert.Equal("0000-0000-0000-0000-0000", key);

                service.StartDevice();
                LicenseInfo licence = DeviceOf(service).AlvoTixDeviceConfiguration.LicensingInfo;
                Assert.False(licence.Authorized);
                Assert.Equal("0000-0000-0000-0000-0000", licence.LicenseNumber);
            }
            finally
            {
                service.StopDevice();
                // The file is deleted in finally because it is written into the shared test output
                // folder.
                File.Delete(licact);
            }
        }

        [Fact]
        public void CommServerServesALiveRuntimeValueOverModbusRtu()
        {
            AlvoTixService service = new AlvoTixService();
            service.StartDevice();
            // CopyHost comes from the console host tests and returns a folder holding a private
            // copy of the comm server.
            string dir = RALROVO.Tests.CommServer.ConsoleHostTests.CopyHost();
            try
            {
                // The comm server (001) logs in to this runtime; register 1 is Output, register 2 Setpoint (k = 10).
                string config = Path.Combine(dir, "alvotix_comm_server.config");
                // Points the comm server's login at this in-process runtime's port.
                File.WriteAllText(config, File.ReadAllText(config).Replace("<port>12345</port>", "<port>" + Port + "</port>"));
                string mapping = Path.Combine(dir, "modbus.mmc");
                // The serial path in the mapping becomes a file inside the copied folder, which
                // Host is also given as its serial endpoint.
                File.WriteAllText(mapping, File.ReadAllText(mapping).Replace("/tmp/ralrovo-com1", Path.Combine(dir, "com1")));
                using (var host = new RALROVO.Tests.CommServer.ConsoleHostTests.Host(dir, Path.Combine(dir, "com1")))
                {
                    // The captured console lines become the failure message when the server never
                    // reports it started.
                    Assert.True(host.WaitFor("Server started"), string.Join("\n", host.Lines));
                    // Write single register 2 = 250: Setpoint becomes 25, the program copies it to Output.
                    Assert.Equal(new byte[] { 0x01, 0x06, 0x00, 0x01, 0x00, 0xFA, 0x58, 0x49 }, host.Ask(new byte[] { 0x01, 0x06, 0x00, 0x01, 0x00, 0xFA, 0x58, 0x49 }, 8));
                    // Read holding register 1 of server 1 until it answers Output = 25 (the write is sent again while it
                    // doesn't: the comm server's session to the runtime may still be logging in under load).
                    byte[] expected = { 0x01, 0x03, 0x02, 0x00, 0x19 }, answer = null;
                    // Up to 30 tries, 500 ms apart, allow 15 s. The loop stops once the first five
                    // bytes match.
                    for (int i = 0; i < 30 && (answer == null || !answer.Take(5).SequenceEqual(expected)); i++, Thread.Sleep(500))
                    {
                        // Every fourth retry resends the write, in case the first one arrived
                        // before the comm server's runtime session was up.
                        if (i > 0 && i % 4 == 0)
                            host.Ask(new byte[] { 0x01, 0x06, 0x00, 0x01, 0x00, 0xFA, 0x58, 0x49 }, 8);
                        // Function 3 reads one register from address 0. The answer is station 1,
                        // function 3, a count of 2 bytes and 0x0019 = 25.
                        answer = host.Ask(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, 7);
                    }
                    // Only five bytes are compared, which leaves out the answer's two CRC bytes.
                    Assert.Equal(expected, answer.Take(5));
                }
            }
            finally
            {
                service.StopDevice();
            }
        }
    }
}
