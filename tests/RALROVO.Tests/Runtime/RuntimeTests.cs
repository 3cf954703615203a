using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.Engine;
using RALROVO.AlvoTix.Host.WinService;
using RALROVO.EvaluationEngine.FBD.Variables;
using Xunit;

namespace RALROVO.Tests.Runtime
{
    /// <summary>
    /// The AlvoTix runtime with the plain project that ships with it (383's plain.splcproj: its
    /// program copies Setpoint to Output each scan), served on 12345 as alvotix.config says.
    /// </summary>
    [Collection("AlvoTix runtime on 12345")]
    public class RuntimeTests
    {
        static readonly Guid Setpoint = new Guid("1b0e4a8e-7c2d-4f6a-9e31-5d8c2b7a4f01");
        static readonly Guid Output = new Guid("2c1f5b9f-8d3e-4a7b-8f42-6e9d3c8b5a02");
        static readonly string TestDir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string HostDir = Path.GetFullPath(Path.Combine(TestDir, "../../../../../383_RALROVOAlvoTixHostWinForms/bin/Debug/net48"));

        static DeviceAccess Login(out SocketClient client)
        {
            client = new SocketClient("127.0.0.1", 12345);
            for (int i = 0; ; i++)
            {
                try { client.Connect(true); break; }
                catch when (i < 150) { Thread.Sleep(200); }
            }
            DeviceAccess access = new DeviceAccess(client);
            Assert.True(access.AlvoTixDeviceConfiguration.Login(LoginAlgorithm.Normal, "admin", "CHANGE_ME").Success);
            return access;
        }

        /// <summary>Writes Setpoint and returns Output once it equals it (or after 5 s).</summary>
        static double WriteSetpointAndReadOutput(DeviceAccess access, double value)
        {
            VariableImageList list = new VariableImageList();
            list.AddVariable(new VariableImage(Setpoint, value, VariableType.Double, ValueAttributes.NowAndGood));
            access.AlvoTixDataStorage.SetVariables(list, new RemoteVersion(0, 7, 0, 0));
            double output = double.NaN;
            for (int i = 0; i < 50 && output != value; i++)
            {
                Thread.Sleep(100);
                output = (double)access.AlvoTixDataStorage.GetVariablesByGUIDs(new[] { Output })[0].Value;
            }
            return output;
        }

        [Fact]
        public void WinFormsHostRunsThePlainProjectAndServesItsVariables()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvotix-rt-" + Guid.NewGuid().ToString("N"));
            foreach (string d in Directory.GetDirectories(HostDir, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(dir, d.Substring(HostDir.Length + 1)));
            foreach (string f in Directory.GetFiles(HostDir, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, f.Substring(HostDir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            Process xvfb = null;
            ProcessStartInfo psi = new ProcessStartInfo("mono", "WinRuntimeMainForm.exe RUN FORCESTART") { WorkingDirectory = dir, UseShellExecute = false };
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":97 -nolisten tcp") { UseShellExecute = false });
                psi.EnvironmentVariables["DISPLAY"] = ":97";
            }
            Process host = Process.Start(psi);
            try
            {
                DeviceAccess access = Login(out SocketClient client);
                Assert.Equal(DeviceRunMode.Monitor, access.AlvoTixDeviceConfiguration.RunMode);
                Assert.Equal(42.0, WriteSetpointAndReadOutput(access, 42.0));
                client.Close();
            }
            finally
            {
                host.Kill();
                host.WaitForExit(5000);
                if (xvfb != null) { xvfb.Kill(); xvfb.WaitForExit(5000); }
            }
        }

        static AlvoTixDevice DeviceOf(AlvoTixService service)
        {
            return (AlvoTixDevice)typeof(AlvoTixService).GetField("m_alvotix_device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
        }

        [Fact]
        public void ServiceStartRunsTheDeviceUnlicensedAndStopHaltsIt()
        {
            AlvoTixService service = new AlvoTixService();
            service.StartDevice();
            try
            {
                AlvoTixDevice device = DeviceOf(service);
                // No dongle is configured and no .licact lies beside the service: demo mode.
                LicenseInfo licence = device.AlvoTixDeviceConfiguration.LicensingInfo;
                Assert.False(licence.Authorized);
                Assert.Equal("Windows Service Unauthorized", licence.Comment);
                DeviceAccess access = Login(out SocketClient client);
                Assert.Equal(7.0, WriteSetpointAndReadOutput(access, 7.0));
                client.Close();
            }
            finally
            {
                service.StopDevice();
            }
            Assert.Equal(DeviceRunMode.None, DeviceOf(service).AlvoTixDeviceConfiguration.RunMode);
        }
    }
}
