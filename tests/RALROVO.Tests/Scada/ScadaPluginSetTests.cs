/*
 * Creates an AppDomain whose base folder and config file are the built host's, then runs Probe
 * inside it by remoting. Probe's Libraries lists the library types that Loader finds in one
 * plug-in folder, as sorted full names. Refusal tries to construct a LibraryClient over that
 * folder and returns the innermost exception's type and message. The test compares the found names
 * for Cores, Properties and Modules and expects the same licence refusal from each. The domain is
 * unloaded at the end, taking the assemblies it loaded with it.
 */
using System;
using System.IO;
using System.Linq;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins.Modules;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// The SCADA plug-in sets as the kernel loads them: in a domain set up as the host 423 runs
    /// (its bin/ and its config, whose probing path names Cores/, Properties/ and Modules/), 414's
    /// Loader finds each folder's libraries, and creating them (the kernel's LibraryClient) meets
    /// the licence check every module library holds: no key is made, so it refuses.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class ScadaPluginSetTests
    {
        /// <summary>
        /// Same five-level climb from the test output as the properties test; the host must be
        /// built in Debug for net48.
        /// </summary>
        static readonly string HostDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../423_RALROVOSCADAServerHost/bin/Debug/net48"));

        /// <summary>Runs in the host's domain: the loader and the library client over one folder.</summary>
        public class Probe : MarshalByRefObject
        {
            public string[] Libraries(string folder) => Run(folder, Find<DPCoreDescription>, Find<DPPropertyDescription>, Find<SystemModuleDescription>);

            public string Refusal(string folder) => Run(folder, Create<DPCoreDescription>, Create<DPPropertyDescription>, Create<SystemModuleDescription>)[0];

            /// <summary>
            /// Picks the delegate by folder name; any name other than Cores or Properties uses the
            /// module description type.
            /// </summary>
            static T Run<T>(string folder, Func<string, T> cores, Func<string, T> properties, Func<string, T> modules)
            {
                // BaseDirectory is the host's folder here, because Probe runs in the domain
                // created with that folder as ApplicationBase.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
                return folder == "Cores" ? cores(path) : folder == "Properties" ? properties(path) : modules(path);
            }

            /// <summary>
            /// Sorting by name makes the comparison independent of the order in which files are
            /// enumerated.
            /// </summary>
            static string[] Find<T>(string path) =>
                Loader<ModuleLibrary<T>>.LoadImplementingTypes(path, "*.dll", null).Select(i => i.ImplementingType.FullName).OrderBy(n => n).ToArray();

            static string[] Create<T>(string path)
            {
                try
                {
                    // The constructed object is discarded; only whether construction throws
                    // matters.
                    new LibraryClient<T>(null, path, null);
                    return new[] { "created" };
                }
                catch (Exception e)
                {
                    // Walks to the innermost exception, so any wrapping exceptions added on the
                    // way out don't change the expected text.
                    while (e.InnerException != null)
                        e = e.InnerException;
                    return new[] { e.GetType().Name + ": " + e.Message };
                }
            }
        }

        [Fact]
        public void The_built_plugin_sets_load_beside_the_host_and_refuse_unlicensed()
        {
            var setup = new AppDomainSetup { ApplicationBase = HostDir, ConfigurationFile = Path.Combine(HostDir, "RALROVO.SCADA.Server.Host.exe.config") };
            AppDomain domain = AppDomain.CreateDomain("scada-plugins", null, setup);
            try
            {
                // Loads the test assembly into the new domain and returns a proxy. Because Probe
                // derives from MarshalByRefObject, its methods run over there and only the string
                // arrays cross back.
                var probe = (Probe)domain.CreateInstanceFromAndUnwrap(typeof(Probe).Assembly.Location, typeof(Probe).FullName);

                Assert.Equal(new[] { "RALROVO.SCADA.Data.AlvoTixDPCores.CoresLibrary", "RALROVO.SCADA.Data.BasicDPCores.CoresLibrary",
                    "RALROVO.SCADA.Data.LegacyDPCores.LegacyCoresLibrary" }, probe.Libraries("Cores"));
                Assert.Equal(new[] { "RALROVO.SCADA.Data.BasicDPProperties.PropertiesLibrary", "RALROVO.SCADA.Data.CommunicationDPProperties.PropertiesLibrary",
                    "RALROVO.SCADA.Data.CommunicationDPPropertiesRT2.PropertiesLibrary", "RALROVO.SCADA.Data.HistoryProperties.BasicPack.PropertiesLibrary",
                    "RALROVO.SCADA.Data.LegacyDPProperties.LegacyPropertiesLibrary" }, probe.Libraries("Properties"));
                Assert.Equal(new[] { "RALROVO.SCADA.Modules.Notifications.NotificationLibrary", "RALROVO.SCADA.Modules.Schemas.SchemasLibrary",
                    "RALROVO.SCADA.Modules.UserData.UserDataLibrary" }, probe.Libraries("Modules"));

                foreach (string folder in new[] { "Cores", "Properties", "Modules" })
                    Assert.Equal("UnauthorizedAccessException: The product is not correctly licensed.", probe.Refusal(folder));
            }
            finally
            {
                // Unloading in finally runs even when an assertion fails, so the host's plug-ins
                // never stay loaded in the test process.
                AppDomain.Unload(domain);
            }
        }
    }
}
