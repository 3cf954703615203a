/*
 * Sends and receives SSCP frames over a TCP socket, optionally wrapped in TLS by SocketStream.
 * Connect creates the socket, applies the base class timeouts, opens the stream and blocks until
 * its asynchronous Initialize has finished. Any failure during Connect goes through Disconnect and
 * surfaces as a FailedToConnect error. Sending and receiving share the inherited m_DataBuffer: a
 * frame is written from it, and the reply is read back into it from offset 0. CheckConnection
 * treats a null stream as disconnected, which is exactly the state Disconnect leaves behind.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.Core.Networking;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    /// <summary>
    /// The SSCP client over TCP (optionally TLS): the header is the one-byte slave address; a frame
    /// is header, function and length words, the data and the checksum footer.
    /// </summary>
    public class SharkTcpClient : SharkClient<byte>
    {
        /// <summary>
        /// Raw socket, kept beside the stream so its receive timeout can be reapplied before each
        /// read and so Disconnect can close it on its own.
        /// </summary>
        private Socket m_Socket;
        /// <summary>
        /// Stream over the socket, TLS-wrapped when enabled. It is null whenever the client is not
        /// connected, and CheckConnection relies on that.
        /// </summary>
        private SocketStream m_Stream;

        public SharkTcpClient(ushort maxDataSize, TimeSpan receiveTimeout, TimeSpan sendTimeout, ProtocolParser.ChecksumType checksumType = ProtocolParser.ChecksumType.None)
            : base(maxDataSize, receiveTimeout, sendTimeout, checksumType)
        {
        }

        public override bool Connect(IConnectionParameters connectionParams)
        {
            // The cast with as turns both null and any other parameter type into null, so both are
            // rejected before a socket is created.
            var typedParams = connectionParams as TcpConnectionParameters;
            if (typedParams == null)
                throw new ArgumentException("Connect parameters must be of " + typeof(TcpConnectionParameters).Name + " type.");

            // The socket is created for IPv4 only; timeouts are set before Connect so they already
            // apply to the TLS setup and to every later call.
            m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_Socket.ReceiveTimeout = m_ReceiveTimeoutMilliseconds;
            m_Socket.SendTimeout = m_SendTimeoutMilliseconds;
            try
            {
                m_Socket.Connect(typedParams.Host, typedParams.Port);
                m_PlcEndpoint = new PlcIPEndpoint(m_Socket.RemoteEndPoint, typedParams.SslEnabled);
                var sslOptions = new SslOptions { Ssl = typedParams.SslEnabled, ValidateCertificate = typedParams.CertificateValidation };
                m_Stream = new SocketStream(m_Socket, sslOptions, TimeSpan.FromMilliseconds(m_ReceiveTimeoutMilliseconds));
                // Task.Run runs Initialize on the thread pool, so its continuations never need the
                // caller's synchronization context; GetResult then blocks Connect until the stream
                // is ready.
                Task.Run(() => m_Stream.Initialize()).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // Partly built state is torn down, so a failed Connect leaves both fields null.
                // The original exception is replaced by the error code.
                Disconnect();
                throw new SscpErrorException(ErrorCodes.FailedToConnect);
            }
            return true;
        }

        public override bool Disconnect()
        {
            // Each close has its own guard, so a failure closing the stream still lets the socket
            // close. Both fields end up null either way, so calling Disconnect twice does no harm.
            try { m_Stream?.Close(); } catch (Exception) { }
            m_Stream = null;
            try { m_Socket?.Close(); } catch (Exception) { }
            m_Socket = null;
            return true;
        }

        protected override void Disposing()
        {
            Disconnect();
        }

        protected override void SendDataSynchronously(int msgLen)
        {
            try
            {
                m_Stream.Write(m_DataBuffer, 0, msgLen);
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                // Only socket and I/O failures become Disconnected; any other exception propagates
                // as thrown.
                throw new SscpErrorException(ErrorCodes.Disconnected);
            }
        }

        protected override byte[] GetHeaderBytes(byte header)
        {
            return new byte[1] { header };
        }

        /// <summary>
        /// Reads until the length word (after the header and function word) says the frame is
        /// whole, then checks its checksum. A closed or silent peer gives false.
        /// </summary>
        protected override bool ReceiveWholeFrameSynchronously(ref ProtocolParser parser)
        {
            // A null header counts as zero bytes, so the length word is then read from offset 2.
            int headerLen = parser.Header == null ? 0 : parser.Header.Length;
            int footerLen = parser.GetFooterLength();
            int total = 0;
            // int.MaxValue means the frame length is still unknown, which keeps the loop reading
            // until the length word has arrived.
            int frameLen = int.MaxValue;
            while (total < frameLen)
            {
                int received;
                try
                {
                    // Both the socket and the stream timeouts are set before each read, so every
                    // read waits at most the current receive timeout.
                    m_Socket.ReceiveTimeout = m_ReceiveTimeoutMilliseconds;
                    m_Stream.ReadTimeout = m_ReceiveTimeoutMilliseconds;
                    // Each read appends after the bytes already buffered and may deliver any part
                    // of a frame.
                    received = m_Stream.Read(m_DataBuffer, total, m_DataBuffer.Length - total);
                }
                catch (Exception e) when (e is ObjectDisposedException || e is IOException || e is SocketException || e is NullReferenceException)
                {
                    return false;
                }
                // A zero-byte read means the peer closed the connection.
                if (received == 0)
                    return false;
                total += received;
                // The length is parsed once, as soon as the header, the two-byte function word and
                // the two-byte length word are all buffered.
                if (frameLen == int.MaxValue && total >= 4 + headerLen)
                {
                    // The big-endian length word counts only the data. Example: header 1, length
                    // word 10, footer 2 gives frameLen = 10 + 4 + 1 + 2 = 17.
                    frameLen = BEConverter.GetUint16FromBuffer(m_DataBuffer, headerLen + 2) + 4 + headerLen + footerLen;
                    // A frame larger than the buffer is reported as an error instead of returning
                    // false.
                    if (frameLen > m_DataBuffer.Length)
                        throw new SscpErrorException(ErrorCodes.DataTooLong);
                }
            }
            // The checksum covers bytes 0 up to the footer, and the footer itself starts at
            // frameLen - footerLen.
            return parser.CheckChecksum(m_DataBuffer, 0, frameLen - footerLen, frameLen - footerLen);
        }

        protected override void CheckConnection()
        {
            if (m_Stream == null)
                throw new SscpErrorException(ErrorCodes.Disconnected);
        }
    }
}
