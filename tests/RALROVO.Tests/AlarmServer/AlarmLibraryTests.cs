using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using RALROVO.AlarmServer2.ServerAccess;
using RALROVO.AlarmServer2.Shared.Api;
using RALROVO.AlarmServer2.Shared.Data;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationLibrary.Alarm;
using RALROVO.NotificationLibrary.Alarm.Condition;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Base.Action;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Base.Condition;
using RALROVO.NotificationLibrary.Shared;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Prototype;
using RALROVO.NotificationLibrary.Shared.Store;
using Xunit;

namespace RALROVO.Tests.AlarmServer
{
    public class AlarmLibraryTests
    {
        // The store manager requires at least one store from its Stores folder, and no store came:
        // this one keeps nothing (the test dll is copied to Stores/ so the manager finds it there).
        public class NoStore : IStore
        {
            public string GetKey() => "test";
            public bool IsInitialized() => true;
            public void Initialize(string serverId, string connectionString, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, CancellationToken applicationStoppingToken, bool writeStatesHistory) { }
            public Task<bool> Ping() => Task.FromResult(true);
            public void SetStatServer(RALROVO.StatServer.Shared.StatServerClient c, string id, RALROVO.StatServer.Shared.ContextData[] d, string s) { }
            public Task GraphRestarted(Guid groupId, string groupVersion, Guid graphId, string graphVersion) => Task.CompletedTask;
            public Task SetState(StoreGraphState storeGraphState) => Task.CompletedTask;
            public Task<StoreGraphState> LoadState(Guid groupId, Guid graphId) => Task.FromResult<StoreGraphState>(null);
            public Task SetActionControllerData(StoreActionControllerData d) => Task.CompletedTask;
            public Task DeleteActionControllerData(StoreActionControllerData d) => Task.CompletedTask;
            public Task LoadActionControllerData(StoreActionControllerData d) => Task.CompletedTask;
            public Task SetAckMessageCode(RALROVO.NotificationLibrary.Shared.Action.Acknowledge.AckMessageCode c) => Task.CompletedTask;
            public Task DeleteAckMessageCode(RALROVO.NotificationLibrary.Shared.Action.Acknowledge.AckMessageCode c) => Task.CompletedTask;
            public Task<List<RALROVO.NotificationLibrary.Shared.Action.Acknowledge.AckMessageCode>> GetAckMessageCodes() => Task.FromResult(new List<RALROVO.NotificationLibrary.Shared.Action.Acknowledge.AckMessageCode>());
            public Task UpdateAckMessageCodeValidTo(RALROVO.NotificationLibrary.Shared.Action.Acknowledge.AckMessageCode c) => Task.CompletedTask;
            public void Dispose() { }
        }

        class Audit : IAudit
        {
            public void WriteAudit(AuditRecord auditRecord) { }
            public Task WriteAuditAsync(AuditRecord auditRecord) => Task.CompletedTask;
            public void Dispose() { }
        }

        // The alarm library (249 over 342) with an alarm group as the SCADA notification module 387
        // builds it (a point, a graph whose transition "point went to alarm" leads to an SMS action):
        // when the point goes to alarm, 015's SMS controller sends the SMS through the notification
        // gate client (354) to a gate peer on loopback.
        [Fact]
        public async Task AlarmPointGoingToAlarm_SendsTheSmsThroughTheNotificationGate()
        {
            int port = AlarmServerServiceTests.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var smsBatch = new TaskCompletionSource<string>();
            var serving = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    if (ctx.Request.Url.AbsolutePath.EndsWith("api/sms/sendBatch")) smsBatch.TrySetResult(body);
                    byte[] reply = Encoding.UTF8.GetBytes("{\"Result\":{\"Code\":0},\"Data\":{}}");
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
            });

