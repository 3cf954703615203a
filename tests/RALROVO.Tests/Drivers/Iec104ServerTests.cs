using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// The IEC 60870-5-104 server driver (125) listens on the TCP channel's address; a stand-in
    /// controlling station on loopback starts data transfer, runs a test frame and a general
    /// interrogation that brings the registered value.
    /// </summary>
    public class Iec104ServerTests
    {
        static readonly Guid ServerDriver = new Guid("2cfd50f9-dc1e-4c4b-bac6-c6a9a23f548d");

        static string PluginFolder(string kind)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "plugins", kind)))
                    return Path.Combine(dir.FullName, "plugins", kind) + Path.DirectorySeparatorChar;
            throw new DirectoryNotFoundException("plugins/" + kind);
        }

        static XmlReader XmlOf(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        static byte[] Exchange(NetworkStream stream, byte control)
        {
            stream.Write(new byte[] { 0x68, 0x04, control, 0, 0, 0 }, 0, 6);
            var reply = new byte[6];
            for (int read = 0, n; read < 6; read += n)
                if ((n = stream.Read(reply, read, 6 - read)) == 0) throw new EndOfStreamException();
            return reply;
        }

        /// <summary>The next I-format APDU; S-format acknowledgements are passed over.</summary>
        static byte[] ReadApdu(NetworkStream stream)
        {
            while (true)
            {
                var head = new byte[2];
                Fill(stream, head);
                var apdu = new byte[2 + head[1]];
                head.CopyTo(apdu, 0);
                Fill(stream, apdu, 2);
                if ((apdu[2] & 0x01) == 0) return apdu;
            }
        }

        static void Fill(NetworkStream stream, byte[] buffer, int from = 0)
        {
            for (int read = from, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) throw new EndOfStreamException();
        }

        /// <summary>The server driver on the TCP channel at a free loopback port; driverParams and the channel's messages when given.</summary>
        static IClientUpdatesDriver Server(out int port, string driverParams = null, DataTransmittedDelegate messages = null)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var channel = new TcpClientUpdateChannel { Name = "iec104", InstanceGUID = Guid.NewGuid() };
            channel.LoadFromXML(XmlOf($"<ChannelParams><Host>127.0.0.1</Host><Port>{port}</Port></ChannelParams>"));
            if (messages != null)
                channel.OnDataTransmitted += messages;
            var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(ServerDriver, channel);
            if (driverParams != null)
                driver.LoadFromXML(XmlOf(driverParams));
            return driver;
        }

        /// <summary>One measured value (short float) at object 100, registered with the driver.</summary>
        static UpdaterItem RegisterValue(IClientUpdatesDriver driver)
        {
            var variable = new DoubleCommunicationVariable("p", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(variable, XmlOf("<CommParams><InformationObjectAddress>100</InformationObjectAddress><TelegramType>M_ME_NC_1</TelegramType></CommParams>"));
            var item = new UpdaterItem(variable);
            driver.RegisterData(new UpdaterItemsList { item });
            return item;
        }

        /// <summary>A station connected to the server once the runtime's update cycle marked the connection initialized.</summary>
        static NetworkStream Connect(TcpClient station, int port, IClientUpdatesDriver driver, UpdaterItem item)
        {
            for (int i = 0; !station.Connected; i++)
            {
                try { station.Connect(IPAddress.Loopback, port); }
                catch (SocketException) when (i < 50) { Thread.Sleep(100); }
            }
            var stream = station.GetStream();
            stream.ReadTimeout = 10000;
            for (int i = 0; i < 50; i++)
            {
                driver.UpdateItem(item);
                Thread.Sleep(20);
            }
            return stream;
        }

        [Fact]
        public void ServerConfirmsStartOfDataTransferAndAnswersAGeneralInterrogation()
        {
            var driver = Server(out int port);
            var variable = new DoubleCommunicationVariable("p", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(variable, XmlOf("<CommParams><InformationObjectAddress>100</InformationObjectAddress><TelegramType>M_ME_NC_1</TelegramType></CommParams>"));
            // The value the runtime hands the driver; the update cycle takes it over when the station connects.
            variable.SetDoubleValue(ValueSelection.Output, 21.5, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
            var item = new UpdaterItem(variable);
            var items = new UpdaterItemsList();
            items.Add(item);
            driver.RegisterData(items);
            try
            {
                using (var station = new TcpClient())
                {
                    var stream = Connect(station, port, driver, item);

                    Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0, 0, 0 }, Exchange(stream, 0x07)); // STARTDT act -> con
                    Assert.Equal(new byte[] { 0x68, 0x04, 0x83, 0, 0, 0 }, Exchange(stream, 0x43)); // TESTFR act -> con

                    // C_IC_NA_1 (100), activation (cause 6), common address 1, object 0, station interrogation (20).
                    var interrogation = new byte[] { 0x68, 0x0E, 0, 0, 0, 0, 100, 1, 6, 0, 1, 0, 0, 0, 0, 20 };
                    stream.Write(interrogation, 0, interrogation.Length);
                    var confirmation = ReadApdu(stream);
                    Assert.Equal(new byte[] { 100, 7 }, new[] { confirmation[6], confirmation[8] }); // activation confirmed
                    var values = ReadApdu(stream);
                    Assert.Equal(13, values[6]); // M_ME_NC_1, short float
                    Assert.Equal(100, values[12] | values[13] << 8 | values[14] << 16);
                    Assert.Equal(21.5f, BitConverter.ToSingle(values, 15));
                    var termination = ReadApdu(stream);
                    Assert.Equal(new byte[] { 100, 10 }, new[] { termination[6], termination[8] }); // activation terminated
                }
            }
            finally { driver.StopDriver(); }
        }

        [Fact]
        public void ServerAnswersAGeneralInterrogationWithATimeTaggedSinglePoint()
        {
            var driver = Server(out int port);
            var variable = new DoubleCommunicationVariable("p", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(variable, XmlOf("<CommParams><InformationObjectAddress>100</InformationObjectAddress><TelegramType>M_SP_TB_1</TelegramType></CommParams>"));
            variable.SetDoubleValue(ValueSelection.Output, 1, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
            var item = new UpdaterItem(variable);
            var items = new UpdaterItemsList();
            items.Add(item);
            driver.RegisterData(items);
            try
            {
                using (var station = new TcpClient())
                {
                    // The update cycle stamps the value it takes over with its own time.
                    var before = DateTime.UtcNow.AddSeconds(-1);
                    var stream = Connect(station, port, driver, item);
                    Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0, 0, 0 }, Exchange(stream, 0x07)); // STARTDT act -> con

                    var interrogation = new byte[] { 0x68, 0x0E, 0, 0, 0, 0, 100, 1, 6, 0, 1, 0, 0, 0, 0, 20 };
                    stream.Write(interrogation, 0, interrogation.Length);
                    var confirmation = ReadApdu(stream);
                    Assert.Equal(new byte[] { 100, 7 }, new[] { confirmation[6], confirmation[8] }); // activation confirmed
                    // M_SP_TB_1 (30), one object: address 100, state on, then the value's time tag
                    // (milliseconds of the minute, minute, hour, day, month, year of the century).
                    var values = ReadApdu(stream);
                    Assert.Equal(new byte[] { 21, 30, 1, 100, 0, 0, 1 }, new[] { values[1], values[6], values[7] }.Concat(values.Skip(12).Take(4)).ToArray());
                    var stamp = new DateTime(2000 + values[22], values[21], values[20], values[19], values[18], 0, DateTimeKind.Utc).AddMilliseconds(values[16] | values[17] << 8);
                    Assert.InRange(stamp, before, DateTime.UtcNow);
                }
            }
            finally { driver.StopDriver(); }
        }

        [Fact]
        public void ServerConfirmsACommandOnlyForARegisteredAddress()
        {
            var driver = Server(out int port);
            var variable = new DoubleCommunicationVariable("p", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(variable, XmlOf("<CommParams><InformationObjectAddress>100</InformationObjectAddress><TelegramType>M_ME_NC_1</TelegramType></CommParams>"));
            var switched = new DoubleCommunicationVariable("s", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(switched, XmlOf("<CommParams><InformationObjectAddress>200</InformationObjectAddress><TelegramType>C_DC_NA_1</TelegramType></CommParams>"));
            var item = new UpdaterItem(variable);
            var items = new UpdaterItemsList();
            items.Add(item);
            items.Add(new UpdaterItem(switched));
            driver.RegisterData(items);
            try
            {
                using (var station = new TcpClient())
                {
                    var stream = Connect(station, port, driver, item);
                    Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0, 0, 0 }, Exchange(stream, 0x07)); // STARTDT act -> con

                    // C_DC_NA_1 (46), activation, common address 1, double command on (2): object 200 is
                    // registered and confirmed (cause 7), object 300 is not and gets cause 47.
                    var known = new byte[] { 0x68, 0x0E, 0, 0, 0, 0, 46, 1, 6, 0, 1, 0, 200, 0, 0, 2 };
                    stream.Write(known, 0, known.Length);
                    var reply = ReadApdu(stream);
                    Assert.Equal(new byte[] { 46, 7 }, new[] { reply[6], reply[8] });
                    var unknown = new byte[] { 0x68, 0x0E, 2, 0, 0, 0, 46, 1, 6, 0, 1, 0, 0x2C, 1, 0, 2 };
                    stream.Write(unknown, 0, unknown.Length);
                    reply = ReadApdu(stream);
                    Assert.Equal(new byte[] { 46, 47 }, new[] { reply[6], reply[8] });
                }
            }
            finally { driver.StopDriver(); }
        }

        [Fact]
        public void ServerSendsTheTerminationOnceTheStationAcknowledgesAFullWindow()
        {
            // k = 2: the confirmation and the value fill the send window, so the termination
            // waits for the station's S-frame.
            var driver = Server(out int port, "<DriverParams><K>2</K></DriverParams>");
            var item = RegisterValue(driver);
            try
            {
                using (var station = new TcpClient())
                {
                    var stream = Connect(station, port, driver, item);
                    Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0, 0, 0 }, Exchange(stream, 0x07)); // STARTDT act -> con

                    var interrogation = new byte[] { 0x68, 0x0E, 0, 0, 0, 0, 100, 1, 6, 0, 1, 0, 0, 0, 0, 20 };
                    stream.Write(interrogation, 0, interrogation.Length);
                    Assert.Equal(7, ReadApdu(stream)[8]); // activation confirmed
                    Assert.Equal(13, ReadApdu(stream)[6]); // the value
                    Thread.Sleep(1000);
                    stream.Write(new byte[] { 0x68, 0x04, 0x01, 0, 4, 0 }, 0, 6); // S-frame, N(R) = 2
                    var termination = ReadApdu(stream);
                    Assert.Equal(new byte[] { 100, 10 }, new[] { termination[6], termination[8] });
                }
            }
            finally { driver.StopDriver(); }
        }

        [Fact]
        public void ServerDropsTheConnectionOfAStationThatClosedIt()
        {
            var removed = new ManualResetEventSlim();
            var driver = Server(out int port, messages: d => { if (d.Comment != null && d.Comment.Contains("Client socket removed")) removed.Set(); });
            var item = RegisterValue(driver);
            try
            {
                using (var station = new TcpClient())
                {
                    var stream = Connect(station, port, driver, item);
                    Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0, 0, 0 }, Exchange(stream, 0x07)); // STARTDT act -> con
                }
                // Well before the 5 * T3 (150 s) of silence that would end it otherwise.
                Assert.True(removed.Wait(5000));
            }
            finally { driver.StopDriver(); }
        }
    }
}
