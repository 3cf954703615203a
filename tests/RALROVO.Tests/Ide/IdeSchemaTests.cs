using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Northwoods.Go;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.IDE.DialogsForms;
using RALROVO.AlvoTix.IDE.FUPLA;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.Gadgets;
using RALROVO.AlvoTix.IDE.HWAccess;
using RALROVO.AlvoTix.IDE.HWVisuals;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using Xunit;

namespace RALROVO.Tests.Ide
{
    /// <summary>
    /// FBD schemas in the IDE (205): boxes from the box libraries placed on a schema view and linked,
    /// the drawing saved and read back; a box's and a device's settings edited through their plug-ins.
    /// The objects are wired as the IDE's start (the plug-in folders beside its exe) and its schema
    /// window (InitializeVisualSchema, AddFBDBox) wire them.
    /// </summary>
    [Collection("IDE modal dialogs")]
    public class IdeSchemaTests
    {
        static readonly string Root = FindRoot();
        static readonly string Bin = Path.Combine(Root, "205_RALROVOAlvoTixIDE", "bin", "Debug", "net48");
        static readonly Guid Basic = new Guid("66D0C7AE-559A-4d50-8954-FB6F502DC094");
        const string MinBox = "RALROVO.AlvoTix.FBDBoxes.B50_to_B52_MinMaxAverageValueNode";

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "RALROVO.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        static PLCProject NewProject(string dir)
        {
            var boxes = new BoxPluginsManipulation(Path.Combine(Bin, "FBoxLibrary"));
            var automation = new IDEAutomation(null, boxes, new BoxEditorManipulation(Path.Combine(Bin, "FBoxLibrary")),
                null, null, null, null, null, null, null, null, new UserSettings());
            var settings = new AlvoTixSettings(new DriversManager(dir), new ChannelsManager(dir), boxes, Guid.NewGuid(), Guid.Empty);
            return new PLCProject("p", dir, settings, automation);
        }

        // the schema window's view on a schema
        static PLCVisualSchema Show(FUPLASchema schema)
        {
            var view = new PLCVisualSchema(schema.GadgetsStore, new PLCVisualAttributes()) { Size = new System.Drawing.Size(900, 500) };
            schema.GadgetsStore.VisualDocument = view;
            view.CurrentMode = "Edit";
            return view;
        }

        // a box dropped from the library panel (AddFBDBox)
        static Gadget AddBox(FUPLASchema schema, PLCProject project, string type = MinBox)
        {
            FBDDescription description = project.FUPLA.IDEAutomation.BoxPlugins.GetNodeDescription(
                project.FUPLA.IDEAutomation.BoxPlugins.CreateNode(Basic, type, Guid.Empty));
            return schema.GadgetsStore.CreateNodeGadget(schema.GadgetsStore.CreateEngineNode(description), true, description);
        }

        [Fact]
        public void BoxesPlacedAndLinkedOnASchemaComeBackWhenItIsReopened()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-schema-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PLCProject project = NewProject(dir);
            FUPLASchema schema = project.FUPLA.AddSchemaNode().Schema;
            PLCVisualSchema view = Show(schema);

            Gadget first = AddBox(schema, project), second = AddBox(schema, project);
            var box1 = (PLCVisualBox)first.VisualBox;
            var box2 = (PLCVisualBox)second.VisualBox;
            Assert.True(box2.Left > box1.Right); // placed side by side
            // the user draws a link from the first box's output y to the second's input x1
            view.SchemaDocument.CreateLink(box1.getTerminalById("y"), box2.getTerminalById("x1"));
            Assert.Same(first.Node.Outputs["y"].Variable, second.Node.Inputs["x1"].AttachedVariable);

            string file = schema.FindFileName();
            schema.SaveToXML(file);

            // reopened: a new window on the same schema of the project
            var reopened = new FUPLASchema(project.FUPLA.IDEAutomation, schema.Name, project.FUPLA.RootNode, schema.GUID, project.Evaluation);
            PLCVisualSchema view2 = Show(reopened);
            Assert.True(reopened.LoadFromXML(file));
            var boxes = view2.SchemaDocument.BoxLayer.OfType<PLCVisualBox>().ToList();
            Assert.Equal(new[] { box1.Position, box2.Position }, boxes.OrderBy(b => b.Left).Select(b => b.Position));
            IGoLink link = Assert.Single(view2.SchemaDocument.LinksLayer.OfType<IGoLink>());
            Assert.Equal("y", ((PLCVisualTerminal)link.FromPort).TerminalId);
            Assert.Equal(first.GetParentGuid(), ((PLCVisualTerminal)link.FromPort).parentBox.BoxGUID);
            Assert.Equal("x1", ((PLCVisualTerminal)link.ToPort).TerminalId);
            Directory.Delete(dir, true);
        }
    
