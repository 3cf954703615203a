/*
 * Creates the Eesa driver on a serial channel whose port name points to a temp path that does not
 * exist, and then asks it for one value. The test checks that UpdateItem itself reports the failed
 * open through OnCommunicationError for that item, and that the variable keeps its initial value
 * 3. Neither RegisterData nor InitDriver is called first, so UpdateItem alone has to meet the
 * missing port.
 */
using System;
using System.IO;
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
    /// A serial driver (050 Eesa heat meters) through the serial client channel: its own answer to
    /// a port that won't open (PtySerialDriverTests runs serial drivers over socat ptys).
    /// </summary>
    public class SerialDriverTests
    {
        static readonly Guid SerialChannel = new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
        static readonly Guid EesaDriver = new Guid("B7C8D258-36B8-4c4c-805F-53246A961348");

        static XmlReader Xml(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        /// <summary>
        /// Takes the nearest ancestor of the test binaries' directory that holds
        /// plugins/&lt;kind&gt;, with a trailing separator; it throws when none exists.
        /// </summary>
        static string PluginFolder(string kind)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "plugins", kind)))
                    return Path.Combine(dir.FullName, "plugins", kind) + Path.DirectorySeparatorChar;
            throw new DirectoryNotFoundException("plugins/" + kind);
        }

        [Fact]
        public void EesaDriverReportsACommunicationErrorWhenThePortWontOpen()
        {
            IDataUpdateChannel channel = new SerialClientUpdateChannel { Name = "com", InstanceGUID = Guid.NewGuid() };
            // A fresh GUID in the file name makes sure that no device or file exists at this path.
            string missing = Path.Combine(Path.GetTempPath(), "no-such-port-" + Guid.NewGuid().ToString("N"));
            channel.LoadFromXML(Xml($"<ChannelParams><PortName>{missing}</PortName><BaudRate>9600</BaudRate></ChannelParams>"));
            var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(EesaDriver, channel);
            // The channel GUID checked here is the one of the serial client channel the driver was
            // created on.
            Assert.True(driver.SupportsChannel(SerialChannel));
            var variable = new DoubleCommunicationVariable("heat", "kWh", ValueAccess.Read, 3, Guid.NewGuid());
            driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams><Address>2</Address><ValueId>2</ValueId><CommType>BitBus</CommType></CommParams>"));
            var item = new UpdaterItem(variable);
            UpdaterItem failed = null;
            driver.OnCommunicationError += (d, i) => failed = i;

            // Called with no InitDriver and no StopDriver, so the failed open is the only thing
            // that happens.
            driver.UpdateItem(item);

            Assert.Same(item, failed);
            Assert.Equal(3.0, variable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
        }
    }
}
