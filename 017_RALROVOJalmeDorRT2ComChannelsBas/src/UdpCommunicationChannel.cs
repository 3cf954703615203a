using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.Core.License;
using RALROVO.Core.Logging;
using RALROVO.Core.Networking.Tcp.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using System.Linq;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    /// <summary>
    /// Communication channel using UDP.
    /// </summary>
    [ SerializationGuid( "A3B922DF-94A0-C19A-4059-B449D13DA41A" ) ]
    public class UdpCommunicationChannel : IAsyncCommunicationChannel
    {
        #region Statics

        /// <summary>
        /// Use cached completed task to return from virtual methods where channels should be closed. 
        /// </summary>
        private static Task m_CachedCompletedTask = Task.FromResult( 0 );

        /// <summary>
        /// Checks the module license.
        /// </summary>
        static UdpCommunicationChannel() {
            // Runs once per process before the first instance is created. A failing license check
            // makes the type unusable.
            ProductLicense.CheckModuleLicense( ( RalrovoTraceSource )null, true, true );
        }

        #endregion

        #region Private members

        /// <summary>
        /// The parameters of connection.
        /// </summary>
        private UdpConnectionParams[] m_Params;

        /// <summary>
        /// The event callbacks.
        /// </summary>
        private IAsyncChannelEvents m_EventCallbacks;

        /// <summary>
        /// The awaitable.
        /// </summary>
        private SocketAwaitable m_Awaitable;

        /// <summary>
        /// The socket.
        /// </summary>
        private Socket m_Socket;

        /// <summary>
        ///     m_Suspended flag;
        /// </summary>
        private bool m_Suspended;

        #endregion

        #region Exposed properties

        /// <summary>
        /// Gets the connection parameters.
        /// </summary>
        public UdpConnectionParams[] ConnectionParameters {
            get {
                return m_Params;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpCommunicationChannel"/> class.
        /// </summary>
        public UdpCommunicationChannel() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpCommunicationChannel"/> class.
        /// </summary>
        /// <param name="connParamSet">The connection parameters.</param>
        public UdpCommunicationChannel( UdpConnectionParams[] connParamSet ) {
            if( connParamSet == null ) {
                // A null set becomes an empty array. Open still reads element 0, so a channel
                // needs at least one parameter set before its first read or write.
                connParamSet = new UdpConnectionParams[ 0 ];
            }

            m_Params = connParamSet;
            // Sets up the awaitable here because the parameterless constructor leaves it unset.
            // That constructor is meant for deserialization, after which Init must be called
            // before use.
            Init();
        }

        /// <summary>
        /// Initializes object with new settings
        /// </summary>
        public void Init() {
            m_Awaitable = new SocketAwaitable();
            m_Suspended = false;
        }

        #endregion

        #region ICommunicationChannel members

        /// <summary>
        /// Driver may use extra parameters when configuring driver (used as generic hack)
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object GetSpecificInfo( string key ) {
            return null;
        }

        /// <summary>
        ///     Check if the com channel is not in submithard error state and thus may be
        ///     used or reopened
        /// </summary>
        /// <exception cref="InvalidOperationException">Channel is in suspended state.</exception>
        private void CheckInvalidState() {
            if( m_Suspended ) {
                throw new InvalidOperationException( "Channel is in suspended state." );
            }
        }

        // Opens the udp socket
        private void Open() {

            // A suspended channel refuses to open, so every read and write throws until Init
            // clears the flag.
            CheckInvalidState();
            try {
                // The socket is created lazily on the first read or write after a close or a
                // failure. Later calls reuse it and skip host resolution.
                if( m_Socket == null ) {
                    m_Socket = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
                    // A zero LocalPort leaves the socket unbound before its first send or receive.
                    // Any other value binds to that port on every interface and fails if the port
                    // is already taken.
                    if( m_Params[ 0 ].LocalPort != 0 ) {
                        m_Socket.Bind( new IPEndPoint( IPAddress.Any, m_Params[ 0 ].LocalPort ) );
                    }
                    // The buffer is cleared here and after every operation so the shared event
                    // args never keep a reference to a caller's array between calls.
                    m_Awaitable.m_EventArgs.SetBuffer( null, 0, 0 );

                    // Resove host name
                    var addrs = Dns.GetHostAddresses( m_Params[ 0 ].Host );
                    if( addrs.Length == 0 ) {
                        throw new ArgumentException( "Unresolved host name." );
                    }

                    // Only the first resolved address is used, and it is set once per socket, so a
                    // host that resolves to a different address is picked up only after the socket
                    // has been dropped and reopened.
                    m_Awaitable.m_EventArgs.RemoteEndPoint = new IPEndPoint( addrs[ 0 ], m_Params[ 0 ].Port );
                }
            }
            catch{
                // Cleaning the resources
                DisconnectAndCleanUp();

                // Rethrow the exception
                throw;
            }
        }

        /// <summary>
        /// Closes this instance of udp com channel.
        /// </summary>
        public Task CloseAsync() {
            try {
                // The close is wrapped in a try because m_Socket is null when the channel was
                // never opened or was already cleaned up.
                m_Socket.Close();
            }
            catch {
            }
            m_Socket = null;

            // A shared completed task avoids allocating a new one on every close.
            return m_CachedCompletedTask;
        }

        /// <summary>
        /// Asynchronously reads count bytes from the socket at the specified offset.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns>Number of bytes read.</returns>
        /// <exception cref="InvalidOperationException">Channel is in suspended state.</exception>
        /// <exception cref="SocketException">No data was received.</exception>
        public async Task<int> ReadAsync( byte[] buffer, int offset, int count ) {

            try {
                Open();

                // All operations share one event args object, so only one read or write may be in
                // flight at a time.
                m_Awaitable.m_EventArgs.SetBuffer( buffer, offset, count );
                await m_Socket.ReceiveFromAsync( m_Awaitable, m_Params[ 0 ].ReadTimeout );
                int bytesTransferred = m_Awaitable.m_EventArgs.BytesTransferred;
                if( bytesTransferred == 0 ) {
                    // A datagram that arrives with no bytes is treated as a broken link, and the
                    // socket is dropped by the catch below.
                    throw new SocketException( ( int )SocketError.ConnectionAborted );
                }

                return bytesTransferred;
            } catch {

                // Cleaning the resources
                DisconnectAndCleanUp();

                // Rethrow the exception
                throw;
            } finally {
                // Runs on success and on failure, so the caller's buffer is released even when the
                // receive throws.
                m_Awaitable.m_EventArgs.SetBuffer( null, 0, 0 );
            }
        }

        /// <summary>
        /// Asynchronously reads blocking count bytes from the specified offset.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="timeout">The timeout</param>
        /// <returns>Task.</returns>
        /// <exception cref="InvalidOperationException">Channel is in suspended state.</exception>
        /// <exception cref="SocketException">Data not arrived within the timeout.</exception>
        public async Task ReadBlockAsync( byte[] buffer, int offset, int count, TimeSpan timeout ) {

            try {
                Open();

                int bytesToRead = count;
                int totalLen = 0;
                TimeSpan totalReadTime = TimeSpan.Zero;
                do {
                    // Each pass asks only for the bytes still missing and writes them just after
                    // those already received, so two datagrams of 4 and 6 bytes fill a 10 byte
                    // request at offsets 0 and 4.
                    m_Awaitable.m_EventArgs.SetBuffer( buffer, offset + totalLen, bytesToRead - totalLen );
                    DateTime zero = DateTime.UtcNow;
                    await m_Socket.ReceiveFromAsync( m_Awaitable, m_Params[ 0 ].ReadTimeout );
                    // Only the time spent waiting on the socket is added up, so three receives of
                    // 400 ms each count as 1.2 s against the timeout.
                    totalReadTime += DateTime.UtcNow - zero;
                    int bytesTransferred = m_Awaitable.m_EventArgs.BytesTransferred;
                    // A zero byte receive or a total wait above the caller's timeout ends the read
                    // as TimedOut. A zero timeout turns off the total limit, leaving only the
                    // per-receive ReadTimeout.
                    if( bytesTransferred == 0 || ( timeout != TimeSpan.Zero && totalReadTime > timeout ) ) {
                        throw new SocketException( ( int )SocketError.TimedOut );
                    }

                    totalLen += bytesTransferred;

                } while( totalLen < count );
            } catch {

                // Cleaning the resources
                DisconnectAndCleanUp();

                // Rethrow the exception
                throw;
            } finally {
                m_Awaitable.m_EventArgs.SetBuffer( null, 0, 0 );
            }
        }

        /// <summary>
        /// Asynchronously writes count bytes to the data stream at the specified offset.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns>Task.</returns>
        /// <exception cref="InvalidOperationException">Channel is in suspended state.</exception>
        public async Task WriteAsync( byte[] buffer, int offset, int count ) {
            try {
                Open();

                m_Awaitable.m_EventArgs.SetBuffer( buffer, offset, count );
                int totalSent = 0;
                do { 
                    // The same event args buffer is sent again until the byte count adds up. With
                    // UDP a send normally moves the whole datagram at once, so this loop usually
                    // runs a single time.
                    await m_Socket.SendToAsync( m_Awaitable );
                    int bytesTransferred = m_Awaitable.m_EventArgs.BytesTransferred;
                    if( bytesTransferred == 0 ) {
                        // A send that moves zero bytes is treated as a lost connection so the loop
                        // cannot spin forever.
                        throw new SocketException( ( int )SocketError.ConnectionAborted );
                    }

                    totalSent += bytesTransferred;

                } while( totalSent < count );
            }
            catch {

                // Cleaning the resources
                DisconnectAndCleanUp();

                // Rethrow the exception
                throw;
            } finally {
                m_Awaitable.m_EventArgs.SetBuffer( null, 0, 0 );
            }
        }

        /// <summary>
        /// Executes the request generically
        /// </summary>
        /// <param name="context">The context of the operation (driver specific)</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="resultStream">The result stream. If set to NULL, a default one will be created</param>
        /// <returns>Task representing result of the transaction.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public Task ExecuteRequestAsync( string context, byte[] buffer, int offset, int count, Stream resultStream ) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Waits until data available in the buffer.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Task.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public Task<bool> WaitForDataAsync( TimeSpan timeout ) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asynchronously clears the input buffer
        /// </summary>
        /// <returns>Task.</returns>
        public async Task ClearInputAsync() {
            // Rejects the call by throwing from inside the async method, so the exception surfaces
            // when the returned task is awaited rather than at the call site.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends an arbitrary <see cref="T:RT2I2c" /> command to the driver.
        /// </summary>
        /// <param name="requestCode">Serial Port Code.</param>
        /// <param name="value">The direction.</param>
        public void IoControl( int requestCode, int value ) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Disconnects the port, trying to release the resources.
        /// </summary>
        private void DisconnectAndCleanUp() {

            // Closing can throw on a socket that is already broken. The error is ignored because
            // the socket is being thrown away anyway.
            if( m_Socket != null ) {
                try {
                    m_Socket.Close();
                } catch { 
                    // Do not care exception return while closing port
                }
            }

            // Clearing the field makes the next operation open a new socket and resolve the host
            // again.
            m_Socket = null;
        }

        /// <summary>
        /// Cancel all outstanding operations
        /// </summary>
        public void CancelAllOperations() {
            throw new NotSupportedException();
        }

        #endregion

        #region IRalrovoSerializable members

        /// <summary>
        /// Reads the state of this instance from the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadFrom( IReader reader ) {
            // The namespace and element names must match WriteTo, or saved settings will not load
            // back.
            var rer = reader.ReadListOfObjects<UdpConnectionParams>( "http://dev.jalmedor.eu/rt2com", "pars", "p" );

            if( rer != null ) {
                m_Params = rer.ToArray();
            } else {
                // Missing data leaves m_Params null, and Open will then fail on its first access.
                m_Params = null;
            }
        }

        /// <summary>
        /// Writes the state of this instance to the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteTo( IWriter writer ) {
            // A null parameter set writes nothing, and ReadFrom then restores it as null.
            if( m_Params != null ) {
                writer.WriteListOfObjects( "http://dev.jalmedor.eu/rt2com", "pars", "p", m_Params );
            }
        }

        #endregion

        #region IRalrovoObject implementation

        /// <summary>
        /// Returns default, non empty object name.
        /// </summary>
        public string DefaultName {
            get {
                return "udpComChan";
            }
        }

        /// <summary>
        /// Returns type id of the object.
        /// </summary>
        /// <remarks>
        /// This function will be used for deserialization of the object. The id is usually taken
        /// from Serialize attribute.
        /// </remarks>
        public Guid TypeId {
            get {
                return SerializationGuidAttribute.GetTypeGuid( GetType() );
            }
        }

        #endregion

        #region Explicit interface implementations

        /// <summary>
        /// Registers the channel driver reset callback
        /// </summary>
        /// <param name="eventCallbacks">The event callbacks.</param>
        public void RegisterDriverCallback( IAsyncChannelEvents eventCallbacks ) {
            m_EventCallbacks = eventCallbacks;
        }

        /// <summary>
        ///     Closes the channel, optionally suspending it.
        /// </summary>
        public void Close( bool suspend ) {
            // Suspend the udp channel
            m_Suspended = suspend;
        }

        /// <summary>
        /// Destroys the specified this channel (releases all resources).
        /// </summary>
        public void Destroy() {
            // Leaves the socket to CloseAsync. The channel cannot be used after this unless Init
            // is called again.
            m_Awaitable.Dispose();
        }
        #endregion

    }
}
