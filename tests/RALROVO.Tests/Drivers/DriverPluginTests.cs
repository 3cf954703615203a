/*
 * Loads the built driver and channel plug-ins through DriversManager and ChannelsManager and
 * checks that the expected types are found, each driver type once. Two more tests run the Modbus
 * driver over a TcpClientUpdateChannel against ModbusPeer, a one-connection Modbus TCP server on a
 * loopback port. The first polls and writes a holding register. The second reads past the peer's
 * registers and expects the error event, with the variable's value unchanged. In each driver test,
 * parameters are loaded and InitDriver is called before UpdateItem or WriteItem, and StopDriver
 * runs in a finally block.
 */
using System;
using System.Collections;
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
    /// The driver and channel plug-ins as the runtime finds them: DriversManager/ChannelsManager over
    /// the plugins/Drivers and plugins/Channels folders the plug-in projects build into. The TCP and
    /// serial client channels (367) are in the library (170 builds on them), so they are made here.
    /// </summary>
    public class DriverPluginTests
    {
        /// <summary>
        /// Channel type id that the Modbus driver must accept in SupportsChannel; ModbusDriver is
        /// the factory id handed to CreateDriverInstance.
        /// </summary>
        static readonly Guid TcpChannel = new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8");
        static readonly Guid ModbusDriver = new Guid("5B0C3E9E-6A51-4F7B-9C2D-0D7E2A86B3C1");

        /// <summary>
        /// Walks up from the test's base directory, one parent at a time, until a
        /// plugins/&lt;kind&gt; folder exists, and returns that path with a trailing separator. For
        /// example, from a/b/c it checks a/b/c/plugins/Drivers, then a/b/plugins/Drivers, and so
        /// on. Reaching the root without a match throws DirectoryNotFoundException.
        /// Iec104ClientTests uses this method too.
        /// </summary>
        internal static string PluginFolder(string kind)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "plugins", kind)))
                    return Path.Combine(dir.FullName, "plugins", kind) + Path.DirectorySeparatorChar;
            throw new DirectoryNotFoundException("plugins/" + kind);
        }

        /// <summary>
        /// Returns a reader already moved past any declaration or whitespace onto the root element,
        /// so each LoadFromXML call receives it at that element.
        /// </summary>
        static XmlReader Xml(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void RuntimeFindsEveryBuiltDriverAndChannel()
        {
            // Both managers enumerate as dictionaries of DictionaryEntry whose values describe a
            // discovered plug-in; only the type names are kept for comparison.
            var drivers = new DriversManager(PluginFolder("Drivers")).Cast<DictionaryEntry>()
                .Select(e => ((DriversManager.DriverInfo)e.Value).DriverType.Name).ToList();
            var channels = new ChannelsManager(PluginFolder("Channels")).Cast<DictionaryEntry>()
                .Select(e => ((ChannelsManager.ChannelInfo)e.Value).ChannelType.Name).ToList();

            // One driver type per driver part built (see README), each with its static DriverGUID.
            Assert.Subset(drivers.ToHashSet(), new[] { "ModbusUpdateDriver", "EesaDriver", "KostalDriver", "LandisDriver",
                "SolarMaxDriver", "XtenderDriver", "DaikinDriver", "AuroraDriver",
                "CommLynxUpdateDriver", "DeltaDriver", "DiehlDriver", "KACOUpdateDriver", "BawitDriver",
                "BKPrecisionDriver", "BuderusDriver", "DALIUpdateDriver", "ElcorDriver", "HMP64MDriver", "CosemUpdateDriver", "EMUUpdateDriver",
                "LuxmateDriver", "MBusDriverImplementation", "StrikeUpdateDriver", "MPCDriverImplementation", "RcWeatherDriver",
                "TelecontrolClientDriver", "BACNetDriverImplementation", "SNMPClientDriver", "OPCDAUpdateDriver" }.ToHashSet());
            // Every driver type name must occur exactly once among the discovered drivers.
            Assert.Equal(drivers.Count, drivers.Distinct().Count());
            // Subset: the channels folder must hold at least these three channel types, and others
            // may also be present.
            Assert.Subset(channels.ToHashSet(), new[] { "GenericChannel", "UdpChannel", "OPCUpdateChannel" }.ToHashSet());
        }

        /// <summary>
        /// A Modbus TCP peer on loopback with ten holding registers: answers reads (3) and single
        /// register writes (6), keeps what was written, and gives exception 2 past its registers.
        /// </summary>
        internal sealed class ModbusPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the operating system pick a free port; Port reads the chosen one back
            /// from the listener's local endpoint once it has started.
            /// </summary>
            readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Registers 0 to 9, seeded and read by the tests directly. On a write, the reply is
            /// sent only after the store, so a write the driver sees acknowledged is already in
            /// this array.
            /// </summary>
            public readonly ushort[] Registers = new ushort[10];
            public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

            /// <summary>
            /// The listener starts before the thread, so a client can connect as soon as the
            /// constructor returns. The thread is a background thread so it cannot keep the test
            /// process alive.
            /// </summary>
            public ModbusPeer()
            {
                m_listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Accepts exactly one connection and serves requests on it until the client closes.
            /// Each request is a 7-byte MBAP header (transaction id, protocol id, length, unit id)
            /// followed by the PDU. Any exception, such as a socket error once the listener is
            /// stopped, ends the thread silently.
            /// </summary>
            void Serve()
            {
                try
                {
                    using (var client = m_listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var head = new byte[7];
                        while (Fill(stream, head, 7))
                        {
                            // The header's length field counts the unit id byte as well, hence the
                            // -1. For example, a read request carries length 6 and is followed by
                            // a 5-byte PDU.
                            var pdu = new byte[(head[4] << 8 | head[5]) - 1];
                            Fill(stream, pdu, pdu.Length);
                            // For functions 3 and 6 the PDU is function, address high/low, then a
                            // 16-bit field: the register count for 3, the new value for 6.
                            int address = pdu[1] << 8 | pdu[2], value = pdu[3] << 8 | pdu[4];
                            byte[] reply;
                            // A read covers value registers and anything else covers one register.
                            // For example, reading one register at 20 gives 21 > 10, which
                            // produces exception 2. Any function code other than 3 is handled as a
                            // single-register write.
                            if (address + (pdu[0] == 3 ? value : 1) > Registers.Length)
                                reply = new byte[] { 0, 2 }; // exception 2: illegal data address
                            else if (pdu[0] == 3)
                            {
                                // Read reply: function, byte count, then each register high byte
                                // first. For example, reading one register at 4 that holds 1234
                                // (0x04D2) gives [3, 2, 0x04, 0xD2].
                                reply = new byte[2 + 2 * value];
                                reply[1] = (byte)(2 * value);
                                for (int i = 0; i < value; i++) { reply[2 + 2 * i] = (byte)(Registers[address + i] >> 8); reply[3 + 2 * i] = (byte)Registers[address + i]; }
                            }
                            else
                            {
                                Registers[address] = (ushort)value;
                                // A write is echoed back as the first five request bytes:
                                // function, address and value.
                                reply = pdu.Take(5).ToArray();
                            }
                            // The function byte is filled in last. The exception reply, whose
                            // first byte is still 0, gets the function code with bit 7 set (3
                            // becomes 0x83). A one-register read reply has byte count 2 but length
                            // 4, so it is never taken for the exception.
                            reply[0] = reply.Length == 2 && reply[1] == 2 ? (byte)(pdu[0] | 0x80) : pdu[0];
                            // The response reuses the request's transaction and protocol ids and
                            // writes the length as reply length plus one for the unit byte, with a
                            // high byte of 0 (replies here are at most 22 bytes). It then echoes
                            // the unit id.
                            var frame = head.Take(4).Concat(new[] { (byte)0, (byte)(reply.Length + 1), head[6] }).Concat(reply).ToArray();
                            stream.Write(frame, 0, frame.Length);
                        }
                    }
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Reads until count bytes are in the buffer, because a stream read may return fewer.
            /// Returns false when the peer closes (a read returns 0) before that, which ends the
            /// serve loop.
            /// </summary>
            static bool Fill(Stream stream, byte[] buffer, int count)
            {
                for (int read = 0, n; read < count; read += n)
                    if ((n = stream.Read(buffer, read, count - read)) == 0) return false;
                return true;
            }

            /// <summary>
            /// Stops listening; the serving thread then ends once its client disconnects or a
            /// socket call fails.
            /// </summary>
            public void Dispose() => m_listener.Stop();
        }

        [Fact]
        public void ModbusTcpDriverPollsAndWritesRegistersThroughTheTcpChannel()
        {
            using (var peer = new ModbusPeer())
            {
                // Register 4 is seeded so the first poll has a known value to return.
                peer.Registers[4] = 1234;
                // The TCP channel is constructed directly, not through ChannelsManager, and
                // pointed at the peer's port.
                IDataUpdateChannel channel = new TcpClientUpdateChannel { Name = "tcp", InstanceGUID = Guid.NewGuid() };
                channel.LoadFromXML(Xml($"<ChannelParams><Host>127.0.0.1</Host><Port>{peer.Port}</Port></ChannelParams>"));
                var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(ModbusDriver, channel);
                Assert.True(driver.SupportsChannel(TcpChannel));

                // The starting value 0 differs from 1234, so the later read assertion shows that
                // the poll stored the register.
                var variable = new DoubleCommunicationVariable("reg4", "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
                // Reads one holding register at address 4 with function 3 and writes it with
                // function 6, the two functions ModbusPeer answers.
                driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams><Station>1</Station>"
                    + "<Read><StartingAddress>4</StartingAddress><QuantityInputs>1</QuantityInputs><FunctionCode>ReadHoldingRegisters</FunctionCode></Read>"
                    + "<Write><StartingAddress>4</StartingAddress><FunctionCode>WriteSingleRegister</FunctionCode></Write></CommParams>"));
                var item = new UpdaterItem(variable);
                var items = new UpdaterItemsList();
                items.Add(item);
                driver.RegisterData(items);
                driver.InitDriver(null);
                try
                {
                    // One poll sends a function-3 request for register 4 and must store 1234 as
                    // the variable's input value.
                    driver.UpdateItem(item);
                    Assert.Equal(1234.0, variable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));

                    // WriteItem takes the value from the variable's output side; it must return
                    // true, and the peer's register must then hold 4321.
                    variable.SetDoubleValue(ValueSelection.Output, 4321, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                    Assert.True(driver.WriteItem(item));
                    Assert.Equal(4321, peer.Registers[4]);
                }
                finally { driver.StopDriver(); }
            }
        }

        [Fact]
        public void ModbusDriverReportsAnExceptionReplyAsACommunicationErrorAndKeepsTheValue()
        {
            using (var peer = new ModbusPeer())
            {
                IDataUpdateChannel channel = new TcpClientUpdateChannel { Name = "tcp", InstanceGUID = Guid.NewGuid() };
                channel.LoadFromXML(Xml($"<ChannelParams><Host>127.0.0.1</Host><Port>{peer.Port}</Port></ChannelParams>"));
                var driver = (IClientUpdatesDriver)new DriversManager(PluginFolder("Drivers")).CreateDriverInstance(ModbusDriver, channel);
                // Starting value 7 lets the test show that a failed read leaves the input value
                // untouched.
                var variable = new DoubleCommunicationVariable("reg", "", ValueAccess.ReadWrite, 7, Guid.NewGuid());
                // Register 20 lies past the peer's ten: it answers with exception 2.
                driver.LoadCommunicationParametersFromXML(variable, Xml("<CommParams><Read><StartingAddress>20</StartingAddress>"
                    + "<FunctionCode>ReadHoldingRegisters</FunctionCode></Read></CommParams>"));
                UpdaterItem failed = null;
                // Captures the item passed to the error event so it can be compared with the
                // polled item.
                driver.OnCommunicationError += (d, i) => failed = i;
                var item = new UpdaterItem(variable);
                driver.InitDriver(null);
                // UpdateItem is given an item that was never passed to RegisterData, and
                // StopDriver runs even if the update throws.
                try { driver.UpdateItem(item); } finally { driver.StopDriver(); }
                Assert.Same(item, failed);
                Assert.Equal(7.0, variable.GetDouble(ValueSelection.Input, out _, ValueTransformation.None));
            }
        }
    }
}
