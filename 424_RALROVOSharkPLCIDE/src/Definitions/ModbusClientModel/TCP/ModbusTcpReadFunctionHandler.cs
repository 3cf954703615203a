using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.TCP
{

    /// <summary>
    /// This is a base class for all Modbus read handlers. It handles the main workflow for reading from the port
    /// and returns the read result. This class should be abstract because commands must only be of internal scope. No custom commands can be passed into it.
    /// </summary>

    internal abstract class ModbusTcpReadFunctionHandler
    {
        /// <summary>
        /// The MBAP header is transaction id (2), protocol id (2), length (2) and unit id (1).
        /// </summary>
        protected const int MbapHeaderLength = 7; // 7 bytes TCP Header
        protected const int FunctionHeaderLength = 2;// 1 byte function code + 1 as byte count
        protected byte m_FunctionCode;

        [Conditional("DEBUG")]
        private static void DebugPrintByteArray(string name, byte[] arr)
        {
            var sb = new System.Text.StringBuilder(arr.Length * 2);
            foreach (var arrByte in arr)
            {
                sb.AppendFormat("{0:x2}", arrByte);
            }
        }

        protected ModbusTcpReadFunctionHandler(Hw.ModbusFunctionCodeEnum function)
        {
            m_FunctionCode = (byte)function;
        }

        /// <summary>
        /// Connects, sends one read request and waits for one reply. Any failure, including a
        /// connect timeout or cancellation, returns the Failure result instead of throwing.
        /// </summary>
        public async Task<ModbusReadFunctionResult> ExecuteAsync(IPAddress address, int port, ModbusReadFunctionParameters functionParameters, uint timeout = 500, CancellationToken cancellationToken = default)
        {
            var request = CreateReadRequest(functionParameters);
            var readResult = ModbusReadFunctionResult.Failure;

            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // This is the non-blocking way of connecting, so you don't have to wait until .Connect() is returning
                // with an IOException because it created a timeout exception
                // Allowing the cancellation token to be passed allows the overall timeout to be observed and not wait indefinitely
                var connectTask = socket.ConnectAsync(address, port)
                    .ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);

                try
                {
                    // The timeout, in milliseconds, limits the connect and, separately, the receive;
                    // send has no timeout here beyond the cancellation token.
                    if (connectTask == await Task.WhenAny(connectTask, Task.Delay((int)timeout, cancellationToken)) && socket.Connected)
                    {
                        var buffer = new ArraySegment<byte>(request);
                        await socket.SendAsync(buffer, SocketFlags.None);
                        var responseTask = HandleResponse(socket, functionParameters, cancellationToken);
                        if (responseTask == await Task.WhenAny(responseTask, Task.Delay((int)timeout, cancellationToken)))
                        {
                            readResult = await responseTask;
                        }
                        else
                        {
                            _ = responseTask.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                        }
                    }
                }
                catch { }
            }

            return readResult;
        }

        /// <summary>
        /// Expects the whole reply in one receive; a shorter read is treated as failure. For
        /// example, 10 holding registers give 7 + 2 + 20 = 29 bytes, and the 20 data bytes are
        /// returned.
        /// </summary>
        protected async Task<ModbusReadFunctionResult> HandleResponse(Socket socket, ModbusReadFunctionParameters functionParameters, CancellationToken cancellationToken = default)
        {
            var expectedDataLength = GetExpectedDataSize(functionParameters);
            var totalHeaderLength = MbapHeaderLength + FunctionHeaderLength;
            // We need to filter out the headers from the response
            var expectedMessageLength = totalHeaderLength + expectedDataLength;
            var buffer = new byte[expectedMessageLength];
            var arraySegment = new ArraySegment<byte>(buffer);
            var readBytes = await socket.ReceiveAsync(arraySegment, SocketFlags.None);

            if (readBytes == expectedMessageLength)
            {
                var data = new byte[expectedDataLength];
                Array.Copy(arraySegment.Array,
                    totalHeaderLength,
                    data,
                    0,
                    expectedDataLength);//< Copies Data without its function header for easier processing later

                return new ModbusReadFunctionResult { IsSuccess = true, Response = data };
            }

            return ModbusReadFunctionResult.Failure;
        }

        /// <summary>
        /// Builds a 12-byte request: 6 header bytes, then unit id, function code, and the
        /// big-endian start offset and element count.
        /// </summary>
        protected byte[] CreateReadRequest(ModbusReadFunctionParameters parameters)
        {
            const byte TransactionId = 0, ProtocolId = 0;

            const int UnitIdFunctionCodeAndDataLength = 6; // 1 byte unit id (slave address) + 1 byte function code + 4 bytes request data
            var lengthValue = UnitIdFunctionCodeAndDataLength;
            return new byte[]
            {
                ProtocolId, TransactionId, // transaction id and client id is not relevant in this context
                ProtocolId, TransactionId, // djembe does only support modbus with protocol id 0
                (byte) (lengthValue >> 8), (byte) (lengthValue & 0xff), // Number of bytes following the length field
                parameters.SlaveAddress, m_FunctionCode,
                (byte)(parameters.StartingElementOffset >> 8),
                (byte)(parameters.StartingElementOffset & 0xff),
                (byte)(parameters.ElementCount >> 8),
                (byte)(parameters.ElementCount & 0xff)
            };
        }

        protected abstract ushort GetExpectedDataSize(ModbusReadFunctionParameters parameters);
    }
}
