/*
 * Socket stream with optional TLS whose timeouts are enforced by closing idle sockets rather than
 * by the base stream. All SocketStream instances share one static SocketActivityTracker. The
 * tracker maps each registered socket to an expiration time and runs a background sweep every 2
 * seconds that shuts down and closes any socket past its time. Each I/O call wraps itself in a
 * TimeoutSetter, which sets the socket's expiration to now plus the read or write timeout before
 * the call. By default it sets the expiration to never after the call, so only a stalled operation
 * can expire a socket, not idleness between calls. Callers must run Initialize before I/O when SSL
 * is on, and Close unregisters the socket before closing it.
 */
using RALROVO.Core.Networking.Tcp;
using RALROVO.Core.Networking.Tcp.Server;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking
{
    using System.IO;
    using System.Net.Security;
    using RALROVO.Core.Logging;

    /// <summary>
    /// Scope guard around one I/O call: construction starts a deadline, and disposal optionally
    /// clears it.
    /// </summary>
    internal struct TimeoutSetter : IDisposable
    {
        private readonly SocketActivityTracker m_Tracker;
        private readonly Socket m_Socket;
        private readonly int m_TimeoutInMs;
        private readonly bool m_KeepSocketAliveForeverAfterIO;

        public TimeoutSetter(SocketActivityTracker tracker, Socket socket, int timeoutInMs, bool keepSocketAliveForeverAfterIO)
        {
            m_Tracker = tracker;
            m_Socket = socket;
            m_TimeoutInMs = timeoutInMs;
            m_KeepSocketAliveForeverAfterIO = keepSocketAliveForeverAfterIO;

            // Only sockets already registered are affected; SetExpiration ignores unknown ones.
            tracker.SetExpiration(socket, DateTime.UtcNow.AddMilliseconds(timeoutInMs));
        }

        public void Dispose()
        {
            // With the flag set, the socket never expires between operations. Without it, the
            // deadline from the last call stays in force, so a socket left idle past it is closed
            // by the sweep.
            if (m_KeepSocketAliveForeverAfterIO)
                m_Tracker.SetExpiration(m_Socket, DateTime.MaxValue);
        }
    }

    /// <summary>
    /// Registry of socket deadlines shared across threads; every access to the dictionary takes a
    /// lock on the dictionary itself.
    /// </summary>
    internal class SocketActivityTracker
    {
        private ILogger m_Logger;
        private Task m_CleaningTask;
        private volatile bool m_Running;

        private Dictionary<Socket, SocketTimeoutItem> m_Expirations_ReqOwnLock;

        public SocketActivityTracker(ILogger logger)
        {
            m_Logger = logger;

            m_Expirations_ReqOwnLock = new Dictionary<Socket, SocketTimeoutItem>();

            m_Running = true;
            // The sweep starts as soon as the tracker is constructed and runs until Stop clears
            // m_Running.
            m_CleaningTask = Task.Run(async () => { await ExecuteCleaning(); });
        }

        private async Task ExecuteCleaning()
        {
            while (this.m_Running)
            {
                try
                {
                    // Uses UtcNow to match the UtcNow-based expirations set elsewhere. For
                    // example, a read started at T with ReadTimeout 30000 expires at T+30 s, and
                    // the first sweep after that closes the socket, which ends the blocked read
                    // with an error.
                    this.CloseExpiredSockets(DateTime.UtcNow);
                    await Task.Delay(2000);
                }
                catch
                { 
                }
            }
        }

        internal void SetLogger(ILogger logger)
        {
            m_Logger = logger;
        }

        /// <summary>
        /// Registration is refused once the tracker has been stopped. Registering the same socket
        /// again replaces its entry.
        /// </summary>
        public void RegisterSocket(in SocketTimeoutItem item)
        {
            this.CheckTrackerRun();

            lock (m_Expirations_ReqOwnLock)
            {
                m_Expirations_ReqOwnLock[item.Socket] = item;
            }
        }

        private void CheckTrackerRun()
        {
            if (!this.m_Running)
                throw new InvalidOperationException("Tracker is not running.");
        }

        /// <summary>
        /// The updated item is written back into the dictionary so later sweeps see the new
        /// expiration.
        /// </summary>
        public void SetExpiration(Socket socket, DateTime expiration)
        {
            lock (m_Expirations_ReqOwnLock)
            {
                if (m_Expirations_ReqOwnLock.TryGetValue(socket, out var item))
                {
                    item.Expiration = expiration;
                    m_Expirations_ReqOwnLock[socket] = item;
                }
            }
        }

        public void UnregisterSocket(Socket socket)
        {
            lock (m_Expirations_ReqOwnLock)
            {
                if (m_Expirations_ReqOwnLock.TryGetValue(socket, out var item))
                {
                    m_Expirations_ReqOwnLock.Remove(socket);
                }
            }
        }

        /// <summary>
        /// A null limit selects every tracked socket, which is how Stop closes everything. A value
        /// selects only sockets whose expiration is strictly earlier. Returns how many sockets
        /// remain tracked afterwards.
        /// </summary>
        public int CloseExpiredSockets(DateTime? expirationLimit)
        {
            int count;
            List<SocketTimeoutItem> itemsToClose = null;

            lock (m_Expirations_ReqOwnLock)
            {
                foreach (var item in m_Expirations_ReqOwnLock)
                {
                    if (!expirationLimit.HasValue || (item.Value.Expiration < expirationLimit))
                    {
                        if (itemsToClose == null)
                            itemsToClose = new List<SocketTimeoutItem>();
                        itemsToClose.Add(item.Value);
                    }
                }

                // Expired entries are removed while still under the lock, so a concurrent sweep
                // cannot pick them up a second time.
                if (itemsToClose != null)
                {
                    foreach (var item in itemsToClose)
                    {
                        m_Expirations_ReqOwnLock.Remove(item.Socket);
                    }
                }

                count = m_Expirations_ReqOwnLock.Count;
            }

            // Shutdown and Close run outside the lock so slow socket calls do not block
            // registration or expiration updates. Each step has its own try so one failing socket
            // does not stop the rest.
            if (itemsToClose != null)
            {
                foreach (var item in itemsToClose)
                {
                    try
                    {
                        item.Socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception ex)
                    {
                        // The logger may be null until SetLogger is called, so errors are logged
                        // only if one is set.
                        this.m_Logger?.LogError("Error on shutting down expired sockets: " + ex);
                    }

                    try
                    {
                        item.Socket.Close();
                    }
                    catch (Exception ex)
                    {
                        this.m_Logger?.LogError("Error on closing expired sockets: " + ex);
                    }
                }
            }

            return count;
        }

        internal int GetTrackedSocketCount()
        {
            lock (m_Expirations_ReqOwnLock)
            {
                return m_Expirations_ReqOwnLock.Count;
            }
        }

        /// <summary>
        /// After the flag is cleared, all tracked sockets are closed at once. The returned task
        /// completes when the sweep loop notices the flag, which can take up to its 2-second delay.
        /// </summary>
        public Task Stop()
        {
            this.m_Running = false;

            this.CloseExpiredSockets(null);

            return this.m_CleaningTask;
        }

        /// <summary>
        /// Returns false when the socket is no longer tracked, meaning it was swept or closed.
        /// Otherwise it pushes the deadline to newExpiration and returns true.
        /// </summary>
        internal bool CheckValidityAndRenewExpiration(Socket socket, DateTime newExpiration)
        {
            lock (this.m_Expirations_ReqOwnLock)
            {
                if (this.m_Expirations_ReqOwnLock.TryGetValue(socket, out var item))
                {
                    item.Expiration = newExpiration;
                    this.m_Expirations_ReqOwnLock[socket] = item;
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Provides a stream for network communications that supports I/O time-out values, open socket counting, Async.Task and SSL.
    /// </summary>
    public class SocketStream : Stream
    {
        /// <summary>
        /// A single tracker for the whole process; every SocketStream registers its socket here.
        /// </summary>
        private static readonly SocketActivityTracker m_SocketActivityTracker;

        static SocketStream()
        {
            m_SocketActivityTracker = new SocketActivityTracker(null);
        }

        public static void SetLogger(ILogger logger)
        {
            m_SocketActivityTracker.SetLogger(logger);
        }

        public static void RegisterSocketForTracking(in SocketTimeoutItem socketTimeoutItem)
        {
            m_SocketActivityTracker.RegisterSocket(socketTimeoutItem);
        }

        private readonly bool m_KeepSocketAliveForeverAfterIO;
        private readonly Socket m_Socket;
        private readonly Stream m_BaseStream;
        private readonly SslOptions m_SslOptions;

        private static bool IgnoreSslValidation(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        public override bool CanRead => m_BaseStream.CanRead;

        public override bool CanSeek => m_BaseStream.CanSeek;

        public override bool CanWrite => m_BaseStream.CanWrite;

        public override long Length => m_BaseStream.Length;

        public override long Position
        {
            get
            {
                return m_BaseStream.Position;
            }
            set
            {
                m_BaseStream.Position = value;
            }
        }

        public override int ReadTimeout { get; set; }

        public override int WriteTimeout { get; set; }

        public SocketStream(Socket socket, SslOptions sslOptions, TimeSpan communicationTimeout)
            : this(socket, sslOptions, communicationTimeout, true)
        {
        }
        
        public SocketStream(Socket socket, SslOptions sslOptions, TimeSpan communicationTimeout, bool keepSocketAliveForeverAfterIO)
        {
            this.m_Socket = socket ?? throw new ArgumentNullException(nameof(socket));
            this.m_KeepSocketAliveForeverAfterIO = keepSocketAliveForeverAfterIO;
            // The NetworkStream wraps the socket. When SSL is on it is replaced by an SslStream
            // layered over it, and all I/O then goes through that outer stream.
            m_BaseStream = new NetworkStream(socket);
            m_SslOptions = sslOptions;

            if (sslOptions.Ssl)
            {
                m_BaseStream = new SslStream(
                    this.m_BaseStream,
                    false,
                    sslOptions.ValidateCertificate ? null : new RemoteCertificateValidationCallback(IgnoreSslValidation));
            }

            // These values only set tracker deadlines and are not passed to the underlying stream.
            // For example, a 60 s communicationTimeout gives 60000 for both.
            this.ReadTimeout = (int)communicationTimeout.TotalMilliseconds;
            this.WriteTimeout = (int)communicationTimeout.TotalMilliseconds;

            // The first deadline is construction time plus communicationTimeout, so a stream that
            // never performs I/O is still closed by the sweep.
            m_SocketActivityTracker.RegisterSocket(
                new SocketTimeoutItem
                {
                    Socket = this.m_Socket,
                    Expiration = DateTime.UtcNow.Add(communicationTimeout)
                });
        }

        /// <summary>
        /// Stops the shared tracker for every stream; new SocketStreams cannot be constructed
        /// afterwards because RegisterSocket throws.
        /// </summary>
        public static void ShutdownTracking()
        {
            m_SocketActivityTracker.Stop();
        }

        public static int GetTrackedSocketCount()
        {
            return m_SocketActivityTracker.GetTrackedSocketCount();
        }

        /// <summary>
        /// Must complete before any I/O when SSL is on. With a ServerCertificate the stream acts as
        /// the TLS server; otherwise it acts as a client for TargetHost using TLS 1.2 only, and
        /// certificate revocation is checked only when ValidateCertificate is true.
        /// </summary>
        public async Task Initialize()
        {
            if (this.m_SslOptions.Ssl)
            {
                if (this.m_SslOptions.ServerCertificate != null)
                    await (m_BaseStream as SslStream).AuthenticateAsServerAsync(this.m_SslOptions.ServerCertificate);
                else
                    await (m_BaseStream as SslStream).AuthenticateAsClientAsync(this.m_SslOptions.TargetHost, null, SslProtocols.Tls12, this.m_SslOptions.ValidateCertificate); 
            }
        }

        public override void Flush()
        {
            m_BaseStream.Flush();
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            return m_BaseStream.FlushAsync(cancellationToken);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            using (new TimeoutSetter(m_SocketActivityTracker, this.m_Socket, this.ReadTimeout, this.m_KeepSocketAliveForeverAfterIO)) // timeout slouží pro socket neaktivity tracking, ne pro Read
                return m_BaseStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return m_BaseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            m_BaseStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            using (new TimeoutSetter(m_SocketActivityTracker, this.m_Socket, this.WriteTimeout, this.m_KeepSocketAliveForeverAfterIO))
                m_BaseStream.Write(buffer, offset, count);
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            throw new NotImplementedException();
        }

        public override bool CanTimeout => m_BaseStream.CanTimeout;

        /// <summary>
        /// Each step has its own try so a failure in one does not skip the rest. Unregistering
        /// happens before the socket is closed so the sweep no longer holds it.
        /// </summary>
        public override void Close()
        {
            try
            {
                m_BaseStream.Close();
            }
            catch { }

            try
            {
                m_SocketActivityTracker.UnregisterSocket(m_Socket);
            }
            catch { }

            try
            {
                try
                {
                    m_Socket.Shutdown(SocketShutdown.Both);
                }
                catch { }
                m_Socket.Close();
            }
            catch { }
        }

        public override Task CopyToAsync(Stream destination, int bufferSize, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses a one-off deadline from the timeout argument instead of ReadTimeout. No
        /// cancellation token is passed, so this timeout is the only way the read is cut short.
        /// </summary>
        public async Task<int> ReadAsync(byte[] buffer, int offset, int count, TimeSpan timeout)
        {
            using (new TimeoutSetter(m_SocketActivityTracker, this.m_Socket, (int)timeout.TotalMilliseconds, this.m_KeepSocketAliveForeverAfterIO))
            {
                var result = await m_BaseStream.ReadAsync(buffer, offset, count, CancellationToken.None);
                return result;
            }
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            using (new TimeoutSetter(m_SocketActivityTracker, this.m_Socket, this.ReadTimeout, this.m_KeepSocketAliveForeverAfterIO))
            {
                var readed = await m_BaseStream.ReadAsync(buffer, offset, count, cancellationToken);
                return readed;
            }
        }

        /// <summary>
        /// Hides the base three-argument WriteAsync so calls made through a SocketStream reference
        /// also get a tracked deadline.
        /// </summary>
        public new async Task WriteAsync(byte[] buffer, int offset, int count)
        {
            using (new TimeoutSetter(m_SocketActivityTracker, this.m_Socket, this.WriteTimeout, this.m_KeepSocketAliveForeverAfterIO))
                await m_BaseStream.WriteAsync(buffer, offset, count);
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            using (new TimeoutSetter(m_SocketActivityTracker, this.m_Socket, this.WriteTimeout, this.m_KeepSocketAliveForeverAfterIO))
                await m_BaseStream.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override int ReadByte()
        {
            using (new TimeoutSetter(m_SocketActivityTracker, this.m_Socket, this.ReadTimeout, this.m_KeepSocketAliveForeverAfterIO))
                return m_BaseStream.ReadByte();
        }

        public override void WriteByte(byte value)
        {
            using (new TimeoutSetter(m_SocketActivityTracker, this.m_Socket, this.WriteTimeout, this.m_KeepSocketAliveForeverAfterIO))
                m_BaseStream.WriteByte(value);
        }

        /// <summary>
        /// Lets a caller check whether the sweep has already closed this socket and, if not, extend
        /// its deadline by ReadTimeout from now.
        /// </summary>
        public bool CheckValidityAndRenewExpiration()
        {
            return m_SocketActivityTracker.CheckValidityAndRenewExpiration(this.m_Socket, DateTime.UtcNow.AddMilliseconds(this.ReadTimeout));
        }
    }
}
