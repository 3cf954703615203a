using System;
using System.IO;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// The OPC DA driver (091) over the OPC channel (023) needs an OPC server through COM, which
    /// only Windows has: here its connect fails, and the driver marks its items with a
    /// communication error instead of subscribing.
    /// </summary>
    public class OpcDriverTests
    {
        [Fact]
        public void WithoutAnOpcServerTheDriverReportsACommunicationError()
        {
            var channel = new ChannelsManager(DriverPluginTests.PluginFolder("Channels")).CreateChannelInstance(new Guid("829F8848-20B9-41aa-B3AD-2EB9E5531E49"), "opc", Guid.NewGuid());
            var reader = XmlReader.Create(new StringReader("<ChannelParams><OPCServer>Vendor.Server.1</OPCServer></ChannelParams>"));
            reader.MoveToContent();
            channel.LoadFromXML(reader);
            var driver = (IClientUpdatesDriver)new DriversManager(DriverPluginTests.PluginFolder("Drivers")).CreateDriverInstance(new Guid("CAE00480-122A-4a42-AEE2-D6F0DE5A29F4"), channel);
            var variable = new DoubleCommunicationVariable("tag", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            driver.CreateCommunicationParameters(variable);
            var item = new UpdaterItem(variable);
            var items = new UpdaterItemsList();
            items.Add(item);
            driver.RegisterData(items);
            UpdaterItem failed = null;
            driver.OnCommunicationError += (d, i) => failed = i;
            driver.InitDriver(null);

            driver.UpdateItem(item);
            Assert.False(channel.Opened);
            Assert.Same(item, failed);
            Assert.Equal(ValueQuality.CommunicationError, variable.GetValueData(ValueSelection.Input).Quality);
        }
    }
}
