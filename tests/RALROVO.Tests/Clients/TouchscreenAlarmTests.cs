/*
 * Drives touchscreen alarm handling end to end against live runtimes: a copied host process
 * running the alarm project, or the in-process TestRuntime. Each test writes its own client config
 * and loads it into the static TouchscreenConfiguration.CurrentConfiguration before it builds
 * VisualsManipulation or a ConnectionsManager, so that order matters and the state is shared
 * across tests. Values travel from the runtime over the connection into a value image, then
 * through Refresh into the alarm controller or a label. Every one of those hops is asynchronous,
 * so WaitFor polls each of them. The finally blocks stop communication and end or delete what the
 * test started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.AlvoTix.AlarmsRepository.Runtime;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.AlvoTix.Touchscreen;
using RALROVO.EvaluationEngine.FBD.Variables;
using Xunit;

namespace RALROVO.Tests.Clients
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, and TouchscreenTests,
    /// WebPanelManagerTests and WebPanelServiceTests use the same name, so none of them overlaps
    /// with these tests on the shared static configuration or on local ports.
    /// </summary>
    [Collection("AlvoTix runtime on 12345")] // one WinForms test at a time
    public class TouchscreenAlarmTests
    {
        /// <summary>
        /// The Boolean Trip input that the first test writes to trip the plant, the input of the
        /// alarm box described above the test.
        /// </summary>
        static readonly Guid Trip = new Guid("5f4c3b2a-1d9e-4a8f-c7b6-ae9d8c7b6a05");
        /// <summary>
        /// The alarm state variable: it is looked up in the controller with GetAlarmItem and read
        /// back from the runtime as a word that is masked with ALARM_ACK_BIT_MASK.
        /// </summary>
        static readonly Guid TripAlarm = new Guid("6a5d4c3b-2e1f-4b9a-8c7d-bf0e9d8c7b06");
        /// <summary>
        /// The test output folder, which holds the config, project, alarm and visual definition
        /// files these tests read.
        /// </summary>
        static readonly string TestDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Polls done at most 100 times, sleeping 100 ms and then running step between checks, so
        /// it gives up after about ten seconds; step lets a caller push the client along, for
        /// example with visuals.Refresh, while it waits.
        /// </summary>
        static bool WaitFor(Func<bool> done, Action step)
        {
            for (int i = 0; i < 100 && !done(); i++) { Thread.Sleep(100); step(); }
            // The condition is checked once more after the loop, because on the hundredth pass the
            // loop ends on the count without calling done, so the effect of the last step would
            // otherwise go unseen.
            return done();
        }

        // The runtime host (383) runs alarm.splcproj: a BD49 alarm box on the Trip input, its
        // alr_status the alarm variable that alarms.xml (166's definitions) names.
        [Fact]
        public void RaisedAlarmIsListedAndItsAcknowledgeReachesTheRuntime()
        {
            // The build output of the runtime host 383, five folders up from the test output; it
            // is copied rather than run in place, so that its config and project can be replaced
            // without touching the build.
            string hostDir = Path.GetFullPath(Path.Combine(TestDir, "../../../../../383_RALROVOAlvoTixHostWinForms/bin/Debug/net48"));
            // A new temp folder on every run, named with a GUID so that runs don't share files.
            string dir = Path.Combine(Path.GetTempPath(), "alvotix-alarm-" + Guid.NewGuid().ToString("N"));
            foreach (string f in Directory.GetFiles(hostDir, "*", SearchOption.AllDirectories))
            {
                // Keeps each path relative to hostDir, with the +1 skipping the separator, so that
                // subfolders are rebuilt under dir.
                string to = Path.Combine(dir, f.Substring(hostDir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            // Binding port 0 makes the OS pick a free loopback port; the port is read back and the
            // listener stopped, so the host can listen there instead of on the 12345 the other
            // tests use.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Copies the test's alvotix.config into the host folder with only DATA_ACCESS_TCP_PORT
            // changed; Replace must match that exact attribute text, otherwise the host keeps
            // 12345.
            File.WriteAllText(Path.Combine(dir, "alvotix.config"), File.ReadAllText(Path.Combine(TestDir, "alvotix.config"))
                .Replace("\"DATA_ACCESS_TCP_PORT\" value=\"12345\"", "\"DATA_ACCESS_TCP_PORT\" value=\"" + port + "\""));
            // Overwrites plain.splcproj in the copy with the alarm project, so the host runs the
            // alarm box.
            File.Copy(Path.Combine(TestDir, "alarm.splcproj"), Path.Combine(dir, "plain.splcproj"), true);
            // Runs the host under mono with RUN FORCESTART from the copied folder; the Process
            // handle is kept so that finally can kill it.
            Process host = Process.Start(new ProcessStartInfo("mono", "WinRuntimeMainForm.exe RUN FORCESTART") { WorkingDirectory = dir, UseShellExecute = false });

            string config = Path.Combine(dir, "touch.config");
            // Client config for the chosen port, with the alarm definitions taken from alarms.xml,
            // no history buffer file, and sounds off.
            File.WriteAllText(config, "<touchscreenConfig xmlns='http://dev.jalmedor.net/xml/config/client/tcp'><connection cid='AlvoTix'><host>127.0.0.1</host><port>" + port + "</port>" +
                "<credentials><user>admin</user><password>CHANGE_ME</password></credentials></connection>" +
                "<touchscreenCommonProperties xmlns='http://dev.jalmedor.net/xml/config/client/touchscreen'><alarmDefinitionFile>" + Path.Combine(TestDir, "alarms.xml") +
                "</alarmDefinitionFile><alarmHistoryBufferFile></alarmHistoryBufferFile><playAlarmSounds>false</playAlarmSounds></touchscreenCommonProperties></touchscreenConfig>");
            // Loaded into the process-wide CurrentConfiguration before VisualsManipulation is
            // created, the order all three tests keep.
            TouchscreenConfiguration.CurrentConfiguration.Load(config);
            VisualsManipulation visuals = new VisualsManipulation();
            try
            {
                visuals.LoadVisuals(Path.Combine(TestDir, "alarm_visuals.xml"));
                AlarmsController alarms = visuals.Alarms;
                // alarm_visuals.xml must yield exactly one alarm to check; Assert.Single fails on
                // zero or on several.
                Assert.Single(alarms.AlarmsToCheck);
                // A second, direct session beside the touchscreen's own: it writes Trip and reads
                // the runtime's alarm word whatever the touchscreen shows.
                DeviceAccess access = RALROVO.Tests.Runtime.RuntimeTests.Login(out SocketClient client, port); // once the host listens
                Assert.True(visuals.StartCommunication());
                AlarmItem item = alarms.GetAlarmItem(TripAlarm);
                // Waits for a first image of the alarm variable; no step is passed, because the
                // connection fills images by itself.
                Assert.True(WaitFor(() => visuals.GetValueImage(item.VariableId) != null, () => { }));
                visuals.Refresh(); // the first value read (0) sets the alarm's start state
                // Reads the alarm word directly from the runtime as a long, so its bits can be
                // masked and it can be printed in assertion messages.
                Func<long> runtimeAlarm = () => Convert.ToInt64(access.AlvoTixDataStorage.GetVariablesByGUIDs(new[] { TripAlarm })[0].Value);

                // The plant trips: the runtime's box sets the alarm active, the touchscreen's refresh raises it.
                VariableImageList list = new VariableImageList();
                list.AddVariable(new VariableImage(Trip, true, VariableType.Bool, ValueAttributes.NowAndGood));
                // The runtime's alarm box sees Trip go true and sets its alarm variable active.
                access.AlvoTixDataStorage.SetVariables(list, new RemoteVersion(0, 7, 0, 0));
                // Refresh is the step, because the controller sees new values only when the
                // touchscreen refreshes; the same call with the second flag set is used below once
                // the alarm is acknowledged, and the message shows the runtime's alarm word if the
                // alarm never rises.
                Assert.True(WaitFor(() => alarms.GetAlarmsCount(true, false, false, false, false, true) == 1, visuals.Refresh), "runtime: " + runtimeAlarm());

                // Binds the private SetAlarmAckResValue of this VisualsManipulation to the
                // SetValueDelegate the form takes, so that an acknowledge from the form writes
                // through the touchscreen's own connection.
                var set = (SetValueDelegate)Delegate.CreateDelegate(typeof(SetValueDelegate), visuals,
                    typeof(VisualsManipulation).GetMethod("SetAlarmAckResValue", BindingFlags.NonPublic | BindingFlags.Instance));
                using (AlarmOverviewForm form = new AlarmOverviewForm(alarms, visuals.AlarmsManip, set, true))
                {
                    form.Show();
                    BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                    // The private list views are fetched by field name, so renaming
                    // lvCurrentAlarms or lvAlarmHistory in the form makes these lines fail.
                    ListView current = (ListView)typeof(AlarmOverviewForm).GetField("lvCurrentAlarms", flags).GetValue(form);
                    // Exactly one current alarm row, whose text is the alarm's name.
                    ListViewItem row = Assert.Single(current.Items.Cast<ListViewItem>());
                    Assert.Equal("Pump trip", row.Text);
                    Assert.Equal("AM", row.SubItems[1].Text); // active, in memory
                    ListView history = (ListView)typeof(AlarmOverviewForm).GetField("lvAlarmHistory", flags).GetValue(form);
                    // The history holds one ALR entry, for the raising.
                    Assert.Equal("ALR", Assert.Single(history.Items.Cast<ListViewItem>()).SubItems[1].Text);
                    // The row is selected before the acknowledge handler runs, so the handler has
                    // an alarm to act on.
                    row.Selected = true;

                    // Acknowledge writes the request bit to the runtime, whose box then sets its acknowledged bit.
                    typeof(AlarmOverviewForm).GetMethod("btAcknowledge_Click", flags).Invoke(form, new object[] { null, EventArgs.Empty });
                    // Checks the runtime itself by masking its alarm word; no step is passed,
                    // since the box sets the bit on its own cycle.
                    Assert.True(WaitFor(() => (runtimeAlarm() & AlarmStateVariable.ALARM_ACK_BIT_MASK) != 0, () => { }), "runtime: " + runtimeAlarm());
                    // The touchscreen must then see the acknowledged state too, which again needs
                    // Refresh calls.
                    Assert.True(WaitFor(() => alarms.GetAlarmsCount(true, true, false, false, false, true) == 1, visuals.Refresh));
                    // Calls the form's timer handler directly, so the list views are rebuilt now
                    // instead of on the next tick.
                    typeof(AlarmOverviewForm).GetMethod("tmRefresh_Tick", flags).Invoke(form, new object[] { null, EventArgs.Empty });
                    // AKM now replaces AM on the same row.
                    Assert.Equal("AKM", current.Items[0].SubItems[1].Text);
                    // Sorted before comparing, so the order in which the form adds ACK and ALR
                    // doesn't matter.
                    Assert.Equal(new[] { "ACK", "ALR" }, history.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).OrderBy(t => t));
                }
                client.Close();
            }
            finally
            {
                // Stops the touchscreen's connection before the host is killed.
                visuals.StopCommunication();
                // Replaces the alarm definition path that Load put on the shared
                // CurrentConfiguration, so it doesn't carry over into later tests.
                TouchscreenConfiguration.CurrentConfiguration.AlarmDefinitionFile = "";
                // Kills the host only if it is still running, then waits at most 5 s for it to
                // end.
                if (!host.HasExited) host.Kill();
                host.WaitForExit(5000);
            }
        }

        // An alarm indicator on a panel as 211 builds it: a value no state describes shows "---",
        // and the state's text comes back with the value it describes.
        [Fact]
        public void AlarmIndicatorShowsItsStateAgainAfterAnUndescribedValue()
        {
            // A new GUID on every run; the layout binds it as Trip, and the test feeds its values
            // through runtime.Values.
            Guid trip = Guid.NewGuid();
            using (var runtime = new RALROVO.Tests.DataAccess.TestRuntime())
            {
                string config = Path.GetTempFileName(), layout = Path.GetTempFileName();
                // A connection only, with no alarm definition file: the indicator works purely
                // from its own state descriptions.
                File.WriteAllText(config, "<touchscreenConfig xmlns='http://dev.jalmedor.net/xml/config/client/tcp'><connection cid='AlvoTix'><host>127.0.0.1</host><port>" +
                    runtime.Port + "</port><credentials><user>admin</user><password>rw</password></credentials></connection></touchscreenConfig>");
                // One panel with one AlarmIndicator bound to Trip; its only state, Tripped, is
                // described by bit 0 being 1.
                File.WriteAllText(layout, "<config xmlns:esgid='http://dev.jalmedor.net/xml/esgid'><alvoTixVariables><connection esgid:cId='AlvoTix'><variables><v esgid:sId='Trip' esgid:guid='" + trip +
                    "'/></variables></connection></alvoTixVariables><TouchScreenObjects><Panel Name='Pump' Guid='" + Guid.NewGuid() + "'><Objects><AlarmIndicator>" +
                    "<Location><X>0</X><Y>0</Y><W>200</W><H>40</H></Location><Value Name='Trip' esgid:cId='AlvoTix'/><StatesDescription>" +
                    "<State><Text Value='Tripped'/><bitConfig><b pos='0'>1</b></bitConfig></State></StatesDescription></AlarmIndicator></Objects></Panel></TouchScreenObjects></config>");
                TouchscreenConfiguration.CurrentConfiguration.Load(config);
                VisualsManipulation visuals = new VisualsManipulation();
                try
                {
                    visuals.LoadVisuals(layout);
                    Panel panel = new Panel();
                    // Builds the controls of the first panel, found by its GUID; the callback is
                    // left empty.
                    visuals.PopulatePanel(panel, ((VisualsManipulation.TouchPanel)visuals.Panels[0]).PanelGuid, (b, g) => { });
                    // The indicator is the panel's first control, and its text is shown in the
                    // single MyLabel inside it.
                    MyLabel label = panel.Controls[0].Controls.OfType<MyLabel>().Single();
                    Assert.True(visuals.StartCommunication());
                    // Sets a value, waits until the touchscreen's image holds exactly that value,
                    // then refreshes and returns the label's text, so each call shows the value it
                    // set and not a stale one.
                    Func<long, string> shown = value =>
                    {
                        // The lock guards the replacement against other threads that use the same
                        // dictionary.
                        lock (runtime.Values) runtime.Values[trip] = new VariableImage(trip, value, VariableType.Integer, ValueAttributes.NowAndGood);
                        Assert.True(WaitFor(() => { VariableImage image = visuals.GetValueImage("svc://AlvoTix/" + trip); return image != null && Convert.ToInt64(image.Value) == value; }, () => { }));
                        visuals.Refresh();
                        return label.Text;
                    };
                    // 1 has bit 0 set, so the text is Tripped.
                    Assert.Equal("Tripped", shown(1));
                    // 2 has bit 0 clear and matches no state, so the text is ---.
                    Assert.Equal("---", shown(2));
                    // 1 again must bring Tripped back, which is the case under test.
                    Assert.Equal("Tripped", shown(1));
                }
                finally
                {
                    visuals.StopCommunication();
                    File.Delete(config);
                    File.Delete(layout);
                }
            }
        }

        // 166's SMS job as 211 wires it: the alarm controller on the touchscreen's connections loads
        // its reactions file (user texts, GSM rights) and a text the modem reads goes to SMSOperator.
        [Fact]
        public void SmsKeywordsAreAnsweredAndSetStatesAndAnAlarmIsAcknowledgedByItsRecipient()
        {
            // mode starts at 5 in the runtime, while pump has no value until the acknowledgement
            // writes one.
            Guid mode = Guid.NewGuid(), pump = Guid.NewGuid();
            using (var runtime = new RALROVO.Tests.DataAccess.TestRuntime())
            {
                runtime.Values[mode] = new VariableImage(mode, 5L, VariableType.Integer, ValueAttributes.NowAndGood);
                string config = Path.GetTempFileName(), reactions = Path.GetTempFileName();
                File.WriteAllText(config, "<touchscreenConfig xmlns='http://dev.jalmedor.net/xml/config/client/tcp'><connection cid='AlvoTix'><host>127.0.0.1</host><port>" +
                    runtime.Port + "</port><credentials><user>admin</user><password>rw</password></credentials></connection></touchscreenConfig>");
                // The reactions are built in code and saved, so the controller loads exactly these
                // settings.
                var rc = new ReactionConfiguration();
                rc.CommonGsmModemSettings.ComPort = 0; // "don't use GSM": no modem here, its texts are handed over below
                // Only +111 is given read and write rights; +333 is not listed, yet its
                // acknowledgement must still be applied because it is the alarm's recipient.
                rc.CommonGsmModemSettings.Rights.Add(new GSMRight("+111", GSMAccessRight.Read | GSMAccessRight.Write));
                var hello = new UserText { Keyword = "HELLO" };
                hello.TextParts.Add(new UserTextPart(UserTextPart.PartType.Static, "Plant OK", "", ""));
                var modeText = new UserText { Keyword = "MODE" };
                // MODE has one variable part and the Mode definition below, so it can both report
                // and set the variable.
                modeText.TextParts.Add(new UserTextPart(UserTextPart.PartType.Variable, "#", "", ""));
                var definition = new VariableDefinition("AlvoTix", "Mode", mode, VariableDefinition.VariableRepresentation.Digital);
                // HIGH maps to 1 << 32 = 4294967296, which is beyond Int32, so a value cut to 32
                // bits anywhere on the way would fail the final check.
                definition.StateMappings.Add(new VariableDefinition.StateMask(1L << 32, "HIGH")); // past Int32
                modeText.Variables.Add(definition);
                rc.MessagingUserTexts.Add(hello);
                rc.MessagingUserTexts.Add(modeText);
                rc.SaveToXML(reactions);

                var connections = new ConnectionsManager(new ClientConfig(config));
                var alarms = new AlarmsController(connections);
                // The controller reads the saved reactions file before refresh starts on its
                // connections.
                alarms.LoadConfiguration(reactions, false);
                connections.StartRefresh();
                try
                {
                    // Waits for the connections to log in before any SMS needs them.
                    Assert.True(WaitFor(() => connections.LoggedIn, () => { }));
                    // Hands a text to SMSOperator.ProcessSms together with the controller's loaded
                    // user texts, modem settings and alarm ID table, taking the place of a modem.
                    Func<string, string, SmsInfo> sms = (number, text) => SMSOperator.ProcessSms(number, text, connections, null,
                        alarms.AlarmReactionConfiguration.MessagingUserTexts, alarms.AlarmReactionConfiguration.CommonGsmModemSettings, alarms.AlarmsID);

                    Assert.Equal("Plant OK", sms("+111", "HELLO").Text); // a keyword without variables answers its text
                    // Should write 1 << 32 to mode; this is checked at the end, after the later
                    // messages.
                    sms("+111", "MODE HIGH");
                    sms("+111", "MODE nonsense"); // no state of MODE: the variable keeps its value

                    // An alarm SMS's number, as the controller gives it, taken by another alarm an hour later:
                    // its acknowledgement comes from that alarm's recipient.
                    alarms.AlarmsID.CreateID(mode, "svc://AlvoTix/" + mode, 10, "+222");
                    // Releasing frees the ID that mode held, so the next alarm can take the same
                    // number with +333 as its recipient, and the acknowledgement must come from
                    // that recipient and not from +222.
                    alarms.AlarmsID.ReleaseID(mode);
                    // The ID under which pump's alarm is acknowledged.
                    long id = alarms.AlarmsID.CreateID(pump, "svc://AlvoTix/" + pump, 11, "+333");
                    // An A message with the ID, sent from the alarm's recipient.
                    sms("+333", "A " + id);
                    // pump is the only variable without an earlier value, so its appearance shows
                    // that the acknowledgement's write arrived.
                    Assert.True(WaitFor(() => runtime.Values.ContainsKey(pump), () => { })); // the runtime takes the writes in turn
                    // The acknowledgement wrote 1 to pump.
                    Assert.Equal(1L, Convert.ToInt64(runtime.Values[pump].Value));
                    // mode holds 1 << 32 and not 5: MODE HIGH was applied at full width, and MODE
                    // nonsense left it unchanged.
                    Assert.Equal(1L << 32, Convert.ToInt64(runtime.Values[mode].Value));
                }
                finally
                {
                    // Stops the connections' refresh before the TestRuntime is disposed at the end
                    // of the using block.
                    connections.StopRefresh();
                    File.Delete(config);
                    File.Delete(reactions);
                }
            }
        }
    }
}
