using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using Xunit;

namespace RALROVO.Tests.Boxes
{
    /// <summary>
    /// The IDE's box editors (179 basic, 181 HVAC) found in FBoxLibrary/ as the IDE's BoxEditorManipulation
    /// finds them; a box's custom dialog is edited under Xvfb and OK writes back into the box.
    /// </summary>
    [Collection("IDE modal dialogs")] // other tests close whatever modal dialog is open
    public class BoxEditorTests
    {
        static readonly string FBoxLibrary = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../../383_RALROVOAlvoTixHostWinForms/bin/Debug/net48/FBoxLibrary"));

        static IFBDEditor Editor(FunctionNode box)
        {
            // As BoxEditorManipulation.LoadEditors: every IFBDEditorAccess, each of its implemented types
            var editors = Plugins.LoadTypesImplementingTypes(typeof(IFBDEditorAccess), FBoxLibrary, "*.dll")
                .Select(p => (IFBDEditorAccess)Activator.CreateInstance(p.ImplementingType))
                .SelectMany(a => a.ImplementedTypes.Where(t => t != null).Select(t => new { t, e = a.GetEditor(t) }))
                .ToDictionary(x => x.t, x => x.e);
            return editors[box.GetType()];
        }

        static void EditAndOk(IDisposable dialog, Action<Form> edit)
        {
            var form = (Form)dialog;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                if (!form.Visible) return;
                timer.Stop();
                edit(form);
                ((Button)form.Controls.Find("btOK", true).First()).PerformClick(); // btOK or btOk (Find ignores case)
            };
            timer.Start();
            Assert.Equal(DialogResult.OK, form.ShowDialog());
            form.Dispose();
        }

        static void EditAndOkLater(string name)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == name && f.Visible);
                if (form == null) return;
                timer.Stop();
                ((Button)form.AcceptButton).PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void StateMapDialogWritesTheTableAndTerminalPlacesBack()
        {
            var boxes = new BoxPluginsManipulation(FBoxLibrary);
            FunctionNode map = boxes.CreateNode(new Guid("66D0C7AE-559A-4d50-8954-FB6F502DC094"), "RALROVO.AlvoTix.FBDBoxes.B112_StateMapNode", Guid.NewGuid());
            long cells = map.Parameters["dim_x"].DefaultValue.GetInt64Value() * map.Parameters["dim_y"].DefaultValue.GetInt64Value();
            IFBDEditor editor = Editor(map);
            var set = new System.Collections.Generic.List<object>();
            var extended = new CustomEditorExtendedParams { Eval = new Evaluation(), SetValue = (v, val, force) => set.Add(val) };

            EditAndOk(editor.CustomDialog(map, extended), form =>
            {
                ((TextBox)form.Controls.Find("tbStateTable", true).Single()).Text = string.Join(" ", Enumerable.Range(1, (int)cells));
                ((CheckBox)form.Controls.Find("chkX2Outside", true).Single()).Checked = false;
            });

            Assert.Equal(new[] { 1, 2, 3 }, ((int[])map.GetType().GetProperty("StateMap").GetValue(map)).Take(3));
            Assert.Equal(TerminalStatus.Inside, map.Inputs["x2"].Status);
            Assert.Equal(TerminalStatus.Outside, map.Inputs["x1"].Status);
            Assert.Equal(2, set.Count); // the output's manual mode and value
        }

        [Fact]
        public void StateMapDialogRefreshKeepsTheDimensionForTextThatIsNoNumber()
        {
            var boxes = new BoxPluginsManipulation(FBoxLibrary);
            FunctionNode map = boxes.CreateNode(new Guid("66D0C7AE-559A-4d50-8954-FB6F502DC094"), "RALROVO.AlvoTix.FBDBoxes.B112_StateMapNode", Guid.NewGuid());
            object dimX = map.GetType().GetProperty("DimX").GetValue(map);
            var extended = new CustomEditorExtendedParams { Eval = new Evaluation(), SetValue = (v, val, force) => { } };
            Exception error = null;
            string shown = null;

            // The user empties the X dimension and presses Refresh.
            EditAndOk(Editor(map).CustomDialog(map, extended), form =>
            {
                ((TextBox)form.Controls.Find("tbDimX", true).Single()).Text = "";
                error = Record.Exception(() => ((Button)form.Controls.Find("btRefresh", true).Single()).PerformClick());
                shown = ((TextBox)form.Controls.Find("tbDimX", true).Single()).Text;
            });

            Assert.Null(error);
            Assert.Equal(dimX.ToString(), shown);
            Assert.Equal(dimX, map.GetType().GetProperty("DimX").GetValue(map));
        }

        [Fact]
        public void BoolSchedulerDialogSavesTheStateNamesIntoTheBox()
        {
            var boxes = new BoxPluginsManipulation(FBoxLibrary);
            FunctionNode tpg = boxes.CreateNode(new Guid("2BB319EE-3702-41eb-8A46-901978A1227B"), "RALROVO.AlvoTix.FBDHVAC.T17_BoolTPGNode", Guid.NewGuid());
            var written = new System.Collections.Generic.List<IVariable>();
            var extended = new CustomEditorExtendedParams { Eval = new Evaluation(), SetValue = (v, val, force) => { written.Add(v); v.SetValue(val, ValueAttributes.NowAndGood); v.CommitValue(true, true); } };

            EditAndOk(Editor(tpg).CustomDialog(tpg, extended), form =>
            {
                Assert.Equal("ON", ((TextBox)form.Controls.Find("textBoxTRUE", true).Single()).Text); // read from the box
                ((TextBox)form.Controls.Find("textBoxTRUE", true).Single()).Text = "Heating";
                // its time program button opens the weekly scheduler (TPGEditor); OK there writes the program
                EditAndOkLater("TPGEditor");
                ((Button)form.Controls.Find("TPGButton", true).Single()).PerformClick();
            });
            Assert.Contains(tpg.Parameters["TPG"].DefaultValue, written);

            string inner = tpg.Parameters["inner_string"].DefaultValue.GetStringValue("");
            Assert.Contains("Heating", inner);
            Assert.Contains("OFF", inner);
        }
    }
}
