using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
    /// The IEC 60870-5-104 client driver (123) against the server driver (125), both in this
    /// process on loopback: the client starts data transfer, reads the server's value through its
    /// general interrogation and sends a double command that the server takes as its write value.
    /// </summary>
    public class Iec104ClientTests
    {
        static readonly Guid ServerDriver = new Guid("2cfd50f9-dc1e-4c4b-bac6-c6a9a23f548d");
        static readonly Guid ClientDriver = new Guid("c6e410fe-afe4-48ca-927e-3961d1e4f3a9");

        static XmlReader XmlOf(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        static IClientUpdatesDriver Driver(Guid type, int port, params (CommunicationVariable variable, string address)[] variables)
        {
            IDataUpdateChannel channel = new TcpClientUpdateChannel { Name = "iec104", InstanceGUID = Guid.NewGuid() };
            channel.LoadFromXML(XmlOf($"<ChannelParams><Host>127.0.0.1</Host><Port>{port}</Port></ChannelParams>"));
            var driver = (IClientUpdatesDriver)new DriversManager(DriverPluginTests.PluginFolder("Drivers")).CreateDriverInstance(type, channel);
            var items = new UpdaterItemsList();
            foreach (var (variable, address) in variables)
            {
                driver.LoadCommunicationParametersFromXML(variable, XmlOf("<CommParams>" + address + "</CommParams>"));
                items.Add(new UpdaterItem(variable));
            }
            driver.RegisterData(items);
            driver.InitDriver(null);
            return driver;
        }

        [Fact]
        public void ClientReadsTheServersValueAndSendsACommand()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var served = new DoubleCommunicationVariable("p", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            served.SetDoubleValue(ValueSelection.Output, 21.5, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
            var switched = new DoubleCommunicationVariable("s", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            var server = Driver(ServerDriver, port,
                (served, "<InformationObjectAddress>100</InformationObjectAddress><TelegramType>M_ME_NC_1</TelegramType>"),
                (switched, "<InformationObjectAddress>200</InformationObjectAddress><TelegramType>C_DC_NA_1</TelegramType>"));
            var read = new DoubleCommunicationVariable("p", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            var command = new DoubleCommunicationVariable("s", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            var client = Driver(ClientDriver, port,
                (read, "<InformationObjectAddress>100</InformationObjectAddress><TelegramType>M_ME_NC_1</TelegramType>"),
                (command, "<InformationObjectAddress>200</InformationObjectAddress><TelegramType>C_DC_NA_1</TelegramType>"));
            var serverItem = new UpdaterItem(served);
            var clientItem = new UpdaterItem(read);
            try
            {
                // The runtime's update cycles of both drivers (the client's paces itself by 100 ms).
                Func<Func<bool>, bool> cycleUntil = done =>
                {
                    for (int i = 0; i < 100 && !done(); i++) { server.UpdateItem(serverItem); client.UpdateItem(clientItem); }
                    return done();
                };
                Assert.True(cycleUntil(() => read.GetDouble(ValueSelection.Input, out _, ValueTransformation.None) == 21.5));

                command.SetDoubleValue(ValueSelection.Output, 2, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                Assert.True(client.WriteItem(new UpdaterItem(command)));
                Assert.True(cycleUntil(() => switched.GetDouble(ValueSelection.Output, out _, ValueTransformation.None) == 2));
            }
            finally { client.StopDriver(); server.StopDriver(); }
        }

        // An interrogation item is a command type the client queues (IsSupportedCommandType), so its
        // write goes out as one C_IC object: address 0 and qualifier 20 + group, here group 0.
        [Fact]
        public void AnInterrogationCommandIsBuiltAsAWholeFrame()
        {
            var telecontrol = Assembly.LoadFrom(DriverPluginTests.PluginFolder("Drivers") + "RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol.dll");
            Func<string, Type> type = name => telecontrol.GetType("RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol." + name, true);
            object builder = Activator.CreateInstance(type("TelegramBuilder"), Activator.CreateInstance(type("TelecontrolSharedDriverParameters")));
            type("TelegramBuilder").GetMethod("BuildCommandAPDU").Invoke(builder,
                new[] { Enum.Parse(type("ASDU_Types"), "C_IC_NA_1"), 0, Enum.Parse(type("ASDU_Transmission_Causes"), "ACTIVATION"), 0 });
            var frame = (byte[])type("TelegramBuilder").GetProperty("Buffer").GetValue(builder);
            // Start, length 14, control field, type 100, 1 object, cause 6, originator 1, common
            // address 1, object address 0, qualifier 20.
            Assert.Equal(new byte[] { 0x68, 14, 0, 0, 0, 0, 100, 1, 6, 1, 1, 0, 0, 0, 0, 20 }, frame.Take(16).ToArray());
        }
    }
}
