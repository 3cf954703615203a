/*
 * Runs the web panel service under mono-service next to an in-process runtime, writes Setpoint
 * through a direct data-access session, and polls the panel's splchmi.xml endpoint until Output
 * reads 7. It then sends TERM to the PID that mono-service wrote to its lock file and expects the
 * process to end on its own. The lock file path is unique for each run, so the PID read back
 * belongs to this service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.Host.WinService;
using Xunit;

namespace RALROVO.Tests.Clients
{
    /// <summary>
    /// 216 started as Mono runs a service (mono-service) from its build folder: its default
    /// alvotix_ws.config serves webpanel/ on 8080 and connects to the runtime on 12345.
    /// </summary>
    [Collection("AlvoTix runtime on 12345")]
    public class WebPanelServiceTests
    {
        /// <summary>
        /// The build output of the service 216, five folders up from the test output; the service
        /// runs there with its default config.
        /// </summary>
        static readonly string ServiceDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../216_RALROVOAlvoTixWebServerWinServic/bin/Debug/net48"));
        static readonly Guid Setpoint = new Guid("1b0e4a8e-7c2d-4f6a-9e31-5d8c2b7a4f01");
        const string Output = "svc://AlvoTix/2c1f5b9f-8d3e-4a7b-8f42-6e9d3c8b5a02";

        /// <summary>
        /// Posts body to splchmi.xml on 8080 with Basic authentication for admin and returns the
        /// reply as UTF-8 text; WebClient throws WebException while the service is not yet
        /// answering.
        /// </summary>
        static string Post(string body)
        {
            WebClient web = new WebClient();
            web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:CHANGE_ME"));
            return Encoding.UTF8.GetString(web.UploadData("http://127.0.0.1:8080/splchmi.xml", Encoding.UTF8.GetBytes(body)));
        }

        [Fact]
        public void PanelAnswersWithRuntimeValues()
        {
            AlvoTixService runtime = new AlvoTixService();
            runtime.StartDevice();
            string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            // -l: names the lock file into which mono-service writes its PID, read back below to
            // send TERM.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe -l:" + lockFile + " RALROVO.AlvoTix.WebServer.WinService.exe") { WorkingDirectory = ServiceDir, UseShellExecute = false };
            Process service = Process.Start(psi);
            try
            {
                DeviceAccess access = RALROVO.Tests.Runtime.RuntimeTests.Login(out SocketClient client); // retries until the runtime listens
                VariableImageList list = new VariableImageList();
                list.AddVariable(new VariableImage(Setpoint, 7.0, VariableType.Double, ValueAttributes.NowAndGood));
                access.AlvoTixDataStorage.SetVariables(list, new RemoteVersion(0, 7, 0, 0));
                client.Close();

                // Asks for one value, Output, by its vId.
                string request = "<splcComm xmlns:esgid='http://dev.jalmedor.net/xml/esgid'><values><v esgid:vId='" + Output + "'/></values></splcComm>";
                string answer = "";
                // Polls every 500 ms, up to 60 times or 30 s; WebExceptions are swallowed so that
                // start-up time doesn't count as failure.
                for (int i = 0; i < 60 && !answer.Contains(">7</v>"); i++)
                {
                    Thread.Sleep(500);
                    try { answer = Post(request); } catch (WebException) { }
                }
                // The answer must carry Output's vId followed directly by a time attribute, and
                // the value 7.
                Assert.Contains("vId=\"" + Output + "\" time=", answer);
                Assert.Contains(">7</v>", answer);

                // Stopped as the README says (TERM to the lock's PID): the application ends, its refreshers with it, and so does the process.
                Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
                Assert.True(service.WaitForExit(45000)); // the stand-in waits up to 20 s for the application to unload
            }
            finally
            {
                // Kills the service only if TERM did not end it, and stops the runtime last.
                if (!service.HasExited) service.Kill();
                service.WaitForExit(5000);
                runtime.StopDevice();
            }
        }
    }
}
