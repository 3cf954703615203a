using System;
using System.IO;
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
    /// controlling station on loopback starts data transfer and runs a test frame.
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

        static byte[] Exchange(NetworkStream stream, byte control)
        {
            stream.Write(new byte[] { 0x68, 0x04, control, 0, 0, 0 }, 0, 6);
            var reply = new byte[6];
            for (int read = 0, n; read < 6; read += n)
                if ((n = stream.Read(reply, read, 6 - read)) == 0) throw new EndOfStreamException();
            return reply;
        }

        [Fact]
        public void ServerConfirmsStartOfDataTransferAndTestFrames()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            IDataUpdateChannel channel = new TcpClientUpdateChannel { Name = "iec104", InstanceGUID = Guid.NewGuid() };
            var reader = XmlReader.Create(new StringReader($"<ChannelParams><Host>127.0.0.1</Host><Port>{port}</Port></ChannelParams>"));
            reader.MoveToContent();
            channel.LoadFromXML(reader);
            var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(ServerDriver, channel);
            var variable = new DoubleCommunicationVariable("p", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
            driver.CreateCommunicationParameters(variable);
            var item = new UpdaterItem(variable);
            var items = new UpdaterItemsList();
            items.Add(item);
            driver.RegisterData(items);
            try
            {
                using (var station = new TcpClient())
                {
                    for (int i = 0; !station.Connected; i++)
                    {
                        try { station.Connect(IPAddress.Loopback, port); }
                        catch (SocketException) when (i < 50) { Thread.Sleep(100); }
                    }
                    var stream = station.GetStream();
                    stream.ReadTimeout = 10000;
                    // The runtime's update cycle marks a new connection initialized.
                    for (int i = 0; i < 50; i++)
                    {
                        driver.UpdateItem(item);
                        Thread.Sleep(20);
                    }

                    Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0, 0, 0 }, Exchange(stream, 0x07)); // STARTDT act -> con
                    Assert.Equal(new byte[] { 0x68, 0x04, 0x83, 0, 0, 0 }, Exchange(stream, 0x43)); // TESTFR act -> con
                }
            }
            finally { driver.StopDriver(); }
        }
    }
}