            var library = await StartLibrary(port);
            try
            {
                var point = new AlarmPoint(Guid.NewGuid(), "Boiler1", AlarmState.Ok) { ProjectId = Guid.NewGuid() };
                var group = BoilerGroup(point);
                var added = await library.AddOrReplaceGroup(group, true, DateTime.UtcNow.AddMinutes(-1));
                Assert.True(added.ResultCodeType == ResultCodeType.Ok, added.ToString());
                var ids = new[] { point.GetId() };
                Assert.Equal(ResultCodeType.Ok, library.ChangeAlarmPointsPropertyInLock(group.Id, ids, ap => ap.ChangeAlarmStateProperties(AlarmState.Ok)).ResultCodeType);
                await library.ProcessAllGraphs();
                Assert.False(smsBatch.Task.IsCompleted);
                Assert.Equal(ResultCodeType.Ok, library.ChangeAlarmPointsPropertyInLock(group.Id, ids, ap => ap.ChangeAlarmStateProperties(AlarmState.Active)).ResultCodeType);
                await library.ProcessAllGraphs();

                Assert.True(await Task.WhenAny(smsBatch.Task, Task.Delay(20000)) == smsBatch.Task, "no SMS reached the gate");
                Assert.Contains("+420777000111", smsBatch.Task.Result);
                Assert.Contains("Boiler1 in alarm", smsBatch.Task.Result);
            }
            finally
            {
                await library.Stop();
                listener.Stop();
            }
        }
            // The library as its host would start it; its gate client points at the given loopback port.
        static async Task<AlarmLibrary> StartLibrary(int gatePort)
        {
            string stores = Path.Combine(Path.GetDirectoryName(typeof(AlarmLibrary).Assembly.Location), "Stores");
            Directory.CreateDirectory(stores);
            File.Copy(typeof(NoStore).Assembly.Location, Path.Combine(stores, "RALROVO.Tests.dll"), true);
            var library = new AlarmLibrary();
            library.Initialize<AlarmPoint, AlarmPointPaths>(null, null, new NotificationGateClient(new Uri("http://127.0.0.1:" + gatePort + "/")),
                NullLoggerFactory.Instance, new Audit(), 100, 60000, 60000,
                (points, user) => Task.FromResult(true), paths => Task.FromResult(Enumerable.Empty<AlarmPoint>()),
                new[] { new StoreInitializer("test", "") }, false, null, null, null, 60000, false, null,
                CancellationToken.None, TimeSpan.FromHours(1), null);
            Assert.Equal(ResultCodeType.Ok, (await library.Start()).ResultCodeType);
            return library;
        }

        // One point; the graph's boot transition "point went to alarm" carries an SMS action.
        static AlarmGroup BoilerGroup(AlarmPoint point)
        {
            var points = new AlarmPoints();
            points.AlarmPointCustomLst.Add(point);
            var graph = new AlarmGraph(Guid.NewGuid(), "1") { Enabled = true, ActionLoopLimit = int.MaxValue,
                GlobalCondition = new ConditionTrue(Guid.NewGuid(), true) };
            graph.BootTransitions.Add(new Transition(Guid.NewGuid(), new AlarmPointChangeToAlarmCondition(Guid.NewGuid(), false, new AlarmStateTransitionFilter(), true),
                new GraphItem(Guid.NewGuid(), GraphItemType.Start)
                {
                    Action = new Actions(Guid.NewGuid(), new IAction[] { new ActionSms(Guid.NewGuid(),
                        new ActionSmsData { PhoneNumberTemplate = "+420777000111", MessageTemplate = "Boiler1 in alarm", Validity = TimeSpan.FromHours(1) }) })
                }));
            return new AlarmGroup(Guid.NewGuid(), "1", "Boilers", AlarmGroupType.Simple)
            {
                LastUpdate = DateTime.UtcNow, ContextData = { points }, NotificationGraphs = { graph }, ClientId = "Test", Enabled = true
            };
        }

        // A point without its project makes the group invalid: it is refused and does not run.
        [Fact]
        public async Task GroupWithAPointWithoutProject_IsRefused()
        {
            var library = await StartLibrary(AlarmServerServiceTests.FreePort());
            try
            {
                var group = BoilerGroup(new AlarmPoint(Guid.NewGuid(), "Boiler1", AlarmState.Ok));
                var added = await library.AddOrReplaceGroup(group, true, DateTime.UtcNow);
                Assert.Equal(ResultCodeType.Validation, added.ResultCodeType);
                Assert.Contains("empty projectId", added.ResultMessage);
                Assert.False(group.IsRunnable);
            }
            finally
            {
                await library.Stop();
            }
        }

        // A disabled group is held without running state; sending it again replaces it, and it can be removed.
        [Fact]
        public async Task DisabledGroup_IsReplacedAndRemoved()
        {
            var library = await StartLibrary(AlarmServerServiceTests.FreePort());
            try
            {
                var group = BoilerGroup(new AlarmPoint(Guid.NewGuid(), "Boiler1", AlarmState.Ok) { ProjectId = Guid.NewGuid() });
                group.Enabled = false;
                Assert.Equal(ResultCodeType.Ok, (await library.AddOrReplaceGroup(group, true, DateTime.UtcNow)).ResultCodeType);
                var replaced = await library.AddOrReplaceGroup(group, true, DateTime.UtcNow);
                Assert.True(replaced.ResultCodeType == ResultCodeType.Ok, replaced.ToString());
                Assert.Equal(ResultCodeType.Ok, library.RemoveGroup(group.Id).ResultCodeType);
            }
            finally
            {
                await library.Stop();
            }
        }

        // A valid repeating graph gets its repetition loop; the same group sent again is validated with that loop
        // in it and still runs.
        [Fact]
        public async Task RepeatingGroupSentAgain_StaysRunnable()
        {
            var library = await StartLibrary(AlarmServerServiceTests.FreePort());
            try
            {
                var group = BoilerGroup(new AlarmPoint(Guid.NewGuid(), "Boiler1", AlarmState.Ok) { ProjectId = Guid.NewGuid() });
                var graph = group.NotificationGraphs[0];
                graph.GraphRepetitionEnabled = true;
                graph.GraphRepetitionLimit = 2;
                graph.GraphRepetitionCondition = new ConditionTrue(Guid.NewGuid(), false);
                Assert.Equal(ResultCodeType.Ok, (await library.AddOrReplaceGroup(group, true, DateTime.UtcNow)).ResultCodeType);
                var again = await library.AddOrReplaceGroup(group, true, DateTime.UtcNow);
                Assert.True(again.ResultCodeType == ResultCodeType.Ok, again.ToString());
                Assert.True(graph.IsRunnable);
            }
            finally
            {
                await library.Stop();
            }
        }

        // The library changes a group's points with copies of the given ones: an edit replaces the point of the
        // same id, a removal takes it out.
        [Fact]
        public void ChangingAGroupsPoints_ReplacesAndRemovesThemById()
        {
            var pump = new AlarmPoint(Guid.NewGuid(), "Pump", AlarmState.Ok) { ProjectId = Guid.NewGuid() };
            var fan = new AlarmPoint(Guid.NewGuid(), "Fan", AlarmState.Ok) { ProjectId = pump.ProjectId };
            var points = new AlarmPoints();
            points.AlarmPointCustomLst.AddRange(new[] { pump, fan });
            Func<string, AlarmPoint> renamed = name => { var p = pump.CopyTyped(); p.PointName = name; return p; };

            Assert.Equal(ResultCodeType.Ok, points.ChangeContextDataCustomInLock(new[] { renamed("Pump2") }, ChangeContextDataType.AddOrReaplaceData).ResultCodeType);
            Assert.Equal(new[] { "Fan", "Pump2" }, points.AlarmPointCustomLst.Select(p => p.PointName).OrderBy(n => n));
            Assert.Equal(ResultCodeType.Ok, points.ChangeContextDataCustomInLock(new[] { renamed("Pump3") }, ChangeContextDataType.ReplaceData).ResultCodeType);
            Assert.Equal(new[] { "Fan", "Pump3" }, points.AlarmPointCustomLst.Select(p => p.PointName).OrderBy(n => n));
            Assert.Equal(ResultCodeType.Ok, points.ChangeContextDataCustomInLock(new[] { fan.CopyTyped() }, ChangeContextDataType.RemoveData).ResultCodeType);
            Assert.Equal(new[] { "Pump3" }, points.AlarmPointCustomLst.Select(p => p.PointName));
        }

        // A filter on the state left only (any state now) is copied as such: its copy still passes Active -> Ok.
        [Fact]
        public void CopyOfAFilterWithoutCurrentStateMask_PassesAnyCurrentState()
        {
            var leftAlarm = new AlarmStateTransitionFilter(new AlarmStateFilterMask(), null);
            Assert.True(leftAlarm.Copy().Evaluate(AlarmState.Active, AlarmState.Ok));
        }

        // A point of a project's root group has the project and its own name as its full tree path.
        [Fact]
        public void PointInTheRootGroup_HasProjectAndPointAsFullTree()
        {
            var point = new AlarmPoint(Guid.NewGuid(), "Pump", AlarmState.Ok) { ProjectName = "Plant", ProjectGroupName = "ROOT" };
            Assert.Equal("Plant/Pump", point.PointFullTree);
        }

        // A message that starts with a placeholder gets it filled in like one further on.
        [Fact]
        public void PlaceholderAtTheStartOfAMessage_IsResolved()
        {
            var resolved = ActionMessageResolverBase.ResolveAllUpToIndex("{AP.TreePath@CommonPrefix}: boilers in alarm",
                new Dictionary<string, string> { { "{AP.TreePath@CommonPrefix}", "Plant/Hall1" } }, int.MaxValue);
            Assert.Equal("Plant/Hall1: boilers in alarm", resolved);
        }

        // A placeholder used twice is filled in both times, also when its value is longer than the placeholder.
        [Fact]
        public void PlaceholderUsedTwice_IsResolvedBothTimes()
        {
            var resolved = ActionMessageResolverBase.ResolveAllUpToIndex("{AP.Name} in alarm, check {AP.Name}",
                new Dictionary<string, string> { { "{AP.Name}", "Boiler 1 of the east hall" } }, int.MaxValue);
            Assert.Equal("Boiler 1 of the east hall in alarm, check Boiler 1 of the east hall", resolved);
        }

        // Saving an actions prototype through the alarm server 2 client (286) writes it to the store and
        // tells the server an actions prototype changed, the type its library reloads actions prototypes by.
        [Fact]
        public async Task SavingAnActionsPrototype_TellsTheServerAnActionsPrototypeChanged()
        {
            int port = AlarmServerServiceTests.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var notice = Task.Run(() =>
            {
                var ctx = listener.GetContext();
                string body = ctx.Request.Url.AbsolutePath + " " + new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes("{\"Result\":{\"Code\":0},\"Data\":{}}");
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
                return body;
            });
            try
            {
                using (var client = new AlarmServer2Client(new Uri("http://127.0.0.1:" + port + "/"), new PrototypeStore()))
                    await client.StoreWithApi_InsertOrUpdateActionsPrototype(new PrototypeActions { PrototypeId = Guid.NewGuid() }, true);
                Assert.True(await Task.WhenAny(notice, Task.Delay(20000)) == notice, "no notice reached the server");
                Assert.StartsWith("/api/prototype/changed ", notice.Result);
                Assert.Contains("\"Actions\"", notice.Result);
            }
            finally
            {
                listener.Stop();
            }
        }

        // A store that takes the prototype write and keeps nothing.
        class PrototypeStore : IAlarmServer2Store
        {
            public void SetStatServer(RALROVO.StatServer.Shared.StatServerClient c, string id, RALROVO.StatServer.Shared.ContextData[] d, string s) { }
            public Task<IEnumerable<AlarmGroup>> GetAlarmGroups(Guid? groupId, Guid? graphId, Guid? projectId, Guid? graphPrototypeId, DateTime? lastChangeFrom, bool? enabled, string clientId) => throw new NotSupportedException();
            public Task InsertOrUpdateGroup(AlarmGroup alarmGroup, bool processGraphs) => throw new NotSupportedException();
            public Task InsertOrUpdateGroupsGraph(Guid alarmGroupId, AlarmGraph alarmGraph) => throw new NotSupportedException();
            public Task DeleteGroup(Guid groupId) => throw new NotSupportedException();
            public Task DeleteGroupsGraph(Guid groupId, Guid graphId) => throw new NotSupportedException();
            public Task<IEnumerable<PrototypeGraph>> GetPrototypwelriRen(Guid? prototypeId, DateTime? lastChangeFrom) => throw new NotSupportedException();
            public Task<IEnumerable<PrototypeActions>> GetPrototypesActions(Guid? prototypeId, DateTime? lastChangeFrom) => throw new NotSupportedException();
            public Task InsertOrUpdatePrototypeGraph(PrototypeGraph prototype) => throw new NotSupportedException();
            public Task InsertOrUpdatePrototypeActions(PrototypeActions prototype) => Task.CompletedTask;
            public Task DeletePrototype(Guid prototypeId) => throw new NotSupportedException();
            public Task<IEnumerable<AlarmHistoryIncident>> GetIncidents(Guid? incidentId, AlarmHistoryIncidentState? incidentState, Guid? projectId, Guid? pointId, DateTime? changedFrom, bool fillData) => throw new NotSupportedException();
            public Task<AlarmHistoryIncident> GetLastIncidentForProjectAndPoint(Guid projectId, Guid pointId) => throw new NotSupportedException();
            public Task SetNewIncident(AlarmHistoryIncident incident) => throw new NotSupportedException();
            public Task UpdateIncidentState(uint incidentId, AlarmHistoryIncidentState incidentState) => throw new NotSupportedException();
            public Task SetNewIncidentData(uint incidentId, AlarmHistoryIncidentData incidentData) => throw new NotSupportedException();
            public Task<IEnumerable<MessageTemplate>> GetMessageTemplates(Guid? templateId, DateTime? changedFrom) => throw new NotSupportedException();
            public Task InsertOrUpdateMessageTemplate(MessageTemplate messageTemplate) => throw new NotSupportedException();
            public Task DeleteMessageTemplate(Guid templateId) => throw new NotSupportedException();
            public Task<bool> Ping() => Task.FromResult(true);
            public void Dispose() { }
        }
    }
}
