/*
 * Decodes raw Modbus byte buffers into typed request and response objects for both serial framing
 * (slave address, PDU, 16-bit checksum) and TCP framing (seven-byte application header, PDU).
 * Every parse method takes a shared `ref int dataOffset` cursor and advances it past exactly the
 * bytes it consumed, so the outer frame methods call the header parser, then the payload parser,
 * then read any trailer, in that fixed order. The PDU's first byte is the function code, which
 * selects a lambda from one of two dictionaries built once in the constructor. Requests and
 * responses use separate tables because the same function code has a different body in each
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Modbus
{
    /// <summary>
    /// One instance is normally reached through Instance, but the constructor is public, so callers
    /// may also build their own; each instance builds its own pair of parser tables.
    /// </summary>
    public sealed class ModbusFrameParser
    {

        #region Fields and Properties

        /// <summary>
        /// The `true` argument makes Lazy thread-safe, so concurrent first calls to Instance still
        /// produce a single parser.
        /// </summary>
        private static readonly Lazy<ModbusFrameParser> m_Instance = new Lazy<ModbusFrameParser>(() => new ModbusFrameParser(), true);

        public static ModbusFrameParser Instance => m_Instance.Value;

        /// <summary>
        /// Keyed by function code and filled only by the constructor; a code with no entry (for
        /// example an exception response with its high bit set) makes the indexer in ParsePayload
        /// throw KeyNotFoundException.
        /// </summary>
        private Dictionary<ModbusFunctionCodeEnum, RequestParser> m_RequestParsers;
        private Dictionary<ModbusFunctionCodeEnum, ResponseParser> m_ResponseParsers;

        #endregion Fields and Properties

        #region ctor

        [Conditional("DEBUG")]
        private void AssertCodeInRange(ModbusFunctionCodeEnum functionCode)
        {
            Debug.Assert(functionCode >= ModbusFunctionCodeEnum.ReadCoils && functionCode <= ModbusFunctionCodeEnum.WriteSingleRegister);
        }

        /// <summary>
        /// Both tables must be populated before any Parse method runs, because the payload parsers
        /// index them directly without a null check.
        /// </summary>
        public ModbusFrameParser()
        {
            InitRequestParsers();
            InitResponseParsers();
        }

        /// <summary>
        /// Each request lambda starts with the offset just past the function code byte and returns
        /// with it just past the last field it read.
        /// </summary>
        private void InitRequestParsers()
        {
            m_RequestParsers = new Dictionary<ModbusFunctionCodeEnum, RequestParser>
            {
                {ModbusFunctionCodeEnum.ReadCoils, (byte[] data, ref int dataOffset) =>
                    {
                        // Read requests share one body: a 16-bit starting address then a 16-bit
                        // quantity, four bytes in all. For a 12-byte TCP ReadHoldingRegisters
                        // frame starting at offset 0, this lambda begins at 8 and leaves the
                        // offset at 12.
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var elementCount = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new ReadCoilsRequest{
                            StartingElement = startingElement,
                            ElementCount = elementCount
                        };
                    }
                },
                {ModbusFunctionCodeEnum.ReadDiscreteInputs, (byte[] data, ref int dataOffset) =>
                    {
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var elementCount = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new ReadDiscreteInputsRequest{
                            StartingElement = startingElement,
                            ElementCount = elementCount
                        };
                    }
                },
                {ModbusFunctionCodeEnum.ReadHoldingRegisters, (byte[] data, ref int dataOffset) =>
                    {
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var elementCount = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new ReadHoldingRegistersRequest{
                            StartingElement = startingElement,
                            ElementCount = elementCount
                        };
                    }
                },
                {ModbusFunctionCodeEnum.ReadInputRegister, (byte[] data, ref int dataOffset) =>
                    {
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var elementCount = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new ReadInputRegistersRequest{
                            StartingElement = startingElement,
                            ElementCount = elementCount
                        };
                    }
                },
                {ModbusFunctionCodeEnum.WriteSingleCoil, (byte[] data, ref int dataOffset) =>
                    {
                        // The second field is the raw 16-bit coil status word as sent; it is not
                        // reduced to a boolean here.
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var status = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new WriteSingleCoilRequest{
                            StartingElement = startingElement,
                            Status = status
                        };
                    }
                },
                {ModbusFunctionCodeEnum.WriteSingleRegister, (byte[] data, ref int dataOffset) =>
                    {
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var value = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new WriteSingleRegisterRequest{
                            StartingElement = startingElement,
                            Value = value
                        };
                    }
                },
                {ModbusFunctionCodeEnum.WriteMultipleCoils, (byte[] data, ref int dataOffset) =>
                    {
                        // Multiple-coil writes carry start and quantity, then a one-byte byte
                        // count, then that many packed coil bytes. For 10 coils a sender puts 2 in
                        // the byte count, and Values gets exactly 2 bytes.
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var elementCount = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        // Values is sized from this byte count, not from elementCount, so the two
                        // fields are stored as received without being checked against each other.
                        var dataBytes = data[dataOffset++];
                        var values = new byte[dataBytes];
                        for(int i = 0; i < dataBytes; i++)
                        {
                            values[i] = data[dataOffset++];
                        }
                        return new WriteMultipleCoilsRequest{
                            StartingElement = startingElement,
                            ElementCount = elementCount,
                            DataBytes = dataBytes,
                            Values = values
                        };
                    }
                },
                {ModbusFunctionCodeEnum.WriteMultipleRegisters, (byte[] data, ref int dataOffset) =>
                    {
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var elementCount = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var dataBytes = data[dataOffset++];
                        // Registers are two bytes each, so the register count is the byte count
                        // halved with integer division: 6 gives 3 values, while 5 gives 2 values
                        // and leaves the fifth byte unread, with the offset stopping before it.
                        var currentIndex = dataBytes / 2;
                        var values = new ushort[currentIndex];
                        for(int i = 0; i < currentIndex; i++)
                        {
                            values[i] = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        }
                        return new WriteMultipleRegistersRequest{
                            StartingElement = startingElement,
                            ElementCount = elementCount,
                            DataBytes = dataBytes,
                            Values = values
                        };
                    }
                }
            };
        }

        /// <summary>
        /// Response bodies differ from requests: reads return a byte count plus data, while writes
        /// echo the address and either the value or the quantity.
        /// </summary>
        private void InitResponseParsers()
        {
            m_ResponseParsers = new Dictionary<ModbusFunctionCodeEnum, ResponseParser>
            {
                {ModbusFunctionCodeEnum.ReadCoils, (byte[] data, ref int dataOffset) =>
                    {
                        // Bit-read responses keep the coil or input bits packed, one byte per
                        // eight elements, exactly as many bytes as the count byte states.
                        var dataBytes = data[dataOffset++];
                        var values = new byte[dataBytes];
                        for(int i = 0; i < dataBytes; i++)
                        {
                            values[i] = data[dataOffset++];
                        }
                        return new ReadCoilsResponse{
                            DataBytes = dataBytes,
                            Values = values
                        };
                    }
                },
                {ModbusFunctionCodeEnum.ReadDiscreteInputs, (byte[] data, ref int dataOffset) =>
                    {
                        var dataBytes = data[dataOffset++];
                        var values = new byte[dataBytes];
                        for(int i = 0; i < dataBytes; i++)
                        {
                            values[i] = data[dataOffset++];
                        }
                        return new ReadDiscreteInputsResponse{
                            DataBytes = dataBytes,
                            Values = values
                        };
                    }
                },
                {ModbusFunctionCodeEnum.ReadHoldingRegisters, (byte[] data, ref int dataOffset) =>
                    {
                        var dataBytes = data[dataOffset++];
                        // Same halving as the register-write request: a count byte of 4 yields two
                        // 16-bit values and advances the offset by 5 in total.
                        var currentIndex = dataBytes / 2;
                        var values = new ushort[currentIndex];
                        for(int i = 0; i < currentIndex; i++)
                        {
                            values[i] = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        }
                        return new ReadHoldingRegistersResponse{
                            DataBytes = dataBytes,
                            Values = values
                        };
                    }
                },
                {ModbusFunctionCodeEnum.ReadInputRegister, (byte[] data, ref int dataOffset) =>
                    {
                        var dataBytes = data[dataOffset++];
                        var currentIndex = dataBytes / 2;
                        var values = new ushort[currentIndex];
                        for(int i = 0; i < currentIndex; i++)
                        {
                            values[i] = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        }
                        return new ReadInputRegistersResponse{
                            DataBytes = dataBytes,
                            Values = values
                        };
                    }
                },
                {ModbusFunctionCodeEnum.WriteSingleCoil, (byte[] data, ref int dataOffset) =>
                    {
                        // Single writes are answered with an echo of the request's address and
                        // value, so the layout matches the request parser.
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var status = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new WriteSingleCoilResponse{
                            StartingElement = startingElement,
                            Status = status
                        };
                    }
                },
                {ModbusFunctionCodeEnum.WriteSingleRegister, (byte[] data, ref int dataOffset) =>
                    {
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var value = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new WriteSingleRegisterResponse{
                            StartingElement = startingElement,
                            Value = value
                        };
                    }
                },
                {ModbusFunctionCodeEnum.WriteMultipleCoils, (byte[] data, ref int dataOffset) =>
                    {
                        // Multiple-write responses confirm only the start and quantity; there are
                        // no data bytes to read.
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var elementCount = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new WriteMultipleCoilsResponse{
                            StartingElement = startingElement,
                            ElementCount = elementCount
                        };
                    }
                },
                {ModbusFunctionCodeEnum.WriteMultipleRegisters, (byte[] data, ref int dataOffset) =>
                    {
                        var startingElement = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        var elementCount = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
                        return new WriteMultipleRegistersResponse{
                            StartingElement = startingElement,
                            ElementCount = elementCount
                        };
                    }
                }
            };
        }

        #endregion ctor

        #region Serial communication

        /// <summary>
        /// A serial frame is a one-byte slave address, the PDU, then a 16-bit checksum. A ReadCoils
        /// request is therefore 1 + 1 + 4 + 2 = 8 bytes, and the offset ends 8 past where it
        /// started.
        /// </summary>
        public ModbusSerialRequest ParseSerialRequest(byte[] data, ref int dataOffset)
        {
            var header = ParseSerialHeader(data, ref dataOffset);
            var requestPayload = ParseRequestPayload(data, ref dataOffset);
            // The checksum position comes from wherever the payload parser left the offset. It is
            // stored as read in the result and nothing here recomputes it.
            var checksum = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
            return new ModbusSerialRequest
            {
                Header = header,
                Payload = requestPayload,
                Checksum = checksum
            };
        }

        /// <summary>
        /// Mirrors ParseSerialRequest but selects from the response table, so the caller must
        /// already know which direction the frame travels.
        /// </summary>
        public ModbusSerialResponse ParseSerialResponse(byte[] data, ref int dataOffset)
        {
            var header = ParseSerialHeader(data, ref dataOffset);
            var responsePayload = ParseResponsePayload(data, ref dataOffset);
            var checksum = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset+=2;
            return new ModbusSerialResponse
            {
                Header = header,
                Payload = responsePayload,
                Checksum = checksum
            };
        }

        #endregion Serial communication

        #region TCP communication

        /// <summary>
        /// TCP frames have no trailer. The payload starts right after the 7-byte header, and its
        /// extent comes from the function code's own fields rather than the header's MessageLength.
        /// </summary>
        public ModbusTcpRequest ParseTcpRequest(byte[] data, ref int dataOffset)
        {
            var header = ParseApplicationHeader(data, ref dataOffset);
            var requestPayload = ParseRequestPayload(data, ref dataOffset);
            return new ModbusTcpRequest
            {
                Header = header,
                Payload = requestPayload,
            };
        }

        /// <summary>
        /// Convenience overload for a buffer holding one response at its start; the final offset is
        /// discarded.
        /// </summary>
        public ModbusTcpResponse ParseTcpResponse(byte[] data)
        {
            int dataOffset = 0;
            return ParseTcpResponse(data, ref dataOffset);
        }
        /// <summary>
        /// Returns with the offset just past the payload, so a caller can parse several consecutive
        /// responses from one buffer.
        /// </summary>
        public ModbusTcpResponse ParseTcpResponse(byte[] data, ref int dataOffset)
        {
            var header = ParseApplicationHeader(data, ref dataOffset);
            var responsePayload = ParseResponsePayload(data, ref dataOffset);
            return new ModbusTcpResponse
            {
                Header = header,
                Payload = responsePayload,
            };
        }

        #endregion TCP communication

        #region Requests format specific methods

        /// <summary>
        /// The ref parameter lets each table lambda advance the caller's cursor directly, which
        /// plain Func types cannot do.
        /// </summary>
        internal delegate IRequestPayload RequestParser(byte[] data, ref int dataOffset);

        private IRequestPayload ParseRequestPayload(byte[] data, ref int dataOffset)
        {
            // The function code byte is cast to the enum and consumed before dispatch, so each
            // parser sees only the fields that follow it.
            var functionCode = (ModbusFunctionCodeEnum)data[dataOffset++];
            var parser = m_RequestParsers[functionCode];
            return parser(data, ref dataOffset);
        }

        #endregion Requests format specific methods

        #region Response format specific methods

        internal delegate IResponsePayload ResponseParser(byte[] data, ref int dataOffset);
        private IResponsePayload ParseResponsePayload(byte[] data, ref int dataOffset)
        {
            // Same dispatch as for requests, but through the response table; an unknown code
            // throws before any body bytes are consumed.
            var functionCode = (ModbusFunctionCodeEnum)data[dataOffset++];
            var parser = m_ResponseParsers[functionCode];
            return parser(data, ref dataOffset);
        }

        #endregion Response format specific methods

        #region Common methods

        /// <summary>
        /// Reads the fixed seven-byte TCP header: three 16-bit fields followed by a one-byte unit
        /// identifier.
        /// </summary>
        private ModbusApplicationHeader ParseApplicationHeader(byte[] data, ref int dataOffset)
        {
            var transactionIdentifier = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset += 2;
            var protocolIdentifier = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset += 2;
            // MessageLength is kept only as information; payload parsing never consults it to
            // bound its reads.
            var messageLength = BEConverter.GetUint16FromBuffer(data, dataOffset); dataOffset += 2;
            var unitIdentifier = data[dataOffset++];
            return new ModbusApplicationHeader
            {
                TransactionIdentifier = transactionIdentifier,
                ProtocolIdentifier = protocolIdentifier,
                MessageLength = messageLength,
                UnitIdentifier = unitIdentifier
            };
        }


        /// <summary>
        /// The serial header is one byte, so this advances the offset by exactly 1.
        /// </summary>
        private ModbusSerialHeader ParseSerialHeader(byte[] data, ref int dataOffset)
        {
            var slaveAddress = data[dataOffset++];
            return new ModbusSerialHeader
            {
                SlaveAddress = slaveAddress,
            };
        }

        #endregion Common methods
    }
}