        [Fact]
        public void LadderVariablesLinkedToABoxFeedItAndTakeItsOutputThroughABindingNode()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-ladder-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PLCProject project = NewProject(dir);
            FUPLASchema schema = project.FUPLA.AddSchemaNode().Schema;
            PLCVisualSchema view = Show(schema);
            Gadget min = AddBox(schema, project);
            var input = new DoubleVariable("in", "", Guid.NewGuid(), 3.0);
            var output = new DoubleVariable("out", "", Guid.NewGuid(), 0.0);
            foreach (var v in new[] { input, output })
                project.Evaluation.Variables.InsertVariable(v.GUID, new VariableItem(v));
            view.CreateVariable(input.GUID, Side.LEFT);
            view.CreateVariable(output.GUID, Side.RIGHT);

            var box = (PLCVisualBox)min.VisualBox;
            view.SchemaDocument.CreateLink(view.SchemaDocument.LeftVars.GetVariableField(input.GUID).VariableTerminal, box.getTerminalById("x1"));
            view.SchemaDocument.CreateLink(box.getTerminalById("y"), view.SchemaDocument.RightVars.GetVariableField(output.GUID).VariableTerminal);
            Assert.Same(input, min.Node.Inputs["x1"].AttachedVariable);
            Assert.True(((SlaveTerminal)min.Node.Inputs["x1"]).AttachedIndirectly); // a ladder link
            Assert.NotNull(schema.GadgetsStore.GetVariableBindingNode(output.GUID, min.Node.Outputs["y"].Variable.GUID, false));
            // an output does not drive another output
            Assert.Throws<Exception>(() => view.SchemaDocument.CreateLink(box.getTerminalById("y"), box.getTerminalById("bs")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ClearFieldOnAReopenedSchemaDetachesTheVariableFromTheBoxInput()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-clear-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PLCProject project = NewProject(dir);
            FUPLASchema schema = project.FUPLA.AddSchemaNode().Schema;
            PLCVisualSchema view = Show(schema);
            Gadget min = AddBox(schema, project);
            var input = new DoubleVariable("in", "", Guid.NewGuid(), 3.0);
            project.Evaluation.Variables.InsertVariable(input.GUID, new VariableItem(input));
            view.CreateVariable(input.GUID, Side.LEFT);
            view.SchemaDocument.CreateLink(view.SchemaDocument.LeftVars.GetVariableField(input.GUID).VariableTerminal, ((PLCVisualBox)min.VisualBox).getTerminalById("x1"));
            string file = schema.FindFileName();
            schema.SaveToXML(file);
            schema.GadgetsStore.FillEngine(project.Evaluation); // the project's save puts the boxes into the engine (FillEvaluation)

            // reopened: the project's load fills the schema's gadgets from the engine (SchemaNode.LoadFromXML), then its window reads the drawing
            var reopened = new FUPLASchema(project.FUPLA.IDEAutomation, schema.Name, project.FUPLA.RootNode, schema.GUID, project.Evaluation);
            reopened.GadgetsStore.EasyFillGadgets(project.Evaluation, false);
            PLCVisualSchema view2 = Show(reopened);
            Assert.True(reopened.LoadFromXML(file));
            view2.SchemaDocument.LeftVars.GetVariableField(input.GUID).VariableTerminal.OnMenuCommand(view2, "ClearField");
            Assert.Empty(view2.SchemaDocument.LinksLayer.OfType<IGoLink>());
            Assert.NotSame(input, min.Node.Inputs["x1"].AttachedVariable);
            Directory.Delete(dir, true);
        }

        // a link deleted as the Delete key deletes the view's selection
        [Fact]
        public void ALinkDeletedFromTheSchemaDetachesTheVariableFromTheBoxInput()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-delete-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PLCProject project = NewProject(dir);
            FUPLASchema schema = project.FUPLA.AddSchemaNode().Schema;
            PLCVisualSchema view = Show(schema);
            Gadget min = AddBox(schema, project);
            var input = new DoubleVariable("in", "", Guid.NewGuid(), 3.0);
            project.Evaluation.Variables.InsertVariable(input.GUID, new VariableItem(input));
            view.CreateVariable(input.GUID, Side.LEFT);
            var link = view.SchemaDocument.CreateLink(view.SchemaDocument.LeftVars.GetVariableField(input.GUID).VariableTerminal, ((PLCVisualBox)min.VisualBox).getTerminalById("x1"));
            Assert.Same(input, min.Node.Inputs["x1"].AttachedVariable);
            view.Selection.Add((GoObject)link);
            view.DeleteSelection(view.Selection);
            Assert.Empty(view.SchemaDocument.LinksLayer.OfType<IGoLink>());
            Assert.NotSame(input, min.Node.Inputs["x1"].AttachedVariable);
            Directory.Delete(dir, true);
        }

