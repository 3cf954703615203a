/*
 * Runs the BACnet driver plugin over the UDP channel plugin against an in-process BACnet/IP device
 * on loopback. UdpChannelTo loads a channel aimed at a target port and chooses the port it listens
 * on. The first test checks that the channel alone sends and reads a raw block. The second builds
 * a driver on that channel, registers one variable, then reads and writes the device's present
 * value. The device thread parses just enough of each request to answer it, and it keeps written
 * values in PresentValues for the test to read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// The BACnet driver (031) with its client library (364) over the UDP channel (025): BACnet/IP
    /// ReadProperty and WriteProperty against a stand-in device on loopback.
    /// </summary>
    public class BacnetDriverTests
    {
        static readonly Guid UdpChannel = new Guid("E6A0EFBB-22D8-479e-8779-D7631F86B878");
        static readonly Guid BacnetDriver = new Guid("2DA2779A-4793-438f-BC6D-2691CFED73D6");

        /// <summary>
        /// A BACnet/IP device that keeps REAL present values by object id: answers ReadProperty (12)
        /// with a ComplexACK and WriteProperty (15) with a SimpleACK.
        /// </summary>
        sealed class BacnetDevice : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS pick a free loopback port, which Port reads back so a channel can
            /// be aimed at it.
            /// </summary>
            readonly UdpClient m_socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            public readonly Dictionary<int, float> PresentValues = new Dictionary<int, float>();
            public int Port => ((IPEndPoint)m_socket.Client.LocalEndPoint).Port;

            /// <summary>
            /// Serving starts on a background thread, so the device answers as soon as it exists
            /// and does not keep the test process alive.
            /// </summary>
            public BacnetDevice() { new Thread(Serve) { IsBackground = true }.Start(); }

            void Serve()
            {
                // Dispose closes the socket, so the blocked Receive throws and the empty catch
                // ends the thread.
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var frame = m_socket.Receive(ref from);
                        // The offsets assume a 4-byte BVLC header before the NPDU, and a 2-byte
                        // NPDU (version and control) before the APDU when no destination is given.
                        int npdu = 4, apdu = npdu + 2;
                        // For example, with a DLEN of 0 the APDU starts 4 bytes later: two DNET
                        // bytes, DLEN itself, no DADR bytes, then the hop count.
                        if ((frame[npdu + 1] & 0x20) != 0) apdu += 3 + frame[npdu + 4] + 1; // DNET, DLEN, DADR, hop count
                        // The invoke id is echoed in the reply so the client can match the answer
                        // to its request.
                        byte invoke = frame[apdu + 2], service = frame[apdu + 3];
                        int at = apdu + 4;
                        // The object id is the four big-endian bytes that follow the tag byte at
                        // 'at'.
                        int objectId = frame[at + 1] << 24 | frame[at + 2] << 16 | frame[at + 3] << 8 | frame[at + 4];
                        // After this step 'at' is just past the property id, where a
                        // WriteProperty's value starts.
                        at += 5 + 1 + (frame[at + 5] & 0x07); // context tag 1: the property id
                        var reply = new List<byte> { 0x01, 0x00 };
                        if (service == 15)
                        {
                            // The REAL's four bytes sit two bytes past 'at', after the opening tag
                            // and the value's own tag byte; ReadReal skips one of these itself.
                            PresentValues[objectId] = ReadReal(frame, at + 1);
                            reply.AddRange(new byte[] { 0x20, invoke, 15 });
                        }
                        else
                        {
                            // The object id must already be in PresentValues; the bytes are
                            // reversed into the wire's big-endian order on a little-endian host.
                            var value = Enumerable.Reverse(BitConverter.GetBytes(PresentValues[objectId]));
                            reply.AddRange(new byte[] { 0x30, invoke, 12 });
                            // Echoes the request's object id and property id bytes unchanged, from
                            // just after the service choice up to 'at'.
                            reply.AddRange(frame.Skip(apdu + 4).Take(at - apdu - 4));
                            reply.Add(0x3E); reply.Add(0x44); reply.AddRange(value); reply.Add(0x3F);
                        }
                        // The BVLC header goes in front last because its length byte counts the
                        // whole datagram, its own four bytes included: a SimpleACK has 5 payload
                        // bytes, so the length is 9.
                        reply.InsertRange(0, new byte[] { 0x81, 0x0A, 0, (byte)(reply.Count + 4) });
                        m_socket.Send(reply.ToArray(), reply.Count, from);
                    }
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Takes the four bytes after the one at 'at' and reverses them from big-endian for
            /// BitConverter.
            /// </summary>
            static float ReadReal(byte[] frame, int at) => BitConverter.ToSingle(Enumerable.Reverse(frame.Skip(at + 1).Take(4)).ToArray(), 0);

            public void Dispose() => m_socket.Close();
        }

        static XmlReader XmlOf(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            // MoveToContent leaves the reader on the root element, which is the position the
            // LoadFromXML methods are handed.
            reader.MoveToContent();
            return reader;
        }

        /// <summary>A UDP channel (025) that sends to the port on loopback.</summary>
        static IClientDataUpdateChannel UdpChannelTo(int port)
        {
            var channel = new ChannelsManager(DriverPluginTests.PluginFolder("Channels")).CreateChannelInstance(UdpChannel, "bacnet", Guid.NewGuid());
            // The channel listens on its port base plus its instance index, on every address: that sum is a
            // port free on every address.
            var free = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            int local = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            free.Close();
            // The listening port is the base plus the private instance index, read by reflection:
            // a free port of 50123 with index 3 gives a base of 50120, so the channel listens on
            // 50123.
            local -= (int)channel.GetType().GetField("m_InstanceIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(channel);
            channel.LoadFromXML(XmlOf($"<ChannelParams><Host>127.0.0.1</Host><Port>{port}</Port><ListeningPortBase>{local}</ListeningPortBase></ChannelParams>"));
            return (IClientDataUpdateChannel)channel;
        }

        [Fact]
        public void UdpChannelReadBlockReturnsTheAnswer()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var channel = UdpChannelTo(((IPEndPoint)peer.Client.LocalEndPoint).Port);
                channel.Open();
                try
                {
                    channel.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // Receive fills 'from' with the channel's sending address, and the reply sent
                    // there is what ReadBlock must return.
                    Assert.Equal(new byte[] { 1, 2, 3 }, peer.Receive(ref from));
                    peer.Send(new byte[] { 4, 5, 6, 7 }, 4, from);

                    var answer = new byte[4];
                    // ReadBlock returns the number of bytes read, which must be 4 within the
                    // two-second timeout.
                    Assert.Equal(4, channel.ReadBlock(answer, 0, 4, TimeSpan.FromSeconds(2)));
                    Assert.Equal(new byte[] { 4, 5, 6, 7 }, answer);
                }
                finally { channel.Close(); }
            }
        }

        [Fact]
        public void DriverReadsAndWritesAPresentValueOverBacnetIp()
        {
            // Object type 2 sits in the top ten bits and instance 1 in the low 22, as BACnet packs
            // object ids, giving 8388609.
            const int analogValue1 = 2 << 22 | 1;
            using (var device = new BacnetDevice())
            {
                device.PresentValues[analogValue1] = 21.5f;
                var channel = UdpChannelTo(device.Port);
                var driver = (IClientUpdatesDriver)new DriversManager(DriverPluginTests.PluginFolder("Drivers")).CreateDriverInstance(BacnetDriver, channel);
                Assert.True(driver.SupportsChannel(UdpChannel));

                var variable = new DoubleCommunicationVariable("av1", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
                driver.LoadCommunicationParametersFromXML(variable, XmlOf($"<CommParams><ObjectId>{analogValue1}</ObjectId><PropertyId>85</PropertyId><PropertyType>64</PropertyType></CommParams>"));
                // The runtime's variable list the driver looks its cancel variables up in.
                new CommDataList(channel, driver, new VariablesStorage()).Add(variable, null);
                var item = new UpdaterItem(variable);
                var items = new UpdaterItemsList();
                items.Add(item);
                driver.RegisterData(items);
                driver.InitDriver(null);
                try
                {
                    // UpdateItem sends a ReadProperty and stores the answer as the variable's
                    // input; 21.5 is exact as a float, so Equal holds.
                    driver.UpdateItem(item);
                    Assert.Equal(21.5, variable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));

                    variable.SetDoubleValue(ValueSelection.Output, 18.25, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                    // WriteItem sends the output value as a four-byte REAL; 18.25 is exact in a
                    // float, so the stored value compares exactly.
                    Assert.True(driver.WriteItem(item));
                    Assert.Equal(18.25f, device.PresentValues[analogValue1]);
                }
                finally { driver.StopDriver(); }
            }
        }
    }
}
