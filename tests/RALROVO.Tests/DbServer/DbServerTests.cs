using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using RALROVO.Core.Multithreading;
using RALROVO.Core.ServerMonitor.Core;
using RALROVO.Core.ServerMonitor.Server;
using RALROVO.Db.Server.DataStorage.FileBackend;
using RALROVO.Db.Server.Engine;
using RALROVO.Db.Server.Engine.Administration;
using RALROVO.Db.Server.Engine.Administration.Messages;
using RALROVO.Db.Server.Engine.Administration.Users;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Db.Server.Shared;
using Xunit;
using KeyValuePair = RALROVO.Db.Server.Shared.KeyValuePair;
using DbUser = RALROVO.Db.Server.Infrastructure.User;
using PasswordTransform = RALROVO.Db.Server.Infrastructure.PasswordTransform;

namespace RALROVO.Tests.DbServer
{
    /// <summary>The history database server (421 over 289) and its file storage.</summary>
    [Collection("Db server")]
    public class DbServerTests : IDisposable
    {
        static readonly string HostDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../421_RALROVODbServerHost/bin/Debug/net48"));
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "ralrovo-db-" + Guid.NewGuid().ToString("N"));
        ServerImplementation m_Server;

        public DbServerTests() => Directory.CreateDirectory(m_Dir);

        public void Dispose()
        {
            m_Server?.Stop();
            Directory.Delete(m_Dir, true);
        }

