using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RALROVO.Tests.AlarmServer
{
    public class AlarmServerHostTests
    {
        static string Run(string args, string workDir)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.AlarmServer.Host.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = workDir };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Close();
                var output = p.StandardOutput.ReadToEndAsync();
                string error = p.StandardError.ReadToEnd();
                if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(args); }
                return output.Result + error;
            }
        }

        // The console start opens the history database, then the server refuses without a licence.
        [Fact]
        public void ConsoleStart_RefusesWithoutLicence()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alarmhost_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string text = Run("", dir);
                Assert.Contains("The product is not correctly licensed.", text);
                Assert.True(File.Exists(Path.Combine(dir, "history", "alarms.sqlite")));
                Assert.Contains("Config file must be specified.", Run("--installService --instanceName A", dir));
                Assert.Contains("--bogus option is unknown", Run("--bogus", dir));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
