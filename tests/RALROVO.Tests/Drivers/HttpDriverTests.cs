using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// The SunnyWebBox driver (120) over the generic channel (022) polls the plant overview by
    /// JSON-RPC from a stand-in WebBox on loopback.
    /// </summary>
    public class HttpDriverTests
    {
        static readonly Guid GenericChannel = new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1");
        static readonly Guid SunnyDriver = new Guid("BFFBB4FB-1848-476e-94CC-49093EDF3706");

        static string PluginFolder(string kind)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "plugins", kind)))
                    return Path.Combine(dir.FullName, "plugins", kind) + Path.DirectorySeparatorChar;
            throw new DirectoryNotFoundException("plugins/" + kind);
        }

        static XmlReader Xml(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void WebBoxDriverReadsThePlantOverview()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var webBox = new HttpListener();
            webBox.Prefixes.Add($"http://127.0.0.1:{port}/");
            webBox.Start();
            string request = null;
            var serve = new Thread(() =>
            {
                var context = webBox.GetContext();
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                var body = Encoding.UTF8.GetBytes("{\"format\":\"JSON\",\"result\":{\"overview\":[{\"meta\":\"GriPwr\",\"name\":\"Power\",\"value\":\"1234.5\",\"unit\":\"W\"}]},\"proc\":\"GetPlantOverview\",\"version\":\"1.0\",\"id\":\"1\"}");
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }) { IsBackground = true };
            serve.Start();
            try
            {
                var channel = new ChannelsManager(PluginFolder("Channels")).CreateChannelInstance(GenericChannel, "http", Guid.NewGuid());
                var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(SunnyDriver, channel);
                Assert.True(driver.SupportsChannel(GenericChannel));
                driver.LoadFromXML(Xml($"<DriverParams><Host>127.0.0.1</Host><Port>{port}</Port></DriverParams>"));
                var power = new DoubleCommunicationVariable("power", "W", ValueAccess.Read, 0, Guid.NewGuid());
                driver.LoadCommunicationParametersFromXML(power, Xml("<CommParams><DeviceType>WebBox</DeviceType><Meta>GriPwr</Meta></CommParams>"));
                var item = new UpdaterItem(power);
                var items = new UpdaterItemsList();
                items.Add(item);
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;

                driver.UpdateItem(item);

                Assert.True(serve.Join(5000));
                Assert.Contains("GetPlantOverview", request);
                Assert.Null(failed);
                Assert.Equal(1234.5, power.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
            }
            finally { webBox.Close(); }
        }
    
        /// <summary>
        /// The Bawit driver (222) asks the energy portal's web service for a data point's last
        /// value through its SOAP proxy; the proxy's endpoint setting points at a stand-in portal
        /// on loopback that answers with a one-row data set.
        /// </summary>
        [Fact]
        public void BawitDriverReadsTheLastValueFromThePortalWebService()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var portal = new HttpListener();
            portal.Prefixes.Add($"http://127.0.0.1:{port}/");
            portal.Start();
            string request = null;
            var serve = new Thread(() =>
            {
                var context = portal.GetContext();
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                var table = new System.Data.DataTable("Values");
                table.Columns.Add("Value", typeof(double));
                table.Rows.Add(42.5);
                var set = new System.Data.DataSet("Data");
                set.Tables.Add(table);
                // The data set as the service serializes it: its schema and a diffgram.
                var document = new XmlDocument();
                using (var writer = document.CreateNavigator().AppendChild())
                    new System.Xml.Serialization.XmlSerializer(typeof(System.Data.DataSet)).Serialize(writer, set);
                string xml = document.DocumentElement.InnerXml;
                var body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><t:PPUGetValuesLastResponse xmlns:t=\"http://tempuri.org/\"><t:PPUGetValuesLastResult>"
                    + xml + "</t:PPUGetValuesLastResult></t:PPUGetValuesLastResponse></s:Body></s:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }) { IsBackground = true };
            serve.Start();
            try
            {
                var drivers = new DriversManager(PluginFolder("Drivers"));
                var bawit = new Guid("6C4FC11C-B349-4a0f-BD96-6AF8A591B613");
                var settings = drivers.GetFactoryInstance(bawit).GetType().Assembly.GetType("RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit.Properties.Settings");
                var defaults = (System.Configuration.SettingsBase)settings.GetProperty("Default").GetValue(null);
                defaults["RALROVO_JalmeDor_SCADA_Runtime_Drivers_Bawit_eu_bawit_www_PPUService"] = $"http://127.0.0.1:{port}/PPUService.svc";
                var channel = new ChannelsManager(PluginFolder("Channels")).CreateChannelInstance(GenericChannel, "http", Guid.NewGuid());
                var driver = (IClientUpdatesDriver)drivers.CreateDriverInstance(bawit, channel);
                Assert.True(driver.SupportsChannel(GenericChannel));
                var energy = new DoubleCommunicationVariable("energy", "kWh", ValueAccess.Read, 0, Guid.NewGuid());
                driver.LoadCommunicationParametersFromXML(energy, Xml("<CommParams><ObjectId>17</ObjectId><DataPointId>4</DataPointId></CommParams>"));
                var item = new UpdaterItem(energy);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                driver.InitDriver(null);

                driver.UpdateItem(item);

                Assert.True(serve.Join(5000));
                Assert.Contains("<objectId>17</objectId>", request);
                Assert.Null(failed);
                Assert.Equal(42.5, energy.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
            }
            finally { portal.Close(); }
        }
    }
}
