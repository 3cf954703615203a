/*
 * Tests the client configurator's manager and form against the DataAccess ClientConfig reader. The
 * first test makes a configuration for one client kind, saves it to a temp file, reads it back
 * field by field and reopens it. The second test opens a saved file through the form's -o
 * argument, renames the connection in the form and saves it. Both hook the client-common writer
 * into SaveClientCommonSpecificToXml before the first save.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RALROVO.AlvoTix.Client.Configurator;
using RALROVO.AlvoTix.DataAccess.Client;
using Xunit;

namespace RALROVO.Tests.Clients
{
    [Collection("AlvoTix runtime on 12345")] // one WinForms test at a time: Mono's X11 driver can deadlock on forms made on two threads at once
    public class ClientConfiguratorTests
    {
        // 167's new / add connection / save / open, as its form wires the manager; the DataAccess
        // reader then reads the connection back. Its edit controls need a display (Xvfb).
        [Theory]
        [InlineData("Touchscreen")]
        [InlineData("OPC")]
        [InlineData("Web")]
        [InlineData("CommServer")]
        [InlineData("General")]
        public void NewConfiguration_SavedAndReadBack(string clientId)
        {
            string file = Path.Combine(Path.GetTempPath(), "clientcfg_" + Guid.NewGuid().ToString("N") + ".config");
            var manager = new ClientConfigurationManager();
            // Selects the client kind with a matching ID. If none matches, the default stays and
            // the ID assert at the end fails.
            foreach (IClientConfigurationProperties client in manager.GetClients())
                if (client.ID == clientId)
                    manager.ClientConfiguration.ClientConfigurationProperties = client;
            ClientConfig cc = manager.ClientConfiguration.ClientConfig;
            cc.SaveClientCommonSpecificToXml += manager.ClientConfiguration.ClientCommon.SaveToXML;
            manager.CreateNewConnection("First", "127.0.0.1", 12346, "admin", "rw");
            // Non-default values, so reading them back shows they were written.
            cc["First"].Performance.RefreshRate = TimeSpan.FromMilliseconds(500);
            cc["First"].Platform.TCPNativeConfig.MaxTPGDailyEvents = 10;
            // The save must report success before the file is read.
            Assert.True(manager.SaveConfiguration(file));

            var read = new ClientConfig(file);
            Assert.Equal(1, read.Count);
            Assert.Equal("127.0.0.1", read["First"].Host);
            Assert.Equal(12346, read["First"].Port);
            Assert.Equal("rw", read["First"].Credentials.Password);
            Assert.Equal(500, read["First"].Performance.RefreshRate.TotalMilliseconds);
            Assert.Equal(10, read["First"].Platform.TCPNativeConfig.MaxTPGDailyEvents);

            var reopened = new ClientConfigurationManager();
            // Reopening must restore both the client kind and the connection list.
            Assert.True(reopened.LoadConfiguration(file));
            Assert.Equal(clientId, reopened.ClientConfiguration.ClientConfigurationProperties.ID);
            Assert.Equal("First", (string)reopened.GetConnections()[0]);
            File.Delete(file);
        }

        // The form as 173 starts it on a file (-o, relative): a connection renamed in its name box
        // and saved with Save is written under its new name.
        [Fact]
        public void ConnectionRenamedInTheFormIsSavedUnderItsNewName()
        {
            // A private directory holds the file, and the current directory is kept so it can be
            // restored.
            string dir = Path.Combine(Path.GetTempPath(), "clientcfg_" + Guid.NewGuid().ToString("N")), cwd = Environment.CurrentDirectory;
            Directory.CreateDirectory(dir);
            var manager = new ClientConfigurationManager();
            foreach (IClientConfigurationProperties client in manager.GetClients())
                if (client.ID == "General")
                    manager.ClientConfiguration.ClientConfigurationProperties = client;
            manager.ClientConfiguration.ClientConfig.SaveClientCommonSpecificToXml += manager.ClientConfiguration.ClientCommon.SaveToXML;
            manager.CreateNewConnection("First", "127.0.0.1", 12346, "admin", "rw");
            Assert.True(manager.SaveConfiguration(Path.Combine(dir, "client.config")));
            // The -o path is relative, so it resolves against the current directory. That setting
            // is process-wide and is restored in finally.
            Directory.SetCurrentDirectory(dir);
            try
            {
                using (var form = new ClientConfigurationForm(new[] { "-o", "client.config" }))
                {
                    form.Show();
                    // Setting the text alone doesn't rename the connection; the Leave handler
                    // invoked next applies it.
                    form.Controls.Find("tbConnectionID", true)[0].Text = "Second";
                    BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                    typeof(ClientConfigurationForm).GetMethod("tbConnectionID_Leave", flags).Invoke(form, new object[] { null, EventArgs.Empty }); // the user leaves the box
                    ((Button)form.Controls.Find("btSave", true)[0]).PerformClick();
                }
                var read = new ClientConfig(Path.Combine(dir, "client.config"));
                Assert.Equal(1, read.Count);
                // The connection is read by index, since its name has changed to "Second".
                Assert.Equal("Second", read[0].CID);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }
    }
}
