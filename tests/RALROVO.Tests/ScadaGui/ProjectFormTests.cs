/*
 * Drives the project editor's form in-process on the UI thread. Tests build or write project files
 * in a fresh temporary folder, open ProjectForm on them, click menu items by their text and answer
 * modal dialogs from a WinForms timer. They then reload the saved file with
 * TouchEditProject.LoadFromXML to check what was written. Answer must be called before the click
 * that opens its dialog, because the modal dialog keeps that click from returning until the
 * timer's handler closes it. Each test restores the working directory and deletes its folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using RALROVO.JalmeDor.SCADA.BasicGadgets;
using RALROVO.JalmeDor.SCADA.Prototype;
using RALROVO.JalmeDor.SCADA.Prototype.Dialogs;
using RALROVO.JalmeDor.SCADA.Prototype.MDIForms;
using RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor;
using Xunit;

namespace RALROVO.Tests.ScadaGui
{
    /// <summary>
    /// The SCADA prototype (173) under Xvfb: its project form made as its Main makes it (a new
    /// project without a file, else the file's), driven through its menus, its dialogs answered as
    /// the user would; the projects written are read back by 020's TouchEditProject.
    /// </summary>
    [Collection("IDE modal dialogs")]
    public class ProjectFormTests
    {
        static string TempDir()
        {
            // A GUID-named folder under the temp path, created empty, so each test writes its own
            // project files without clashing with others.
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-prototype-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // the user answers the modal dialog named form_type
        static void Answer(string form_type, Action<Form> answer)
        {
            // A WinForms Timer ticks on the UI thread's message loop, which keeps running inside a
            // modal ShowDialog. The handler can therefore find the dialog and act on it while the
            // click that opened it is still waiting.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Matches on Modal and the exact type name; ticks that fire before the dialog
                // appears simply return and try again.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == form_type);
                if (dialog == null) return;
                // The timer stops before answering so the same dialog is not answered a second
                // time on a later tick.
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
        }

        // a menu or toolbar item of the form clicked
        static void Click(Form form, string text)
        {
            // Searches depth-first through drop-down menus for the first item whose Text equals
            // text exactly; items that neither match nor have drop-downs give null.
            ToolStripItem Find(ToolStripItemCollection items) => items.Cast<ToolStripItem>()
                .Select(i => i.Text == text ? i : i is ToolStripMenuItem m ? Find(m.DropDownItems) : null).FirstOrDefault(i => i != null);
            // Only controls named mainMenu are searched, and First throws if no item has the text,
            // so a renamed menu entry fails the test here.
            form.Controls.Find("mainMenu", true).Cast<ToolStrip>().Select(m => Find(m.Items)).First(i => i != null).PerformClick();
        }

        /// <summary>
        /// Single throws unless exactly one control in the dialog has that name.
        /// </summary>
        static PropertyGrid Grid(Form dialog, string name) => (PropertyGrid)dialog.Controls.Find(name, true).Single();

        static void CloseSaved(ProjectForm form)
        {
            // Clearing the flag before Close keeps the form from asking to save, so no extra modal
            // dialog appears without an answer registered for it.
            form.Project.ProjectChangedFlag = false; // nothing left to ask
            form.Close();
            form.Dispose();
        }

        [Fact]
        public void ANewProjectGetsAPanelWithAGadgetFromTheListAndIsSavedAsItsXml()
        {
            string dir = TempDir(), cwd = Environment.CurrentDirectory;
            Directory.SetCurrentDirectory(dir); // a new project lies in the folder 173 starts in
            try
            {
                var form = new ProjectForm(TouchEditProject.GetDefaultInstance()); // Main without a file
                form.Show();
                // Sets the new panel's name on the object shown in pgPanel, then presses the
                // accept button, which lets the Panel... click below return.
                Answer("NewPanelDialog", d =>
                {
                    ((GadgetsContainer)Grid(d, "pgPanel").SelectedObject).PanelName = "Hall";
                    ((Button)d.AcceptButton).PerformClick();
                });
                Click(form, "Panel...");
                // "Analog indicator", the list's first gadget, double-clicked
                var gadgetList = (ListView)form.Controls.Find("lvGadgets", true).Single();
                // The click point is the centre of the first item's bounds; a 100 by 20 item at
                // 0,0 gives 50,10, so the list's hit test lands on that item.
                var at = gadgetList.Items[0].Bounds;
                // OnMouseDoubleClick is protected, so it is invoked by reflection with a left
                // button and a click count of 2 to raise the event the form handles.
                typeof(ListView).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(gadgetList, new object[] { new MouseEventArgs(MouseButtons.Left, 2, at.X + at.Width / 2, at.Y + at.Height / 2, 0) });
                Assert.Equal(1, form.Project.Schemas.Count);
                // Single asserts that the double-click added exactly one gadget, and the cast
                // asserts it is an indicator.
                var gadget = (IndicatorGadget)form.Project.Schemas[0].Single();
                // the variable selector's OK binds the gadget to a variable of the project's connection
                var variables = form.Project.VariableSelectorDialog;
                // Binds the gadget to a variable named Level on the connection DefaultConnection;
                // the reload at the end checks that name.
                gadget.AttachedValue = new AttachedVariable(variables, variables.VariablesConnectionsContainer.CreateVariable("DefaultConnection", "Level", false), true);
                Click(form, "Save");
                // Save clears ProjectChangedFlag, which shows the project was written.
                Assert.False(form.Project.ProjectChangedFlag);
                CloseSaved(form);

                // The default project is written as New Project.touch in the working directory set
                // above.
                TouchEditProject saved = TouchEditProject.LoadFromXML(Path.Combine(dir, "New Project.touch"));
                Assert.Equal(1, saved.Schemas.Count);
                Assert.Equal("Hall", saved.Schemas[0].PanelName);
                Assert.Equal("Level", Assert.IsType<IndicatorGadget>(saved.Schemas[0].Single()).AttachedValue.VariableName);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AProjectFileOpensWithItsPanelAndGadgetAndItsVariableIsRenamed()
        {
            string dir = TempDir(), cwd = Environment.CurrentDirectory;
            try
            {
                // a project as the editor saves it: a panel "Hall" holding an indicator bound to Level
                var project = TouchEditProject.GetDefaultInstance();
                // Path and Name decide where SaveToXML writes, here plant.touch in the temp
                // folder, which the form opens below.
                project.Path = dir;
                project.Name = "plant";
                var panel = GadgetsContainer.GetDefaultInstance();
                panel.PanelName = "Hall";
                project.Schemas.Add(panel);
                // Cloned from the default instance, so the panel gets its own indicator.
                var indicator = (IndicatorGadget)IndicatorGadget.GetDefaultInstance().VirtualClone();
                panel.AddGadget(indicator);
                indicator.AttachedValue = new AttachedVariable(project.VariableSelectorDialog, project.VariableSelectorDialog.VariablesConnectionsContainer.CreateVariable("DefaultConnection", "Level", false), true);
                project.SaveToXML();

                var form = new ProjectForm(Path.Combine(dir, "plant.touch")); // Main with the file
                form.Show();
                var tabs = (TabControl)form.Controls.Find("uiTabSchemas", true).Single();
                // Single asserts that the opened project shows one tab; UiTabPanel exposes the
                // PanelControl that displays the panel.
                var tab = (UiTabPanel)tabs.TabPages.Cast<TabPage>().Single();
                Assert.Equal("Hall", tab.Text);
                PanelControl shown = tab.Panel;
                var gadget = (IndicatorGadget)shown.GadgetsContainer.Single();
                // The gadget's GoObject must be in the display's document, which shows the gadget
                // was drawn and not only loaded.
                Assert.Contains(gadget.GoObject, shown.SchemaDisplay.Document.Cast<object>());

                shown.SchemaDisplay.Selection.Add(gadget.GoObject); // the user selects the gadget
                // Answers the find-and-replace dialog that Rename Variables opens, replacing Level
                // with Tank level and accepting.
                Answer("NameReplaceForm", d =>
                {
                    d.Controls.Find("tbFind", true).Single().Text = "Level";
                    d.Controls.Find("tbReplace", true).Single().Text = "Tank level";
                    ((Button)d.AcceptButton).PerformClick();
                });
                Click(form, "Rename Variables");
                Click(form, "Save");
                CloseSaved(form);

                // Reads the file rather than the form's project, so the check proves the rename
                // was saved.
                TouchEditProject saved = TouchEditProject.LoadFromXML(Path.Combine(dir, "plant.touch"));
                Assert.Equal("Tank level", ((IndicatorGadget)saved.Schemas[0].Single()).AttachedValue.VariableName);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MainOpensAProjectNamedByItsBareFileNameWithItsPanel()
        {
            string dir = TempDir(), cwd = Environment.CurrentDirectory;
            Directory.SetCurrentDirectory(dir); // the folder holding the project, as in a shell
            try
            {
                var project = TouchEditProject.GetDefaultInstance();
                project.Path = dir;
                project.Name = "boiler";
                var panel = GadgetsContainer.GetDefaultInstance();
                panel.PanelName = "Boiler";
                project.Schemas.Add(panel);
                project.SaveToXML();

                string shown = null;
                // This timer waits for the ProjectForm that Main opens. Main runs its own message
                // loop and returns only after that form is closed, so the tab text is read and the
                // form closed from inside the tick.
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        var form = Application.OpenForms.OfType<ProjectForm>().FirstOrDefault();
                        if (form == null) return;
                        timer.Stop();
                        shown = ((TabControl)form.Controls.Find("uiTabSchemas", true).Single()).TabPages[0].Text;
                        CloseSaved(form);
                    };
                    timer.Start();
                    // A bare file name, resolved against the working directory set above.
                    MainForm.Main(new[] { "boiler.touch" });
                }
                // shown is still null if no ProjectForm appeared before Main returned.
                Assert.Equal("Boiler", shown);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AFileThatIsNoProjectIsReportedAndTheSettingsAndAlarmsDialogsKeepWhatIsSet()
        {
            string dir = TempDir(), cwd = Environment.CurrentDirectory;
            try
            {
                string notes = Path.Combine(dir, "notes.touch");
                // A file with the project extension but plain text content, so loading it fails.
                File.WriteAllText(notes, "not a project");
                string message = null;
                // Registered before the constructor, which shows the failure message box itself.
                // msgbox_text is a private field read by reflection, and the recorded message is
                // the box's caption and that text joined by a colon.
                Answer("MessageBoxForm", d =>
                {
                    message = d.Text + ": " + d.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d);
                    d.Close();
                });
                var form = new ProjectForm(notes); // Main with that file
                // Checked right after the constructor returns, which it does only once the message
                // box has been closed.
                Assert.Equal("JalmeDor HMI Editor: Loading project failed", message);
                form.Show();
                Assert.Equal(0, form.Project.Schemas.Count); // an empty project named after the file
                Assert.StartsWith("notes ", form.Text);

                string alarms = Path.Combine(dir, "alarms.config");
                Answer("ProjectSettingsDialog", d =>
                {
                    var settings = (TouchEditProject)Grid(d, "pgProject").SelectedObject;
                    // Grid is set to 20 in the dialog and compared as 20u below, since the
                    // project's property is unsigned.
                    settings.Grid = 20;
                    settings.AlarmsConfigFilePath = alarms;
                    ((Button)d.AcceptButton).PerformClick();
                });
                Click(form, "Project Properties");
                // After accepting, the form's project carries both values changed in the dialog.
                Assert.Equal(20u, form.Project.Grid);
                Assert.Equal(alarms, form.Project.AlarmsConfigFilePath);

                // The first opening sets the mail server and accepts. The second opening only
                // reads the value and closes without accepting, so the value read can only be the
                // one kept from the first opening.
                Answer("AlarmsConfiguration", d =>
                {
                    ((ReactionCommonSettings)Grid(d, "pgReactions").SelectedObject).MailServer = "127.0.0.1";
                    ((Button)d.AcceptButton).PerformClick();
                });
                Click(form, "Project Alarms Configuration");
                string server = null;
                Answer("AlarmsConfiguration", d =>
                {
                    server = ((ReactionCommonSettings)Grid(d, "pgReactions").SelectedObject).MailServer;
                    d.Close();
                });
                Click(form, "Project Alarms Configuration");
                Assert.Equal("127.0.0.1", server);
                CloseSaved(form);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AfterAnAlignmentThePropertiesShowTheSelectedGadgetsOnly()
        {
            string dir = TempDir(), cwd = Environment.CurrentDirectory;
            try
            {
                // a panel "Hall" with three indicators
                var project = TouchEditProject.GetDefaultInstance();
                project.Path = dir;
                project.Name = "plant";
                var panel = GadgetsContainer.GetDefaultInstance();
                panel.PanelName = "Hall";
                project.Schemas.Add(panel);
                // Three separate clones, so each indicator has its own GoObject to select.
                for (int i = 0; i < 3; i++)
                    panel.AddGadget((IndicatorGadget)IndicatorGadget.GetDefaultInstance().VirtualClone());
                project.SaveToXML();

                var form = new ProjectForm(Path.Combine(dir, "plant.touch"));
                form.Show();
                var tabs = (TabControl)form.Controls.Find("uiTabSchemas", true).Single();
                PanelControl shown = ((UiTabPanel)tabs.TabPages[0]).Panel;
                // Take(2) selects two of the three, so the assertion can tell the selection apart
                // from all the gadgets.
                foreach (GadgetBase gadget in shown.GadgetsContainer.Cast<GadgetBase>().Take(2))
                    shown.SchemaDisplay.Selection.Add(gadget.GoObject); // the user selects two of them
                Click(form, "Lefts");
                // After Lefts, the existing-gadget property grid must show exactly the two
                // selected gadgets, not all three.
                Assert.Equal(2, ((PropertyGrid)form.Controls.Find("pgExistingGadgetProp", true).Single()).SelectedObjects.Length);
                CloseSaved(form);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }
    }
}
