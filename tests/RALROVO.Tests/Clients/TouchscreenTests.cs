/*
 * Checks the touchscreen client's start-up path: reading a config the configurator writes, showing
 * a runtime value through a visual definition, the colour of a graph gadget, and closing at once
 * when the config file is missing. The tests that need a runtime start an in-process
 * AlvoTixService on port 12345 and log in through RuntimeTests.Login. Private fields and handlers
 * are reached by reflection, so renaming them breaks these tests. The class shares the single
 * WinForms collection because it loads the static CurrentConfiguration and uses the fixed port.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.Host.WinService;
using RALROVO.EvaluationEngine.FBD.Variables;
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
            // A unique temp path, so the saved file can't collide with one from another run.
            string file = Path.Combine(Path.GetTempPath(), "touch_" + Guid.NewGuid().ToString("N") + ".config");
            var manager = new ClientConfigurationManager();
            // Selects the Touchscreen client among those the manager offers; if none has that ID,
            // the properties stay unset and the cast below fails.
            foreach (IClientConfigurationProperties client in manager.GetClients())
                if (client.ID == "Touchscreen")
                    manager.ClientConfiguration.ClientConfigurationProperties = client;
            var properties = (RALROVO.AlvoTix.Client.Configurator.Clients.Properties.TouchscreenCommonProperties)manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl;
            // FillValues puts the common settings into the edit control, the text box is changed
            // as a user would change it, and GetValues reads the values back.
            manager.ClientConfiguration.ClientCommon.FillValues(properties);
            properties.tbVisualDefinitionFile.Text = "/tmp/visuals.xml";
            manager.ClientConfiguration.ClientCommon.GetValues(properties);
            // With SaveToXML subscribed, the common settings, including the visual definition
            // file, are written along with the connection.
            manager.ClientConfiguration.ClientConfig.SaveClientCommonSpecificToXml += manager.ClientConfiguration.ClientCommon.SaveToXML;
            manager.CreateNewConnection("AlvoTix", "127.0.0.1", 12345, "admin", "CHANGE_ME");
            Assert.True(manager.SaveConfiguration(file));

            var touchscreen = new TouchscreenConfiguration();
            touchscreen.Load(file);
            Assert.Equal("/tmp/visuals.xml", touchscreen.VisualDefinitionFile);
            Assert.Equal(1, touchscreen.ClientsConfig.Count);
            // The connection is looked up by the name it was created with.
            Assert.Equal(12345, touchscreen.ClientsConfig["AlvoTix"].Port);
            File.Delete(file);
        }
    
        // A visual definition (Setpoint setter, Output indicator) on the runtime service's plain
        // project: the touchscreen's own connection brings the runtime's value to its gadget.
        [Fact]
        public void VisualDefinitionShowsTheRuntimeValue()
        {
            string config = Path.Combine(Path.GetTempPath(), "touch_" + Guid.NewGuid().ToString("N") + ".config");
            // A connection to the in-process runtime's fixed port 12345.
            File.WriteAllText(config, "<touchscreenConfig xmlns='http://dev.jalmedor.net/xml/config/client/tcp'><connection cid='AlvoTix'><host>127.0.0.1</host><port>12345</port>" +
                "<credentials><user>admin</user><password>CHANGE_ME</password></credentials></connection></touchscreenConfig>");
            TouchscreenConfiguration.CurrentConfiguration.Load(config);
            AlvoTixService runtime = new AlvoTixService();
            runtime.StartDevice();
            VisualsManipulation visuals = new VisualsManipulation();
            try
            {
                visuals.LoadVisuals(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "touchscreen_visuals.xml"));
                // The touchscreen connects before the value is written, so the value has to reach
                // it through the running connection.
                Assert.True(visuals.StartCommunication()); // as the form starts it
                DeviceAccess access = RALROVO.Tests.Runtime.RuntimeTests.Login(out SocketClient client); // retries until the runtime listens
                VariableImageList list = new VariableImageList();
                // Writes 7.0 to the Setpoint variable; the runtime's plain project carries it to
                // Output, which the indicator shows.
                list.AddVariable(new VariableImage(new Guid("1b0e4a8e-7c2d-4f6a-9e31-5d8c2b7a4f01"), 7.0, VariableType.Double, ValueAttributes.NowAndGood));
                access.AlvoTixDataStorage.SetVariables(list, new RemoteVersion(0, 7, 0, 0));
                client.Close();

                IndicatorGadget indicator = null;
                // m_gadgets is a private ArrayList, and the last IndicatorGadget found in it is
                // kept.
                foreach (object g in (System.Collections.ArrayList)typeof(VisualsManipulation).GetField("m_gadgets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(visuals))
                    if (g is IndicatorGadget)
                        indicator = (IndicatorGadget)g;
                string name = (string)typeof(IndicatorGadget).GetField("m_value_name", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(indicator);
                Assert.Equal("svc://AlvoTix/2c1f5b9f-8d3e-4a7b-8f42-6e9d3c8b5a02", name);
                VariableImage image = null;
                // Polls every 200 ms, up to 50 times or about 10 s, until an image exists and
                // holds 7.0; calling 7.0.Equals avoids casting a value that may have another type.
                for (int i = 0; i < 50 && (image == null || !7.0.Equals(image.Value)); i++)
                {
                    Thread.Sleep(200);
                    image = visuals.GetValueImage(name);
                }
                Assert.Equal(7.0, image.Value);
            }
            finally
            {
                visuals.StopCommunication();
                // Stops the in-process runtime so port 12345 is free for the next test.
                runtime.StopDevice();
                File.Delete(config);
            }
        }

        // A graph gadget takes no transparency: its background given as ARGB hex text with an
        // alpha below FF is read opaque, and the panel shows the graph.
        [Fact]
        public void GraphWithTranslucentHexBackgroundIsShownOpaque()
        {
            string layout = Path.GetTempFileName();
            // 80FFFFFF is white with alpha 0x80 = 128, so the graph should come out as white with
            // alpha 255.
            File.WriteAllText(layout, "<config><TouchScreenObjects><Panel Name='Trend' Guid='" + Guid.NewGuid() + "'><Objects><Graph Kind='Graph'><Location><X>0</X><Y>0</Y><W>300</W><H>200</H></Location>" +
                "<VisualAttributes><BackgroundColor>80FFFFFF</BackgroundColor></VisualAttributes></Graph></Objects></Panel></TouchScreenObjects></config>");
            VisualsManipulation visuals = new VisualsManipulation();
            try
            {
                visuals.LoadVisuals(layout);
                Panel panel = new Panel();
                visuals.PopulatePanel(panel, ((VisualsManipulation.TouchPanel)visuals.Panels[0]).PanelGuid, (b, g) => { });
                // The graph is a direct child of the panel, and there must be exactly one.
                GraphComponent graph = Assert.Single(panel.Controls.OfType<GraphComponent>());
                Assert.Equal(Color.FromArgb(255, 255, 255, 255), graph.BackColor);
            }
            finally
            {
                File.Delete(layout);
            }
        }

        // 211 started on a config file that doesn't exist: "Config file not found" is the only
        // message, and Load closes the form before any communication starts.
        [Fact]
        public void MissingConfigFileEndsTheTouchscreenOnLoad()
        {
            int messages = 0;
            // Runs on the UI thread, pumped by DoEvents below, and every 200 ms it counts and
            // closes the open forms whose type is nested in MessageBox.
            var dismiss = new System.Windows.Forms.Timer { Interval = 200 };
            dismiss.Tick += (s, e) =>
            {
                // ToList takes a copy first, because closing a box changes OpenForms.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToList())
                {
                    messages++;
                    box.Close();
                }
            };
            dismiss.Start();
            // The config path doesn't exist, so Load should report it and close the form.
            var form = new TouchscreenForm("nosuch.config", new Rectangle(0, 0, 640, 480), true, false, false, false, false, 60);
            form.Show();
            // Pumps messages up to 20 times at 100 ms, about 2 s, so that Load runs, the box is
            // dismissed and the form can dispose itself.
            for (int i = 0; i < 20 && !form.IsDisposed; i++)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
            dismiss.Stop();
            // Read before the cleanup Close, so the assertion reflects only Load's own closing.
            bool ended = form.IsDisposed;
            if (!ended)
                form.Close();
            Assert.True(ended);
            // Exactly one box was seen, so no second message followed the missing-config report.
            Assert.Equal(1, messages);
        }
    }
}
