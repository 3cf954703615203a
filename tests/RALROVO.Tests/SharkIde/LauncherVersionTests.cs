using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The launcher's pick of an IDE for a .ssn file (252 Program.Main): it reads the solution's IDE
    /// version with IdeVersion.GetVersion_SsnFile (419) and branches on IsSet (a set version starts
    /// its own installation, an unset one the newest ER1). Run in a domain based in the launcher's
    /// folder (419 refers to WPF, which Mono lacks, so it is not loaded into the tests' domain); the
    /// installed-product query that follows is Windows only (msi.dll).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class LauncherVersionTests
    {
        static readonly string LauncherDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../252_RALROVOSharkPLCIDELauncher/bin/Debug/net48"));

        [Fact]
        public void SsnFile_VersionSetOnlyWhenTheSolutionRecordsIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-launcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var domain = AppDomain.CreateDomain("SharkPLC IDE launcher", null, new AppDomainSetup { ApplicationBase = LauncherDir });
            try
            {
                string with = Path.Combine(dir, "with.ssn"), without = Path.Combine(dir, "without.ssn");
                File.WriteAllText(with, "<solution xmlns='http://dev.jalmedor.eu/shark-ide-2'><IdeVersionProperty product='Caldelio IDE ER1' version='2.4.163960' revision='163960' /></solution>");
                File.WriteAllText(without, "<solution xmlns='http://dev.jalmedor.eu/shark-ide-2' />");

                var job = (LauncherVersionJob)domain.CreateInstanceFromAndUnwrap(typeof(LauncherVersionJob).Assembly.Location, typeof(LauncherVersionJob).FullName);
                Assert.Equal("True 163960", job.ReadSsnVersion(with));
                Assert.Equal("False ", job.ReadSsnVersion(without));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }
    }

    public class LauncherVersionJob : MarshalByRefObject
    {
        /// <summary>IsSet and RevisionNumber of the .ssn file's version, as the launcher reads it.</summary>
        public string ReadSsnVersion(string ssnFile)
        {
            Assembly solution = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.SharkPLC.IDE.Solution.dll"));
            Type ideVersion = solution.GetType("RALROVO.SharkPLC.IDE.Definitions.IdeVersion", true);
            object version = ideVersion.GetMethod("GetVersion_SsnFile").Invoke(null, new object[] { ssnFile });
            return ideVersion.GetProperty("IsSet").GetValue(version) + " " + ideVersion.GetProperty("RevisionNumber").GetValue(version);
        }
    }
}
