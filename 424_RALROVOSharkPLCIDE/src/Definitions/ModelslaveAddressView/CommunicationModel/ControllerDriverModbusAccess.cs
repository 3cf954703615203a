/*
 * Holds one controller item and a SharkClient session, and turns Modbus reads and writes into
 * byte-level driver commands sent on a given channel. Connect must run first: it creates the
 * client, logs in and stores the controller address that every later request carries. Disconnect
 * logs out and clears the client, after which every request throws a Disconnected error through
 * ClientOrThrow. Each Modbus method turns its 1-based start address into a 0-based one, packs
 * command, slave, start and count as big-endian bytes, sends them through DriverCommand and
 * returns the raw reply bytes unchanged. The same session also serves PLC time, statistics and
 * port monitor control, and an extension maps function codes onto the driver commands used here.
 */
using Bindable.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelslaveAddressView.CommunicationModel
{
    internal sealed class ControllerDriverModbusAccess
    {
        /// <summary>
        /// Null until Connect and again after Disconnect; ClientOrThrow relies on this to tell
        /// whether a session exists.
        /// </summary>
        private SharkClient<byte> m_SharkClient;
        private Item m_TargetController;
        /// <summary>
        /// Set through the out parameter of the login in Connect and passed with every request, so
        /// it is only meaningful after Connect.
        /// </summary>
        private byte m_ControllerAddress;

        public Item Controller => m_TargetController;

        /// <summary>
        /// Only stores the item; no connection is opened until Connect is called.
        /// </summary>
        public ControllerDriverModbusAccess(Item controller)
        {
            m_TargetController = controller;
        }

        public void Connect()
        {
            // Client creation and login happen in one step, so a failed login leaves the previous
            // client field unchanged only if the call throws before assignment.
            m_SharkClient = ConnectionParametersGroup.CreateClientAndLogin(m_TargetController, out m_ControllerAddress);
        }

        public void Disconnect()
        {
            // Logout comes before Disconnect because it needs the open connection; the
            // null-conditional calls make Disconnect a no-op when Connect never ran.
            m_SharkClient?.Logout(m_ControllerAddress);
            m_SharkClient?.Disconnect();

            m_SharkClient = null;
        }

        /// <summary>
        /// Every request goes through this guard, so calling a method before Connect or after
        /// Disconnect throws Disconnected instead of a NullReferenceException.
        /// </summary>
        private SharkClient<byte> ClientOrThrow()
            => m_SharkClient ?? throw new SscpErrorException(ErrorCodes.Disconnected);

        #region IModbusClient
        public Memory<byte> ReadCoils(uint channelId, byte slaveAddress, ushort startingCoil, ushort count)
        {
            // The subtraction is done in int, so a start of 0 gives -1, is clamped to 0 and does
            // not wrap to 65535; a start of 1 also gives 0, and 100 gives 99.
            ushort starting = (ushort)Math.Max(startingCoil - 1, 0);

            // Six-byte frame: command, slave, start high and low, count high and low; for example
            // start 300 (0x012C) becomes 0x01, 0x2C.
            byte[] cmd = { (byte)ModbusDriverCommand.ReadCoil,
                slaveAddress,
                (byte)(starting >> 8),  (byte)(starting & 0xFF),
                (byte)(count >> 8),     (byte)(count & 0xFF)
            };

            // The reply array from the driver is returned as is through the implicit conversion to
            // Memory<byte>, with no parsing here.
            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, cmd, out byte[] result, CancellationToken.None);

            return result;
        }

        /// <summary>
        /// Same frame layout and address conversion as ReadCoils, with the discrete-input command
        /// byte.
        /// </summary>
        public Memory<byte> ReadDiscreteInputs(uint channelId, byte slaveAddress, ushort startingInput, ushort count)
        {
            ushort starting = (ushort)Math.Max(startingInput - 1, 0);

            byte[] cmd = { (byte)ModbusDriverCommand.ReadDiscInput,
                slaveAddress,
                (byte)(starting >> 8),  (byte)(starting & 0xFF),
                (byte)(count >> 8),     (byte)(count & 0xFF)
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, cmd, out byte[] result, CancellationToken.None);
            return result;
        }

        /// <summary>
        /// Same frame layout as ReadCoils, with the holding-register command byte; count is a
        /// number of registers, not bytes.
        /// </summary>
        public Memory<byte> ReadHoldingRegisters(uint channelId, byte slaveAddress, ushort startingRegister, ushort count)
        {
            ushort starting = (ushort)Math.Max(startingRegister - 1, 0);

            byte[] cmd = { (byte)ModbusDriverCommand.ReadHoldRegister,
                slaveAddress,
                (byte)(starting >> 8),  (byte)(starting & 0xFF),
                (byte)(count >> 8),     (byte)(count & 0xFF)
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, cmd, out byte[] result, CancellationToken.None);

            return result;
        }

        /// <summary>
        /// Same frame layout as ReadCoils, with the input-register command byte.
        /// </summary>
        public Memory<byte> ReadInputRegister(uint channelId, byte slaveAddress, ushort startingRegister, ushort count)
        {
            ushort starting = (ushort)Math.Max(startingRegister - 1, 0);

            byte[] cmd = { (byte)ModbusDriverCommand.ReadInputRegister,
                slaveAddress,
                (byte)(starting >> 8),  (byte)(starting & 0xFF),
                (byte)(count >> 8),     (byte)(count & 0xFF)
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, cmd, out byte[] result, CancellationToken.None);

            return result;
        }

        /// <summary>
        /// The header matches the read frames and the values bytes follow it as given; for example
        /// three values bytes give a 9-byte frame.
        /// </summary>
        public Memory<byte> WriteMultipleCoils(uint channelId, byte slaveAddress, ushort startingCoil, ushort count, byte[] values)
        {
            ushort starting = (ushort)Math.Max(startingCoil - 1, 0);
            byte[] cmd = new byte[6 + values.Length];
            cmd[0] = (byte)ModbusDriverCommand.WriteMultipleCoils;
            cmd[1] = slaveAddress;
            cmd[2] = (byte)(starting >> 8);
            cmd[3] = (byte)(starting & 0xFF);
            cmd[4] = (byte)(count >> 8);
            cmd[5] = (byte)(count & 0xFF);
            Array.Copy(values, 0, cmd, 6, values.Length);

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, cmd, out byte[] result, CancellationToken.None);

            return result;
        }

        /// <summary>
        /// Same layout as WriteMultipleCoils with the multiple-register command; values must
        /// already hold the register data in the byte order the driver expects.
        /// </summary>
        public Memory<byte> WriteMultipleRegisters(uint channelId, byte slaveAddress, ushort startingRegister, ushort count, byte[] values)
        {
            ushort starting = (ushort)Math.Max(startingRegister - 1, 0);
            byte[] cmd = new byte[6 + values.Length];
            cmd[0] = (byte)ModbusDriverCommand.WriteMultipleRegisters;
            cmd[1] = slaveAddress;
            cmd[2] = (byte)(starting >> 8);
            cmd[3] = (byte)(starting & 0xFF);
            cmd[4] = (byte)(count >> 8);
            cmd[5] = (byte)(count & 0xFF);
            Array.Copy(values, 0, cmd, 6, values.Length);

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, cmd, out byte[] result, CancellationToken.None);

            return result;
        }

        /// <summary>
        /// Sent as a multiple-coil write of one coil, so there is no separate single-coil command
        /// byte.
        /// </summary>
        public Memory<byte> WriteSingleCoil(uint channelId, byte slaveAddress, ushort startingCoil, ushort status)
        {
            ushort starting = (ushort)Math.Max(startingCoil - 1, 0);

            // Any nonzero status becomes 0xFFFF and zero stays 0x0000; for example status 1 is
            // sent as 0xFF, 0xFF.
            status = (ushort)(status > 0 ? 0xFFFF : 0x0000);

            // Eight-byte frame: the count is fixed at 0x0001 and the two status bytes follow it.
            byte[] cmd = { (byte)ModbusDriverCommand.WriteMultipleCoils,
                slaveAddress,
                (byte)(starting >> 8),  (byte)(starting & 0xFF),
                0x00,                   0x01,
                (byte)(status >> 8),    (byte)(status & 0xFF)
            };

            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, cmd, out byte[] result, CancellationToken.None);

            return result;
        }

        /// <summary>
        /// Sent as a multiple-register write of one register; value 0x1234 is appended as 0x12,
        /// 0x34 after a fixed count of 0x0001.
        /// </summary>
        public Memory<byte> WriteSingleRegister(uint channelId, byte slaveAddress, ushort startingRegister, ushort value)
        {
            ushort starting = (ushort)Math.Max(startingRegister - 1, 0);

            byte[] cmd = { (byte)ModbusDriverCommand.WriteMultipleRegisters,
                slaveAddress,
                (byte)(starting >> 8),  (byte)(starting & 0xFF),
                0x00,                   0x01,
                (byte)(value >> 8),    (byte)(value & 0xFF)
            };
            ClientOrThrow().DriverCommand(m_ControllerAddress, channelId, cmd, out byte[] result, CancellationToken.None);

            return result;
        }
        #endregion

        /// <summary>
        /// Reads the controller's real-time clock as UTC for the logged-in controller address.
        /// </summary>
        internal DateTime GetPlcUtcTime()
        {
            return ClientOrThrow().GetPlcUtcRtc(m_ControllerAddress);
        }

        internal PlcStatistics GetPlcStatistics()
        {
            // A false return from the client becomes an InternalError exception, so callers never
            // receive an unfilled statistics value.
            if (ClientOrThrow().GetPlcStatistics(m_ControllerAddress, out PlcStatistics result))
                return result;

            throw new SscpErrorException(ErrorCodes.InternalError);
        }
        internal ChannelStatistics GetChannelStatistics(uint channelId)
        {
            // Same failure rule as GetPlcStatistics, for one channel.
            if (ClientOrThrow().GetChannelStatistics(m_ControllerAddress, channelId, out ChannelStatistics result))
                return result;

            throw new SscpErrorException(ErrorCodes.InternalError);
        }

        internal void SetPortMonitorState(Item channel, bool setEnabled)
        {
            // The channel item is resolved to its numeric id through the current id generator
            // before any request is sent.
            var channelId = HwChannelIdGenerators.Current.Get(channel).ChannelId(channel);

            if (setEnabled)
            {
                bool enabled = false;

                try
                {
                    enabled = ClientOrThrow().PortMonitorControl(m_ControllerAddress, channelId, PortMonitorCommand.Enable);
                }
                catch (SscpErrorException e) when (e.ErrorCode == ErrorCodes.AlreadyRunning)
                {
                    enabled = true;
                }

                // The property is written from the controller's answer, not from setEnabled, so a
                // refused enable leaves it false.
                ChannelProperties_Communication.PortMonitorEnabledProperty.Set(channel, enabled);
            }
            else
            {
                bool wasEnabled = ClientOrThrow().PortMonitorControl(m_ControllerAddress, channelId, PortMonitorCommand.Disable);

                // The property is set to the inverse of the Disable call's result: a true result
                // stores false, a false result stores true.
                ChannelProperties_Communication.PortMonitorEnabledProperty.Set(channel, !wasEnabled);
            }
        }

        internal byte[] GetPortMonitorData(uint channelId)
        {
            using var stream = new MemoryStream();
            // Downloads the capture from the path built from the channel id, for example channel 3
            // reads "/pm/3", into memory; a false result throws InternalError.
            if (ClientOrThrow().ReceiveData(m_ControllerAddress, SH.Format("/pm/{0}", channelId), stream, CancellationToken.None))
                return stream.ToArray();

            throw new SscpErrorException(ErrorCodes.InternalError);
        }
    }

    /// <summary>
    /// Maps Modbus function codes onto the driver commands used by ControllerDriverModbusAccess.
    /// </summary>
    internal static class ModbusFunctionCodeEnumExtension
    {
        internal static ModbusDriverCommand ToDriverCommand(this ModbusFunctionCodeEnum code)
        {
            switch (code)
            {
                case ModbusFunctionCodeEnum.ReadCoils:
                    return ModbusDriverCommand.ReadCoil;
                case ModbusFunctionCodeEnum.ReadDiscreteInputs:
                    return ModbusDriverCommand.ReadDiscInput;
                // Single writes map to the multiple-write commands, as in WriteSingleCoil and
                // WriteSingleRegister above.
                case ModbusFunctionCodeEnum.WriteSingleCoil:
                case ModbusFunctionCodeEnum.WriteMultipleCoils:
                    return ModbusDriverCommand.WriteMultipleCoils;
                case ModbusFunctionCodeEnum.ReadInputRegister:
                    return ModbusDriverCommand.ReadInputRegister;
                case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                    return ModbusDriverCommand.ReadHoldRegister;
                case ModbusFunctionCodeEnum.WriteSingleRegister:
                case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                    return ModbusDriverCommand.WriteMultipleRegisters;
                // Any code without a mapping, including read/write combinations, throws
                // ArgumentException.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
