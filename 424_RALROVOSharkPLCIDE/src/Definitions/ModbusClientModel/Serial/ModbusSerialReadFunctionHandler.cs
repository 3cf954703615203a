/*
 * Sends a Modbus serial read request and validates the reply. Execute and ExecuteAsync build the
 * frame with CreateReadRequest, write it, then read exactly header, data and CRC bytes. Subclasses
 * supply only the function code (through the constructor) and the expected data byte count
 * (through GetExpectedDataSize). A reply succeeds only if its address, function code and
 * byte-count header match the request and its trailing CRC matches one computed over the preceding
 * bytes.
 */
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial
{
    /// <summary>
    /// This is a base class for all Modbus read handlers. It handles the main workflow for reading from the port
    /// and returns the read result. This class should be abstract because commands must only be of internal scope. No custom commands can be passed into it.
    /// </summary>

    internal abstract class ModbusSerialReadFunctionHandler
    {
        protected const int ChecksumLength = 2;
        /// <summary>
        /// The header is slave address, function code and byte count, the three bytes IsHeaderValid
        /// compares.
        /// </summary>
        protected const int HeaderLength = 3;
        protected byte m_FunctionCode;

        /// <summary>
        /// Returns the data bytes the device should send. The result is both the reply's byte-count
        /// field and the middle part of the read length, and being a byte it cannot exceed 255.
        /// </summary>
        protected abstract byte GetExpectedDataSize(ModbusReadFunctionParameters parameters);

        [Conditional("DEBUG")]
        private static void PrintByteArray(string name, byte[] arr)
        {
            var sb = new System.Text.StringBuilder(arr.Length * 2);
            foreach (var arrByte in arr)
            {
                sb.AppendFormat("{0:x2}", arrByte);
            }
        }

        protected ModbusSerialReadFunctionHandler(ModbusFunctionCodeEnum function)
        {
            m_FunctionCode = (byte)function;
        }

        /// <summary>
        /// Blocking path: after writing, it polls the port until the reply is complete or the
        /// port's ReadTimeout elapses.
        /// </summary>
        public ModbusReadFunctionResult Execute(SerialPort port, ModbusReadFunctionParameters functionParameters)
        {
            var request = CreateReadRequest(functionParameters);

            port.Write(request, 0, request.Length);

            return ReadResponse(port, functionParameters);
        }

        /// <summary>
        /// The pause after writing is 300 ms, or ReadTimeout when that is shorter. Cancelling the
        /// token during the pause throws instead of returning a failed result, and the read
        /// afterwards polls the same way Execute does.
        /// </summary>
        public async Task<ModbusReadFunctionResult> ExecuteAsync(SerialPort port, ModbusReadFunctionParameters functionParameters, CancellationToken cancellationToken = default)
        {
            var request = CreateReadRequest(functionParameters);

            port.Write(request, 0, request.Length);

            // Apparently this is required on some modbus devices so do no remove this
            await Task.Delay(port.ReadTimeout == SerialPort.InfiniteTimeout ? 300 : Math.Min(port.ReadTimeout, 300), cancellationToken);

            return ReadResponse(port, functionParameters);
        }

        /// <summary>
        /// The frame is address, function code, offset high/low, count high/low, then two CRC
        /// bytes. For example, address 1, offset 0x0010 and count 2 give 01 FC 00 10 00 02 followed
        /// by the CRC.
        /// </summary>
        protected byte[] CreateReadRequest(ModbusReadFunctionParameters parameters)
        {
            //Added 2 zero bytes, as placeholders for the two checksum bytes.
            var request = new byte[]
            {
                parameters.SlaveAddress, m_FunctionCode,
                (byte)(parameters.StartingElementOffset >> 8),
                (byte)(parameters.StartingElementOffset & 0xff),
                (byte)(parameters.ElementCount >> 8),
                (byte)(parameters.ElementCount & 0xff),
                 0,0
            };

            // The CRC covers the first six bytes, everything before the two placeholders.
            var checksumOffset = request.Length - 2;
            var checksum = ModbusCrc.CalculateCrc(request, 0, checksumOffset);

            BEConverter.SetUint16ToBuffer(request, checksumOffset, checksum);

            return request;
        }

        /// <summary>
        /// Success first requires the single ReadAsync call to return exactly the expected count; a
        /// short read fails without retrying.
        /// </summary>
        protected async Task<ModbusReadFunctionResult> ReadResponseAsync(SerialPort port, ModbusReadFunctionParameters parameters, CancellationToken cancellationToken)
        {
            var requestResult = new ModbusReadFunctionResult { IsSuccess = false, Response = Array.Empty<byte>() };
            var expectedResponseSize = HeaderLength + GetExpectedDataSize(parameters) + ChecksumLength;
            var rawResponse = new byte[expectedResponseSize];

            requestResult.IsSuccess = (await SerialPortUtilities.TryReadPortAsync(
                port,
                rawResponse, 0,
                expectedResponseSize,
                cancellationToken)).Item1;

            // The header and CRC are checked only after a full read. On failure Response stays the
            // empty array, not null.
            if (requestResult.IsSuccess
                && IsHeaderValid(parameters, rawResponse)
                && IsChecksumValid(rawResponse, rawResponse.Length - ChecksumLength))
            {
                requestResult.Response = rawResponse;
            }
            else
            {
                requestResult.IsSuccess = false;
            }

            return requestResult;
        }

        /// <summary>
        /// This ignores how many bytes TryReadPort delivered. Any unread tail stays zero, so the
        /// header and CRC comparison decides the result.
        /// </summary>
        protected ModbusReadFunctionResult ReadResponse(SerialPort port, ModbusReadFunctionParameters parameters)
        {
            var requestResult = new ModbusReadFunctionResult { IsSuccess = false, Response = Array.Empty<byte>() };
            // For example, reading 3 holding registers expects 3 + 6 + 2 = 11 bytes.
            var expectedResponseSize = HeaderLength + GetExpectedDataSize(parameters) + ChecksumLength;
            var rawResponse = new byte[expectedResponseSize];

            SerialPortUtilities.TryReadPort(port, rawResponse, 0, expectedResponseSize);

            if (IsHeaderValid(parameters, rawResponse) && IsChecksumValid(rawResponse, rawResponse.Length - ChecksumLength))
            {
                requestResult.IsSuccess = true;
                requestResult.Response = rawResponse;
            }
            else
            {
                requestResult.IsSuccess = false;
            }

            return requestResult;
        }

        /// <summary>
        /// Byte 2 must equal the expected data size, for example 6 for three registers, so a reply
        /// for a different count is rejected.
        /// </summary>
        protected bool IsHeaderValid(ModbusReadFunctionParameters parameters, byte[] response)
        {
            if (response == null || response.Length < HeaderLength)
            {
                return false;
            }

            return response[0] == parameters.SlaveAddress
                && response[1] == m_FunctionCode
                && response[2] == GetExpectedDataSize(parameters);
        }

        /// <summary>
        /// The length check keeps the CRC read inside the array before the computed CRC is compared
        /// with the two bytes that follow.
        /// </summary>
        protected bool IsChecksumValid(byte[] response, int lengthWithoutChecksum)
        {
            return response.Length >= lengthWithoutChecksum + ChecksumLength
                && ModbusCrc.CalculateCrc(response, 0, lengthWithoutChecksum) == BEConverter.GetUint16FromBuffer(response, lengthWithoutChecksum);
        }
    }
}
