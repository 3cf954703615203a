/*
 * Drives the IDE's project model without its main window. An IDEAutomation is built from the
 * plug-in folders beside the built exe, a solution and project are created on it, and helpers add
 * double variables plus a schema whose Min box copies a into b. The tests save and reopen that
 * solution, compile it through its platform plug-in and run it on an in-process device, and feed a
 * history graph. They also exchange values, files and a program with a runtime host started as a
 * separate process over TCP. One test only starts the IDE exe under Mono and checks that it keeps
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.Engine;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.IDE;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.IDE.DialogsForms;
using RALROVO.AlvoTix.IDE.FUPLA;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.Gadgets;
using RALROVO.AlvoTix.IDE.MDIForms;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.AlvoTix.IDE.VariablesAccess;
using RALROVO.AlvoTix.Platforms.IDEExtension;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using Xunit;

namespace RALROVO.Tests.Ide
{
    /// <summary>
    /// The IDE (205) started, and its project model: a solution saved and reopened, a project
    /// compiled through the MiniPLC platform and run in-process, values exchanged with a running
    /// runtime (383), its configuration file downloaded and uploaded. Objects are wired as MainForm wires them, from the plug-in folders beside its exe.
    /// </summary>
    [Collection("IDE modal dialogs")]
    public class IdeProjectTests
    {
        /// <summary>
        /// Root is a fixed number of levels above the test output folder rather than found by
        /// searching for the solution file; Bin and HostDir are the built IDE and runtime host
        /// under it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        static readonly string Bin = Path.Combine(Root, "205_RALROVOAlvoTixIDE", "bin", "Debug", "net48");
        static readonly string HostDir = Path.Combine(Root, "383_RALROVOAlvoTixHostWinForms", "bin", "Debug", "net48");

        /// <summary>
        /// Each call makes a fresh, uniquely named folder under the temp path; callers delete it
        /// when they are done.
        /// </summary>
        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-project-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // MainForm.CreateAutomationImplementation
        static IDEAutomation Automation()
        {
            // Box libraries, drivers, channels and platforms are loaded from the built IDE's
            // folders, and the remaining arguments are null. Each call builds new managers, so a
            // reopened solution shares no loaded state with the one that saved it.
            return new IDEAutomation(null, new BoxPluginsManipulation(Path.Combine(Bin, "FBoxLibrary")), new BoxEditorManipulation(Path.Combine(Bin, "FBoxLibrary")),
                new DriversManager(Path.Combine(Bin, "Drivers")), new ChannelsManager(Path.Combine(Bin, "Channels")), null, null, null, null, null,
                new PlatformManipulation(Path.Combine(Bin, "Platforms"), null), new UserSettings());
        }

        // MainForm.NewSolution
        static PLCProject NewSolutionAndProject(IDEAutomation ide, string dir)
        {
            // The solution is set on the automation object first, because later code reaches it
            // back through project.FUPLA.IDEAutomation.Solution.
            ide.Solution = new PLCProjectSolution("Sln", dir, ide);
            PLCProject project = new PLCProject("Prj", "", new AlvoTixSettings(ide.HWDrivers, ide.HWChannels, ide.BoxPlugins, Guid.NewGuid(), Guid.Empty), ide);
            ide.Solution.AddProject(project);
            return project;
        }

        static VariableItem AddVariable(PLCProject project, string name, double value)
        {
            // The item is keyed in the project's variable list by its engine variable's GUID, the
            // key later lookups and removals use.
            VariableItem item = new VariableItem(new DoubleVariable(name, "", Guid.NewGuid(), value));
            project.Evaluation.Variables.InsertVariable(item.EngineVariable.GUID, item);
            return item;
        }

        [Fact]
        public void TheIdeStartsWithItsNewSolution()
        {
            // HOME points at an empty temp folder, so whatever the IDE writes under the user's
            // home lands there. Stderr is redirected to serve as the failure message.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "RALROVO.AlvoTix.IDE.exe") { WorkingDirectory = Bin, UseShellExecute = false, RedirectStandardError = true };
            psi.EnvironmentVariables["HOME"] = TempDir();
            using (Process ide = Process.Start(psi))
            {
                // The test passes when the IDE is still running after 15 seconds; an early exit
                // fails it with the stderr text. Kill comes before ReadToEnd, so reading stderr
                // never waits on a live process.
                bool exited = ide.WaitForExit(15000);
                if (!exited)
                    ide.Kill();
                Assert.False(exited, ide.StandardError.ReadToEnd());
                ide.WaitForExit(5000);
            }
            Directory.Delete(psi.EnvironmentVariables["HOME"], true);
        }

        // a Min box dropped from the library panel (AddFBDBox)
        static Gadget AddMinBox(PLCProject project, GadgetsStore store)
        {
            var boxes = project.FUPLA.IDEAutomation.BoxPlugins;
            // The box type is created under the same library GUID that IdeSchemaTests keeps as
            // Basic; its description yields both the engine node and the gadget.
            FBDDescription description = boxes.GetNodeDescription(boxes.CreateNode(new Guid("66D0C7AE-559A-4d50-8954-FB6F502DC094"), "RALROVO.AlvoTix.FBDBoxes.B50_to_B52_MinMaxAverageValueNode", Guid.Empty));
            return store.CreateNodeGadget(store.CreateEngineNode(description), true, description);
        }

        // a schema with a Min box from the library between a new variable a (on both its inputs) and a new variable b
        static SchemaNode LinkProgram(PLCProject project, out VariableItem a, out VariableItem b, out Gadget box)
        {
            a = AddVariable(project, "a", 5.0);
            b = AddVariable(project, "b", 0.0);
            SchemaNode node = project.FUPLA.AddSchemaNode();
            GadgetsStore store = node.Schema.GadgetsStore;
            // Set before any gadget is created, so the gadgets below are made with a view
            // attached.
            store.VisualDocument = new PLCVisualSchema(store, new PLCVisualAttributes()); // open in its schema window
            store.CreateVariableGadget(a.EngineVariable, project.Evaluation);
            store.CreateVariableGadget(b.EngineVariable, project.Evaluation);
            box = AddMinBox(project, store);
            // Both Min inputs take a, so b = Min(a, a) = a. With a = 5 a running program sets b to
            // 5, and after a is set to 7, b follows to 7.
            store.Connect(box, "x1", a.EngineVariable.GUID);
            store.Connect(box, "x2", a.EngineVariable.GUID);
            store.Connect(box.GetParentGuid(), "y", b.EngineVariable.GUID);
            return node;
        }

        [Fact]
        public void ASavedSolutionReopensWithItsProjectSchemaAndProgram()
        {
            string dir = TempDir();
            PLCProject project = NewSolutionAndProject(Automation(), dir);
            VariableItem a, b;
            Gadget box;
            SchemaNode node = LinkProgram(project, out a, out b, out box);
            // The second box takes only the first box's y on x1, so after reopening the box-to-box
            // link can be checked apart from the variable links.
            Gadget second = AddMinBox(project, node.Schema.GadgetsStore); // fed by the first box only
            node.Schema.GadgetsStore.Connect(box, "y", second, "x1");
            project.FUPLA.IDEAutomation.Solution.SaveToXML(false, true, null, null);

            // A fresh automation object reads the file back, so every check below comes from disk.
            // The file name is the solution's name, Sln, with the .splcsln extension.
            PLCProjectSolution reopened = PLCProjectSolution.LoadFromXML(Automation(), Path.Combine(dir, "Sln.splcsln"), null);
            Assert.Equal("Prj", reopened[0].Name);
            Assert.Equal(project.PLCSettings.ProjectGUID, reopened[0].PLCSettings.ProjectGUID);
            SchemaNode reopened_node = Assert.Single(reopened[0].FUPLA.RootNode.Nodes);
            Assert.Equal(new object[] { node.Name, node.Schema.GUID }, new object[] { reopened_node.Name, reopened_node.Schema.GUID });
            // the boxes and their links come back from the engine's project: b fed by the box, the box by a
            GadgetsStore store = reopened_node.Schema.GadgetsStore;
            Assert.True(store.GetNodeGadget(second.GetParentGuid()).GetIOPort("x1").IsPortConnected(box.GetParentGuid(), "y"));
            Assert.True(store.IsVariableConnected(b.EngineVariable.GUID));
            // and the schema window shows the box again from the drawing saved with the project
            var view = new PLCVisualSchema(store, new PLCVisualAttributes());
            store.VisualDocument = view;
            Assert.True(reopened_node.Schema.LoadFromXML(reopened_node.Schema.FindFileName()));
            Assert.False(view.SchemaChanged); // as read: nothing to save before a compile
            // Both GUID lists are sorted, so the order in which boxes come back on the layer does
            // not matter.
            Assert.Equal(new[] { box.GetParentGuid(), second.GetParentGuid() }.OrderBy(g => g), view.SchemaDocument.BoxLayer.OfType<PLCVisualBox>().Select(v => v.BoxGUID).OrderBy(g => g));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AProgramCompiledOnMiniPLCRunsInTheInProcessDevice()
        {
            IDEAutomation ide = Automation();
            PLCProject project = NewSolutionAndProject(ide, TempDir());
            VariableItem a, b;
            Gadget box;
            LinkProgram(project, out a, out b, out box);

            // MainForm.Compile: the project saved, the generic pass, then the platform's
            project.SaveToXML(false, false);
            project.Evaluation.InitializeExpressions(InitializationReason.Compilation, null);
            bool found;
            // The platform plug-in is picked by the GUID in the project's settings; the found flag
            // is left unchecked.
            IIDEPlatformExtension miniplc = ide.PlatformsPlugins.GetPlatform(project.PLCSettings.PlatformGUID, out found);
            // CompileOnPlatform is private, so it is invoked by reflection on a MainForm allocated
            // with GetUninitializedObject. No constructor runs, so no window is created and every
            // instance field keeps its default.
            MethodInfo compile = typeof(MainForm).GetMethod("CompileOnPlatform", BindingFlags.NonPublic | BindingFlags.Instance);
            compile.Invoke(System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MainForm)), new object[] { project, miniplc });
            Assert.DoesNotContain(project.Evaluation.CompilerResults.Cast<CompilerMessage>(), m => m.MessageType == CompilerMessageType.Error);

            // MainForm.LocalRun, without the device's server socket
            project.DebugDevice = new AlvoTixDevice(MainForm.LicenseInformation, project.PLCSettings, false, true, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.HostType.Win32Process);
            // Run returns null or an array of start errors; the ?? turns null into an empty array,
            // so both count as a clean start.
            Assert.Empty(project.DebugDevice.AlvoTixDeviceConfiguration.Run(false, DeviceRunMode.FullRun) ?? new RunStartError[0]);
            try
            {
                // Polls up to 50 times at 100 ms, about five seconds, for the device's run to copy
                // a into b. If the value never arrives, the Assert.Equal below reports what b
                // holds.
                for (int i = 0; i < 50 && b.EngineVariable.GetDoubleValue() != 5.0; i++) Thread.Sleep(100);
                Assert.Equal(5.0, b.EngineVariable.GetDoubleValue());
                // a is written through VariablesEditor.SetValue, and b must then follow to Min(7,
                // 7) = 7.
                VariablesEditor.SetValue(project, a, 7.0, false);
                for (int i = 0; i < 50 && b.EngineVariable.GetDoubleValue() != 7.0; i++) Thread.Sleep(100);
                Assert.Equal(7.0, b.EngineVariable.GetDoubleValue());
            }
            finally
            {
                // Closing the device in finally stops its run even after a failed assertion. The
                // solution's FilePath is the temp folder made above.
                project.DebugDevice.Close(false);
                Directory.Delete(project.ParentSolution.FilePath, true);
            }
        }

        // a history window (VariablesEditor.CreateHistoryWindow) on a and b after a leaves the project (CleanupVariablesInHistoryWindow)
        [Fact]
        public void AHistoryGraphDrawsEachVariableOnItsOwnLineAfterAnEarlierOneLeaves()
        {
            IDEAutomation ide = Automation();
            PLCProject project = NewSolutionAndProject(ide, TempDir());
            VariableItem a = AddVariable(project, "a", 3.0), b = AddVariable(project, "b", 7.0);
            using (var form = new System.Windows.Forms.Form())
            {
                var graph = new HistoryMonitorGraph { Dock = System.Windows.Forms.DockStyle.Fill };
                graph.FillLines(new[] { a, b });
                form.Controls.Add(graph);
                form.Show();
                project.Evaluation.Variables.Remove(a.EngineVariable.GUID, false);
                graph.CleanupLines(project.Evaluation.Variables);
                // The first line is read after cleanup; with a gone it must be b's line, so every
                // sample on it has to read 7.
                var line = graph.Controls.OfType<RALROVO.WinControls.TimeGraph.TimeGraphControl>().Single().GraphImplementation.LinesBuffer[0];
                // Pumps the UI message loop between 50 ms sleeps, for up to 30 seconds, until the
                // line holds at least three points; without DoEvents the shown form would get no
                // messages while the thread sleeps.
                for (int i = 0; i < 600 && line.DataBuffer.Count < 3; i++) { System.Windows.Forms.Application.DoEvents(); Thread.Sleep(50); }
                graph.CleanResources();
                Assert.True(line.DataBuffer.Count >= 3); // its first value and samples
                for (int i = 0; i < line.DataBuffer.Count; i++)
                    Assert.Equal(7.0, line.DataBuffer[i].Y);
            }
            Directory.Delete(project.ParentSolution.FilePath, true);
        }

        [Fact]
        public void ValuesAreSentToAndReceivedFromARunningRuntime()
        {
            // the runtime host apart, on a free port, with its plain project (Output follows Setpoint)
            string dir = TempDir();
            // Copies the built host tree into the temp folder, keeping relative paths: the
            // substring drops HostDir and the separator after it, so HostDir/sub/x.dll becomes
            // dir/sub/x.dll.
            foreach (string f in Directory.GetFiles(HostDir, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, f.Substring(HostDir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            // Binding to port 0 lets the system choose a free port, which is read back from the
            // endpoint; the listener is then stopped so the host can bind that port.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string config = Path.Combine(dir, "alvotix.config");
            // The config from the test output folder is copied with its port entry rewritten by
            // exact text match; if that text is absent, the copy keeps its original port.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alvotix.config")).Replace("\"DATA_ACCESS_TCP_PORT\" value=\"12345\"", "\"DATA_ACCESS_TCP_PORT\" value=\"" + port + "\""));
            Process host = Process.Start(new ProcessStartInfo("mono", "WinRuntimeMainForm.exe RUN FORCESTART") { WorkingDirectory = dir, UseShellExecute = false });
            try
            {
                // the IDE's project is the one the runtime runs
                PLCProject project = NewSolutionAndProject(Automation(), dir);
                // The IDE-side project loads the same plain.splcproj that the host runs, so the
                // GUIDs below name the same variables on both sides.
                project.PLCSettings.LoadFromXML(Path.Combine(dir, "plain.splcproj"), true, true);
                // MainForm.ConnectToDevice
                project.RemoteDeviceSynchronizer = new RemoteDeviceSynchronizer(project, null, LoginAlgorithm.Normal, "127.0.0.1", port);
                // Retries while the host starts. Each failure sleeps 200 ms, and once i reaches
                // 150 the filter no longer catches, so after about 30 seconds the last exception
                // fails the test.
                for (int i = 0; ; i++)
                {
                    try { project.RemoteDeviceSynchronizer.ConnectDevice(); break; }
                    catch when (i < 150) { Thread.Sleep(200); }
                }
                Assert.True(project.RemoteDeviceSynchronizer.Login("admin", "CHANGE_ME").Success);

                IVariable setpoint = project.Evaluation.Variables[new Guid("1b0e4a8e-7c2d-4f6a-9e31-5d8c2b7a4f01")].EngineVariable;
                IVariable output = project.Evaluation.Variables[new Guid("2c1f5b9f-8d3e-4a7b-8f42-6e9d3c8b5a02")].EngineVariable;
                VariablesEditor.SetValue(project, setpoint, 42.0, false);
                // Each round sleeps 100 ms and calls SendOrReceiveValues directly, because
                // StartSynchronization is only called later. There are at most 200 rounds, about
                // 20 seconds.
                for (int i = 0; i < 200 && output.GetDoubleValue() != 42.0; i++)
                {
                    Thread.Sleep(100);
                    project.RemoteDeviceSynchronizer.SendOrReceiveValues(false);
                }
                Assert.Equal(42.0, output.GetDoubleValue());

                // the device's configuration downloaded into the project's folder, grown past one chunk, uploaded, downloaded again
                string local = Path.Combine(project.ProjectFolder, "alvotix.config");
                // The download writes alvotix.config into the project folder, and its text must
                // equal the host's file.
                RemoteConfigurationForm.DownloadConfiguration(null, null, project);
                Assert.Equal(File.ReadAllText(config), File.ReadAllText(local));
                // A 40000-character comment makes the file larger than one transfer chunk.
                // Deleting the local copy before the second download shows that the file really
                // comes from the host.
                File.AppendAllText(local, "<!--" + new string('x', 40000) + "-->");
                RemoteConfigurationForm.DoUploadConfiguration(null, project);
                Assert.Equal(File.ReadAllText(local), File.ReadAllText(config));
                File.Delete(local);
                RemoteConfigurationForm.DownloadConfiguration(null, null, project);
                Assert.Equal(File.ReadAllText(config), File.ReadAllText(local));
                // a file the runtime lacks: an error, no content, and the connection goes on
                FileManagerCommand missing = new FileManagerCommand(FileManagerCommandType.SendFileToClient);
                missing.FileOperation = new FileOperationInfo { FileName = "missing.txt", LocalDirectory = project.ProjectFolder + "/", RemoteDirectory = dir + "/" };
                Assert.Equal(FileManagerErrorCode.IOError, project.RemoteDeviceSynchronizer.ExecuteFileManagerCommand(null, missing).FileOperationResult.ErrorCode);
                Assert.False(File.Exists(Path.Combine(project.ProjectFolder, "missing.txt")));
                Assert.Equal(dir + "/", project.RemoteDeviceSynchronizer.DeviceEnvironment.DeviceDirectory);
                // a program of the IDE's own (b = Min(a, a)) uploaded with the configuration naming it, then the runtime stopped and run from disk
                VariableItem a, b;
                Gadget box;
                LinkProgram(project, out a, out b, out box);
                // The local config is changed to name Prj.splcproj instead of plain.splcproj, so
                // the runtime loads the uploaded program when it runs again.
                File.WriteAllText(local, File.ReadAllText(local).Replace("./plain.splcproj", "./Prj.splcproj"));
                var ok = new System.Windows.Forms.Timer { Interval = 100 }; // the user closes the message box
                // Every 100 ms the timer closes any open modal form. ToList copies the collection
                // first, because closing a form changes Application.OpenForms during the loop.
                ok.Tick += (s, e) => { foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Modal).ToList()) f.Close(); };
                ok.Start();
                RemoteConfigurationForm.UploadProject(project.FUPLA.IDEAutomation, project);
                ok.Dispose();
                Assert.True(File.Exists(Path.Combine(dir, "Prj.splcproj")));
                project.RemoteDeviceSynchronizer.StopRemoteProgram();
                project.RemoteDeviceSynchronizer.RunRemoteProgram(DeviceRunMode.FullRun);
                // its values come in through the synchronizer MainForm.ConnectToDevice starts and Remote, Start remote refresh
                project.RemoteDeviceSynchronizer.StartSynchronization();
                RemoteConfigurationForm.SetRemoteRefresh(project, true);
                // Waits up to 10 seconds for b to reach Min(5, 5) = 5 through the started
                // synchronization, with no manual SendOrReceiveValues.
                for (int i = 0; i < 100 && b.EngineVariable.GetDoubleValue() != 5.0; i++)
                    Thread.Sleep(100);
                Assert.Equal(5.0, b.EngineVariable.GetDoubleValue());
                project.RemoteDeviceSynchronizer.DisconnectDevice();
            }
            finally
            {
                host.Kill();
                host.WaitForExit(5000);
                Directory.Delete(dir, true);
            }
        }
    }
}
