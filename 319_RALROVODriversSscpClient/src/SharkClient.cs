using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    /// <summary>
    /// The SSCP client: each call builds one request with the <see cref="ProtocolParser"/> of the
    /// addressed device (T is the header, e.g. the slave address), sends it through the transport
    /// of the derived class, waits for the whole answer frame and lets the parser read it.
    /// Calls are serialized: one request is on the wire at a time.
    /// </summary>
    public delegate void OperationProgressEventHandler(object sender, double percent, object userData);

    /// <summary>
    /// A driver command's progress as the device reports it while busy (its completion and the driver's own
    /// optional data, e.g. 323's M-Bus secondary search: the mask probed and its outcome), with the caller's userData.
    /// </summary>
    public delegate void OperationProgressDriverCommandEventHandler(object sender, DriverCommandProgress progress, object userData);

    public abstract partial class SharkClient<T> : IDisposable
    {
        /// <summary>
        /// Raised after each chunk of a file transfer with the part done in percent.
        /// </summary>
        public event OperationProgressEventHandler OperationProgress;

        /// <summary>
        /// Raised while a driver command is busy, with the progress the device sent.
        /// </summary>
        public event OperationProgressDriverCommandEventHandler OperationProgressDriverCommand;

        protected byte[] m_DataBuffer;
        protected int m_ReceiveTimeoutMilliseconds;
        protected int m_SendTimeoutMilliseconds;
        protected IPlcEndpoint m_PlcEndpoint;

        private readonly ushort m_MaxDataSize;
        private readonly ProtocolParser.ChecksumType m_ChecksumType;
        private readonly Dictionary<T, ProtocolParser> m_Parsers = new Dictionary<T, ProtocolParser>();
        private readonly object m_Lock = new object();

        protected SharkClient(ushort maxDataSize, TimeSpan receiveTimeout, TimeSpan sendTimeout, ProtocolParser.ChecksumType checksumType)
        {
            m_MaxDataSize = maxDataSize;
            m_ChecksumType = checksumType;
            // Room for the data, a header, the function and length words and the footer.
            m_DataBuffer = new byte[maxDataSize + 64];
            ChangeTimeouts(sendTimeout, receiveTimeout);
            TimeoutForSystemCommandExecution = receiveTimeout;
        }

        /// <summary>
        /// The receive timeout of a system command (the device may take long to carry one out, e.g.
        /// accepting a new image); other requests keep the receive timeout. It starts as the receive
        /// timeout given to the constructor; ChangeTimeouts leaves it.
        /// </summary>
        public TimeSpan TimeoutForSystemCommandExecution { get; set; }

        public IPlcEndpoint PlcEndpoint => m_PlcEndpoint;

        public abstract bool Connect(IConnectionParameters connectionParams);
        public abstract bool Disconnect();
        protected abstract void Disposing();
        protected abstract void SendDataSynchronously(int msgLen);
        protected abstract byte[] GetHeaderBytes(T header);
        protected abstract bool ReceiveWholeFrameSynchronously(ref ProtocolParser parser);
        protected abstract void CheckConnection();

        public virtual void ChangeTimeouts(TimeSpan sendTimeout, TimeSpan receiveTimeout)
        {
            m_SendTimeoutMilliseconds = (int)sendTimeout.TotalMilliseconds;
            m_ReceiveTimeoutMilliseconds = (int)receiveTimeout.TotalMilliseconds;
        }

        /// <summary>
        /// The parser of one device keeps what its login answered (rights, data sizes, version).
        /// </summary>
        protected ProtocolParser GetOrCreateParser(T header)
        {
            lock (m_Parsers)
            {
                if (!m_Parsers.TryGetValue(header, out var parser))
                {
                    parser = new ProtocolParser(m_MaxDataSize, GetHeaderBytes(header), m_ChecksumType);
                    m_Parsers[header] = parser;
                }
                return parser;
            }
        }

        private ProtocolParser Exchange(T header, Func<ProtocolParser, int> createRequest)
        {
            CheckConnection();
            var parser = GetOrCreateParser(header);
            SendDataSynchronously(createRequest(parser));
            if (!ReceiveWholeFrameSynchronously(ref parser))
                throw new SscpErrorException(ErrorCodes.NotAllDataReceived);
            return parser;
        }

        /// <summary>
        /// Sends a system command and waits for its answer TimeoutForSystemCommandExecution long.
        /// </summary>
        private ProtocolParser ExchangeSystemCommand(T header, SystemCommand command, byte? parameter)
        {
            int receiveTimeout = m_ReceiveTimeoutMilliseconds;
            m_ReceiveTimeoutMilliseconds = (int)TimeoutForSystemCommandExecution.TotalMilliseconds;
            try
            {
                return Exchange(header, p => p.CreateExecuteSystemCommandMessage(m_DataBuffer, 0, command, parameter, null));
            }
            finally
            {
                m_ReceiveTimeoutMilliseconds = receiveTimeout;
            }
        }

        /// <summary>
        /// Logs in; a refusal by the device (wrong user or password, rights) gives false.
        /// </summary>
        public bool LoginExtended(T header, string user, string password, string proxyId)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateLoginMessage(m_DataBuffer, 0, user, password, proxyId, ProtocolParser.ClientMaxVersionSupported));
                try
                {
                    return parser.ProcessLoginResponse(m_DataBuffer, 0);
                }
                catch (SscpErrorException)
                {
                    return false;
                }
            }
        }

        public void Logout(T header)
        {
            lock (m_Lock)
            {
                Exchange(header, p => p.CreateLogoutMessage(m_DataBuffer, 0));
            }
        }

        public bool ReadVariablesDirectly(T header, ValueTransferFlags flags, IEnumerable<VariableDefinition> variables, out DateTime timestamp, out IEnumerable<RawHiLoValue> values)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateReadVariablesDirectlyMessage(m_DataBuffer, 0, flags, 0, variables));
                return parser.ProcessReadVariablesDirectly(m_DataBuffer, 0, flags, variables, out timestamp, out values);
            }
        }

        public bool WriteVariablesDirectly(T header, ValueTransferFlags flags, IEnumerable<RawHiLoValue> values)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateWriteVariablesDirectlyMessage(m_DataBuffer, 0, flags, 0, values));
                return parser.ProcessWriteVariablesDirectly(m_DataBuffer, 0);
            }
        }

        public bool GetPlcStatistics(T header, out PlcStatistics statistics)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateGetPlcStatisticsMessage(m_DataBuffer, 0));
                return parser.ProcessGetPlcStatistics(m_DataBuffer, 0, out statistics);
            }
        }

        /// <summary>
        /// Sends a file: its CRC is computed first, then the transfer is opened, the chunks sent
        /// and the transfer closed with the CRC. Cancelling stops between chunks (false).
        /// </summary>
        public bool SendData(T sessionID, Stream stream, string name, uint fileLength, DateTime dateTime, CancellationToken token, object userData = null)
        {
            lock (m_Lock)
            {
                ushort crc = ModbusCrc.CalculateCrcStream(stream);
                var parser = Exchange(sessionID, p => p.CreateInitiateSendDataMessage(m_DataBuffer, 0, name, new DataTransferProperties(fileLength, dateTime, crc)));
                parser.ProcessInitiateSendData(m_DataBuffer, 0);

                uint offset = 0;
                bool last = stream.Length == 0;
                while (!last)
                {
                    if (token.IsCancellationRequested)
                        return false;
                    parser = Exchange(sessionID, p => p.CreateSendDataChunkMessage(m_DataBuffer, 0, stream, ref offset, out last));
                    parser.ProcessSendDataChunk(m_DataBuffer, 0, out _);
                    OperationProgress?.Invoke(this, offset * 100.0 / stream.Length, userData);
                }

                parser = Exchange(sessionID, p => p.CreateFinishSendDataMessage(m_DataBuffer, 0, crc));
                return parser.ProcessFinishSendData(m_DataBuffer, 0);
            }
        }

        /// <summary>
        /// Reads a file into destination chunk by chunk from dataOffset; false when the received
        /// data's CRC differs from the one the device announced, or on cancelling.
        /// </summary>
        public bool ReceiveData(T sessionID, string name, Stream destination, CancellationToken token = default, uint dataOffset = 0)
        {
            lock (m_Lock)
            {
                var parser = Exchange(sessionID, p => p.CreateInitiateReceiveDataMessage(m_DataBuffer, 0, name));
                parser.ProcessInitiateReceiveData(m_DataBuffer, 0, out var properties);

                bool terminated = properties.Size == dataOffset;
                while (!terminated)
                {
                    if (token.IsCancellationRequested)
                        return false;
                    parser = Exchange(sessionID, p => p.CreateReceiveDataChunkMessage(m_DataBuffer, 0, dataOffset));
                    parser.ProcessReceiveDataChunk(m_DataBuffer, 0, ref dataOffset, destination, out terminated, ref properties);
                    if (properties.Size > 0)
                        OperationProgress?.Invoke(this, dataOffset * 100.0 / properties.Size, null);
                }
                return properties.CalculatedCrc == properties.Crc;
            }
        }

        /// <summary>
        /// Hands data to the driver of a channel on the device and returns its answer. While the
        /// device answers busy or asynchronous the command is asked again; cancelling gives false.
        /// userData is handed to the progress events.
        /// </summary>
        public bool DriverCommand(T header, uint channelId, byte[] data, out byte[] response, CancellationToken token, object userData = null)
        {
            lock (m_Lock)
            {
                while (true)
                {
                    var parser = Exchange(header, p => p.CreateDriverCommandMessage(m_DataBuffer, 0, channelId, data));
                    var result = parser.ProcessDriverCommandMessage(m_DataBuffer, 0, out response, out var progress);
                    if (result == DriverCommandResult.Ok)
                        return true;
                    OperationProgress?.Invoke(this, progress.CompletionStatus, userData);
                    OperationProgressDriverCommand?.Invoke(this, progress, userData);
                    if (token.WaitHandle.WaitOne(100))
                        return false;
                }
            }
        }

        /// <summary>
        /// The device's identification (serial number, platform, runtime and firmware versions,
        /// ports) without its configuration; null when the answer carries none.
        /// </summary>
        public PlcBasicInfo GetBasicInfoSimple(T header, long serialNumber, string user, string password)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateGetBasicInfo(m_DataBuffer, 0, serialNumber, user, password, 0, 0));
                var info = new PlcBasicInfo();
                return parser.ProcessGetBasicInfoSerialNumber(m_DataBuffer, 0, ref info) ? info : null;
            }
        }

        public bool GetChannelStatistics(T header, uint channelId, out ChannelStatistics statistics)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateGetChannelStatisticsMessage(m_DataBuffer, 0, channelId));
                return parser.ProcessGetChannelStatistics(m_DataBuffer, 0, channelId, out statistics);
            }
        }

        public void Close()
        {
            Disconnect();
        }

        public void Dispose()
        {
            Disposing();
        }
    }
}
