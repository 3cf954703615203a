/*
 * Holds a login session to one controller and turns Modbus-style reads and writes into
 * driver-command byte frames sent over a chosen channel. It also reads the controller's clock and
 * statistics and controls and reads its port monitor. Connect must run before other calls unless a
 * client was passed to the constructor. Connect stores the client and the controller address that
 * every later request passes. Request frames start with a command byte, the slave address and a
 * big-endian zero-based offset. The response bytes are returned unparsed, and after Disconnect
 * every call throws a Disconnected error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel
{
    [SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "<Pending>")]
    internal sealed class ControllerDriverModbusAccess
    {
        /// <summary>
        /// Stays null until Connect runs or the constructor supplies a client; ClientOrThrow checks
        /// it before every request.
        /// </summary>
        private SharkClient<byte> m_SharkClient;

        private Item m_TargetController;
        public Item Controller => m_TargetController;

        /// <summary>
        /// Only Connect sets this, from the login result; with a client given to the constructor
        /// and no Connect call it stays 0.
        /// </summary>
        private byte m_ControllerAddress = 0;

        public ControllerDriverModbusAccess(Item controller, SharkClient<byte> client = default)
        {
            m_TargetController = controller;
            m_SharkClient = client;
        }

        public void Connect()
        {
            // Replaces any client given to the constructor without disconnecting it.
            m_SharkClient = ConnectionParametersGroup.CreateClientAndLogin(m_TargetController, out var address);
            m_ControllerAddress = address;
        }

        public void Disconnect()
        {
            // Logout runs before the transport is closed; the null-conditional calls let
            // Disconnect run twice or before Connect without error.
            m_SharkClient?.Logout(m_ControllerAddress);
            m_SharkClient?.Disconnect();
            m_SharkClient = default;
        }

        /// <summary>
        /// Every request goes through this, so a missing client becomes an SscpErrorException with
        /// the Disconnected code instead of a NullReferenceException.
        /// </summary>
        SharkClient<byte> ClientOrThrow() => m_SharkClient ?? throw new SscpErrorException(ErrorCodes.Disconnected);

        public Memory<byte> ReadCoils(uint channelId, byte slaveAddress, ushort startingCoil, ushort count)
        {
            // Turns the caller's one-based coil number into a zero-based offset; Math.Max works on
            // int, so 0 gives 0 rather than wrapping to 65535. Coil 100 becomes 99, sent as 0x00,
            // 0x63.
            ushort offset = (ushort) Math.Max(startingCoil - 1, 0);

            // Six bytes: command, slave, offset high and low, count high and low.
            byte[] request = new[]
            {
                (byte) ModbusDriverCommand.ReadCoil,
                slaveAddress, 
                (byte)(offset >> 8), (byte)offset,
                (byte)(count >> 8), (byte)count
            };

            // The reply lands in response and is returned as is, so callers decode the coil bits
            // themselves.
            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId,
                request, out var response, CancellationToken.None
            );

            return response;
        }

        public Memory<byte> ReadDiscreteInputs(uint channelId, byte slaveAddress, ushort startingInput, ushort count)
        {
            // Same one-based to zero-based conversion and frame layout as ReadCoils, with the
            // discrete input command.
            ushort offset = (ushort)Math.Max(startingInput - 1, 0);

            byte[] request = new[]
            {
                (byte) ModbusDriverCommand.ReadDiscInput,
                slaveAddress, 
                (byte)(offset >> 8), (byte)offset,
                (byte)(count >> 8), (byte)count
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId,
                request, out var response, CancellationToken.None
            );

            return response;
        }

        public Memory<byte> ReadHoldingRegisters(uint channelId, byte slaveAddress, ushort startingRegister, ushort count)
        {
            // Same conversion and frame layout as ReadCoils, with the holding register command.
            ushort offset = (ushort)Math.Max(startingRegister - 1, 0);

            byte[] request = new[]
            {
                (byte) ModbusDriverCommand.ReadHoldRegister,
                slaveAddress, 
                (byte)(offset >> 8), (byte)offset,
                (byte)(count >> 8), (byte)count
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, 
                request, out var response, CancellationToken.None
            );

            return response;
        }

        public Memory<byte> ReadInputRegister(uint channelId, byte slaveAddress, ushort startingRegister, ushort count)
        {
            // Same conversion and frame layout as ReadCoils, with the input register command.
            ushort offset = (ushort)Math.Max(startingRegister - 1, 0);

            byte[] request = new[]
            {
                (byte) ModbusDriverCommand.ReadInputRegister,
                slaveAddress, 
                (byte)(offset >> 8), (byte)offset,
                (byte)(count >> 8), (byte)count
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, 
                request, out var response, CancellationToken.None
            );

            return response;
        }

        public Memory<byte> WriteMultipleCoils(uint channelId, byte slaveAddress, ushort startingCoil, bool[] values)
        {
            ushort offset = (ushort)Math.Max(startingCoil - 1, 0);
            // Six header bytes plus one byte per eight coils, rounded up; 10 values give 6 + 1 + 1
            // = 8 bytes.
            byte[] request = new byte[6 + (values.Length / 8) + ((values.Length & 7) != 0 ? 1 : 0)];

            request[0] = (byte)ModbusDriverCommand.WriteMultipleCoils;
            request[1] = slaveAddress;
            request[2] = (byte)(offset >> 8);
            request[3] = (byte)offset;
            // The header carries the number of coils, not the number of data bytes.
            request[4] = (byte)(values.Length >> 8);
            request[5] = (byte)values.Length;

            {
                int byteOffset = 6;
                int bitOffset = 0;
                for (int index = 0; index < values.Length; ++index)
                {
                    // Packs coils least-significant bit first, so values[0] is bit 0 of byte 6 and
                    // values[8] is bit 0 of byte 7; only true values set bits, because the new
                    // array is zeroed.
                    request[byteOffset] |= (byte)((values[index] ? 1 : 0) << bitOffset++);
                    if (bitOffset == 8)
                    {
                        ++byteOffset;
                        bitOffset = 0;
                    }
                }
            }

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, 
                request, out var response, CancellationToken.None
            );

            return response;
        }

        public Memory<byte> WriteMultipleRegisters(uint channelId, byte slaveAddress, ushort startingRegister, ushort count, byte[] values)
        {
            ushort offset = (ushort)Math.Max(startingRegister - 1, 0);
            
            // The register bytes are copied as given, so the caller supplies them already in wire
            // order.
            byte[] request = new byte[6 + values.Length];

            request[0] = (byte)ModbusDriverCommand.WriteMultipleRegisters;
            request[1] = slaveAddress;
            request[2] = (byte)(offset >> 8);
            request[3] = (byte)offset;
            // The count goes into the header as passed and is not derived from values.Length.
            request[4] = (byte)(count >> 8);
            request[5] = (byte)count;

            Array.Copy(values, 0, request, 6, values.Length);

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId,
                request, out var response, CancellationToken.None
            );

            return response;
        }

        public Memory<byte> WriteSingleCoil(uint channelId, byte slaveAddress, ushort startingCoil, bool value)
        {
            ushort offset = (ushort)Math.Max(startingCoil - 1, 0);

            // The coil state is sent as 0xFF, 0x00 for on and 0x00, 0x00 for off, the Modbus
            // single coil encoding.
            byte[] request = new byte[]
            {
                (byte) ModbusDriverCommand.WriteSingleCoil,
                slaveAddress, 
                (byte)(offset >> 8), (byte)offset,
                (value ? (byte)0xFF : (byte)0), 0,
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId,
                request, out var response, CancellationToken.None
            );

            return response;
        }

        public Memory<byte> WriteSingleRegister(uint channelId, byte slaveAddress, ushort startingRegister, ushort value)
        {
            ushort offset = (ushort)Math.Max(startingRegister - 1, 0);

            // The register value is split big-endian, so 0x1234 is sent as 0x12, 0x34.
            byte[] request = new byte[]
            {
                (byte) ModbusDriverCommand.WriteSingleRegister,
                slaveAddress, 
                (byte)(offset >> 8), (byte)offset,
                (byte)(value >> 8), (byte)value
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId,
                request, out var response, CancellationToken.None
            );

            return response;
        }

        internal DateTime GetPlcUtcTime()
        {
            var client = ClientOrThrow();

            return client.GetPlcUtcRtc(m_ControllerAddress);
        }

        internal PlcStatistics GetPlcStatistics()
        {
            var client = ClientOrThrow();

            // A false result from the client is reported as a NotLogged error rather than as empty
            // statistics.
            if (client.GetPlcStatistics(m_ControllerAddress, out var statistics))
            {
                return statistics;
            }
            else
            {
                throw new SscpErrorException(ErrorCodes.NotLogged);
            }
        }

        internal ChannelStatistics GetChannelStatistics(uint channelId)
        {
            var client = ClientOrThrow();

            // A false result is reported as NotLogged, as in GetPlcStatistics.
            if (client.GetChannelStatistics(m_ControllerAddress, channelId, out var statistics))
            {
                return statistics;
            }
            else
            {
                throw new SscpErrorException(ErrorCodes.NotLogged);
            }
        }

        internal void SetPortMonitorState(Item channel, bool setEnabled)
        {
            // Works out the numeric channel id from the channel item, because the port monitor
            // commands address channels by id.
            uint channelId = HwChannelIdGenerators.Current.Get(channel).ChannelId(channel);

            if (setEnabled)
            {
                bool enabled = false;
                try
                {
                    // Enabling sends the Pause command; the client's result is written to the
                    // channel's PortMonitorEnabled property.
                    enabled = ClientOrThrow().PortMonitorControl(m_ControllerAddress, channelId, PortMonitorCommand.Pause);
                }
                catch (SscpErrorException sscpEx) when (sscpEx.ErrorCode == ErrorCodes.AlreadyRunning)
                {
                    // An AlreadyRunning error means the monitor is already active, so it is
                    // recorded as enabled instead of being thrown.
                    enabled = true;
                }
                ChannelProperties_Communication.PortMonitorEnabledProperty.Set(channel, enabled);
            }
            else
            {
                var enabled = ClientOrThrow().PortMonitorControl(
                    m_ControllerAddress, channelId,
                    PortMonitorCommand.Disable
                );
                // The stored flag is the negation of what Disable returns, so a true result marks
                // the monitor as off.
                ChannelProperties_Communication.PortMonitorEnabledProperty.Set(channel, !enabled);
            }
        }

        internal byte[] GetPortMonitorData(uint channelId)
        {
            // Downloads the monitor buffer from the "/pm/{channelId}" path into memory; a false
            // result becomes a NotLogged error.
            using var stream = new MemoryStream();
            if (ClientOrThrow().ReceiveData(
                m_ControllerAddress,
                SH.Format("/pm/{0}", channelId),
                stream)
            )
            {
                return stream.ToArray();
            }
            else
            {
                throw new SscpErrorException(ErrorCodes.NotLogged);
            }
        }
    }
}
