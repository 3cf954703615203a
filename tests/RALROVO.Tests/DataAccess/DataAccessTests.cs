/*
 * Runs the data-access client side against TestRuntime, a server on a loopback port chosen by the
 * OS. TestRuntime answers through SocketServer and implements the device, configuration and
 * storage interfaces itself over a dictionary of variable images. The tests cover
 * ConnectionsManager reading and writing a variable as configured from an XML file, both login
 * algorithms, splitting a request that exceeds a platform limit, resolving names to Guids, and
 * SocketClientException when the server drops a connection or is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.EvaluationEngine.FBD.Variables;
using Xunit;

namespace RALROVO.Tests.DataAccess
{
    /// <summary>
    /// A runtime on 127.0.0.1: 172's SocketServer serving an in-test device. The real device (174
    /// AlvoTixDevice) comes with the runtime issue.
    /// </summary>
    sealed class TestRuntime : IListener, IAlvoTixDevice, IAlvoTixDeviceConfiguration, IAlvoTixDataStorage, IDisposable
    {
        /// <summary>
        /// The runtime's variable store. Server threads read and write it under a lock on the
        /// dictionary itself. Tests fill it before any client connects.
        /// </summary>
        public readonly Dictionary<Guid, VariableImage> Values = new Dictionary<Guid, VariableImage>();
        /// <summary>
        /// Port 0 lets the OS pick a free port. Port reads the chosen one back after Start.
        /// </summary>
        readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<SocketServer> m_servers = new List<SocketServer>();
        public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

        public TestRuntime()
        {
            m_listener.Start();
            // Accept loop on a background thread. Each accepted socket gets a SocketServer with
            // this object as both listener and device. Once the listener is stopped, AcceptSocket
            // throws and the empty catch ends the thread.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Socket s = m_listener.AcceptSocket();
                        lock (m_servers) m_servers.Add(new SocketServer(this, s, this));
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_listener.Stop();
            // Iterates over a copy, so a RemoveServer call made while stopping cannot change the
            // list being enumerated. The lock is re-entrant for the same thread.
            lock (m_servers) foreach (SocketServer s in m_servers.ToArray()) s.ForceStop();
        }

        public void RemoveServer(SocketServer server) { lock (m_servers) m_servers.Remove(server); }

        public IAlvoTixDeviceConfiguration AlvoTixDeviceConfiguration { get { return this; } }
        public IAlvoTixDataStorage AlvoTixDataStorage { get { return this; } }
        public IAlvoTixStatistics AlvoTixStatistics { get { return null; } }

        static readonly RemoteVersion Version = new RemoteVersion(1, 0, 0, 0);
        /// <summary>
        /// Only user admin with password rw succeeds.
        /// </summary>
        public LoginResult Login(LoginAlgorithm a, string name, string password) { return new LoginResult(name == "admin" && password == "rw", Version); }
        public LoginResult Login(LoginAlgorithm a, byte[] response, byte[] challenge)
        {
            // Computes the response expected for admin/rw with the given challenge and the
            // NoSuffix type, then lets CheckChallenge compare it with the response received.
            return new LoginResult(Authentication.CheckChallenge(response, Authentication.GenerateResponse("admin", "rw", challenge, AuthenticationType.NoSuffix)), Version);
        }
        public DeviceRunMode RunMode { get { return DeviceRunMode.FullRun; } }
        public VariableImageList GetVariablesByGUIDs(Guid[] guids)
        {
            VariableImageList list = new VariableImageList();
            // Unknown Guids are skipped, so the list can be shorter than the request.
            lock (Values) foreach (Guid g in guids) if (Values.ContainsKey(g)) list.AddVariable(Values[g]);
            return list;
        }
        public void SetVariables(VariableImageList new_values, RemoteVersion remoteVersion)
        {
            // A later image for the same Guid replaces the earlier one.
            lock (Values) for (int i = 0; i < new_values.Count; i++) Values[new_values[i].GUID] = new_values[i];
        }

        public LicenseInfo LicensingInfo { get { throw new NotImplementedException(); } }
        public DateTime RTC { get { throw new NotImplementedException(); } set { } }
        public ProjectProperties Properties { get { throw new NotImplementedException(); } }
        public RunStartError[] Run(bool l, DeviceRunMode m) { throw new NotImplementedException(); }
        public void Stop(AlvoTixEngineStoppedDelegate d, bool s) { }
        public FileManagerCommandResult ExecuteFileManagerCommand(FileManagerCommand c, CancelFileTransferDelegate d) { throw new NotImplementedException(); }
        public void SetHwPriorityUpdate(Guid[] g, TimeSpan p) { }
        public VariableDescriptionList Descriptions;
        public VariableSelection Selection; // the last set asked for
        /// <summary>
        /// Stores the selection for the test to inspect and returns Descriptions, which stays null
        /// unless a test sets it.
        /// </summary>
        public VariableDescriptionList ListAvailableVariables(VariableSelection s) { Selection = s; return Descriptions; }
        public VariableDescriptionList GetDescriptionsByName(string[] names)
        {
            VariableDescriptionList list = new VariableDescriptionList(Version);
            // Only "Tank.Level" resolves, to VarGuid. Any other name adds no description.
            if (Array.IndexOf(names, "Tank.Level") >= 0)
                list.AddDescription(new VariableDescription(Version, DataAccessTests.VarGuid, "Level", "Tank", "m", VariableType.VT_Double));
            return list;
        }
        public VariableImageList GetVariablesByGUIDs(Guid[] g, int o, int l) { throw new NotImplementedException(); }
        public void SetEverythingToAutomat() { }
    }

    public class DataAccessTests
    {
        /// <summary>
        /// Shared with TestRuntime, whose name lookup answers with this Guid.
        /// </summary>
        internal static readonly Guid VarGuid = new Guid("DEA651C3-8748-4D0D-B0A4-FA64AF79BED4");

        static VariableImage Image(double value)
        {
            return new VariableImage(VarGuid, value, VariableType.Analogue, ValueAttributes.NowAndGood);
        }

        [Fact]
        public void ConnectionsManagerReadsAndWritesARuntimeVariable()
        {
            using (TestRuntime runtime = new TestRuntime())
            {
                runtime.Values[VarGuid] = Image(21.5);
                string config = Path.GetTempFileName();
                // One connection with cid First pointing at the runtime's port, with credentials
                // that match the runtime's login, a 50 ms refresh, a limit of 10 items per
                // telegram and 5 s timeouts.
                File.WriteAllText(config, string.Format(
                    "<communicationServerConfig xmlns='http://dev.jalmedor.net/xml/config/client/tcp'>" +
                    "<connection cid='First'><host>127.0.0.1</host><port>{0}</port>" +
                    "<credentials><user>admin</user><password>rw</password></credentials>" +
                    "<performance><refreshRate>50</refreshRate><maxItemsInOneTelegram>10</maxItemsInOneTelegram></performance>" +
                    "<timeouts><read>5000</read><write>5000</write></timeouts></connection></communicationServerConfig>", runtime.Port));
                ConnectionsManager mgr = new ConnectionsManager(new ClientConfig(config));
                // The value id names the connection cid and the variable Guid.
                string id = "svc://First/" + VarGuid;
                mgr.RegisterVariable(new ValueProperties(id, TimeSpan.FromSeconds(60)));
                mgr.StartRefresh();
                try
                {
                    ValueSample sample = null;
                    // Polls up to 100 × 50 ms = 5 s for the first refresh to deliver a sample.
                    for (int i = 0; i < 100 && sample == null; i++) { Thread.Sleep(50); sample = mgr.GetValue(id); }
                    Assert.True(mgr.LoggedIn);
                    Assert.Equal(21.5, (double)sample.mVariableImage.Value);
                    Assert.Equal(DeviceRunMode.FullRun, mgr.RunMode);

                    // The write is sent without waiting for a reply.
                    mgr.SetValue(id, Image(42.0), false);
                    // The runtime store is polled up to 100 × 20 ms = 2 s for the write to arrive.
                    for (int i = 0; i < 100 && (double)runtime.Values[VarGuid].Value != 42.0; i++) Thread.Sleep(20);
                    Assert.Equal(42.0, (double)runtime.Values[VarGuid].Value);
                }
                finally
                {
                    // Runs in finally so the refresh stops and the temp file goes away even when
                    // an assert fails.
                    mgr.StopRefresh();
                    File.Delete(config);
                }
            }
        }

        [Theory]
        [InlineData(LoginAlgorithm.Normal)]
        [InlineData(LoginAlgorithm.Simplified)]
        public void LoginFailsWithAWrongPassword(LoginAlgorithm algorithm)
        {
            using (TestRuntime runtime = new TestRuntime())
            {
                SocketClient client = new SocketClient("127.0.0.1", runtime.Port);
                client.Connect(true);
                DeviceAccess access = new DeviceAccess(client);
                // The wrong password fails and the right one then succeeds on the same connection,
                // so a failed login leaves the connection usable.
                Assert.False(access.AlvoTixDeviceConfiguration.Login(algorithm, "admin", "wrong").Success);
                Assert.True(access.AlvoTixDeviceConfiguration.Login(algorithm, "admin", "rw").Success);
                client.Close();
            }
        }

        [Fact]
        public void DataRequestOverThePlatformLimitIsSplitAndTheRepliesJoined()
        {
            using (TestRuntime runtime = new TestRuntime())
            {
                Guid other = Guid.NewGuid();
                runtime.Values[VarGuid] = Image(1.0);
                runtime.Values[other] = new VariableImage(other, "text", VariableType.VT_String, ValueAttributes.NowAndGood);
                SocketClient client = new SocketClient("127.0.0.1", runtime.Port);
                // These platform limits make the two-Guid request too large for one telegram. The
                // client splits it and the joined reply keeps the request order, number first and
                // text second.
                client.ConnectedPlatform = new GeneralLimitationPlatform(false, 1, 1);
                client.Connect(true);
                DeviceAccess access = new DeviceAccess(client);
                Assert.True(access.AlvoTixDeviceConfiguration.Login(LoginAlgorithm.Normal, "admin", "rw").Success);
                VariableImageList list = access.AlvoTixDataStorage.GetVariablesByGUIDs(new[] { VarGuid, other });
                Assert.Equal(2, list.Count);
                Assert.Equal(1.0, (double)list[0].Value);
                Assert.Equal("text", list[1].Value);
                client.Close();
            }
        }

        [Fact]
        public void VariableNamesResolveToGuidsThroughTheRuntime()
        {
            using (TestRuntime runtime = new TestRuntime())
            {
                Guid[] guids = RuntimeConnection.GetGuidsFromNames(LoginAlgorithm.Normal, "127.0.0.1", runtime.Port, "admin", "rw", new[] { "Tank.Level", "Tank.Missing" });
                // An unresolved name comes back as Guid.Empty in its own position.
                Assert.Equal(new[] { VarGuid, Guid.Empty }, guids);
            }
        }

        [Fact]
        public void UnauthenticatedRequestAndVanishedServerRaiseSocketClientException()
        {
            // Not in a using block, because the test disposes the runtime halfway through.
            TestRuntime runtime = new TestRuntime();
            SocketClient client = new SocketClient("127.0.0.1", runtime.Port);
            client.Connect(true);
            DeviceAccess access = new DeviceAccess(client);
            // The server drops a connection that asks for data before logging in.
            Assert.Throws<SocketClientException>(() => access.AlvoTixDataStorage.GetVariablesByGUIDs(new[] { VarGuid }));
            // After the drop, the client reports itself disconnected and can Connect again.
            Assert.False(client.Connected);

            client.Connect(true);
            Assert.True(access.AlvoTixDeviceConfiguration.Login(LoginAlgorithm.Normal, "admin", "rw").Success);
            // Stops the listener and force-stops every server. The next request on the open client
            // and a fresh Connect then both throw SocketClientException.
            runtime.Dispose();
            Assert.Throws<SocketClientException>(() => access.AlvoTixDataStorage.GetVariablesByGUIDs(new[] { VarGuid }));
            Assert.Throws<SocketClientException>(() => client.Connect(true));
        }
    }
}
