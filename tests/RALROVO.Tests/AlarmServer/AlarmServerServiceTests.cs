extern alias alarmserver;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using alarmserver::RALROVO.AlarmServer;
using alarmserver::RALROVO.AlarmServer.History;
using alarmserver::RALROVO.AlarmServer.RemoteAccess;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Storage.FileSystemStorage;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.ServerMonitor.Core;
using RALROVO.Core.ServerMonitor.Server;
using Xunit;

namespace RALROVO.Tests.AlarmServer
{
    [Collection("DomainClient")]
    public class AlarmServerServiceTests
    {
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void Set(object o, string field, object value)
            => typeof(ServerImplementation).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

        // 226's start: SQLiteAccess and SlotStorage(FileSystemPersistentStore), then ServerImplementation. Its
        // constructor refuses without a licence (no licence is made); the test stands behind the check: it
        // sets what the constructor sets after it, with a limit of 10 alarm points valid for a day.
        internal static ServerImplementation CreateServer(string dir)
        {
            var history = new SQLiteAccess(Path.Combine(dir, "history", "alarms.sqlite"), AlarmsTraceSource.Engine);
            var storage = new SlotStorage(new FileSystemPersistentStore(Path.Combine(dir, "storage")));
            var server = (ServerImplementation)FormatterServices.GetUninitializedObject(typeof(ServerImplementation));
            var ctor = typeof(ServerImplementation).GetConstructor(new[] { typeof(SlotStorage), typeof(IHistoryAccess) });
            var refusal = Assert.Throws<TargetInvocationException>(() => ctor.Invoke(server, new object[] { storage, history }));
            Assert.IsType<UnauthorizedAccessException>(refusal.InnerException);

            ServerImplementation.AlarmPointLicenseLimitCount = 10;
            ServerImplementation.LicenseValidity = DateTime.UtcNow.AddDays(1);
            var principals = new ConnectedPrincipals();
            Set(server, "m_ConnectedPrincipals", principals);
            Set(server, "m_ConnectedPrincipalStates", new AlarmServerConnectedPrincipalStates(principals));
            Set(server, "m_ControllingClients", new ControllingClients(server));
            Set(server, "m_Clients", new AlarmServerConnectedClients());
            Set(server, "m_Storage", storage);
            Set(server, "m_History", history);
            var insert = (ThreadWorkerQueue<AlarmRecord>.ProcessItemDelegate)Delegate.CreateDelegate(typeof(ThreadWorkerQueue<AlarmRecord>.ProcessItemDelegate), server,
                typeof(ServerImplementation).GetMethod("InsertDataToDatabase", BindingFlags.Instance | BindingFlags.NonPublic));
            Set(server, "m_HistoryQueueWorker", new ThreadWorkerQueue<AlarmRecord>(insert, 1000));
            Set(server, "m_ServerInfo", new ServerInfo { StartTime = DateTime.UtcNow, RunningInstanceId = Guid.NewGuid() });
            Set(server, "m_RequestCounter", new ServerRequestCounter());
            typeof(ServerImplementation).GetMethod("LoadServerConfiguration_JustFromCtor", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { true });
            var values = new ValuesStore("Alarm Server");
            Set(server, "m_ServerMonitoringValues", values);
            Set(server, "m_ServerMonitoringDataServer", new DataServer(values, "admin", "rw"));
            Set(server, "m_Maintenance", new MaintenanceService(server));
            return server;
        }

