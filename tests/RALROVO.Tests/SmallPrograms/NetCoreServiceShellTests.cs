using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace RALROVO.Tests.SmallPrograms
{
    public class NetCoreServiceShellTests
    {
        [Fact]
        public void BadArguments_PrintUsage()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.NetCoreServiceShell.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" --instanceName A --serviceHostFilePath /no/such/host.dll --configFile /no/such.config")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEndAsync();
                string error = p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.Contains("Windows service shell for net.core service windows usage", error);
                Assert.Contains("--serviceHostFilePath", error);
            }
        }

        // Starts the host file and its watch the way LaunchAsService sets up the service and the
        // service control manager calls OnStart; the child runs in the current directory, where
        // Mono looks for a shell-started file.
        [Fact]
        public void OnStart_StartsAndWatchesHostProcess()
        {
            string host = Path.Combine(Directory.GetCurrentDirectory(), "netcoreshell_host_" + Guid.NewGuid().ToString("N") + ".sh");
            File.WriteAllText(host, "#!/bin/sh\nexec sleep 60\n");
            Process.Start("chmod", "+x \"" + host + "\"").WaitForExit();
            Type type = Type.GetType("NetCoreServiceShell.ProgramWinService, RALROVO.NetCoreServiceShell", true);
            object service = Activator.CreateInstance(type, true);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            type.GetField("m_InstanceName", flags).SetValue(service, "Test");
            type.GetField("m_ServiceHostFile", flags).SetValue(service, new FileInfo(host));
            type.GetField("m_ServiceHostFileType", flags).SetValue(service, Enum.Parse(type.GetNestedType("ServiceHostFileType"), "exe"));
            type.GetMethod("OnStart", flags).Invoke(service, new object[] { new string[0] });

            Process child = null;
            for (int i = 0; i < 100 && child == null; i++, Thread.Sleep(100))
                child = (Process)type.GetField("m_NetCoreService", flags).GetValue(service);
            try
            {
                Assert.NotNull(child);
                Thread.Sleep(1500); // the one-second watch has ticked and found the child alive
                Assert.False(child.HasExited);
                Assert.Same(child, type.GetField("m_NetCoreService", flags).GetValue(service));
            }
            finally
            {
                // The Ctrl+C stop calls kernel32, which Mono lacks: OnStop logs that error and the child is killed here.
                type.GetMethod("OnStop", flags).Invoke(service, null);
                if (child != null && !child.HasExited) child.Kill();
                File.Delete(host);
            }
        }
    }
}
