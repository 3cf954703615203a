/*
 * Opens the web panel manager's form on a temporary web server config and reads its private
 * controls by reflection: the address built from the configured port and the service status. It
 * then calls the private ControlService with start, which must return false where Mono has no
 * service control manager.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RALROVO.AlvoTix.WebServer.ServiceManager;
using Xunit;

namespace RALROVO.Tests.Clients
{
    [Collection("AlvoTix runtime on 12345")] // one WinForms test at a time
    public class WebPanelManagerTests
    {
        [Fact]
        public void ShowsThePanelAddressAndTheServiceStartReachesServiceManipulator()
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<webServerConfig xmlns='http://dev.jalmedor.net/xml/config/client/tcp'>" +
                "<serverStartup xmlns='http://dev.vendor.example/xml/config/client/ws'><webServerPort>8081</webServerPort><secure>false</secure></serverStartup></webServerConfig>");
            using (WebPanelManagerMainForm form = new WebPanelManagerMainForm(config))
            {
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                Assert.Equal("http://localhost:8081", ((LinkLabel)typeof(WebPanelManagerMainForm).GetField("llWebAddress", flags).GetValue(form)).Text);
                // Mono has no service control manager: the status is unknown, and 359 exits 255.
                Assert.Equal("Unknown", ((TextBox)typeof(WebPanelManagerMainForm).GetField("tbStatus", flags).GetValue(form)).Text);
                Assert.False((bool)typeof(WebPanelManagerMainForm).GetMethod("ControlService", flags).Invoke(form, new object[] { "start" }));
            }
            File.Delete(config);
        }
    }
}
