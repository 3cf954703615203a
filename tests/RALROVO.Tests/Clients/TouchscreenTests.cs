using System;
using System.IO;
using RALROVO.AlvoTix.Client.Configurator;
using RALROVO.AlvoTix.Touchscreen;
using Xunit;

namespace RALROVO.Tests.Clients
{
    [Collection("AlvoTix runtime on 12345")] // one WinForms test at a time
    public class TouchscreenTests
    {
        // A touchscreen configuration made with 167 (common settings and a runtime connection) is
        // what 211 starts from: its reader takes the visual definition and the connection.
        [Fact]
        public void ReadsTheConfigurationTheConfiguratorWrites()
        {
            string file = Path.Combine(Path.GetTempPath(), "touch_" + Guid.NewGuid().ToString("N") + ".config");
            var manager = new ClientConfigurationManager();
            foreach (IClientConfigurationProperties client in manager.GetClients())
                if (client.ID == "Touchscreen")
                    manager.ClientConfiguration.ClientConfigurationProperties = client;
            var properties = (RALROVO.AlvoTix.Client.Configurator.Clients.Properties.TouchscreenCommonProperties)manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl;
            manager.ClientConfiguration.ClientCommon.FillValues(properties);
            properties.tbVisualDefinitionFile.Text = "/tmp/visuals.xml";
            manager.ClientConfiguration.ClientCommon.GetValues(properties);
            manager.ClientConfiguration.ClientConfig.SaveClientCommonSpecificToXml += manager.ClientConfiguration.ClientCommon.SaveToXML;
            manager.CreateNewConnection("AlvoTix", "127.0.0.1", 12345, "admin", "CHANGE_ME");
            Assert.True(manager.SaveConfiguration(file));

            var touchscreen = new TouchscreenConfiguration();
            touchscreen.Load(file);
            Assert.Equal("/tmp/visuals.xml", touchscreen.VisualDefinitionFile);
            Assert.Equal(1, touchscreen.ClientsConfig.Count);
            Assert.Equal(12345, touchscreen.ClientsConfig["AlvoTix"].Port);
            File.Delete(file);
        }
    }
}
