/*
 * Runs the SNMP driver plug-in end to end against a UDP agent inside the test process, on
 * loopback. The agent's background thread takes each v2c GetRequest apart with Next and looks
 * every requested OID up in Values. It then builds the Response with Tlv, echoing the request's
 * version, community and request id. The test fills Values before configuring the driver, waits
 * for the driver's variables to take the agent's values, and stops the driver before the using
 * block closes the agent socket.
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
    /// The SNMP client driver (107, over the SnmpSharpNet stand-in) polls an agent on loopback with
    /// v2c GetRequests; the agent here answers them in BER of its own.
    /// </summary>
    public class SnmpDriverTests
    {
        static readonly Guid GenericChannel = new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1");
        static readonly Guid SnmpDriver = new Guid("a73b5549-b77d-4040-a082-acec3c5e4b65");

        /// <summary>An SNMP agent answering GetRequest (0xA0) with a Response (0xA2) of INTEGER or OCTET STRING values.</summary>
        sealed class SnmpAgent : IDisposable
        {
            /// <summary>
            /// Binding to port 0 lets the system choose a free loopback port, which Port reads back
            /// for the driver's Port parameter.
            /// </summary>
            readonly UdpClient m_socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public int Port => ((IPEndPoint)m_socket.Client.LocalEndPoint).Port;

            public SnmpAgent() { new Thread(Serve) { IsBackground = true }.Start(); }

            /// <summary>
            /// Writes a single length byte, so the content must stay under 128 bytes to remain a
            /// short-form BER length.
            /// </summary>
            static byte[] Tlv(byte type, IEnumerable<byte> content) { var c = content.ToArray(); return new[] { type, (byte)c.Length }.Concat(c).ToArray(); }

            /// <summary>The TLV at pos (short lengths only): its type, content, and where the next one starts.</summary>
            static byte[] Next(byte[] data, ref int pos, out byte[] content)
            {
                // Reads only short-form lengths from the byte after the type, and advances pos
                // past the whole TLV so callers can step through sibling elements in order.
                int start = pos, length = data[pos + 1];
                content = data.Skip(pos + 2).Take(length).ToArray();
                pos += 2 + length;
                return data.Skip(start).Take(pos - start).ToArray();
            }

            void Serve()
            {
                // Dispose closes the socket, which makes Receive throw, and the empty catch then
                // ends the background thread.
                try
                {
                    while (true)
                    {
                        // Receive fills from with the sender, so the Response goes back to the
                        // port the driver sent from.
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var request = m_socket.Receive(ref from);
                        int pos = 0;
                        Next(request, ref pos, out var message);
                        pos = 0;
                        var version = Next(message, ref pos, out _);
                        var community = Next(message, ref pos, out _);
                        Next(message, ref pos, out var pdu);
                        pos = 0;
                        var requestId = Next(pdu, ref pos, out _);
                        Next(pdu, ref pos, out _); Next(pdu, ref pos, out _);
                        Next(pdu, ref pos, out var bindings);
                        var answers = new List<byte>();
                        for (pos = 0; pos < bindings.Length;)
                        {
                            Next(bindings, ref pos, out var binding);
                            int at = 0;
                            var oid = Next(binding, ref at, out var arcs);
                            // BER packs the first two arcs into one byte as 40 × first + second,
                            // so 43 becomes 1.3. Each later byte is taken as one arc, which works
                            // here because every arc in the test OIDs is below 128. An OID missing
                            // from Values throws out of the loop, and the agent stops answering.
                            var value = Values[string.Join(".", new[] { arcs[0] / 40, arcs[0] % 40 }.Concat(arcs.Skip(1).Select(a => (int)a)))];
                            // Each answer reuses the request's OID TLV. An int goes out as a
                            // big-endian INTEGER with leading zero bytes dropped, so 4711 (0x1267)
                            // gives content 12 67. Any other value is cast to string and sent as
                            // an ASCII OCTET STRING.
                            answers.AddRange(Tlv(0x30, oid.Concat(value is int number
                                ? Tlv(0x02, Enumerable.Reverse(BitConverter.GetBytes(number)).SkipWhile(b => b == 0))
                                : Tlv(0x04, Encoding.ASCII.GetBytes((string)value)))));
                        }
                        // The two zero INTEGERs after the request id are error-status and
                        // error-index, reporting no error.
                        var response = Tlv(0x30, version.Concat(community).Concat(Tlv(0xA2,
                            requestId.Concat(new byte[] { 2, 1, 0, 2, 1, 0 }).Concat(Tlv(0x30, answers)))));
                        m_socket.Send(response, response.Length, from);
                    }
                }
                catch (Exception) { }
            }

            public void Dispose() => m_socket.Close();
        }

        static XmlReader XmlOf(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void DriverPollsAnAgentForAnIntegerAndAString()
        {
            using (var agent = new SnmpAgent())
            {
                agent.Values["1.3.6.1.2.1.1.3.0"] = 4711;
                agent.Values["1.3.6.1.4.1.99.1.0"] = "23.5 C";
                // Binds a throwaway socket only to learn a free port number, then closes it before
                // the number is passed as TrapPort.
                var free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                int trapPort = ((IPEndPoint)free.Client.LocalEndPoint).Port;
                free.Close();
                var channel = new ChannelsManager(DriverPluginTests.PluginFolder("Channels")).CreateChannelInstance(GenericChannel, "snmp", Guid.NewGuid());
                var driver = (IClientUpdatesDriver)new DriversManager(DriverPluginTests.PluginFolder("Drivers")).CreateDriverInstance(SnmpDriver, channel);
                Assert.True(driver.SupportsChannel(GenericChannel));
                driver.LoadFromXML(XmlOf($"<DriverParams><TrapPort>{trapPort}</TrapPort></DriverParams>"));
                var uptime = new Int64CommunicationVariable("uptime", "", ValueAccess.Read, 0, Guid.NewGuid());
                var temperature = new DoubleCommunicationVariable("temperature", "C", ValueAccess.Read, 0, Guid.NewGuid());
                var items = new UpdaterItemsList();
                // Only the temperature OID sets ParseStringTypeAsDouble; its agent value is the
                // string "23.5 C", and the test expects 23.5 in the double variable.
                foreach (var (variable, oid, asDouble) in new[] { ((CommunicationVariable)uptime, "1.3.6.1.2.1.1.3.0", false), (temperature, "1.3.6.1.4.1.99.1.0", true) })
                {
                    driver.LoadCommunicationParametersFromXML(variable, XmlOf($"<CommParams><OID>{oid}</OID><Host>127.0.0.1</Host><Port>{agent.Port}</Port><ParseStringTypeAsDouble>{(asDouble ? "true" : "false")}</ParseStringTypeAsDouble></CommParams>"));
                    items.Add(new UpdaterItem(variable));
                }
                driver.InitDriver(null);
                driver.RegisterData(items);
                try
                {
                    // Waits up to 50 × 100 ms, about 5 s, for the temperature only; uptime is
                    // asserted once this wait ends.
                    for (int i = 0; i < 50 && temperature.GetDouble(ValueSelection.Input, out _, ValueTransformation.None) != 23.5; i++) Thread.Sleep(100);
                    Assert.Equal(4711L, uptime.GetInt64(ValueSelection.Input, out _, ValueTransformation.None));
                    Assert.Equal(23.5, temperature.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
                }
                finally { driver.StopDriver(); }
            }
        }
    }
}
