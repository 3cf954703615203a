/*
 * Drives Modbus reads and writes for commissioning by building raw Modbus request frames and
 * sending them as driver commands over an attached SharkClient. AttachTransport must run before
 * any request: it stores the client and the header byte that every DriverCommand call carries, and
 * DetachTransport clears both. Node-based reads and writes arrive through the base class, take
 * their addressing from the ModbusValueNode and use the node's type to decode or encode the value.
 * The public Read and Write helpers take the same fields as plain arguments. Every frame starts
 * with the command, the slave address and a big-endian zero-based start address.
 */
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel.Modbus
{
    public sealed class ModbusCommissioningDriver
        : CommissioningDriverBase<ModbusValueNode, InstanceModbusParameters>
    {
        private SharkClient<byte> m_Client;
        private byte m_Header;

        public override void AttachTransport(SharkClient<byte> transport, byte header)
        {
            m_Client = transport;
            m_Header = header;
        }

        public override void DetachTransport()
        {
            m_Client = null;
            m_Header = 0;
        }

        /// <summary>
        /// Used by the reads and the public helpers: with no transport attached, they fail with a
        /// Disconnected SscpErrorException instead of dereferencing null.
        /// </summary>
        private SharkClient<byte> ClientOrThrow
            => m_Client ?? throw new SscpErrorException(ErrorCodes.Disconnected);

        /// <summary>
        /// Runs synchronously and returns a completed task. The token is checked once here and is
        /// also passed into the driver command. The node's type decodes the value starting at
        /// offset 0 of the reply returned by Read.
        /// </summary>
        protected override Task<Value> ReadCoreAsync(ModbusValueNode node, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            var buffer = Read(node.ReadCommand, node.Owner.ChannelId,
                node.DeviceAddress, node.StartingElement, node.ElementCount, token);

            Value value;
            node.Type.DecodeData(node.Endianness, buffer.Span, 0, out value);
            return Task.FromResult(value);
        }

        public Memory<byte> WriteSingleCoil(uint channelId, byte slaveAddress, ushort startingCoil, bool value)
        {
            // Turns the one-based coil number into a zero-based address, clamped at 0. Coil 1
            // gives 0, and coil 0 also gives 0 because the int subtraction yields -1 before the
            // clamp.
            ushort startingAddress = (ushort)Math.Max(startingCoil - 1, 0);

            // Bytes 4 and 5 carry the coil state: 0xFF 0x00 for on and 0x00 0x00 for off.
            var frame = new byte[]
            {
                (byte)ModbusDriverCommand.WriteSingleCoil,
                slaveAddress,
                (byte)(startingAddress >> 8),
                (byte)(startingAddress & 0xFF),
                (byte)(value ? 0xFF : 0x00),
                0x00
            };

            // Sent without cancellation, and the caller receives only the reply bytes, not the
            // boolean result of DriverCommand.
            ClientOrThrow.DriverCommand(m_Header, channelId, frame, out var replyByte, CancellationToken.None);
            return replyByte;
        }

        /// <summary>
        /// Builds the frame from the node and sends it on the owner's channel. When the command
        /// returns false, the method throws OperationCanceledException only if the token was
        /// cancelled; otherwise it completes normally.
        /// </summary>
        protected override async Task WriteCoreAsync(ModbusValueNode node, Value value, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            var frame = CreateWriteFrame(node, value);

            if (!m_Client.DriverCommand(m_Header, node.Owner.ChannelId, frame, out var replyFrame, token))
            {
                if (token.IsCancellationRequested)
                    throw new OperationCanceledException();
            }
        }

        private byte[] CreateWriteFrame(ModbusValueNode node, Value value)
        {
            switch (node.WriteCommand)
            {
                // Single-coil frames are six bytes: command, slave, start address high and low,
                // then two bytes written by the node's type encoding the value.
                case ModbusDriverCommand.WriteSingleCoil:
                    {
                        var data = new byte[6];

                        // watch out for the last parameter - we have to have at least one element
                        ushort startingAddress = (ushort)System.Math.Max(node.StartingElement - 1, 0);

                        data[0] = (byte)node.WriteCommand;
                        data[1] = node.DeviceAddress;
                        data[2] = (byte)(startingAddress >> 8);
                        data[3] = (byte)(startingAddress & 0xFF);

                        node.Type.EncodeData(node.Endianness, new Span<byte>(data, 4, data.Length - 4), value);

                        return data;
                    }
                // Uses the same six-byte layout as a single coil, with the node's type writing the
                // register value into bytes 4 and 5.
                case ModbusDriverCommand.WriteSingleRegister:
                    {
                        var data = new byte[6];

                        // watch out for the last parameter - we have to have at least one element
                        ushort startingAddress = (ushort)System.Math.Max(node.StartingElement - 1, 0);

                        data[0] = (byte)node.WriteCommand;
                        data[1] = node.DeviceAddress;
                        data[2] = (byte)(startingAddress >> 8);
                        data[3] = (byte)(startingAddress & 0xFF);

                        node.Type.EncodeData(node.Endianness, new Span<byte>(data, 4, data.Length - 4), value);

                        return data;
                    }
                // Multiple-write frames carry the element count in bytes 4 and 5 and append
                // Type.Size bytes of encoded data. For example, a four-byte type gives a ten-byte
                // frame with its data in bytes 6 to 9.
                case ModbusDriverCommand.WriteMultipleCoils:
                case ModbusDriverCommand.WriteMultipleRegisters:
                    {
                        // we need 6 byte for the header
                        // and TypeSize for writing data
                        var data = new byte[6 + node.Type.Size];

                        // watch out for the last parameter - we have to have at least one element
                        ushort startingAddress = (ushort)System.Math.Max(node.StartingElement - 1, 0);

                        data[0] = (byte)node.WriteCommand;
                        data[1] = node.DeviceAddress;
                        data[2] = (byte)(startingAddress >> 8);
                        data[3] = (byte)(startingAddress & 0xFF);
                        data[4] = (byte)(node.ElementCount >> 8);
                        data[5] = (byte)(node.ElementCount & 0xFF);

                        node.Type.EncodeData(node.Endianness, new Span<byte>(data, 6, data.Length - 6), value);
                        return data;
                    }
                // Any other WriteCommand value throws.
                default:
                    throw RALROVO.Core.Utility.Exceptions.UnhandledEnumValue(
                        nameof(node.ReadCommand), node.ReadCommand);
            }
        }

        /// <summary>
        /// Builds a six-byte request with a big-endian count; for example, start 40 and count 2
        /// give address bytes 0x00 0x27 and count bytes 0x00 0x02. A false result throws
        /// OperationCanceledException only when the token is cancelled; otherwise the reply the
        /// call produced is returned.
        /// </summary>
        public Memory<byte> Read(ModbusDriverCommand command, uint channelId, byte slave, ushort start, ushort count, CancellationToken token)
        {
            ushort startingAddress = (ushort)Math.Max(start - 1, 0);

            var frame = new byte[]
            {
                (byte)command,
                slave,
                (byte)(startingAddress >> 8),
                (byte)(startingAddress & 0xFF),
                (byte)(count >> 8),
                (byte)(count & 0xFF)
            };

            if (!ClientOrThrow.DriverCommand(m_Header, channelId, frame, out var replyFrame, token))
            {
                if (token.IsCancellationRequested)
                    throw new OperationCanceledException();
            }

            return replyFrame;
        }

        /// <summary>
        /// Packs coil states eight to a byte, least significant bit first, after a six-byte header
        /// carrying the start address and the coil count.
        /// </summary>
        public Memory<byte> WriteMultipleCoils(uint channelId, byte slaveAddress, ushort startingCoil, bool[] values)
        {
            ushort startingAddress = (ushort)Math.Max(startingCoil - 1, 0);

            // The data length rounds up to whole bytes: 10 coils need 10 >> 3 = 1 full byte plus 1
            // byte for the remaining 2 bits, so the frame is 8 bytes long.
            var frame = new byte[6 + (values.Length >> 3) + ((values.Length & 7) != 0 ? 1 : 0)];

            frame[0] = (byte)ModbusDriverCommand.WriteMultipleCoils;
            frame[1] = slaveAddress;
            frame[2] = (byte)(startingAddress >> 8);
            frame[3] = (byte)(startingAddress & 0xFF);
            // The coil count is cut to 16 bits before being split into high and low bytes.
            frame[4] = (byte)((ushort)values.Length >> 8);
            frame[5] = (byte)((ushort)values.Length & 0xFF);

            int index = 6;
            int bitPosition = 0;
            for (int i = 0; i < values.Length; ++i)
            {
                // Only ones are ORed in, which relies on the new array starting zeroed. With 10
                // coils, index 8 lands in bit 0 of frame[7].
                frame[index] |= (byte)((values[i] ? 0x01 : 0x00) << bitPosition++);
                if (bitPosition == 8)
                {
                    index++;
                    bitPosition = 0;
                }
            }

            ClientOrThrow.DriverCommand(m_Header, channelId, frame, out var reply, CancellationToken.None);
            return reply;
        }

        /// <summary>
        /// Copies the caller's register bytes unchanged after the header, so their byte order must
        /// already be the one the device expects. The count is sent as given and is not derived
        /// from values.Length.
        /// </summary>
        public Memory<byte> WriteMultipleRegisters(uint channelId, byte slaveAddress, ushort startingRegister, ushort count, byte[] values)
        {
            ushort startingAddress = (ushort)Math.Max(startingRegister - 1, 0);

            var frame = new byte[6 + values.Length];

            frame[0] = (byte)ModbusDriverCommand.WriteMultipleRegisters;
            frame[1] = slaveAddress;
            frame[2] = (byte)(startingAddress >> 8);
            frame[3] = (byte)(startingAddress & 0xFF);
            frame[4] = (byte)(count >> 8);
            frame[5] = (byte)(count & 0xFF);

            Array.Copy(values, 0, frame, 6, values.Length);

            ClientOrThrow.DriverCommand(m_Header, channelId, frame, out var reply, CancellationToken.None);
            return reply;
        }

        /// <summary>
        /// Bytes 4 and 5 carry the register value big-endian; for example, 0x1234 is sent as 0x12
        /// then 0x34.
        /// </summary>
        public Memory<byte> WriteSingleRegister(uint channelId, byte slaveAddress, ushort startingRegister, ushort value)
        {
            ushort startingAddress = (ushort)Math.Max(startingRegister - 1, 0);

            var frame = new byte[6];
            frame[0] = (byte)ModbusDriverCommand.WriteSingleRegister;
            frame[1] = slaveAddress;
            frame[2] = (byte)(startingAddress >> 8);
            frame[3] = (byte)(startingAddress & 0xFF);
            frame[4] = (byte)(value >> 8);
            frame[5] = (byte)(value & 0xFF);

            ClientOrThrow.DriverCommand(m_Header, channelId, frame, out var reply, CancellationToken.None);
            return reply;
        }
    }
}
