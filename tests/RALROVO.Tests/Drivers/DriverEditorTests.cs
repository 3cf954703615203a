using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// The IDE's side (205): DriverEditorsManager over the Editors folder hands out a driver's editor;
    /// its address dialog edits a variable's address, which the IDE then saves. Needs a display
    /// (xvfb-run, as .ci/run runs the tests).
    /// </summary>
    public class DriverEditorTests
    {
        static readonly Guid EesaDriver = new Guid("B7C8D258-36B8-4c4c-805F-53246A961348");

        static string PluginFolder(string kind)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "plugins", kind)))
                    return Path.Combine(dir.FullName, "plugins", kind) + Path.DirectorySeparatorChar;
            throw new DirectoryNotFoundException("plugins/" + kind);
        }

        [Fact]
        public void EesaEditorEditsAndTheIdeSavesTheAddress()
        {
            var editor = new DriverEditorsManager(PluginFolder("Editors")).GetEditor(EesaDriver);
            Assert.NotNull(editor);
            var variable = new DoubleCommunicationVariable("heat", "kWh", ValueAccess.Read, 0, Guid.NewGuid());

            // The user sets bus address 7, picks the reading "Energy [display unit]" and presses OK.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                timer.Stop();
                dialog.Controls.OfType<NumericUpDown>().First().Value = 7;
                var reading = dialog.Controls.OfType<ComboBox>().First();
                reading.SelectedIndex = reading.FindStringExact("Energy [display unit]");
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            Assert.True(editor.SetCommunicationParameters(variable, null, null));

            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("CommParams");
                variable.CommunicationParameters.SaveCommunicationParametersToXML(writer);
                writer.WriteEndElement();
            }
            Assert.Contains("<Address>7</Address>", xml.ToString());
            Assert.Contains("<ValueId>54</ValueId>", xml.ToString());
        }

        static readonly Guid EtathermDriver = new Guid("E0F0010F-156C-4b08-8410-2107D8CE6CDC");

        /// <summary>Answers the next modal dialog: sets a property of what its grid edits, then presses the button.</summary>
        static void AnswerDialog(string property, object value, bool ok)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                timer.Stop();
                var edited = dialog.Controls.OfType<PropertyGrid>().First().SelectedObject;
                edited.GetType().GetProperty(property).SetValue(edited, value);
                ((Button)(ok ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void DriverParametersDialogKeepsEditsOnOkAndDropsThemOnCancel()
        {
            var editor = new DriverEditorsManager(PluginFolder("Editors")).GetEditor(EtathermDriver);
            var driver = new DriversManager(PluginFolder("Drivers")).GetFactoryInstance(EtathermDriver);

            AnswerDialog("ResponseTimeout", (ushort)900, ok: false);
            editor.SetDriverParameter(driver, null, null);
            Assert.NotEqual((ushort)900, driver.DriverParameters.GetType().GetProperty("ResponseTimeout").GetValue(driver.DriverParameters));

            AnswerDialog("ResponseTimeout", (ushort)900, ok: true);
            editor.SetDriverParameter(driver, null, null);
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
                driver.SaveToXML(writer);
            Assert.Contains("900", xml.ToString());
        }
    }
}
