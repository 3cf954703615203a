/*
 * Builds Modbus request frames in place in a caller's buffer and returns the offset just past the
 * last byte written. Read requests are written front to back. Write requests first reserve the
 * 7-byte MBAP header and place the function header and the value; they then fill in quantity, byte
 * count and the MBAP length once the data size is known. Only TCP framing completes; the other
 * framing throws before returning.
 */
using System;
using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    internal static class ModbusParser
    {
        /// <summary>
        /// Writes the 7-byte MBAP header: transaction id high and low byte, two zero protocol
        /// bytes, a zero length high byte, the length low byte and the unit address. byteCount
        /// counts the unit address plus the PDU and must fit in one byte.
        /// </summary>
        private static int CreateMbap(
            bool tcpType,
            ushort sequence,
            byte[] buffer,
            int offset,
            byte deviceAddress,
            int byteCount = 6)
        {
            if (tcpType)
            {
                buffer[offset + 0] = (byte)(sequence >> 8);
                buffer[offset + 1] = (byte)(sequence & 0xFF);
                buffer[offset + 2] = 0;
                buffer[offset + 3] = 0;
                buffer[offset + 4] = 0;
                buffer[offset + 5] = (byte)byteCount;
                buffer[offset + 6] = deviceAddress;
                return offset + 7;
            }
            else
            {
                return offset;
            }
        }

        public static int CreateReadTelegram(
            bool tcpType,
            ushort sequence,
            byte[] buffer,
            int offset,
            byte deviceAddress,
            ModbusTelegramBase telegramBase)
        {
            // Length 6 is the unit address plus the 5-byte read PDU: the function code, then
            // starting address and quantity as big-endian 16-bit values; e.g. starting address 300
            // becomes 0x01, 0x2C.
            offset = CreateMbap(tcpType, sequence, buffer, offset, deviceAddress, 6);

            int startingAddress = telegramBase.StartingAddress;
            buffer[offset + 0] = (byte)telegramBase.FunctionCode;
            buffer[offset + 1] = (byte)(startingAddress >> 8);
            buffer[offset + 2] = (byte)(startingAddress & 0xFF);
            buffer[offset + 3] = (byte)(telegramBase.Quantity >> 8);
            buffer[offset + 4] = (byte)(telegramBase.Quantity & 0xFF);

            offset += 5;

            if (!tcpType)
                throw new NotImplementedException("CRC");

            return offset;
        }

        public static int CreateWriteTelegram(
            bool tcpType,
            ushort sequence,
            byte[] buffer,
            int offset,
            byte deviceAddress,
            ModbusWriteElement writeElement,
            object value)
        {
            // The value must start at the first bit and the first byte of the placed data.
            if (writeElement.m_BinaryparsingParams.BitOffset != 0)
                throw new ArgumentOutOfRangeException("BitOffset must be 0");

            if (writeElement.m_BinaryparsingParams.DataOffset != 0)
                throw new ArgumentOutOfRangeException("DataOffset must be 0");

            // The MBAP header is left empty for now because its length depends on the data placed
            // below.
            int mbapOffset = offset;
            offset += 7;

            int headerOffset = offset;
            // After this call, offset points past the function header: 3 bytes for single writes,
            // 6 for multiple writes.
            offset = CreateWriteCommonPart(buffer, offset, ref writeElement.m_TelegramBase);

            int dataOffset = offset;
            if (writeElement.m_TelegramBase.FunctionCode != ModbusFunction.WriteSingleCoil)
                writeElement.m_BinaryparsingParams.PlaceValueToBuffer(buffer, ref offset, value);

            int dataCount = 0;
            int quantity = 0;
            switch (writeElement.m_TelegramBase.FunctionCode)
            {
                case ModbusFunction.WriteSingleCoil:
                    {
                        var boolValue = System.Convert.ToBoolean(value);
                        if (boolValue)
                        {
                            // A single coil is sent as 0xFF00 for on and 0x0000 for off; the value
                            // goes through Convert.ToBoolean, so e.g. 1 or "True" both switch it
                            // on.
                            buffer[offset + 0] = 0xFF;
                            buffer[offset + 1] = 0x00;
                        }
                        else
                        {
                            buffer[offset + 0] = 0x00;
                            buffer[offset + 1] = 0x00;
                        }

                        offset += 2;
                    }
                    break;

                case ModbusFunction.WriteMultipleCoils:
                    // For multiple coils, quantity and byte count are both set to 1.
                    dataCount = 1;
                    quantity = 1;
                    break;

                case ModbusFunction.WriteMultipleRegisters:
                    {
                        // dataCount is the number of bytes PlaceValueToBuffer wrote; registers are
                        // 2 bytes each, so odd counts round up, e.g. 3 bytes give 2 registers.
                        dataCount = offset - dataOffset;
                        if ((dataCount % 2) == 1)
                            quantity = (dataCount + 1) / 2;
                        else
                            quantity = dataCount / 2;
                    }
                    break;

                default:
                    // Any function code other than the three cases above, including a
                    // single-register write, throws here.
                    throw new NotImplementedException();
            }

            // Only multiple writes have the quantity and byte-count slots reserved by
            // CreateWriteCommonPart.
            if (dataCount > 0)
            {
                buffer[headerOffset + 3] = (byte)(quantity >> 8);
                buffer[headerOffset + 4] = (byte)(quantity & 0xFF);
                buffer[headerOffset + 5] = (byte)(dataCount & 0xFF);
            }

            // mbap
            CreateMbap(tcpType, sequence, buffer, mbapOffset, deviceAddress, offset - headerOffset + 1);

            if (!tcpType)
                throw new NotImplementedException("CRC");

            // The MBAP length is the PDU size plus the unit address; e.g. a multiple-register
            // write of 4 bytes has a 6-byte header plus 4 data bytes, giving length 11.
            return offset;
        }

        /// <summary>
        /// Writes the function code and the big-endian starting address; for multiple writes it
        /// skips 3 more bytes, which the caller later fills with quantity and byte count.
        /// </summary>
        private static int CreateWriteCommonPart(byte[] buffer, int offset, ref ModbusTelegramBase telegramBase)
        {
            int startingAddress = telegramBase.StartingAddress;
            buffer[offset + 0] = (byte)telegramBase.FunctionCode;
            buffer[offset + 1] = (byte)(startingAddress >> 8);
            buffer[offset + 2] = (byte)(startingAddress & 0xFF);

            if ((telegramBase.FunctionCode == ModbusFunction.WriteSingleCoil) ||
                (telegramBase.FunctionCode == ModbusFunction.WriteSingleRegister))
            {
                return offset + 3;
            }

            // WriteMultipleCoils and WriteMultipleRegisters also carry
            // quantity (2 bytes) and byte count (1 byte), filled in later
            return offset + 6;
        }
    }
}
