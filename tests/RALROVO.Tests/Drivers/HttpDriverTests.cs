/*
 * Exercises HTTP- and SOAP-based driver plug-ins over the generic channel against HttpListener
 * servers on loopback. Each test gets a free port by briefly starting a TcpListener on port 0. A
 * background thread serves a fixed number of requests and records what it received. The test then
 * loads driver and variable parameters from XML, calls UpdateItem or WriteItem, and checks the
 * captured request and the resulting value or error event. Serving threads are joined with a 5 s
 * limit so a missing request fails the test instead of hanging it, and one test round-trips driver
 * parameters through SaveToXML and LoadFromXML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// Factory ids handed to CreateDriverInstance; GenericChannel is also the id each driver
        /// must accept in SupportsChannel.
        /// </summary>
        static readonly Guid GenericChannel = new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1");
        static readonly Guid SunnyDriver = new Guid("BFFBB4FB-1848-476e-94CC-49093EDF3706");
        static readonly Guid RcWeatherDriver = new Guid("D59D218E-3C36-4470-9C53-3E68A4F5A377");

        /// <summary>
        /// Same search as DriverPluginTests.PluginFolder: the nearest ancestor of the base
        /// directory that has plugins/&lt;kind&gt;, returned with a trailing separator.
        /// </summary>
        static string PluginFolder(string kind)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "plugins", kind)))
                    return Path.Combine(dir.FullName, "plugins", kind) + Path.DirectorySeparatorChar;
            throw new DirectoryNotFoundException("plugins/" + kind);
        }

        /// <summary>
        /// Reader positioned on the root element, as the LoadFromXML calls receive it.
        /// </summary>
        static XmlReader Xml(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void WebBoxDriverReadsThePlantOverview()
        {
            // Binds port 0 only to learn a free port number, then releases it so HttpListener can
            // take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var webBox = new HttpListener();
            // The HttpListener prefix must end with a slash; this one accepts any path on the
            // port.
            webBox.Prefixes.Add($"http://127.0.0.1:{port}/");
            webBox.Start();
            string request = null;
            var serve = new Thread(() =>
            {
                // Serves exactly one request. GetContext blocks until the driver posts, and the
                // body is kept for the GetPlantOverview check.
                var context = webBox.GetContext();
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                // JSON-RPC reply whose overview has one entry with meta GriPwr and the value
                // "1234.5" as a string. The test expects the driver to pick this entry by the
                // variable's Meta parameter and store 1234.5.
                var body = Encoding.UTF8.GetBytes("{\"format\":\"JSON\",\"result\":{\"overview\":[{\"meta\":\"GriPwr\",\"name\":\"Power\",\"value\":\"1234.5\",\"unit\":\"W\"}]},\"proc\":\"GetPlantOverview\",\"version\":\"1.0\",\"id\":\"1\"}");
                // Setting the content length before writing sends the body unchunked.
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
                // Host and port are given in the driver's own parameters; the channel here is
                // created without any.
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

                // Join bounds the wait to 5 s and ensures request has been assigned before it is
                // inspected.
                Assert.True(serve.Join(5000));
                Assert.Contains("GetPlantOverview", request);
                // A successful poll must not raise the error event.
                Assert.Null(failed);
                Assert.Equal(1234.5, power.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
            }
            finally { webBox.Close(); }
        }
    
        /// <summary>
        /// 040 Daikin POSTs binary frames to a stand-in gateway on loopback: the unit-property and
        /// status reads (the status record of unit 5 carries the setpoint at 24), then a setpoint
        /// write for unit 5 (mask 16, value at 48) that the gateway acknowledges with unit 5's bit.
        /// </summary>
        [Fact]
        public void DaikinDriverPollsAndWritesTheSetpointOfAUnit()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var gateway = new HttpListener();
            // With the /cmd/ prefix, only requests under that path reach this listener.
            gateway.Prefixes.Add($"http://127.0.0.1:{port}/cmd/");
            gateway.Start();
            var requests = new List<byte[]>();
            var serve = new Thread(() =>
            {
                // Exactly three exchanges are served: the two made during UpdateItem and the write
                // made by WriteItem. A fourth request would get no answer.
                for (int i = 0; i < 3; i++)
                {
                    var context = gateway.GetContext();
                    // Reads the whole body by its content length, looping because a stream read
                    // may return fewer bytes.
                    var request = new byte[context.Request.ContentLength64];
                    for (int read = 0; read < request.Length; )
                        read += context.Request.InputStream.Read(request, read, request.Length - read);
                    requests.Add(request);
                    // A frame starts with two ints in BitConverter byte order: the total length at
                    // offset 0 and the command at offset 4, as the write frame (56, 70006) below
                    // shows.
                    int command = BitConverter.ToInt32(request, 4);
                    // The reply size depends on the command: 10784 bytes for 70002, 64 for 70004
                    // and 36 for anything else. The reply repeats its own length at 0 and answers
                    // with command + 1 at 4, so 70004 becomes 70005.
                    var body = new byte[command == 70002 ? 10784 : command == 70004 ? 64 : 36];
                    BitConverter.GetBytes(body.Length).CopyTo(body, 0);
                    BitConverter.GetBytes(command + 1).CopyTo(body, 4);
                    // Only the 70004 reply carries data: a record at offset 32 whose first byte is
                    // unit 5 and whose float at record offset 24 (byte 56) is 22.5. That is the
                    // value the setpoint read must produce.
                    if (command == 70004)
                    {
                        body[32] = 5;
                        BitConverter.GetBytes(22.5f).CopyTo(body, 32 + 24);
                    }
                    // The 70006 reply sets bit 5 of byte 20 (value 32), which is unit 5's bit in
                    // the acknowledgement.
                    if (command == 70006)
                        body[20] = 1 << 5;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true };
            serve.Start();
            try
            {
                var channel = new ChannelsManager(PluginFolder("Channels")).CreateChannelInstance(GenericChannel, "http", Guid.NewGuid());
                var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(new Guid("f938a622-264a-48a3-822d-4fc76f3e6b2b"), channel);
                Assert.True(driver.SupportsChannel(GenericChannel));
                driver.LoadFromXML(Xml($"<DriverParams><Host>127.0.0.1</Host><Port>{port}</Port></DriverParams>"));
                var setpoint = new DoubleCommunicationVariable("setpoint", "C", ValueAccess.ReadWrite, 0, Guid.NewGuid());
                // Address 5 and SetTemp tie the variable to unit 5's setpoint, the field the 70004
                // reply fills at byte 56.
                driver.LoadCommunicationParametersFromXML(setpoint, Xml("<CommParams><Address>5</Address><VariableKind>SetTemp</VariableKind></CommParams>"));
                var item = new UpdaterItem(setpoint);
                var items = new UpdaterItemsList();
                items.Add(item);
                driver.RegisterData(items);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;

                driver.UpdateItem(item);
                Assert.Equal(22.5, setpoint.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
                setpoint.SetDoubleValue(ValueSelection.Output, 24.5, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                // Writing 24.5 sends the third frame; WriteItem returning true depends on the
                // reply carrying unit 5's bit.
                Assert.True(driver.WriteItem(item));

                Assert.True(serve.Join(5000));
                Assert.Null(failed);
                // The second request is 32 bytes long and selects unit 5 by bit 5 of byte 16.
                Assert.Equal(32, requests[1].Length);
                Assert.Equal(1 << 5, requests[1][16]);
                var write = requests[2];
                // The write frame read as ten ints: length 56, command 70006, 1, five zeros, unit
                // 5 and mask 16. The float setpoint follows at byte 48, inside the 56-byte frame.
                Assert.Equal(new[] { 56, 70006, 1, 0, 0, 0, 0, 0, 5, 16 }, Enumerable.Range(0, 10).Select(n => BitConverter.ToInt32(write, n * 4)));
                Assert.Equal(24.5f, BitConverter.ToSingle(write, 48));
            }
            finally { gateway.Close(); }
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
                // One-row data set named Data with a Values table holding 42.5 in column Value,
                // the number the driver must return.
                var table = new System.Data.DataTable("Values");
                table.Columns.Add("Value", typeof(double));
                table.Rows.Add(42.5);
                var set = new System.Data.DataSet("Data");
                set.Tables.Add(table);
                // The data set as the service serializes it: its schema and a diffgram.
                var document = new XmlDocument();
                // Serializing into an XmlDocument lets the outer wrapper element be dropped: only
                // its inner XML goes inside PPUGetValuesLastResult.
                using (var writer = document.CreateNavigator().AppendChild())
                    new System.Xml.Serialization.XmlSerializer(typeof(System.Data.DataSet)).Serialize(writer, set);
                string xml = document.DocumentElement.InnerXml;
                // SOAP 1.1 envelope whose PPUGetValuesLastResult element wraps the serialized data
                // set.
                var body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><t:PPUGetValuesLastResponse xmlns:t=\"http://tempuri.org/\"><t:PPUGetValuesLastResult>"
                    + xml + "</t:PPUGetValuesLastResult></t:PPUGetValuesLastResponse></s:Body></s:Envelope>");
                // SOAP 1.1 responses are sent as text/xml.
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
                // The web service endpoint is an application setting in the driver's assembly. The
                // test reaches that assembly's Settings class by reflection and overwrites a value
                // on its static Default instance, so the proxy calls the loopback port. The change
                // stays in effect for the rest of the process.
                var settings = drivers.GetFactoryInstance(bawit).GetType().Assembly.GetType("RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit.Properties.Settings");
                var defaults = (System.Configuration.SettingsBase)settings.GetProperty("Default").GetValue(null);
                defaults["RALROVO_JalmeDor_SCADA_Runtime_Drivers_Bawit_eu_bawit_www_PPUService"] = $"http://127.0.0.1:{port}/PPUService.svc";
                var channel = new ChannelsManager(PluginFolder("Channels")).CreateChannelInstance(GenericChannel, "http", Guid.NewGuid());
                var driver = (IClientUpdatesDriver)drivers.CreateDriverInstance(bawit, channel);
                Assert.True(driver.SupportsChannel(GenericChannel));
                var energy = new DoubleCommunicationVariable("energy", "kWh", ValueAccess.Read, 0, Guid.NewGuid());
                // ObjectId 17 must appear as an objectId element in the SOAP request, as asserted
                // below.
                driver.LoadCommunicationParametersFromXML(energy, Xml("<CommParams><ObjectId>17</ObjectId><DataPointId>4</DataPointId></CommParams>"));
                var item = new UpdaterItem(energy);
                UpdaterItem failed = null;
                driver.OnCommunicationError += (d, i) => failed = i;
                // No RegisterData here; InitDriver is called with null before the single
                // UpdateItem.
                driver.InitDriver(null);

                driver.UpdateItem(item);

                Assert.True(serve.Join(5000));
                // Proves the variable's ObjectId was carried into the request body.
                Assert.Contains("<objectId>17</objectId>", request);
                Assert.Null(failed);
                Assert.Equal(42.5, energy.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
            }
            finally { portal.Close(); }
        }

        /// <summary>
        /// The Bawit driver's portal login, saved in its DriverParams as the channel configuration
        /// saves a driver, comes back when that configuration is loaded into a new driver.
        /// </summary>
        [Fact]
        public void BawitDriverKeepsItsPortalLoginThroughSaveAndLoad()
        {
            var drivers = new DriversManager(PluginFolder("Drivers"));
            var bawit = new Guid("6C4FC11C-B349-4a0f-BD96-6AF8A591B613");
            var channel = new ChannelsManager(PluginFolder("Channels")).CreateChannelInstance(GenericChannel, "http", Guid.NewGuid());
            var driver = drivers.CreateDriverInstance(bawit, channel);
            // Loads a login, then saves the driver's parameters inside a DriverParams element the
            // test writes itself, the way a channel configuration wraps each driver.
            driver.LoadFromXML(Xml("<DriverParams><User>plant</User><Password>s3cret</Password></DriverParams>"));
            var saved = new StringWriter();
            // Disposing the writer flushes the saved XML into the StringWriter before it is read.
            using (var writer = XmlWriter.Create(saved))
            {
                writer.WriteStartElement("DriverParams");
                driver.SaveToXML(writer);
                writer.WriteEndElement();
            }
            // A second instance from the same factory loads the saved XML. Its DriverParameters
            // object is read by reflection because the test does not reference its type.
            var reloaded = drivers.CreateDriverInstance(bawit, channel);
            reloaded.LoadFromXML(Xml(saved.ToString()));
            object parameters = reloaded.DriverParameters;
            Assert.Equal("plant", parameters.GetType().GetProperty("User").GetValue(parameters));
            Assert.Equal("s3cret", parameters.GetType().GetProperty("Password").GetValue(parameters));
        }

        /// <summary>
        /// 095 RcWeather asks the weather forecast web service for a value through 102's SOAP client.
        /// The vendor's service can't be had: a loopback stand-in takes the request and fails it
        /// (HTTP 500), which the driver reports as a communication error, keeping the value.
        /// </summary>
        [Fact]
        public void RcWeatherDriverAsksTheWeatherServiceAndReportsItsFailure()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var service = new HttpListener();
            service.Prefixes.Add($"http://127.0.0.1:{port}/");
            service.Start();
            string request = null;
            var serve = new Thread(() =>
            {
                var context = service.GetContext();
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Every call is answered with HTTP 500 and no body.
                context.Response.StatusCode = 500;
                context.Response.Close();
            }) { IsBackground = true };
            serve.Start();
            var channel = new ChannelsManager(PluginFolder("Channels")).CreateChannelInstance(GenericChannel, "http", Guid.NewGuid());
            var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(RcWeatherDriver, channel);
            // The service URL and forecast point id come from the driver's WeatherParameters; the
            // Url points at the loopback listener.
            driver.LoadFromXML(Xml($"<DriverParams><WeatherParameters><Url>http://127.0.0.1:{port}/WeatherForecast</Url><FcstPointId>7</FcstPointId></WeatherParameters></DriverParams>"));
            // Starting value 20 must survive the failed call.
            var temperature = new DoubleCommunicationVariable("temperature", "C", ValueAccess.Read, 20, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(temperature, Xml("<CommParams><Variable>T2m</Variable><FcstHour>3</FcstHour></CommParams>"));
            var item = new UpdaterItem(temperature);
            var items = new UpdaterItemsList();
            items.Add(item);
            driver.RegisterData(items);
            UpdaterItem failed = null;
            driver.OnCommunicationError += (d, i) => failed = i;

            // The listener is stopped even if UpdateItem throws; the one request has already been
            // served by then.
            try { driver.UpdateItem(item); } finally { service.Stop(); }

            Assert.True(serve.Join(5000));
            // The SOAP body must name GetWeatherData in the tempuri.org namespace. It must list
            // fcstPointId, variable and fcstHour in that order, taken from the driver and variable
            // parameters.
            Assert.Contains("<GetWeatherData xmlns=\"http://tempuri.org/\">", request);
            Assert.Contains("<fcstPointId>7</fcstPointId><variable>T2m</variable><fcstHour>3</fcstHour>", request);
            // The HTTP 500 must surface as the error event for this item, not as an exception out
            // of UpdateItem.
            Assert.Same(item, failed);
            Assert.Equal(20.0, temperature.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
        }
    }
}
