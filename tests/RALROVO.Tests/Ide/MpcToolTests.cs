using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using Xunit;

namespace RALROVO.Tests.Ide
{
    /// <summary>
    /// The MPC tool (199) found in HWEditors/ as the IDE finds it: its dialog edits the task start
    /// address's identification only; the tool then carries it to the other addresses and the names.
    /// </summary>
    [Collection("IDE modal dialogs")]
    public class MpcToolTests
    {
        static IDeviceTool Tool()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "RALROVO.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager(Path.Combine(root, "plugins", "Drivers"));
            return Plugins.LoadTypesImplementingTypes(typeof(IDeviceTool), Path.Combine(root, "205_RALROVOAlvoTixIDE", "bin", "Debug", "net48", "HWEditors"), "*.dll")
                .Where(p => p.ImplementingType.Name == "MPC")
                .Select(p => (IDeviceTool)Activator.CreateInstance(p.ImplementingType)).Single();
        }

        /// <summary>The user opens the tool's dialog, types the identification and confirms.</summary>
        static void Identify(IDeviceTool tool, CommunicationVariable[] variables, string identification)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "MPCHwAddressEditor");
                if (dialog == null) return;
                timer.Stop();
                dialog.Controls.Find("tbIdentification", true).Single().Text = identification;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            tool.EditVariables(variables, new HelperEditDelegates());
        }

        [Fact]
        public void IdentificationFromTheDialogRenamesEveryVariable()
        {
            var tool = Tool();
            CommunicationVariable[] variables = tool.CreateVariables(new HelperEditDelegates());

            Identify(tool, variables, "Plant2");

            Assert.Equal(new[] { "Plant2.Task start", "Plant2.Application exit code", "Plant2.Is application running" }, variables.Select(v => v.Name));
            Assert.Equal(new[] { "Plant2 ApplicatonStart", "Plant2 ExitCode", "Plant2 IsApplicationRunning" },
                variables.Select(v => v.CommunicationParameters.ReadAddressString));
        }

        [Fact]
        public void AnEmptiedIdentificationCanBeEditedAgain()
        {
            var tool = Tool();
            CommunicationVariable[] variables = tool.CreateVariables(new HelperEditDelegates());

            // The user clears the identification, confirms, then opens the dialog again and names it.
            Identify(tool, variables, "");
            Identify(tool, variables, "Plant2");

            Assert.Equal(new[] { "Plant2 ApplicatonStart", "Plant2 ExitCode", "Plant2 IsApplicationRunning" },
                variables.Select(v => v.CommunicationParameters.ReadAddressString));
        }
    }
}
