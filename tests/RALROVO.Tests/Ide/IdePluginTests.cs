using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using Xunit;

namespace RALROVO.Tests.Ide
{
    [CollectionDefinition("IDE modal dialogs", DisableParallelization = true)]
    public class IdeModalDialogs { }

    /// <summary>
    /// The IDE (205) finds its hardware editors by scanning HWEditors/ beside its exe with the runtime's
    /// plug-in loader; its setup's custom action (206) points the plug-in folder settings at the install folder.
    /// </summary>
    [Collection("IDE modal dialogs")] // runs alone: other tests close whatever modal dialog is open
    public class IdePluginTests
    {
        static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "RALROVO.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        static readonly string HWEditors = Path.Combine(Root, "205_RALROVOAlvoTixIDE", "bin", "Debug", "net48", "HWEditors");

        [Fact]
        public void HWEditorsFolderYieldsTheChannelAndDeviceTools()
        {
            var channels = Plugins.LoadTypesImplementingTypes(typeof(IChannelTool), HWEditors, "*.dll")
                .Select(p => (IChannelTool)Activator.CreateInstance(p.ImplementingType)).ToList();
            Assert.Equal(7, channels.Count);
            Assert.Contains(channels, c => c.Type == ChannelType.Remote);
            Assert.Contains(channels, c => c.Type == ChannelType.Local);

            // As the IDE starts: the drivers first (the driver plug-ins land in plugins/Drivers), then the
            // device tools, whose driver classes (addresses, parameters) then resolve to those drivers.
            new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager(Path.Combine(Root, "plugins", "Drivers"));
            var devices = Plugins.LoadTypesImplementingTypes(typeof(IDeviceTool), HWEditors, "*.dll")
                .Select(p => (IDeviceTool)Activator.CreateInstance(p.ImplementingType)).ToList();
            var parts = devices.Select(d => d.GetType().Assembly.GetName().Name.Substring("RALROVO.AlvoTix.HW.Interface.Editors.".Length)).Distinct();
            Assert.Equal(new[] { "AlvoTixNative", "Bacnet", "Caldelio", "CommLynx", "Delta", "Fronius", "Generic", "IEC62056", "KACO", "Landis", "Mastervolt", "MBus", "MPC", "Pbus", "Solutronic", "SunnyWebBox" }, parts.OrderBy(n => n));
            var generic = Assert.Single(devices, d => d.GetType().Name == "GenericVariablesTool");
            Assert.Equal("Generic variables generator", generic.DeviceDescription);
            Assert.Null(generic.CreateDynamicTools()); // the host then lists the tool itself
        }

        [Fact]
        public void SolutronicToolEditsAndTheIdeSavesTheDeviceSettings()
        {
            new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager(Path.Combine(Root, "plugins", "Drivers"));
            var tool = Plugins.LoadTypesImplementingTypes(typeof(IDeviceTool), HWEditors, "*.dll")
                .Where(p => p.ImplementingType.Name == "Solplus25_55")
                .Select(p => (IDeviceTool)Activator.CreateInstance(p.ImplementingType)).Single();
            var variables = tool.CreateVariables(new HelperEditDelegates());
            string first = variables[0].Name;

            // The user (under Xvfb) sets device address 12, renames the first value and presses OK.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "Solplus25_55Form");
                if (dialog == null) return;
                timer.Stop();
                ((NumericUpDown)dialog.Controls.Find("udDeviceAddress", true).Single()).Value = 12;
                FindText(dialog, first).Text = "Inverter power";
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            tool.EditVariables(variables, new HelperEditDelegates());

            Assert.Equal("Inverter power", variables[0].Name);
            foreach (var variable in variables)
            {
                var xml = new StringBuilder();
                using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    writer.WriteStartElement("CommParams");
                    variable.CommunicationParameters.SaveCommunicationParametersToXML(writer);
                    writer.WriteEndElement();
                }
                Assert.Contains("<Address>12</Address>", xml.ToString());
            }
        }

        [Fact]
        public void SbusUpdatePeriodModeGivesTheFirstBlockStarterTheWholeBlock()
        {
            // 201's special functions form over a station's registers R10 and R20 (each read alone, every 5 s).
            new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager(Path.Combine(Root, "plugins", "Drivers"));
            Type formType = Assembly.LoadFrom(Path.Combine(HWEditors, "RALROVO.AlvoTix.HW.Interface.Editors.Sbus.dll")).GetType("RALROVO.AlvoTix.HW.Interface.Editors.Sbus.SpecialFunctionForm");
            Type addressType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus.SBusHwAddress")).First(t => t != null);
            var list = new CommDataList(null, null, null);
            foreach (int register in new[] { 10, 20 })
            {
                object address = Activator.CreateInstance(addressType);
                addressType.GetProperty("StationAddress").SetValue(address, (byte)1);
                addressType.GetProperty("Element").SetValue(address, 'R');
                addressType.GetProperty("ElementAddress").SetValue(address, register);
                addressType.GetProperty("ElementCount").SetValue(address, 1);
                list.Add(new DoubleCommunicationVariable("R" + register, "", ValueAccess.ReadOnly, 0.0, Guid.NewGuid())
                    { UpdatePeriod = TimeSpan.FromSeconds(5), CommunicationParameters = (ICommunicationParameters)address }, null);
            }
            var form = (Form)Activator.CreateInstance(formType, new AlvoTixChannels.ChannelInfo(null, null, list));

            // The user ticks "set update period" and executes; the block count it reports is dismissed.
            ((CheckBox)form.Controls.Find("cbSetUpdatePeriod", true).Single()).Checked = true;
            var dismiss = new Timer { Interval = 100 };
            dismiss.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToList())
                    box.Close();
            };
            dismiss.Start();
            formType.GetMethod("btExecute_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            dismiss.Stop();
            form.Dispose();

            // R10 starts the block and reads all 32 registers without pause; R20 inside it gets the chosen period.
            var starter = list.Cast<CommunicationVariable>().First();
            Assert.Equal(32, addressType.GetProperty("ElementCount").GetValue(starter.CommunicationParameters));
            Assert.Equal(TimeSpan.Zero, starter.UpdatePeriod);
            Assert.Equal(22, addressType.GetProperty("ElementCount").GetValue(list.Cast<CommunicationVariable>().Last().CommunicationParameters));
        }

        static Control FindText(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is TextBox && c.Text == text) return c;
                var found = FindText(c, text);
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void SetupCommitPointsThePluginFoldersAtTheInstallFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-ide-setup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string config = Path.Combine(dir, "RALROVO.AlvoTix.IDE.exe.config");
            File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><appSettings>" +
                "<add key=\"DEVICE_TOOLS_PATH\" value=\"x\"/><add key=\"LANGUAGE\" value=\"en\"/></appSettings></configuration>");

            var installer = new RALROVO.AlvoTix.IDE.InstallConfig.IDEInstaller();
            installer.Context = new InstallContext(); // as the setup fills it (Mono's InstallContext parses no command line)
            installer.Context.Parameters["assemblypath"] = Path.Combine(dir, "RALROVO.AlvoTix.IDE.InstallConfig.dll");
            var state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);

            var xml = new XmlDocument();
            xml.Load(config);
            Assert.Equal(dir + "\\hweditors", xml.SelectSingleNode("//add[@key='DEVICE_TOOLS_PATH']/@value").Value);
            Assert.Equal("en", xml.SelectSingleNode("//add[@key='LANGUAGE']/@value").Value); // keys it doesn't know stay
            Directory.Delete(dir, true);
        }
    }
}
