using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// The SCADA server host (423 over 292) started from its own bin/ as its README row starts it:
    /// it refuses without the vendor's licence (no key is made), a bad argument prints the usage,
    /// and installing without a config file meets the licence check before anything else.
    /// </summary>
    public class ScadaHostTests
    {
        static readonly string HostDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../423_RALROVOSCADAServerHost/bin/Debug/net48"));

        static string RunHost(string args)
        {
            var psi = new ProcessStartInfo("mono", "RALROVO.SCADA.Server.Host.exe " + args)
            { WorkingDirectory = HostDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Close();
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(args); }
                return output + err.Result;
            }
        }

        [Fact]
        public void Start_refuses_unlicensed_and_arguments_meet_the_check_first()
        {
            string output = RunHost("");
            Assert.Contains("The product is not correctly licensed.", output);
            Assert.DoesNotContain("SCADA Server has started.", output);

            output = RunHost("--bogus");
            Assert.Contains("--bogus option is unknown", output);
            Assert.Contains("--installService", output);

            // The config reading (and its licence check) comes before the service branches, so
            // the missing config file is never reported.
            output = RunHost("--installService --instanceName A");
            Assert.Contains("The product is not correctly licensed.", output);
            Assert.DoesNotContain("Config file must be specified.", output);
            Assert.DoesNotContain("Installed successfully.", output);
        }
    }
}
