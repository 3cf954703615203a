/*
 * Drives the IDE's driver editor dialogs without a user. A WinForms Timer polls for the modal
 * dialog that an editor call opens, fills in its controls and closes it. The test then saves the
 * variable's or the driver's parameters to XML and checks the elements written. Editors come from
 * DriverEditorsManager over a plugins/Editors folder found by PluginFolder, or from the IDE's own
 * Editors folder. Drivers come from DriversManager over plugins/Drivers. One test only checks that
 * an editor is handed out for each listed driver.
 */
using System;
using System.Collections;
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

        /// <summary>
        /// Walks up from the test's base directory to the first parent that holds
        /// plugins/&lt;kind&gt; and returns that path with a trailing separator; if the root is
        /// reached first, it throws DirectoryNotFoundException.
        /// </summary>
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
            // Editors/ beside the IDE's exe, which MainForm hands to DriverEditorsManager.
            string ideEditors = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../205_RALROVOAlvoTixIDE/bin/Debug/net48/Editors"));
            var editor = new DriverEditorsManager(ideEditors).GetEditor(EesaDriver);
            Assert.NotNull(editor);
            var variable = new DoubleCommunicationVariable("heat", "kWh", ValueAccess.Read, 0, Guid.NewGuid());

            // The user sets bus address 7, picks the reading "Energy [display unit]" and presses OK.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The handler ticks every 100 ms until a modal form is open, then stops the timer
                // so the dialog is answered only once.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                timer.Stop();
                // Controls holds only the dialog's direct children, and First takes the first
                // control of each type found there.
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
                // The parameters are written inside a CommParams element so the output has one
                // root.
                variable.CommunicationParameters.SaveCommunicationParametersToXML(writer);
                writer.WriteEndElement();
            }
            Assert.Contains("<Address>7</Address>", xml.ToString());
            // 54 is the ValueId saved for the reading picked in the dialog.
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
                // The property is set by reflection on whatever object the dialog's PropertyGrid
                // edits, so the test needs no reference to the parameters type.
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

            // With Cancel first, ResponseTimeout must not end up at 900, so Cancel has to leave
            // the driver's parameters as they were.
            AnswerDialog("ResponseTimeout", (ushort)900, ok: false);
            editor.SetDriverParameter(driver, null, null);
            Assert.NotEqual((ushort)900, driver.DriverParameters.GetType().GetProperty("ResponseTimeout").GetValue(driver.DriverParameters));

            // The same edit confirmed with OK must then show up in the driver's saved XML.
            AnswerDialog("ResponseTimeout", (ushort)900, ok: true);
            editor.SetDriverParameter(driver, null, null);
            var xml = new StringBuilder();
            // Fragment conformance lets SaveToXML write without one root element around its
            // output.
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
                driver.SaveToXML(writer);
            Assert.Contains("900", xml.ToString());
        }
        /// <summary>Runs what the user does in the next modal dialog of that type (other tests' dialogs may be open).</summary>
        static void OnDialog(string type, Action<Form> user)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Matching the type name as well keeps another kind of modal dialog, such as one
                // left by another test, from being answered.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == type);
                if (dialog == null) return;
                timer.Stop();
                user(dialog);
            };
            timer.Start();
        }

        /// <summary>
        /// Searches nested controls too; Single throws unless exactly one control has that name.
        /// </summary>
        static T Find<T>(Form dialog, string name) where T : Control => (T)dialog.Controls.Find(name, true).Single();

        static string Saved(CommunicationVariable variable)
        {
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("CommParams");
                variable.CommunicationParameters.SaveCommunicationParametersToXML(writer);
                writer.WriteEndElement();
            }
            return xml.ToString();
        }

        [Fact]
        public void IdeGetsTheEditorOfEachDriverThatHasOne()
        {
            var editors = new DriverEditorsManager(PluginFolder("Editors"));
            // DriversManager enumerates DictionaryEntry items keyed by driver type Guid; each
            // driver that has an editor is reduced to the editor's type name.
            var handedOut = new DriversManager(PluginFolder("Drivers")).Cast<DictionaryEntry>()
                .Select(e => editors.GetEditor((Guid)e.Key)).Where(e => e != null).Select(e => e.GetType().Name).ToHashSet();
            // Subset passes when every listed editor name is among those handed out; editors
            // beyond the list do not fail it.
            Assert.Subset(handedOut, new[] { "AdvantechEditor", "LandisEditor" /* Aurora */, "DeltaEditor", "DiehlEditor", "DscEditor", "EesaEditor", "EtathermEditor",
                "FroniusEditor", "JESYEditor", "KACOEditor", "KostalEditor", "LG_PI485Editor", "MastervoltEditor", "MelsecEditor", "ModbusEditor",
                "PecontSSKEditor", "SinvertEditor", "SolarlogMeteoEditor", "SolarMaxEditor", "SolutronicEditor", "TelecontrolEditor",
                "VantageEditor", "XtenderEditor", "BACNetEditor", "DALIEditor", "ElcorEditor", "HMP64MEditor", "LuxmateEditor",
                "MBusEditor", "RcWeatherEditor", "StrikeEditor", "TecoEditor", "BKPrecisionEditor", "SSCPEditor" }.ToHashSet());
            // The AlvoTix native driver (108) lands beside the runtime host, not in plugins/Drivers.
            Assert.Equal("AlvoTixEditor", editors.GetEditor(new Guid("4C0D0305-0AFB-4fd1-BA99-52C4B885723A")).GetType().Name);
        }

        static readonly Guid ModbusDriver = new Guid("5B0C3E9E-6A51-4F7B-9C2D-0D7E2A86B3C1");

        [Fact]
        public void ModbusDialogSavesTheOneBasedRegisterZeroBased()
        {
            var editor = new DriverEditorsManager(PluginFolder("Editors")).GetEditor(ModbusDriver);
            var variable = new DoubleCommunicationVariable("flow", "m3/h", ValueAccess.Read, 0, Guid.NewGuid());

            // Station 5, holding registers ("[03] ...", third in the list) from register 100, two of them.
            OnDialog("ModbusEditorForm", dialog =>
            {
                Find<TextBox>(dialog, "nb_station").Text = "5";
                // Index 2 is the third entry, the holding-register read.
                Find<ComboBox>(dialog, "comboReadType").SelectedIndex = 2;
                Find<TextBox>(dialog, "nb_read_addr").Text = "100";
                Find<TextBox>(dialog, "nb_read_quantity").Text = "2";
                Find<Button>(dialog, "btOk").PerformClick();
            });
            editor.SetCommunicationParameters(variable, null, null);

            var xml = Saved(variable);
            Assert.Contains("<Station>5</Station>", xml);
            // The register typed as 100 is saved as 99 because the dialog counts registers from
            // one and StartingAddress counts from zero.
            Assert.Contains("<StartingAddress>99</StartingAddress><QuantityInputs>2</QuantityInputs>", xml);
        }

        static readonly Guid AuroraDriver = new Guid("AF11C882-4A4F-4271-B5A6-B95C843C240C");

        [Fact]
        public void AuroraDialogPutsTheGlobalFlagAboveTheDspReading()
        {
            var editor = new DriverEditorsManager(PluginFolder("Editors")).GetEditor(AuroraDriver);
            var driver = new DriversManager(PluginFolder("Drivers")).GetFactoryInstance(AuroraDriver);
            var variable = new DoubleCommunicationVariable("power", "W", ValueAccess.Read, 0, Guid.NewGuid());

            // Inverter 2, the DSP measure request (59) for the grid power (3), over all inverters (Global).
            OnDialog("AuroraAddressForm", dialog =>
            {
                Find<NumericUpDown>(dialog, "udAddress").Value = 2;
                var command = Find<ComboBox>(dialog, "cmbCommand");
                // Items are matched by their numeric value through Convert.ToInt32 rather than by
                // position in the list.
                command.SelectedItem = command.Items.Cast<object>().First(c => Convert.ToInt32(c) == 59);
                var reading = Find<ComboBox>(dialog, "cmbSelect");
                reading.SelectedItem = reading.Items.Cast<object>().First(r => Convert.ToInt32(r) == 3);
                Find<CheckBox>(dialog, "cbGlobal").Checked = true;
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Assert.True(editor.SetCommunicationParameters(variable, null, driver));

            var xml = Saved(variable);
            // Content holds the reading 3 in its low bits and the Global flag as bit 24: since <<
            // binds tighter than |, 3 | 1 << 24 is 16777219.
            Assert.Contains("<Address>2</Address><Command>59</Command><Content>" + (3 | 1 << 24) + "</Content>", xml);
        }
    }
}
