using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The IDE's start (301 App.Main → Bootstrapper.Run): the shell reads its embedded module list
    /// (RALROVO.SharkPLC.IDE.Shell.Modules), loads each file from its own folder and refuses one whose
    /// public-key token differs from its own (GetModulesCatalog). Run through the shell's own method,
    /// in a domain based in the shell's folder as the started exe is (the shell and the modules refer
    /// to WPF, which Mono lacks, so nothing of them is loaded into the tests' domain). The module
    /// projects' outputs land beside the shell (its project references them): the list names exactly
    /// the IDE assemblies there, but those Bootstrapper.Run catalogs itself.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class ShellModulesTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        // The modules Bootstrapper.Run adds to its catalog by type (DeployTask's 340 and CommunicationState's 371), not
        // through the list, and the IDE's API (266: the headless loader and region manager of its own, no shell module;
        // the modules' projects reference it, so its file lands here too).
        static readonly string[] CatalogedByTheShell = { "RALROVO.SharkPLC.IDE.BuildEngine.dll", "RALROVO.SharkPLC.IDE.DebugEngine.dll", "RALROVO.SharkPLC.IDE.Api.dll" };

        [Fact]
        public void ShellStart_LoadsEveryModuleBuilt_TokenCheckPasses()
        {
            var setup = new AppDomainSetup { ApplicationBase = ShellDir };
            var domain = AppDomain.CreateDomain("SharkPLC IDE shell", null, setup);
            try
            {
                var job = (ShellModulesJob)domain.CreateInstanceFromAndUnwrap(typeof(ShellModulesJob).Assembly.Location, typeof(ShellModulesJob).FullName);
                string[] loaded = job.LoadModules(Path.Combine(ShellDir, "CaldelioIDE.exe"));

                string[] built = Directory.GetFiles(ShellDir, "RALROVO.SharkPLC.IDE.*.dll")
                    .Select(Path.GetFileName)
                    .Except(CatalogedByTheShell)
                    .OrderBy(x => x)
                    .ToArray();
                Assert.NotEmpty(built);
                Assert.Equal(built, loaded.OrderBy(x => x).ToArray());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class ShellModulesJob : MarshalByRefObject
    {
        /// <summary>The file names of the modules the shell's GetModulesCatalog loaded, from this domain's base folder.</summary>
        public string[] LoadModules(string shellPath)
        {
            Assembly shell = Assembly.LoadFrom(shellPath);
            object bootstrapper = Activator.CreateInstance(shell.GetType("RALROVO.SharkPLC.IDE.Shell.Bootstrapper"));
            MethodInfo getModulesCatalog = bootstrapper.GetType().GetMethod("GetModulesCatalog", BindingFlags.Instance | BindingFlags.NonPublic);
            var catalog = (AggregateCatalog)getModulesCatalog.Invoke(bootstrapper, null);
            return catalog.Catalogs.Cast<AssemblyCatalog>()
                .Select(x => x.Assembly)
                .Where(x => Path.GetDirectoryName(x.Location) == AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))
                .Select(x => Path.GetFileName(x.Location))
                .ToArray();
        }
    }
}
