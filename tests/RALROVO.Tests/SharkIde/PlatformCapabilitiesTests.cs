using System;
using System.Collections;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// Hardware configuration: the platforms a controller is attached to. Each platform module's
    /// ResourcePlatforms (375) read their capabilities from the module's embedded HWCapabilities resource; only those
    /// that load are Valid and found by PlatformsManager, which the attach wizard and every platform lookup use; the
    /// terminal platforms read theirs alike (HWTerminalCapabilities). The ten platform modules are those the shell's
    /// module list names, loaded by its own GetModulesCatalog, in a domain based in the shell's folder (the modules
    /// refer to WPF, which Mono lacks; none of it runs here).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class PlatformCapabilitiesTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void Every_platform_with_a_capabilities_name_is_offered_by_its_name_and_device_key()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE platforms", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (PlatformCapabilitiesJob)domain.CreateInstanceFromAndUnwrap(typeof(PlatformCapabilitiesJob).Assembly.Location, typeof(PlatformCapabilitiesJob).FullName);
                Assert.Equal(12, job.Compose(Path.Combine(ShellDir, "CaldelioIDE.exe")));

                // the two platforms 363 declares without a capabilities name stay invalid, shown by their ids
                Assert.Equal(new[] { "<unknown> PID:2, DID:1", "<unknown> PID:3, DID:2" }, job.Invalid().OrderBy(x => x).ToArray());
                Assert.Contains("Moxa UC-7112 Plus rev. 1.0", job.Offered());
                Assert.Contains("UniPi Neuron M203 rev. 1.0", job.Offered());
                // the I/O module a controller of that platform gets (the prototype the attach applies)
                Assert.Equal(new[] { "Modbus.UniPiTechnology.Neuron_M203.1.0.v2_1" }, job.IoModules("UniPi Neuron M203 rev. 1.0"));
                // a controller's stored family and device key find its platform (the DeviceId names of 334)
                Assert.Equal("Raspberry Pi rev. 1.0", job.Find("Linux", "Linux_RaspberryPi"));
                Assert.Equal("Caldelio uPLC Mark 150 rev. 1.0", job.Find("Freertos", "uPLC_Mark150"));
                Assert.Equal("Caldelio WPLC 750-8101 rev. 1.0", job.Find("digichange20140113", "wplc750_8101"));
                Assert.Null(job.Find("Linux", "Generic-unknown"));
                Assert.Contains("HT200 rev. 1.0", job.Terminals());
                Assert.Contains("Cymerex SCADA rev. 1.0", job.Terminals());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void A_controller_whose_firmware_is_below_the_minimal_supported_is_refused()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE runtime version", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (PlatformCapabilitiesJob)domain.CreateInstanceFromAndUnwrap(typeof(PlatformCapabilitiesJob).Assembly.Location, typeof(PlatformCapabilitiesJob).FullName);
                // the runtime passes its rule, the firmware 1.0.0.0 is below the minimal supported 2.0.0.0
                Assert.Equal("FirmwareTooOld", job.ValidateVersion("<version major='3' minor='1'><minimalsupported major='3' minor='1'/>"
                    + "<firmware><minimalsupported a='2' b='0' c='0' d='0'/></firmware></version>", 3, 1, 1));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class PlatformCapabilitiesJob : MarshalByRefObject
    {
        /// <summary>375's RtVersionDescription (as a platform reads it from its version file) judging a controller's runtime and firmware, as the deploy check does.</summary>
        public string ValidateVersion(string versionXml, uint major, uint minor, byte firmware)
        {
            var node = new System.Xml.XmlDocument();
            node.LoadXml(versionXml);
            var description = Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.SharkPLC.IDE.HwTools.dll")).GetType(Model + "HwPlatformModel.RtVersionDescription"),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { node.DocumentElement }, null);
            var info = new RALROVO.Drivers.SscpParser.PlcBasicInfo { RuntimeVersion = new RALROVO.Drivers.SscpParser.PlcBasicInfoVersion(major, minor, 0, 0, 0),
                FirmwareVersion = new RALROVO.Drivers.SscpParser.PlcBasicInfoFwVersion(firmware, 0, 0, 0, RALROVO.Drivers.SscpParser.PlcBasicInfoFwMaturity.Final) };
            var args = new object[] { info, null };
            return description.GetType().GetMethod("ValidateVersion", new[] { info.GetType(), typeof(string).MakeByRefType() }).Invoke(description, args).ToString();
        }

        const string Model = "RALROVO.SharkPLC.IDE.Definitions.";
        object m_Platforms, m_Terminals;

        /// <summary>
        /// AppCore's global context as Bootstrapper.Run sets it (a UI context, the container), of the platform modules the
        /// shell's GetModulesCatalog loads from its list and 375's managers (the rest of the shell's catalog holds WPF
        /// types, which Mono cannot list).
        /// </summary>
        public int Compose(string shellPath)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var shell = Assembly.LoadFrom(shellPath);
            var bootstrapper = Activator.CreateInstance(shell.GetType("RALROVO.SharkPLC.IDE.Shell.Bootstrapper"));
            var modules = (AggregateCatalog)bootstrapper.GetType().GetMethod("GetModulesCatalog", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bootstrapper, null);
            var platformModules = modules.Catalogs.Cast<AssemblyCatalog>().Where(x => x.Assembly.GetName().Name.StartsWith(Model + "HwPlatform.") || x.Assembly.GetName().Name.StartsWith(Model + "HwTerminalPlatform"));
            var hwTools = Assembly.LoadFrom(Path.Combine(dir, "RALROVO.SharkPLC.IDE.HwTools.dll"));
            var appCore = Assembly.LoadFrom(Path.Combine(dir, "RALROVO.AppCore.dll"));
            var managers = new TypeCatalog(new[] { "HwPlatformModel.PlatformsManager", "HwPlatformModel.DefaultPlatforms", "HwTerminalPlatformModel.TerminalPlatformsManager" }.Select(x => hwTools.GetType(Model + x))
                .Concat(new[] { appCore.GetType("RALROVO.ApplicationModel.Infrastructure.Document.Factory") }));
            var global = appCore.GetType("RALROVO.ApplicationModel.Infrastructure.GlobalContext");
            global.GetProperty("UIContext").SetValue(null, new SynchronizationContext());
            global.GetProperty("Container").SetValue(null, new CompositionContainer(new AggregateCatalog(platformModules.Cast<ComposablePartCatalog>().Concat(new[] { managers }))));
            m_Platforms = Current(hwTools.GetType(Model + "HwPlatformModel.PlatformsManager"));
            m_Terminals = Current(hwTools.GetType(Model + "HwTerminalPlatformModel.TerminalPlatformsManager"));
            return platformModules.Count();
        }

        static object Current(Type manager) => manager.GetProperty("Current").GetValue(null);

        static object Get(object target, string name) => target.GetType().GetProperty(name).GetValue(target);

        object[] Platforms => ((IEnumerable)Get(m_Platforms, "Platforms")).Cast<object>().ToArray();

        public string[] Invalid() => Platforms.Where(p => !(bool)Get(p, "Valid")).Select(p => (string)Get(p, "Name")).ToArray();

        /// <summary>The names of the valid platforms (the attach wizard's list).</summary>
        public string[] Offered() => Platforms.Where(p => (bool)Get(p, "Valid")).Select(p => (string)Get(p, "Name")).ToArray();

        /// <summary>The device prototypes PlatformsManager's controller prototypes add to a controller of the named platform.</summary>
        public string[] IoModules(string platformName)
        {
            var platform = Platforms.Single(p => (string)Get(p, "Name") == platformName);
            return ((IEnumerable)Get(m_Platforms, "ControllerPrototypes")).Cast<object>()
                .Where(x => (bool)x.GetType().GetMethod("Match").Invoke(x, new[] { platform }))
                .Select(x => (string)x.GetType().BaseType.GetField("m_ResultPrototypeId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(x)).ToArray();
        }

        public string[] Terminals() => ((IEnumerable)Get(m_Terminals, "TerminalPlatforms")).Cast<object>().Select(p => (string)Get(p, "Name")).ToArray();

        /// <summary>PlatformsManager.Get(family, device key), as the configuration fixes look a saved controller's platform up.</summary>
        public string Find(string family, string deviceKey)
        {
            var get = m_Platforms.GetType().GetMethods().Single(m => m.Name == "Get" && m.GetParameters().Select(p => p.ParameterType).LastOrDefault() == typeof(string));
            var platform = get.Invoke(m_Platforms, new[] { Enum.Parse(get.GetParameters()[0].ParameterType, family), deviceKey });
            return platform == null ? null : (string)Get(platform, "Name");
        }
    }
}
