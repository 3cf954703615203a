/*
 * Provides a blocking TCP client for the runtime: it sends request objects and reads typed
 * replies. SocketClient owns one TcpClient whose reader and writer share a BufferedStream. Every
 * member that touches them takes m_lock, so only one request/reply exchange runs at a time.
 * Connect always drops any existing connection first. Any exception during SendObject closes the
 * client and is rethrown as SocketClientException, so callers must Connect again afterwards.
 * ReceiveObject turns the leading Int32 of a reply into a response object, links it to the
 * previous reply and lets it read the rest. GeneralLimitationPlatform supplies the limits passed
 * to each request's Send.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.EvaluationEngine.FBD.Platforms;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    /// <summary>
    /// Thrown when the connection to the runtime fails; the client is closed then.
    /// </summary>
    public class SocketClientException : ApplicationException
    {
        public SocketClientException(string message) : base(message) { }
        public SocketClientException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The inner exception of a failed request when the connected runtime lacks the function
    /// (the IDE then says so instead of reporting an error).
    /// </summary>
    public class UnsupportedOnConnectedPlatformException : ApplicationException
    {
        public UnsupportedOnConnectedPlatformException(string message) : base(message) { }
    }

    /// <summary>
    /// TCP client of a runtime's SocketServer: sends a request and reads the reply, whose Int32
    /// message type chooses the object that reads the rest.
    /// </summary>
    public class SocketClient
    {
        private string m_host;
        private int m_port;
        private TcpClient m_tcp_client;
        private BinaryReader m_reader;
        private BinaryWriter m_writer;
        /// <summary>
        /// C# lock is reentrant, so Connect and SendObject can call Close and Connected while
        /// already holding it.
        /// </summary>
        private object m_lock = new object();

        public SocketClient(string host, int port)
        {
            m_host = host;
            m_port = port;
            // Stays DontCareRemoteVersion until a successful login reply arrives. ReceiveObject
            // passes it to ListDataResponse.
            ConnectedVersion = RemoteVersion.DontCareRemoteVersion;
        }

        /// <summary>Limits of the runtime (telegram sizes, login kind); null means no limits.</summary>
        public IPlatform ConnectedPlatform { get; set; }
        /// <summary>Version the runtime reported at the last login.</summary>
        public RemoteVersion ConnectedVersion { get; private set; }
        /// <summary>
        /// Applied only in Connect, so a change takes effect on the next connection. A zero
        /// TimeSpan gives 0 ms, which TcpClient treats as no timeout.
        /// </summary>
        public TimeSpan ReadTimeout { get; set; }
        public TimeSpan WriteTimeout { get; set; }

        public bool Connected
        {
            // TcpClient.Connected reflects the socket state as of its last operation, so a dropped
            // peer may only show up when a read or write fails.
            get { lock (m_lock) return m_tcp_client != null && m_tcp_client.Connected; }
        }

        /// <summary>
        /// Connects to the runtime. A failure throws SocketClientException when throw_exception is set,
        /// else leaves the client unconnected.
        /// </summary>
        public void Connect(bool throw_exception)
        {
            lock (m_lock)
            {
                // Discards any previous connection, so a second Connect never leaks a socket.
                Close();
                try
                {
                    m_tcp_client = new TcpClient();
                    m_tcp_client.Connect(m_host, m_port);
                    m_tcp_client.ReceiveTimeout = (int)ReadTimeout.TotalMilliseconds;
                    m_tcp_client.SendTimeout = (int)WriteTimeout.TotalMilliseconds;
                    // Writes accumulate in the buffer until Flush, which SendObject calls after
                    // every Send.
                    Stream stream = new BufferedStream(m_tcp_client.GetStream());
                    m_reader = new BinaryReader(stream);
                    m_writer = new BinaryWriter(stream);
                }
                catch (Exception ex)
                {
                    // Clears a half-built connection, for example one where Connect succeeded but
                    // GetStream failed.
                    Close();
                    if (throw_exception)
                        throw new SocketClientException(string.Format("Cannot connect to {0}:{1}: {2}", m_host, m_port, ex.Message), ex);
                }
            }
        }

        public void Close()
        {
            lock (m_lock)
            {
                if (m_tcp_client != null)
                {
                    // Errors from closing are ignored, because the fields are reset below either
                    // way.
                    try { m_tcp_client.Close(); }
                    catch { }
                }
                m_tcp_client = null;
                m_reader = null;
                m_writer = null;
            }
        }

        /// <summary>
        /// Sends the request; unless only_send is set, reads and returns the reply. A request that
        /// splits itself (ReceiveResponseAndCallMeOnceMore) is sent again, each reply seeing the one before.
        /// </summary>
        public IMessageObject SendObject(IMessageObject request, bool only_send)
        {
            lock (m_lock)
            {
                if (!Connected)
                    throw new SocketClientException("Not connected");
                try
                {
                    IMessageObject response = null;
                    ActionAfterSend action;
                    do
                    {
                        // Reset on every pass. A request that wants another round sets
                        // ReceiveResponseAndCallMeOnceMore through the ref argument.
                        action = ActionAfterSend.ReceiveResponseAndReturn;
                        request.Send(m_writer, ConnectedPlatform, ref action);
                        m_writer.Flush();
                        // Returns after the first Send without reading. With only_send, a request
                        // is never repeated.
                        if (only_send)
                            return null;
                        // Each reply receives the previous one. For a request sent twice, reply A
                        // is read on the first pass, then reply B with LastReceivedMessage set to
                        // A, and B is returned.
                        response = ReceiveObject(response);
                    } while (action == ActionAfterSend.ReceiveResponseAndCallMeOnceMore);

                    LoginResult login_result = response as LoginResult;
                    // Only a successful login changes the version. A failed login keeps the
                    // previous one.
                    if (login_result != null && login_result.Success)
                        ConnectedVersion = login_result.Version;
                    return response;
                }
                catch (Exception ex)
                {
                    // After a failure the stream position is unknown, so the connection is dropped
                    // instead of reused.
                    Close();
                    throw new SocketClientException("Communication with the runtime failed: " + ex.Message, ex);
                }
            }
        }

        public Task<IMessageObject> SendObjectAsync(IMessageObject request, bool only_send)
        {
            // Runs on the thread pool. Concurrent calls still wait on m_lock and run one at a
            // time.
            return Task.Run(() => SendObject(request, only_send));
        }

        private IMessageObject ReceiveObject(IMessageObject last_received)
        {
            // An unknown type throws InvalidDataException, which SendObject turns into a closed
            // client and a SocketClientException.
            MessageType type = (MessageType)m_reader.ReadInt32();
            IMessageObject response;
            switch (type)
            {
                case MessageType.Res_Login: response = new LoginResult(false, RemoteVersion.DontCareRemoteVersion); break;
                case MessageType.Res_ByteArray: response = new ByteArrayResult(); break;
                case MessageType.Res_Data: response = new DataResponse(); break;
                case MessageType.Res_ListData: response = new ListDataResponse(ConnectedVersion); break;
                case MessageType.Res_Int32: response = new Int32Result(); break;
                case MessageType.Res_DateTime: response = new DateTimeResult(); break;
                case MessageType.Res_String: response = new StringResult(); break;
                case MessageType.Res_RunStartErrors: response = new RunStartErrorResult(); break;
                case MessageType.Res_ProjectProperties: response = new ProjectPropertiesResult(); break;
                case MessageType.Res_LicenseInfo: response = new LicenseInfoResult(); break;
                case MessageType.Res_BasicDeviceStatistics: response = new BasicDeviceStatisticsResult(); break;
                case MessageType.Res_FileManagerCommand: response = new FileManagerCommandResponse(); break;
                case MessageType.Res_SubscribedData: response = new SubscribedDataResponse(); break;
                default: throw new InvalidDataException("Unknown message from the runtime: " + (int)type);
            }
            // Set before Read so the new reply can build on the earlier one.
            response.LastReceivedMessage = last_received;
            response.Read(m_reader);
            return response;
        }
    }

    /// <summary>
    /// Platform describing a runtime's limits as configured for a connection.
    /// </summary>
    public class GeneralLimitationPlatform : IPlatform, ICapabilities
    {
        private bool m_only_simplified_login;
        private int m_max_request_data_len;
        private int m_max_set_values_len;

        public GeneralLimitationPlatform(bool only_simplified_login, int max_request_data_len, int max_set_values_len)
        {
            m_only_simplified_login = only_simplified_login;
            m_max_request_data_len = max_request_data_len;
            m_max_set_values_len = max_set_values_len;
        }

        /// <summary>
        /// Takes the login kind and both length limits from the connection's TCPNativeConfig.
        /// </summary>
        public GeneralLimitationPlatform(ConnectionConfig connection)
            : this(connection.Platform.TCPNativeConfig.SimplifiedLogin, connection.Platform.TCPNativeConfig.MaxDataRequestLen, connection.Platform.TCPNativeConfig.MaxSetValueRequestLen)
        {
        }

        public Guid GUID { get { return Guid.Empty; } }
        public string Name { get { return "General limitation platform"; } }
        public string Description { get { return Name; } }
        public ICapabilities Capabilities { get { return this; } }

        /// <summary>
        /// Reports every node and message as supported. Only the login kind and request lengths are
        /// limited.
        /// </summary>
        public bool SupportsFunctionNode(string node_type_name) { return true; }
        public bool SupportsTCPCommunicationMessage(string message_type_name) { return true; }
        public bool OnlySimplifiedLoginAvailable { get { return m_only_simplified_login; } }
        public int MaxRequestDataLen { get { return m_max_request_data_len; } }
        public int MaxSetValuesLen { get { return m_max_set_values_len; } }
    }
}