        // a drawing saved before links named their variable's list side
        [Fact]
        public void AnOldDrawingsLinkFromARightListVariableIsLoaded()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-oldlink-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PLCProject project = NewProject(dir);
            FUPLASchema schema = project.FUPLA.AddSchemaNode().Schema;
            PLCVisualSchema view = Show(schema);
            Gadget min = AddBox(schema, project);
            var output = new DoubleVariable("out", "", Guid.NewGuid(), 0.0);
            project.Evaluation.Variables.InsertVariable(output.GUID, new VariableItem(output));
            view.CreateVariable(output.GUID, Side.RIGHT);
            view.SchemaDocument.CreateLink(view.SchemaDocument.RightVars.GetVariableField(output.GUID).VariableTerminal, ((PLCVisualBox)min.VisualBox).getTerminalById("x1"));
            string file = schema.FindFileName();
            schema.SaveToXML(file);
            File.WriteAllText(file, File.ReadAllText(file).Replace(":RIGTH\"", "\"")); // the side as the drawing spells it

            var reopened = new FUPLASchema(project.FUPLA.IDEAutomation, schema.Name, project.FUPLA.RootNode, schema.GUID, project.Evaluation);
            PLCVisualSchema view2 = Show(reopened);
            Assert.True(reopened.LoadFromXML(file));
            IGoLink link = Assert.Single(view2.SchemaDocument.LinksLayer.OfType<IGoLink>());
            Assert.Equal(output.GUID, ((PLCVisualVariableTerminal)link.FromPort).VariableGuId);
            Directory.Delete(dir, true);
        }

        // the user, under Xvfb, answers the modal dialog named form_type
        static void Answer(string form_type, Action<Form> answer)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == form_type);
                if (dialog == null) return;
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
        }

        [Fact]
        public void ADoubleClickedBoxIsEditedInItsLibrarysDialogAndADeviceInItsHWEditor()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-editors-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PLCProject project = NewProject(dir);
            FUPLASchema schema = project.FUPLA.AddSchemaNode().Schema;
            PLCVisualSchema view = Show(schema);
            Gadget logic = AddBox(schema, project, "RALROVO.AlvoTix.FBDBoxes.BD100_GenericLogicalOperation");

            // 179's dialog of the generic logical operation: input combination 1 gives output bit 0
            Answer("BD100Dialog", dialog =>
            {
                dialog.Controls.Find("tbStateTable", true).Single().Text = "000000000001 | 0000000000000001";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Assert.True(((PLCVisualBox)logic.VisualBox).OnDoubleClick(new GoInputEventArgs(), view));
            var results = (int[])logic.Node.GetType().GetProperty("Results").GetValue(logic.Node);
            Assert.Equal(new[] { 0, 1, 0 }, results.Take(3));
            Assert.True(view.SchemaChanged);

            // a Min box has no dialog of its own: the IDE's terminal editor shows the columns its code reads
            Gadget min = AddBox(schema, project);
            string[] columns = null;
            Answer("GeneralNodeEditor", dialog =>
            {
                var grid = (Janus.Windows.GridEX.GridEX)dialog.Controls.Find("dgInputs", true).Single();
                dialog.Refresh(); // painted with its rows
                columns = Enumerable.Range(0, grid.RootTable.Columns.Count).Select(i => grid.RootTable.Columns[i].Key).Append(grid.RowCount.ToString()).ToArray();
                dialog.Close();
            });
            ((PLCVisualBox)min.VisualBox).OnDoubleClick(new GoInputEventArgs(), view);
            Assert.Equal(new[] { "Name", "Status", "NOTed", "DefaultValue", "16" }, columns);

            // a device of the project's hardware (203's Solutronic tool) set to address 12 in its dialog
            new DriversManager(Path.Combine(Root, "plugins", "Drivers"));
            var tool = Plugins.LoadTypesImplementingTypes(typeof(IDeviceTool), Path.Combine(Bin, "HWEditors"), "*.dll")
                .Where(p => p.ImplementingType.Name == "Solplus25_55")
                .Select(p => (IDeviceTool)Activator.CreateInstance(p.ImplementingType)).Single();
            var device = new DeviceBox(tool, project.PLCSettings.Channels, null, project.VisualHWEditor, true);
            Answer("Solplus25_55Form", dialog =>
            {
                ((NumericUpDown)dialog.Controls.Find("udDeviceAddress", true).Single()).Value = 12;
                ((Button)dialog.AcceptButton).PerformClick();
            });
            device.OnDoubleClick(); // as the HW editor's tree passes a double click on the device
            Assert.NotEmpty(device.ConnectedVariables);
            Assert.All(device.ConnectedVariables, v => Assert.Contains("<Address>12</Address>", Parameters(v)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ADateTimeValueThatDoesNotParseLeavesTheVariablesValue()
        {
            // the value dialog a double click in the Variables window opens (VariablesEditor), on a DT variable
            var when = new DateTime(2020, 5, 6, 7, 8, 9);
            using (var editor = new RALROVO.AlvoTix.IDE.NodeEditor.ValueEditor(new DateTimeVariable("t", "", when), null))
            {
                Answer("ValueEditor", dialog =>
                {
                    dialog.Controls.Find("tbStringValue", true).Single().Text = "6.5.2020 7:08";
                    ((Button)dialog.AcceptButton).PerformClick();
                });
                Assert.Equal(DialogResult.OK, editor.ShowDialog());
                Assert.Equal(when, editor.RawValue);
            }
        }

        [Fact]
        public void ASchemasPrintDocumentDrawsItsPageGridPageByPage()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-print-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PLCProject project = NewProject(dir);
            FUPLASchema schema = project.FUPLA.AddSchemaNode().Schema;
            PLCVisualSchema view = Show(schema);
            AddBox(schema, project);
            ISchemaPrintDocument print = view.PrintDocument;
            print.PrintScale = 3; // the schema spreads over several pages
            print.PrintDecors = false; // what the pages show is the schema alone
            PLCSchemaPrintLayoutData layout = view.SchemaDocument.SchemaPrintLayoutData;
            int pages = layout.HorizontalPagesCount * layout.VerticalPagesCount;
            Assert.True(pages > 1);

            // as a print (or its preview) asks for the pages, on 10 x 10 inch paper
            var inked = new System.Collections.Generic.List<bool>();
            System.Drawing.Printing.PrintPageEventArgs e;
            print.BeginPrint(null, new System.Drawing.Printing.PrintEventArgs());
            do
            {
                using (var page = new System.Drawing.Bitmap(1000, 1000))
                {
                    using (var g = System.Drawing.Graphics.FromImage(page))
                    {
                        g.Clear(System.Drawing.Color.White);
                        e = new System.Drawing.Printing.PrintPageEventArgs(g, new System.Drawing.Rectangle(100, 100, 800, 800),
                            new System.Drawing.Rectangle(0, 0, 1000, 1000), new System.Drawing.Printing.PageSettings());
                        print.PrintDocumentPage(null, e);
                    }
                    inked.Add(Enumerable.Range(0, 100).Any(i => page.GetPixel(100 + i * 8, 100 + i * 8).ToArgb() != System.Drawing.Color.White.ToArgb()));
                }
            } while (e.HasMorePages && inked.Count < 100);
            print.EndPrint(null, new System.Drawing.Printing.PrintEventArgs());
            Assert.Equal(pages, inked.Count);
            Assert.True(inked[0]); // the left ladder's top rows
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AWireToAPointWalledInByBoxesGetsNoRoute()
        {
            // the schema's router as PLCSchemaDocument makes it, four boxes closing a ring around (100, 100)
            var routing = new RALROVO.AlvoTix.IDE.Gadgets.LineRouting.PLCLineRoutingAlgorithm3(new System.Drawing.RectangleF(0, 0, 200, 200), 10,
                new RALROVO.AlvoTix.IDE.Gadgets.LineRouting.PLCLineRoutingAlgorithm3.CCManhattanHeuristic());
            routing.CurrentSchemaLayout.AddToCurrentLayout(new[] { new System.Drawing.RectangleF(60, 60, 80, 10), new System.Drawing.RectangleF(60, 130, 80, 10),
                new System.Drawing.RectangleF(60, 60, 10, 80), new System.Drawing.RectangleF(130, 60, 10, 80) });
            routing.CurrentSchemaLayout = routing.CurrentSchemaLayout;
            Assert.NotNull(routing.ComputeRouteInCurrentLayout(OrthoDirection.NO_DIR_SPEC, OrthoDirection.NO_DIR_SPEC, new System.Drawing.PointF(20, 20), new System.Drawing.PointF(180, 20)));
            Assert.Null(routing.ComputeRouteInCurrentLayout(OrthoDirection.NO_DIR_SPEC, OrthoDirection.NO_DIR_SPEC, new System.Drawing.PointF(20, 20), new System.Drawing.PointF(100, 100)));
        }

        [Fact]
        public void AWireAcrossTheSchemaIsRoutedAroundABoxInItsWay()
        {
            var routing = new RALROVO.AlvoTix.IDE.Gadgets.LineRouting.PLCLineRoutingAlgorithm3(new System.Drawing.RectangleF(0, 0, 200, 200), 10,
                new RALROVO.AlvoTix.IDE.Gadgets.LineRouting.PLCLineRoutingAlgorithm3.CCManhattanHeuristic());
            var box = new System.Drawing.RectangleF(90, 40, 20, 120);
            routing.CurrentSchemaLayout.AddToCurrentLayout(new[] { box });
            routing.CurrentSchemaLayout = routing.CurrentSchemaLayout;
            System.Drawing.PointF[] route = routing.ComputeRouteInCurrentLayout(OrthoDirection.NO_DIR_SPEC, OrthoDirection.NO_DIR_SPEC, new System.Drawing.PointF(20, 100), new System.Drawing.PointF(180, 100));
            Assert.NotNull(route);
            // no segment of the route runs through the box
            for (int i = 0; i + 1 < route.Length; i++)
                Assert.False(System.Drawing.RectangleF.FromLTRB(Math.Min(route[i].X, route[i + 1].X), Math.Min(route[i].Y, route[i + 1].Y),
                    Math.Max(route[i].X, route[i + 1].X) + 0.01f, Math.Max(route[i].Y, route[i + 1].Y) + 0.01f).IntersectsWith(box), string.Join(" ", route));
        }

        [Fact]
        public void TheHWEditorAddsAChannelWithADeviceAndRemovesThem()
        {
            // the IDE's plug-ins as MainForm.CreateAutomationImplementation loads them (the drivers before the device tools)
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-hw-" + Guid.NewGuid().ToString("N"));
            var drivers = new DriversManager(Path.Combine(Bin, "Drivers"));
            var ide = new IDEAutomation(null, new BoxPluginsManipulation(Path.Combine(Bin, "FBoxLibrary")), null, drivers, new ChannelsManager(Path.Combine(Bin, "Channels")),
                null, null, null, new ChannelToolsManipulation(Path.Combine(Bin, "HWEditors")), new DeviceToolsManipulation(Path.Combine(Bin, "HWEditors")), null, new UserSettings());
            var project = new PLCProject("p", dir, new AlvoTixSettings(ide.HWDrivers, ide.HWChannels, ide.BoxPlugins, Guid.NewGuid(), Guid.Empty), ide);
            using (var editor = new RALROVO.AlvoTix.IDE.MDIForms.HWEditor(ide, project))
            {
                // a TCP channel run by the Modbus driver, and a Caldelio M200 (four relays) on it, as the tree's menu adds them
                IChannelTool tcp = ide.ChannelTools.Cast<ChannelToolsManipulation.ChannelToolInfo>().Single(i => i.ChannelTool.DefaultName == "tcp").ChannelTool;
                ChannelBox channel = editor.AddChannel(tcp, new Guid("5B0C3E9E-6A51-4F7B-9C2D-0D7E2A86B3C1"));
                Assert.Equal("Modbus TCP / RTU", channel.GetChannelInfo().Driver.DriverDescription);
                DeviceBox device = editor.AddDevice(channel, new Guid("AC64DE18-2845-428d-8980-D991A7B11089"));
                Assert.Equal(4, device.ConnectedVariables.Count);
                Assert.All(device.ConnectedVariables, v => Assert.NotNull(project.Evaluation.Variables[v.GUID]));
                TreeNode node = Assert.Single(project.VisualHWEditor.VisualTree.Nodes.Cast<TreeNode>());
                Assert.Same(device, Assert.Single(node.Nodes.Cast<TreeNode>()).Tag);

                Assert.True(editor.Remove(device));
                Assert.All(device.ConnectedVariables, v => Assert.Null(project.Evaluation.Variables[v.GUID]));
                Assert.Empty(node.Nodes);
                Assert.True(editor.Remove(channel));
                Assert.Empty(project.PLCSettings.Channels.Cast<object>());
                Assert.Empty(project.VisualHWEditor.VisualTree.Nodes);
            }
        }

        static string Parameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable variable)
        {
            var xml = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(xml, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("CommParams");
                variable.CommunicationParameters.SaveCommunicationParametersToXML(writer);
                writer.WriteEndElement();
            }
            return xml.ToString();
        }
    }
}
