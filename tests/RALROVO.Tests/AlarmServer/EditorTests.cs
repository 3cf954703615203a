extern alias alarmserver;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using RALROVO.AlarmServer.ApplicationModel;
using RALROVO.AlarmServer.DataModel.View;
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.ApplicationModel;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Xml;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Definition;
using Xunit;

namespace RALROVO.Tests.AlarmServer
{
    // Job 4 (the editors): their remote paths as far as they run without WPF. The real alarm server (behind its
    // licence check, as AlarmServerServiceTests stands it) listens on loopback and the editors' alarm-server
    // workers talk to it, in an AppDomain of their own with the messaging editor's own config (its
    // "AlarmServerAccess" endpoint). The serializer's first use scans every loaded assembly's types, which fails under
    // Mono on an assembly with WPF types, so it runs before 398's control assembly is loaded (README: RALROVO.AppCore,
    // which this test assembly's AppCore tests load into every domain, makes it fail all the same).
    [Collection("DomainClient")]
    public class EditorTests
    {
        [Fact]
        public void EditorWorkers_DownloadUploadAndRefreshFromTheAlarmServer()
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.AlarmServer.Messaging.Editor.exe.config");
            var editors = AppDomain.CreateDomain("alarm editors", null, setup);
            try
            {
                var job = (EditorJob)editors.CreateInstanceAndUnwrap(typeof(EditorJob).Assembly.FullName, typeof(EditorJob).FullName);
                Assert.Equal("Pump | <project>reactions</project> | Active | Failed", job.Run());
            }
            finally
            {
                AppDomain.Unload(editors);
            }
        }
    }

    public class EditorJob : MarshalByRefObject
    {
        static AlarmServerClient Client(string uri, string password)
        {
            // as 408's download and 398's control create it
            return new AlarmServerClient("AlarmServerAccess", new Uri(uri), true)
            {
                Credentials = new ServerCredentials() { Name = "admin", Password = password, PasswordEncoding = PasswordEncoding.ClearText }
            };
        }

        static void RunToEnd(IWorkItem item)
        {
            item.Start();
            for (int i = 0; i < 300 && item.WorkStatus != WorkItemStatus.Completed && item.WorkStatus != WorkItemStatus.Failed; i++)
                Thread.Sleep(100);
        }

        public string Run()
        {
            // before any WPF-referencing assembly is loaded here (see above)
            RuntimeHelpers.RunClassConstructor(typeof(RalrovoXmlSerializer).TypeHandle);
            string dir = Path.Combine(Path.GetTempPath(), "alarmeditor_" + Guid.NewGuid().ToString("N"));
            string alarmId = Guid.NewGuid().ToString();
            var domain = AlarmServerServiceTests.StartDomain(out string domainUri);
            ServiceHost host = null;
            try
            {
                AlarmServerServiceTests.StoreConfiguration(dir, domainUri, alarmId);
                var server = AlarmServerServiceTests.CreateServer(dir);
                string rootUri = "http://127.0.0.1:" + AlarmServerServiceTests.FreePort();
                host = AlarmServerServiceTests.StartHttpHost(server, rootUri);
                return Editors(rootUri + "/alarmserver", alarmId);
            }
            finally
            {
                if (host != null) host.Close();
                domain.Close();
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        string Editors(string uri, string alarmId)
        {
            var client = Client(uri, "pw");
            var clid = new ClientDefinition("messaging1");

            // 408's "save as remote": the project uploaded with the server's configuration downloaded, in one group
            var upload = AlarmServerWorker.CreateUpload(client, DataId.FromPath(clid.ClientConfigPath + ".proj"), new MetadataClientPart("project"),
                "<project>reactions</project>", (data, stream) => { var b = Encoding.UTF8.GetBytes(data); stream.Write(b, 0, b.Length); }, "messaging projekt");
            var config = new AlarmServerConfigurationDownloadWorker(client);
            RunToEnd(new GroupWorkItem(g => g.SubItems.Where(i => i.WorkStatus == WorkItemStatus.Started).Select(i => i.WorkItemName).FirstOrDefault(),
                false, upload, config));
            if (upload.Error != null) throw upload.Error;
            if (config.Error != null) throw config.Error;

            // 408's "open remote": the project read back from the same path
            var project = AlarmServerWorker.CreateDownload(client, DataId.FromPath(clid.ClientConfigPath + ".proj"),
                stream => new StreamReader(stream).ReadToEnd(), "messaging projekt");
            RunToEnd(project);
            if (project.Error != null) throw project.Error;

            var point = Refresh(client, config.Data, uri, alarmId);

            // a refused login fails the download (408 then reports the configuration as not valid)
            var refused = new AlarmServerConfigurationDownloadWorker(Client(uri, "bad"));
            RunToEnd(refused);

            return point.Path + " | " + project.Data + " | " + ((point.CurrentRecord.GenericState & State.Active) == State.Active ? "Active" : point.CurrentRecord.GenericState.ToString())
                + " | " + refused.WorkStatus + (refused.Error == null ? " without error" : "");
        }

        // 398's refresh: a state set at the server reaches the downloaded configuration's point (a method of its own: the
        // JIT loads 398's control assembly only here)
        static AlarmPoint Refresh(AlarmServerClient client, ServerConfiguration configuration, string uri, string alarmId)
        {
            var view = new AlarmServerConfigurationView(configuration) { Client = client };
            view.StartUpdate();
            Client(uri, "pw").SetAlarmChanges(new[] { new AlarmRecord(alarmId, DateTime.UtcNow, DateTime.MinValue, State.Active, AlarmCommand.NoCommand,
                RecordFlags.Updated, 1, RecordKind.StateChange, "test", "admin", "test", "test", Guid.Empty, "", "", "pump tripped") });
            var point = view.Configuration.AlarmPoints[alarmId];
            for (int i = 0; i < 100 && (point.CurrentRecord.GenericState & State.Active) != State.Active; i++)
                Thread.Sleep(100);
            view.StopUpdate();
            if (view.UpdateError != null) throw view.UpdateError;
            return point;
        }
    }
}