        static string RunHost(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "RALROVO.Db.Server.Host.exe " + string.Join(" ", args))
            { WorkingDirectory = HostDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Close();
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(60000)) p.Kill();
                return output + err.Result;
            }
        }

        [Fact]
        public void Console_start_refuses_unlicensed_and_without_config_file()
        {
            string output = RunHost("--configFile", "RALROVO.Db.Server.Host.exe.config");
            Assert.Contains("The product is not correctly licensed.", output);
            Assert.Contains("Stopped...", output);

            output = RunHost();
            Assert.Contains("Config file (--configFile command-line option) must be specified.", output);

            Assert.Contains("--bogus option is unknown", RunHost("--bogus"));
        }

        static void Set(Type type, object target, string name, object value) =>
            type.GetField(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        /// <summary>
        /// The server as its constructor makes it once the licence has been found (a licence for 1000
        /// variables, valid a day), its paths pointed at a temp folder, started without network hosts.
        /// </summary>
        ServerImplementation StartPastLicence()
        {
            var t = typeof(ServerImplementation);
            foreach (var name in new[] { "InfrastructureDataPath", "LogsPath", "PermanentFilesPath", "IndexFilesPath" })
            {
                string path = Path.Combine(m_Dir, name);
                Directory.CreateDirectory(path);
                Set(t, null, name, path);
            }
            // The config's IndexFactoryType: the disk index (the default index type cannot take the
            // variables a restart hands it).
            var item = t.Assembly.GetType("RALROVO.Db.Server.DataStorage.FileBackend.PermanentFileItem");
            Set(item, null, "m_IndexFactory", Activator.CreateInstance(t.Assembly.GetType("RALROVO.Db.Server.DataStorage.FileBackend.Indexing.DiskIndexFactory"), true));
            var server = (ServerImplementation)FormatterServices.GetUninitializedObject(t);
            t.GetMethod("InitAndCheckFileSystem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, null);
            Set(t, null, "MaxVarCount", (int)(1.1 * 1000));
            Set(t, null, "MaxInstanceCount", 1);
            Set(t, null, "LicenseValidity", DateTime.UtcNow.AddDays(1));
            Set(t, null, "ReadOnlyMode", false);
            Set(t, server, "m_PendingRequestCounter", new ServerRequestCounter());
            var monitoring = new ValuesStore("JalmeDor DB Server");
            Set(t, null, "ServerMonitoringValues", monitoring);
            Set(t, server, "m_ServerMonitoringDataServer", new DataServer(monitoring, "admin", "rw"));
            Set(t, server, "m_AdministrationServer", new AdministrationServer(server));
            Set(t, server, "m_InfrastructureCache", Activator.CreateInstance(t.Assembly.GetType("RALROVO.Db.Server.Engine.InfrastructureCache"), new FileInfrastructureDataPersistence(Path.Combine(m_Dir, "InfrastructureDataPath"))));
            server.Start(false, true);
            return m_Server = server;
        }

        static KeyValuePair[] Keys(string name) => new[] { new KeyValuePair(true, "Name", name) };

        static ValueRecord Record(string name, DateTime stamp, double value) =>
            new ValueRecord(stamp, value) { Keys = Keys(name), GoodThrough = stamp, Interval = 60 };

        [Fact]
        public void History_access_saves_reads_aggregates_and_deletes()
        {
            var server = StartPastLicence();
            typeof(ServerImplementation).GetMethod("AddUser", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { new AddUserInputMessage { User = new UserInfo(null, "writer", "secret") } });
            var history = new HistoryAccess(server);
            var me = new Credentials("writer", "secret");
            Assert.True(history.CheckCredentials(me));
            Assert.False(history.CheckCredentials(new Credentials("writer", "wrong")));

            var t0 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var records = Enumerable.Range(0, 6).Select(i => Record("t1", t0.AddMinutes(i), i * 10)).ToList();
            Assert.Equal(6, history.SaveData(me, records));
            history.WaitForQueues();

            var variables = new List<KeyValuePair[]> { Keys("t1") };
            var data = history.GetData(me, variables, t0, t0.AddHours(1), 0, 10, out int nextVar, 0, 1000, out int nextVal, out string rc);
            Assert.Equal(ReturnCodes.OK, rc);
            var values = data.Single().Values;
            Assert.Equal(new double?[] { 0, 10, 20, 30, 40, 50 }, values.Select(v => v.DoubleValue).ToArray());

            var request = new AggregationRequest { From = t0, To = t0.AddMinutes(6), IsoPattern = new[] { "PT3M" }, Types = new[] { AggregationType.Min, AggregationType.Max } };
            var aggregates = history.GetTransformedData(me, request, variables, 0, 10, out _, 0, 100, out _, out rc);
            Assert.Equal(ReturnCodes.OK, rc);
            var intervals = aggregates.Single().Data;
            Assert.Equal(2, intervals.Length);
            Assert.Equal(0, intervals[0].Min.Value);
            Assert.Equal(50, intervals[1].Max.Value);

            var stats = history.GetVariableStats(me, variables, 0, 10, out _, out rc).Single();
            Assert.Equal(6, stats.ValueCount);
            Assert.Equal(t0, stats.MinTime);

            Assert.True(history.DeleteData(me, variables, t0, t0.AddMinutes(2).AddSeconds(30), out rc) >= 0);
            history.WaitForQueues();
            data = history.GetData(me, variables, t0, t0.AddHours(1), 0, 10, out nextVar, 0, 1000, out nextVal, out rc);
            Assert.Equal(new double?[] { 30, 40, 50 }, data.Single().Values.Select(v => v.DoubleValue).ToArray());

            Assert.Equal(0, history.SaveData(new Credentials("writer", "wrong"), records));
        }

        [Fact]
        public void File_storage_keeps_values_users_and_variables_across_a_restart()
        {
            var server = StartPastLicence();
            typeof(ServerImplementation).GetMethod("AddUser", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { new AddUserInputMessage { User = new UserInfo(null, "writer", "secret") } });
            var me = new Credentials("writer", "secret");
            var t0 = new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Utc);
            var history = new HistoryAccess(server);
            Assert.Equal(3, history.SaveData(me, new List<ValueRecord> { Record("a", t0, 1), Record("b", t0, 2), Record("a", t0.AddMinutes(1), 3) }));
            history.WaitForQueues();
            server.Stop();
            m_Server = null;
            Assert.True(File.Exists(Path.Combine(m_Dir, "LogsPath", "plog_0")));
            Assert.True(File.Exists(Path.Combine(m_Dir, "InfrastructureDataPath", "variables.bak")));

            history = new HistoryAccess(StartPastLicence());
            Assert.True(history.CheckCredentials(me));
            var all = history.GetVariables(me, new List<KeyValuePair[]> { new KeyValuePair[0] }, 0, 10, out _, out string rc);
            Assert.Equal(new[] { "a", "b" }, all.Select(v => v.Keys.First(k => k.Key == "Name").Value).OrderBy(n => n).ToArray());
            var data = history.GetData(me, new List<KeyValuePair[]> { Keys("a") }, t0, t0.AddHours(1), 0, 10, out _, 0, 100, out _, out rc);
            Assert.Equal(ReturnCodes.OK, rc);
            Assert.Equal(new double?[] { 1, 3 }, data.Single().Values.Select(v => v.DoubleValue).ToArray());
        }

        [Fact]
        public void A_users_password_is_kept_salted_and_an_old_SHA1_one_still_checks()
        {
            // Two users given one password keep different values, and neither is its plain SHA-1.
            var a = new DbUser("a", "secret", PasswordTransform.Standard);
            var b = new DbUser("b", "secret", PasswordTransform.Standard);
            byte[] sha1;
            using (var sha = System.Security.Cryptography.SHA1.Create())
                sha1 = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes("secret"));
            Assert.NotEqual(a.Password, b.Password);
            Assert.NotEqual(sha1, a.Password);
            Assert.True(a.CheckPassword("secret"));
            Assert.False(a.CheckPassword("wrong"));

            // A user the store already holds in the SHA-1 form still signs in.
            var old = new DbUser { Name = "old", PasswordTransform = PasswordTransform.SHA1, Password = sha1 };
            Assert.True(old.CheckPassword("secret"));
            Assert.False(old.CheckPassword("wrong"));
        }

        [Fact]
        public void Modification_log_keeps_a_record_added_after_a_reload()
        {
            // Each tracker loads the log before it adds its record, so the last load must find both.
            var t0 = new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Utc);
            for (int i = 1; i <= 2; i++)
                new PermanentFileModificationTracker(m_Dir, "pf_mods", 4096, 4096).AddModification(ModificationRecord.CreateDeletionRecord(t0, new[] { "a" }, t0, t0.AddMinutes(i)));
            Assert.Equal(2, new PermanentFileModificationTracker(m_Dir, "pf_mods", 4096, 4096).Count);
        }

        [Fact]
        public void Variable_list_filter_binds_OR_tighter_than_AND()
        {
            var server = StartPastLicence();
            typeof(ServerImplementation).GetMethod("AddUser", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { new AddUserInputMessage { User = new UserInfo(null, "writer", "secret") } });
            var history = new HistoryAccess(server);
            var t0 = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);
            Assert.Equal(3, history.SaveData(new Credentials("writer", "secret"), new List<ValueRecord> { Record("pump1", t0, 1), Record("pump2", t0, 2), Record("fan2", t0, 3) }));
            history.WaitForQueues();
            // "pump AND 1 OR 2" means pump AND (1 OR 2), so fan2 is left out.
            var outMsg = new GetAllVariablesOutputMessage();
            typeof(ServerImplementation).GetMethod("FillAllVariables", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { new GetAllVariablesInputMessage { FilterText = "pump AND 1 OR 2" }, outMsg });
            Assert.Equal(new[] { "pump1", "pump2" }, outMsg.Variables.Select(v => v.Keys.First(k => k.Key == "Name").Value).OrderBy(n => n).ToArray());

            // A leading [user], or the user id, keeps the list to that user's variables.
            typeof(ServerImplementation).GetMethod("AddUser", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { new AddUserInputMessage { User = new UserInfo(null, "other", "secret") } });
            Assert.Equal(1, history.SaveData(new Credentials("other", "secret"), new List<ValueRecord> { Record("pump3", t0, 4) }));
            history.WaitForQueues();
            var users = new GetAllUsersOutputMessage();
            typeof(ServerImplementation).GetMethod("FillAllUsers", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { users });
            foreach (var (input, expected) in new[] { (new GetAllVariablesInputMessage { FilterText = "[other] AND pump" }, new[] { "pump3" }),
                                                      (new GetAllVariablesInputMessage { FilterText = "pump1", UserId = users.Users.Single(u => u.Name == "other").Id }, new string[0]) })
            {
                outMsg = new GetAllVariablesOutputMessage();
                typeof(ServerImplementation).GetMethod("FillAllVariables", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { input, outMsg });
                Assert.Equal(expected, outMsg.Variables.Select(v => v.Keys.First(k => k.Key == "Name").Value).OrderBy(n => n).ToArray());
            }
        }

        [Fact]
        public void Double_prolonged_aggregation_joins_a_long_gap_with_a_line()
        {
            var server = StartPastLicence();
            typeof(ServerImplementation).GetMethod("AddUser", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { new AddUserInputMessage { User = new UserInfo(null, "writer", "secret") } });
            var history = new HistoryAccess(server);
            var me = new Credentials("writer", "secret");
            var t0 = new DateTime(2024, 4, 1, 0, 0, 0, DateTimeKind.Utc);
            Assert.Equal(2, history.SaveData(me, new List<ValueRecord> { Record("gap", t0, 10), Record("gap", t0.AddMinutes(10), 20) }));
            history.WaitForQueues();
            // Samples 10 minutes apart, far past their 60 s interval: the gap is one line from 10 to 20.
            var request = new AggregationRequest { From = t0, To = t0.AddMinutes(10), IsoPattern = new[] { "PT10M" }, Interpolation = InterpolationType.DoubleProlonged,
                MaxNeighborDistance = TimeSpan.FromHours(1), Types = new[] { AggregationType.Min, AggregationType.WeightedAvg } };
            var interval = history.GetTransformedData(me, request, new List<KeyValuePair[]> { Keys("gap") }, 0, 10, out _, 0, 100, out _, out string rc).Single().Data.Single();
            Assert.Equal(ReturnCodes.OK, rc);
            Assert.Equal(10, interval.Min.Value);
            Assert.Equal(15, interval.WeightedAvg.Value, 6);
        }

        [Fact]
        public void History_access_answers_over_basic_http_on_loopback()
        {
            var server = StartPastLicence();
            typeof(ServerImplementation).GetMethod("AddUser", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { new AddUserInputMessage { User = new UserInfo(null, "writer", "secret") } });
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string address = "http://127.0.0.1:" + port + "/HistoryDbAccess";
            var host = new System.ServiceModel.ServiceHost(new HistoryAccess(server));
            host.AddServiceEndpoint(typeof(IHistoryAccess), new System.ServiceModel.BasicHttpBinding(), address);
            host.Open();
            try
            {
                var factory = new System.ServiceModel.ChannelFactory<IHistoryAccess>(new System.ServiceModel.BasicHttpBinding(), address);
                var client = factory.CreateChannel();
                var me = new Credentials("writer", "secret");
                Assert.True(client.ServerAlive());
                Assert.True(client.CheckCredentials(me));
                var t0 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                Assert.Equal(2, client.SaveData(me, new List<ValueRecord> { Record("t2", t0, 1.5), Record("t2", t0.AddMinutes(1), 2.5) }));
                new HistoryAccess(server).WaitForQueues();
                var data = client.GetData(me, new List<KeyValuePair[]> { Keys("t2") }, t0, t0.AddHours(1), 0, 10, out _, 0, 100, out _, out string rc);
                Assert.Equal(ReturnCodes.OK, rc);
                Assert.Equal(new double?[] { 1.5, 2.5 }, data.Single().Values.Select(v => v.DoubleValue).ToArray());
                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }
    }
}
