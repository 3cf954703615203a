/*
 * Loads one Caldelio device tool by class name from the IDE's HWEditors folder and drives it the
 * way the IDE does. The cancel test starts a WinForms timer before EditVariables blocks in the
 * modal dialog. Once that dialog is open, the timer reaches a private field by reflection, ticks a
 * negation box and clicks Cancel, and the variables must then be unchanged. The replace test
 * checks that ReplaceVariables returns one variable per created one, each of them read-write.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using Xunit;

namespace RALROVO.Tests.Ide
{
    /// <summary>
    /// The Caldelio module tools (190) found in HWEditors/ as the IDE finds them: a cancelled module
    /// dialog leaves the variables as they were, and variables the IDE replaces keep the access the
    /// tool created them with.
    /// </summary>
    [Collection("IDE modal dialogs")]
    public class CaldelioToolTests
    {
        /// <summary>
        /// Walks up from the test output folder to the folder that holds the solution file, builds
        /// the drivers manager, then scans HWEditors for IDeviceTool types. Single throws unless
        /// exactly one type has the given name.
        /// </summary>
        static IDeviceTool Tool(string name)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "RALROVO.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager(Path.Combine(root, "plugins", "Drivers"));
            return Plugins.LoadTypesImplementingTypes(typeof(IDeviceTool), Path.Combine(root, "205_RALROVOAlvoTixIDE", "bin", "Debug", "net48", "HWEditors"), "*.dll")
                .Where(p => p.ImplementingType.Name == name)
                .Select(p => (IDeviceTool)Activator.CreateInstance(p.ImplementingType)).Single();
        }

        [Fact]
        public void CancelledMcioDialogLeavesTheAnalogInputsAlone()
        {
            var tool = Tool("MCIO");
            CommunicationVariable[] variables = tool.CreateVariables(new HelperEditDelegates());

            // The user ticks negation of AI 1 and presses Cancel.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Ticks arrive through the modal dialog's own message loop, so this lambda runs
                // while EditVariables is still blocked. Until the form is open it returns and
                // waits for the next tick.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "MCIOBoxEditorForm");
                if (dialog == null) return;
                timer.Stop();
                object limits = dialog.GetType().GetField("writeLimitsAI", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                ((CheckBox[])limits.GetType().GetField("m_chk_negate").GetValue(limits))[0].Checked = true;
                ((Button)dialog.CancelButton).PerformClick();
            };
            timer.Start();
            tool.EditVariables(variables, new HelperEditDelegates());

            Assert.False(variables[16].BoolNegated);
        }

        [Fact]
        public void ReplacedM610OutputsStayWritable()
        {
            var tool = Tool("M610");
            CommunicationVariable[] variables = tool.CreateVariables(new HelperEditDelegates());

            var replaced = tool.ReplaceVariables(variables, new CommDataList(null, null, null));

            Assert.Equal(variables.Length, replaced.Count);
            Assert.All(replaced, v => Assert.Equal(ValueAccess.ReadWrite, v.Access));
        }
    }
}
