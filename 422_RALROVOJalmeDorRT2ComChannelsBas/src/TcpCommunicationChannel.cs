/*
 * Carries bytes over one TCP connection, which is opened lazily from the first parameter entry
 * when a read or write first runs. Each read and write goes through OpenAsync. It either reuses
 * the cached SocketStream or connects, wraps the socket in a stream that may use SSL, and runs the
 * OnConnectionEstablished hook and then the driver's OnConnect callback. Any failure in a read or
 * write tears the stream down through DisconnectAndCleanUp, notifies the driver unless the channel
 * is suspended, waits two seconds and rethrows, so the next call reconnects. Close(true) suspends
 * the channel so later reads and writes fail until Init runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.Core.License;
using RALROVO.Core.Networking;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    [SerializationGuid("BA140912-5CED-4B62-A400-6F16BDF87171")]
    public class TcpCommunicationChannel : IAsyncCommunicationChannel
    {
        private const int m_CurrentParamsIndex = 0;
        /// <summary>
        /// Connection settings, of which only index 0 is used to connect. The field is null after
        /// the parameterless constructor or after a ReadFrom that finds no list, and then the index
        /// in OpenAsync throws.
        /// </summary>
        private TcpConnectionParams[] m_Params;
        private IAsyncChannelEvents m_EventCallbacks;
        private SocketStream m_Stream;
        /// <summary>
        /// Set by Close(true) and cleared only by Init; volatile, so a value set by Close on one
        /// thread is seen by an operation that resumes on another.
        /// </summary>
        private volatile bool m_Suspended;
        /// <summary>
        /// True only while the driver's OnConnect callback is awaited, so reads and writes the
        /// callback issues on this channel skip the suspend check and the connect step and use the
        /// stream already set.
        /// </summary>
        private volatile bool m_ServingOnConnect;
        private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
        public TcpConnectionParams[] ConnectionParameters => this.m_Params;

        /// <summary>
        /// Leaves m_Params null until ReadFrom supplies a list.
        /// </summary>
        public TcpCommunicationChannel()
        {
        }

        public TcpCommunicationChannel(TcpConnectionParams[] connParamSet)
        {
            // A null set becomes an empty array, which WriteTo still writes as an empty list but
            // which has no entry 0 for OpenAsync.
            if (connParamSet == null)
                connParamSet = new TcpConnectionParams[0];
            this.m_Params = connParamSet;
            this.Init();
        }

        /// <summary>
        /// Clears the suspended flag, the only way to undo Close(true).
        /// </summary>
        public void Init()
        {
            this.m_Suspended = false;
        }

        /// <summary>
        /// Hook for derived classes, awaited after the stream is initialized and before OnConnect;
        /// an exception here reaches the caller's catch, which closes the new stream.
        /// </summary>
        protected virtual Task OnConnectionEstablished(Stream stream)
        {
            return Task.CompletedTask;
        }

        public object GetSpecificInfo(string key)
        {
            return (object)null;
        }

        private void CheckInvalidState()
        {
            if (this.m_Suspended)
                throw new InvalidOperationException("Channel is in suspended state.");
        }

        private async Task<TcpConnectionParams> OpenAsync()
        {
            TcpConnectionParams parms = this.m_Params[0];
            TcpConnectionParams tcpConnectionParams;
            if (this.m_ServingOnConnect)
                tcpConnectionParams = parms;
            else
            {
                this.CheckInvalidState();
                // A cached stream is reused as is; only a failed read or write or a Close clears
                // it.
                if (this.m_Stream != null)
                {
                    tcpConnectionParams = parms;
                }
                else
                {
                    // An IPv6 socket in dual mode can connect to a host that resolves to either an
                    // IPv4 or an IPv6 address.
                    Socket socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                    socket.DualMode = true;
                    Socket s = socket;
                    try
                    {
                        await s.ConnectAsync(parms.Host, parms.Port);
                    }
                    catch
                    {
                        // On a failed connect the socket is closed before the exception reaches
                        // the caller's catch.
                        s.Close();
                        s = (Socket)null;
                        throw;
                    }
                    SocketTimeoutItem item = new SocketTimeoutItem();
                    item.Socket = s;
                    DateTime now = DateTime.UtcNow;
                    // Expiration is now plus ReadTimeout, e.g. 15 s after the connect for a 15 s
                    // timeout.
                    item.Expiration = now.Add(parms.ReadTimeout);
                    SocketStream.RegisterSocketForTracking(ref item);
                    // TargetHost reuses the host name that was connected to.
                    this.m_Stream = new SocketStream(s, new SslOptions()
                    {
                        Ssl = parms.Ssl,
                        ValidateCertificate = parms.ValidateCertificate,
                        TargetHost = parms.Host
                    }, parms.ReadTimeout, true);
                    await this.m_Stream.Initialize();
                    await this.OnConnectionEstablished((Stream)this.m_Stream);
                    if (this.m_EventCallbacks != null)
                    {
                        this.m_ServingOnConnect = true;
                        try
                        {
                            await this.m_EventCallbacks.OnConnect();
                        }
                        finally
                        {
                            // Cleared in finally so a throwing callback does not leave later calls
                            // skipping the connect.
                            this.m_ServingOnConnect = false;
                        }
                    }
                    s = (Socket)null;
                    tcpConnectionParams = parms;
                }
            }
            return tcpConnectionParams;
        }

        public async Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            try
            {
                TcpConnectionParams connparams = await this.OpenAsync();
                // Each read gets the configured ReadTimeout; a zero-byte read means the peer
                // closed and is turned into a SocketException so the catch drops the connection.
                int len = await this.m_Stream.ReadAsync(buffer, offset, count, connparams.ReadTimeout);
                if (len == 0)
                    throw new SocketException(10053);
                return len;
            }
            catch
            {
                // Tears the stream down, notifies the driver unless suspended and waits 2 s before
                // rethrowing, so the next call reconnects.
                await this.DisconnectAndCleanUp(true);
                throw;
            }
        }

        public async Task ReadBlockAsync(byte[] buffer, int offset, int count, TimeSpan timeout)
        {
            try
            {
                TcpConnectionParams parms = await this.OpenAsync();
                int totalLen = 0;
                TimeSpan totalReadTime = TimeSpan.Zero;
                // Loops until count bytes arrive. Each read is limited to ReadTimeout, and the
                // time spent reading adds up against timeout, with zero turning the total limit
                // off. Example: count 100 and timeout 5 s, with reads of 40, 40 and 20 bytes
                // taking 2 s each. After the third read the total is 6 s > 5 s, so it throws and
                // those last 20 bytes are dropped.
                do
                {
                    DateTime readStart = DateTime.UtcNow;
                    // Offset and length move by totalLen so each read fills the next gap in the
                    // buffer.
                    int len = await this.m_Stream.ReadAsync(buffer, offset + totalLen, count - totalLen, parms.ReadTimeout);
                    TimeSpan timeSpan = totalReadTime;
                    DateTime utcNow = DateTime.UtcNow;
                    DateTime dateTime = readStart;
                    TimeSpan readTime = utcNow - dateTime;
                    totalReadTime = timeSpan + readTime;
                    if (len == 0)
                        throw new SocketException(10053);
                    if (timeout != TimeSpan.Zero && totalReadTime > timeout)
                        throw new SocketException(10060);
                    totalLen += len;
                }
                while (totalLen < count);
            }
            catch
            {
                await this.DisconnectAndCleanUp(true);
                throw;
            }
        }

        public async Task WriteAsync(byte[] buffer, int offset, int count)
        {
            try
            {
                // The returned parameters are not needed here; the call only makes sure a
                // connection exists.
                await this.OpenAsync();
                await this.m_Stream.WriteAsync(buffer, offset, count);
            }
            catch
            {
                await this.DisconnectAndCleanUp(true);
                throw;
            }
        }

        /// <summary>
        /// Not offered by this channel; any call throws.
        /// </summary>
        public Task ExecuteRequestAsync(
          string context,
          byte[] buffer,
          int offset,
          int count,
          Stream resultStream)
        {
            throw new NotSupportedException();
        }

        public Task<bool> WaitForDataAsync(TimeSpan timeout)
        {
            throw new NotSupportedException();
        }

        public Task ClearInputAsync()
        {
            throw new NotSupportedException();
        }

        public void IoControl(int requestCode, int value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shared failure path. Close errors are swallowed and the stream is always cleared so
        /// OpenAsync reconnects. OnDisconnect runs only when not suspended, with its errors
        /// swallowed, and delay adds a 2000 ms pause.
        /// </summary>
        private async Task DisconnectAndCleanUp(bool delay)
        {
            try
            {
                if (this.m_Stream != null)
                    this.m_Stream.Close();
            }
            catch
            {
            }
            this.m_Stream = (SocketStream)null;
            if (!this.m_Suspended)
            {
                try
                {
                    if (this.m_EventCallbacks != null)
                        this.m_EventCallbacks.OnDisconnect();
                }
                catch
                {
                }
            }
            if (delay)
                await Task.Delay(2000);
        }

        /// <summary>
        /// Closes the stream without calling OnDisconnect. With suspend true, later reads and
        /// writes throw InvalidOperationException from CheckInvalidState, and their catch turns
        /// that into a cleanup without notification plus the 2 s delay. Close(false) only drops the
        /// connection for the next call to reopen.
        /// </summary>
        public void Close(bool suspend)
        {
            if (suspend)
                this.m_Suspended = true;
            try
            {
                if (this.m_Stream != null)
                    this.m_Stream.Close();
            }
            catch
            {
            }
            finally
            {
                this.m_Stream = (SocketStream)null;
            }
        }

        public virtual void ReadFrom(IReader reader)
        {
            // A missing list sets m_Params to null rather than an empty array, and WriteTo then
            // writes nothing, so the absent state round-trips.
            System.Collections.Generic.IList<TcpConnectionParams> list = reader.ReadListOfObjects<TcpConnectionParams>("http://schemas.vendor.example/rt2com", "pars", "p");
            if (list != null)
            {
                this.m_Params = list.ToArray();
            }
            else
            {
                this.m_Params = (TcpConnectionParams[])null;
            }
        }

        public virtual void WriteTo(IWriter writer)
        {
            if (this.m_Params == null)
                return;
            writer.WriteListOfObjects<TcpConnectionParams>("http://schemas.vendor.example/rt2com", "pars", "p", (System.Collections.Generic.IEnumerable<TcpConnectionParams>)this.m_Params);
        }

        public virtual string DefaultName => "tcpComChan";

        /// <summary>
        /// Looked up on the runtime type, so a derived class is resolved by its own type.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void RegisterDriverCallback(IAsyncChannelEvents eventCallbacks)
        {
            // Replaces any earlier callback; null stops the OnConnect and OnDisconnect calls.
            this.m_EventCallbacks = eventCallbacks;
        }

        public void Destroy()
        {
        }
    }
}
