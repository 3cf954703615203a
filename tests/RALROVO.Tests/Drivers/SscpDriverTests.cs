using System;
using System.IO;
using System.Xml;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.Tests.Sscp;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// 322's SSCP driver from plugins/Drivers as the runtime's updater calls it, on the TCP client
    /// channel (367), against the SSCP peer of Sscp/SscpClientTests.
    /// </summary>
    public class SscpDriverTests
    {
        static XmlReader Xml(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        // A value too big for one message goes as the file /var/direct; a chunk whose reply
        // times out is sent again from the same offset, so the file arrives whole
        [Fact]
        public void A_value_sent_as_a_file_resends_the_chunk_whose_reply_timed_out()
        {
            using (var peer = new SscpClientTests.SscpPeer(ProtocolParser.ChecksumType.ModbusCrc16))
            {
                peer.Variables[7] = new byte[600];
                peer.DropChunkReplies = 1;
                IDataUpdateChannel channel = new TcpClientUpdateChannel { Name = "tcp", InstanceGUID = Guid.NewGuid() };
                channel.LoadFromXML(Xml($"<ChannelParams><Host>127.0.0.1</Host><Port>{peer.Port}</Port></ChannelParams>"));
                var driver = (IClientUpdatesDriver)new DriversManager(DriverPluginTests.PluginFolder("Drivers"))
                    .CreateDriverInstance(new Guid("ADEFB3CA-5C3C-4A71-97E1-8877844AE876"), channel);
                driver.LoadFromXML(Xml("<DriverParams><UserName>admin</UserName><Password>secret</Password></DriverParams>"));
                var variable = new DoubleCommunicationVariable("v", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
                driver.LoadCommunicationParametersFromXML(variable,
                    Xml("<CommParams><CommId>7</CommId><Length>600</Length><ElementaryType>REAL</ElementaryType></CommParams>"));
                var item = new UpdaterItem(variable);
                driver.RegisterData(new UpdaterItemsList { item });
                driver.InitDriver(null);
                try
                {
                    variable.SetDoubleValue(ValueSelection.Output, 42.25, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                    driver.WriteItem(item);
                }
                finally { driver.StopDriver(); }
                var sent = new byte[600];
                BEConverter.SetFloat32ToBuffer(sent, 0, 42.25f);
                Assert.Equal(sent, peer.Files["/var/direct"]);
            }
        }
    }
}
