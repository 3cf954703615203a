using System;
using System.Collections.Generic;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    /// <summary>
    /// The SSCP client: each call builds one request with the <see cref="ProtocolParser"/> of the
    /// addressed device (T is the header, e.g. the slave address), sends it through the transport
    /// of the derived class, waits for the whole answer frame and lets the parser read it.
    /// Calls are serialized: one request is on the wire at a time.
    /// </summary>
    public abstract class SharkClient<T> : IDisposable
    {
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
        }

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
