/*
 * Loads the inverter device tool from the IDE's built HWEditors folder by reflection, creates its
 * default variables, then drives its modal edit dialog from a WinForms timer, because
 * EditVariables blocks until that dialog closes. The timer fills in the device id and serial
 * number and clicks the accept button. Afterwards the test checks the description text and the XML
 * that each variable's communication parameters save. The edit must therefore reach every
 * variable, not only the first.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using Xunit;

namespace RALROVO.Tests.Ide
{
    /// <summary>
    /// The Mastervolt inverter tool (196) found in HWEditors/ as the IDE finds it: its dialog sets the
    /// inverter's address, which it stamps onto every variable of the 080 driver.
    /// </summary>
    [Collection("IDE modal dialogs")]
    public class MastervoltToolTests
    {
        [Fact]
        public void InverterDialogStampsTheAddressOnEveryVariable()
        {
            // Walks up from the test binaries until it reaches the folder that holds the solution
            // file. The drivers folder and the IDE output path are both taken relative to that
            // folder.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "RALROVO.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            // The instance is discarded. It is created from the drivers plug-in folder before any
            // tool type is loaded.
            new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager(Path.Combine(root, "plugins", "Drivers"));
            // Single() fails the test if no loaded type, or more than one, has the wanted name.
            var tool = Plugins.LoadTypesImplementingTypes(typeof(IDeviceTool), Path.Combine(root, "205_RALROVOAlvoTixIDE", "bin", "Debug", "net48", "HWEditors"), "*.dll")
                .Where(p => p.ImplementingType.Name == "Mastervolt_3Phase")
                .Select(p => (IDeviceTool)Activator.CreateInstance(p.ImplementingType)).Single();
            CommunicationVariable[] variables = tool.CreateVariables(new HelperEditDelegates());
            // These are the defaults before editing: device 1, and an empty serial number inside
            // the brackets.
            Assert.Equal("[1.1] Sunmaster TL [S/N ]", tool.GetDescription(variables));

            // The tick is raised through the UI message loop that the modal dialog pumps, so it
            // fires while EditVariables is still blocked.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "Mastervolt_3PhaseForm");
                // Ticks that come before the dialog is shown do nothing, and the timer keeps
                // polling every 100 ms.
                if (dialog == null) return;
                // The timer is stopped first so that no later tick touches the dialog again after
                // it has been accepted.
                timer.Stop();
                ((NumericUpDown)dialog.Controls.Find("udDeviceId", true).Single()).Value = 7;
                dialog.Controls.Find("tbSerialNumber", true).Single().Text = "120045";
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            tool.EditVariables(variables, new HelperEditDelegates());

            // The 7 replaces the 1 as the description's first number, and the serial number now
            // appears between the brackets.
            Assert.Equal("[7.1] Sunmaster TL [S/N 120045]", tool.GetDescription(variables));
            foreach (var variable in variables)
            {
                var xml = new StringBuilder();
                // XmlWriter needs an open root element, so the parameters are wrapped in
                // CommParams. Disposing the writer flushes its output into the StringBuilder
                // before the asserts read it.
                using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    writer.WriteStartElement("CommParams");
                    variable.CommunicationParameters.SaveCommunicationParametersToXML(writer);
                    writer.WriteEndElement();
                }
                Assert.Contains("<DeviceId>7</DeviceId>", xml.ToString());
                Assert.Contains("<SerialNumber>120045</SerialNumber>", xml.ToString());
            }
        }
    }
}