        // What an administrator stores before the start: one alarm point under tree "plant", users checked
        // at the domain server on loopback.
        internal static void StoreConfiguration(string dir, string domainUri, string alarmId)
        {
            var config = new ServerConfiguration();
            config.DomainServer = new ServerIdentity(domainUri, "admin", new PasswordEntry(PasswordEncoding.ClearText, "pw"));
            var point = new AlarmPoint("Pump", new AlarmRecord(alarmId, DateTime.UtcNow, DateTime.MinValue, State.Ok, AlarmCommand.NoCommand,
                RecordFlags.Updated, 1, RecordKind.StateChange, "test", "admin", "test", "test", Guid.Empty, "", "", ""));
            config.AlarmPoints.Add(point);
            var tree = new PermissionItemTree<AlarmPointTreeItem>("plant", "Plant", true);
            var hall = new TreeNode<AlarmPointTreeItem>(new AlarmPointTreeItem("Hall"));
            var rights = new Permissions();
            rights.Add(new AlarmPointPermissionItem(AlarmPointPermission.View, true));
            rights.Add(new AlarmPointPermissionItem(AlarmPointPermission.ChangeGenericState, true));
            hall.Item.AddPermissions(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.Everyone, null), rights));
            hall.SubNodes.Add(new TreeNode<AlarmPointTreeItem>(new AlarmPointTreeItem(point)));
            tree.RootNodes.Add(hall);
            config.AlarmTrees.Add(tree);
            using (var ms = new MemoryStream())
            {
                config.Save(ms, null);
                new SlotStorage(new FileSystemPersistentStore(Path.Combine(dir, "storage")))
                    .SaveToPersistentStorage(ServerConfiguration.AlarmServerConfigurationDataId, new MetadataClientPart("Alarm server configuration"), new Content(ms.ToArray()));
            }
        }

        internal static ServiceHost StartDomain(out string uri)
        {
            uri = "http://127.0.0.1:" + FreePort() + "/domain";
            var host = new ServiceHost(new RALROVO.Tests.ScadaGui.DomainClientTests.Domain());
            host.AddServiceEndpoint(typeof(RALROVO.JalmeDor.Domain.Shared.IDomain), new BasicHttpBinding(), uri);
            host.Open();
            return host;
        }

        // The HTTP host as App.config defines it: SOAP IAlarmServerAccess under /alarmserver and REST
        // IAlarmServerDataTransferAccess at the root of the same port.
        internal static ServiceHost StartHttpHost(ServerImplementation server, string rootUri)
        {
            var host = new ServiceHost(new AlarmServerAccess(server));
            host.AddServiceEndpoint(typeof(alarmserver::RALROVO.AlarmServer.RemoteAccess.IAlarmServerAccess), new BasicHttpBinding(), rootUri + "/alarmserver");
            host.AddServiceEndpoint(typeof(IAlarmServerDataTransferAccess), new WebHttpBinding(), rootUri + "/").Behaviors.Add(new WebHttpBehavior());
            host.Open();
            return host;
        }

        [Fact]
        public void HttpHost_AnswersSoapAndRestBehindTheLicence()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alarmserver_" + Guid.NewGuid().ToString("N"));
            string alarmId = Guid.NewGuid().ToString();
            var domain = StartDomain(out string domainUri);
            ServiceHost host = null;
            try
            {
                StoreConfiguration(dir, domainUri, alarmId);
                var server = CreateServer(dir);
                string rootUri = "http://127.0.0.1:" + FreePort();
                host = StartHttpHost(server, rootUri);

                var credentials = new ServerCredentials("admin", new PasswordEntry(PasswordEncoding.ClearText, "pw"));
                var client = new AlarmServerAccessClient(new BasicHttpBinding(), new EndpointAddress(rootUri + "/alarmserver"));
                Assert.NotEqual(Guid.Empty, client.GetServerInfo(credentials).RunningInstanceId);

                var change = new AlarmRecord(alarmId, DateTime.UtcNow, DateTime.MinValue, State.Active, AlarmCommand.NoCommand,
                    RecordFlags.Updated, 1, RecordKind.StateChange, "test", "admin", "test", "test", Guid.Empty, "", "", "pump tripped");
                client.SetAlarmChanges(credentials, new[] { change });

                // the history is written by the server's worker queue (a read while it writes may be refused)
                AlarmRecord[] history = null;
                for (int i = 0; i < 50 && (history == null || history.Length == 0); i++, Thread.Sleep(200))
                {
                    try { history = client.GetHistoryOnPath(out int next, credentials, new TreeHistoryDefinition(new PathDefinition("plant", "/Hall"), DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1)), 0, 100); }
                    catch (FaultException<ExceptionDetail>) when (i < 49) { }
                }
                Assert.Contains(history, r => r.Id == alarmId && (r.GenericState & State.Active) == State.Active);

                var bad = new ServerCredentials("admin", new PasswordEntry(PasswordEncoding.ClearText, "bad"));
                Assert.ThrowsAny<FaultException>(() => client.GetServerInfo(bad));

                // REST: GET /sys/cfg gives the stored configuration
                var request = (HttpWebRequest)WebRequest.Create(rootUri + "/sys/cfg");
                foreach (var h in DataTransferManager.CreateCredentialsExtraHeaders(credentials)) request.Headers[h.Key] = h.Value;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    var config = ServerConfiguration.Load(stream);
                    Assert.Equal(domainUri, config.DomainServer.Uri);
                    Assert.Equal("Pump", config.AlarmPoints[alarmId].Path);
                }
            }
            finally
            {
                if (host != null) host.Close();
                domain.Close();
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        // Two points watching the same client's activity: the server starts with both.
        [Fact]
        public void TwoPointsWatchingOneClient_TheServerStarts()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alarmserver_" + Guid.NewGuid().ToString("N"));
            try
            {
                var config = new ServerConfiguration();
                config.DomainServer = new ServerIdentity("http://127.0.0.1:1/domain", "admin", new PasswordEntry(PasswordEncoding.ClearText, "pw"));
                var ids = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
                foreach (var id in ids)
                {
                    var point = new AlarmPoint("Watch" + id, new AlarmRecord(id, DateTime.UtcNow, DateTime.MinValue, State.Ok, AlarmCommand.NoCommand,
                        RecordFlags.Updated, 1, RecordKind.StateChange, "test", "admin", "test", "test", Guid.Empty, "", "", ""));
                    point.Metadata.Set(new MetadataItem("system.client.activity.check.name", "Scada1"));
                    config.AlarmPoints.Add(point);
                }
                using (var ms = new MemoryStream())
                {
                    config.Save(ms, null);
                    new SlotStorage(new FileSystemPersistentStore(Path.Combine(dir, "storage")))
                        .SaveToPersistentStorage(ServerConfiguration.AlarmServerConfigurationDataId, new MetadataClientPart("Alarm server configuration"), new Content(ms.ToArray()));
                }

                var server = CreateServer(dir);
                var loaded = (ServerConfiguration)typeof(ServerImplementation).GetField("m_Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
                Assert.All(ids, id => Assert.NotNull(loaded.AlarmPoints[id]));
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        // A history whose query completes later, on another thread.
        class LaterHistory : IHistoryAccess
        {
            public Exception Insert(AlarmRecord record) => null;
            public Exception Insert(IEnumerable<AlarmRecord> records) => null;
            public IList<AlarmRecord> Get(string id, DateTime from, DateTime to) => throw new NotSupportedException();
            public IList<AlarmRecord> Get(DateTime from, DateTime to) => throw new NotSupportedException();
            public IList<AlarmRecord> Get(string[] ids, DateTime from, DateTime to, int offset, int count, out int nextOffset) => throw new NotSupportedException();
            public void GetLastValues(AlarmPointCollection alarmPoints) { }
            public bool Initialized => true;

            public async Task<GetHistoryResult> GetAsync(string[] ids, DateTime from, DateTime to, int offset, int count)
            {
                await Task.Delay(50);
                return new GetHistoryResult { NextOffset = -1, History = new List<AlarmRecord>() };
            }
        }

        // A history query of alarm points that completes on another thread is returned.
        [Fact]
        public void HistoryOfAlarmPoints_CompletingOnAnotherThread_IsReturned()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alarmserver_" + Guid.NewGuid().ToString("N"));
            string alarmId = Guid.NewGuid().ToString();
            var domain = StartDomain(out string domainUri);
            try
            {
                StoreConfiguration(dir, domainUri, alarmId);
                var server = CreateServer(dir);
                Set(server, "m_History", new LaterHistory());
                var credentials = new ServerCredentials("admin", new PasswordEntry(PasswordEncoding.ClearText, "pw"));
                var result = server.GetHistoryOfAlarmPoints(credentials, new[] { alarmId }, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, 0, 10).Result;
                Assert.Equal(-1, result.NextOffset);
            }
            finally
            {
                domain.Close();
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        // A history database named without a folder is made in the working directory.
        [Fact]
        public void HistoryDatabaseNamedWithoutAFolder_IsMadeInTheWorkingDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alarmhistory_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string cwd = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = dir;
                new SQLiteAccess("alarms.sqlite", AlarmsTraceSource.Engine);
                Assert.True(File.Exists(Path.Combine(dir, "alarms.sqlite")));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        [Fact]
        public void TreePath_UnderAFolderNamedWithASlash_FindsItsPointAgain()
        {
            var tree = new Tree<string>("plant");
            var folder = new TreeNode<string>("Hall A/B");
            var point = new TreeNode<string>("Pump");
            folder.SubNodes.Add(point);
            tree.RootNodes.Add(folder);
            Assert.Same(point, tree.GetPathNode(point.GetFullPath(x => x), x => x));
        }

        [Fact]
        public void SlotStorage_TellsApartIdsEndingInOneCharacterSegments()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-slots-" + Guid.NewGuid().ToString("N"));
            try
            {
                var storage = new SlotStorage(new FileSystemPersistentStore(dir));
                storage.SaveToPersistentStorage(DataId.FromPath(@"cfg\a"), new MetadataClientPart("a"), new Content(new byte[] { 1 }));
                storage.SaveToPersistentStorage(DataId.FromPath(@"cfg\b"), new MetadataClientPart("b"), new Content(new byte[] { 2 }));
                Assert.Equal(new byte[] { 1 }, storage.GetDataFromPersistentStorage(DataId.FromPath(@"cfg\a")).Data);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
