/*
 * Sends statistics messages to a StatServer over UDP. A constructor takes an IP literal, a host
 * name to resolve through DNS, or an endpoint, then opens a datagram socket connected to that
 * address, in dual mode when the OS supports IPv6. SendMessage numbers each message per ServerId
 * from a static counter table shared by all instances, has MessageEncoderDecoder turn it into one
 * or more buffers, and sends each buffer. Socket errors and short sends are only logged, while
 * thrown exceptions are logged and returned rather than rethrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace RALROVO.StatServer.Shared
{
    /// <summary>
    /// Send data to StatServer 
    /// </summary>
    /// <remarks>
    /// High-Performance Server Applications with .NET 4.x, Part 1:
    /// https://www.codeproject.com/Articles/439475/High-Performance-Server-Applications-with-NET-x  
    /// </remarks>
    ///
    public class StatServerClient : IStatServerClient, IDisposable
    {
        /// <summary>
        /// Stays null when the host name resolves to no address; a later SendMessage then fails
        /// inside its try block and returns that exception.
        /// </summary>
        private Socket m_Socket;
        /// <summary>
        /// Passed to the encoder as the size limit; when it comes from StatServerSettings it is
        /// already clamped to 50..1536.
        /// </summary>
        private int m_MaxMessageSize;
        private ProtocolVersion m_ProtocolVersion;
        private ILoggerFactory m_LoggerFactory;
        /// <summary>
        /// Null when no factory is given, which is why every log call goes through the
        /// null-conditional operator.
        /// </summary>
        private ILogger m_Logger;
        private object m_IPAddressFromHostNameLock = new object();

        /// <summary>
        /// These statics are created once and shared by all instances, so message numbering
        /// continues across clients.
        /// </summary>
        private static Dictionary<string, long> m_MessageCounter = new Dictionary<string, long>();
        /// <summary>
        /// Reading the counter, encoding and writing the counter back all happen under this one
        /// lock, so two clients sending for the same ServerId never encode with the same starting
        /// number.
        /// </summary>
        private static object m_MessageCounterLock = new object();

        private string m_HostName;                      // (optional if m_IPAddressFromHostName has value) resolved into m_IPAddressFromHostName
        private IPAddress m_IPAddressFromHostName;      // optional,  resolved from m_HostName in case that IP address is missing

        /// <summary>
        /// Shared by the public constructors so the logger exists before resolution or
        /// initialization try to log.
        /// </summary>
        private StatServerClient(ILoggerFactory loggerFactory = null)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<StatServerClient>();
        }

        public StatServerClient(string ipOrHostName, int port, int maxMessageSize, ProtocolVersion protocolVersion, ILoggerFactory loggerFactory = null, int socketSendTimoutMs = 2000)
            : this(loggerFactory)
        {
            IPAddress ipAddress = null;

            if (IPAddress.TryParse(ipOrHostName, out ipAddress))
            {
                InitStatServerClient(new IPEndPoint(ipAddress, port), maxMessageSize, protocolVersion, loggerFactory, socketSendTimoutMs);
            }
            else
            {
                m_HostName = ipOrHostName;
                ResolveHostNameToIpAddress();

                // On a failed lookup the instance is still constructed, but without a socket, so
                // the failure only shows in the log.
                if (m_IPAddressFromHostName != null)
                    InitStatServerClient(new IPEndPoint(m_IPAddressFromHostName, port), maxMessageSize, protocolVersion, loggerFactory, socketSendTimoutMs);
                else
                    m_Logger?.LogError("StatServerClient was not initialized, because hostName " + ipOrHostName + " was not resolved to ip address");
            }
        }

        public StatServerClient(IPEndPoint ipEndPoint, int maxMessageSize, ProtocolVersion protocolVersion, ILoggerFactory loggerFactory = null, int socketSendTimoutMs = 2000)
            : this(loggerFactory)
        {
            InitStatServerClient(ipEndPoint, maxMessageSize, protocolVersion, loggerFactory, socketSendTimoutMs);
        }

        private void InitStatServerClient(IPEndPoint ipEndPoint, int maxMessageSize, ProtocolVersion protocolVersion, ILoggerFactory loggerFactory = null, int socketSendTimoutMs = 2000)
        {
            // Dual mode lets one IPv6 socket reach IPv4 endpoints too, so an IPv4 address from DNS
            // or parsing still connects.
            if (Socket.OSSupportsIPv6)
            {
                // Dual mode socket operates on both IPv6 and IPv4 and allows connecting to and accepting connections from both IPv6 and IPv4 endpoints.
                m_Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                m_Socket.DualMode = true;
            }
            else
                m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // Bounds, in milliseconds, how long a blocking Send may wait (2000 by default).
            m_Socket.SendTimeout = socketSendTimoutMs;
            // Connecting a UDP socket performs no handshake; it only fixes the default remote
            // endpoint, so Send needs no address.
            m_Socket.Connect(ipEndPoint);

            m_MaxMessageSize = maxMessageSize;
            m_ProtocolVersion = protocolVersion;
        }

        private void ResolveHostNameToIpAddress()
        {
            lock (m_IPAddressFromHostNameLock)
            {
                if (!String.IsNullOrEmpty(m_HostName))
                {
                    // Only the first returned address is used, whichever family it is.
                    IPAddress[] addresses = System.Net.Dns.GetHostAddresses(m_HostName);
                    if (addresses.Length > 0)
                    {
                        m_IPAddressFromHostName = addresses[0];
                        m_Logger?.LogDebug(String.Format("HostName {0} resolved to IpAddress {1}. IpAddresses found {2}.", m_HostName, m_IPAddressFromHostName, addresses.Length));
                    }
                    else
                        m_Logger?.LogError("HostName " + m_HostName + " could not be resolved to IpAddress");
                }
                else
                    m_Logger?.LogError("HostName is empty, IpAddress resolving skipped");
            }
        }

        /// <summary>
        /// Returns null when no exception is thrown, even if some buffers were only partly sent or
        /// failed with a socket error.
        /// </summary>
        public Exception SendMessage(Message message, string logDetails = null)
        {
            try
            {
                byte[][] msgBufferCollection = null;
                // Turns the details into a log prefix, for example "batch 3" becomes "batch 3.
                // Stats sent OK ..."; null gives no prefix.
                logDetails = logDetails == null ? String.Empty : (logDetails + ". ");

                lock (m_MessageCounterLock)
                {
                    // services owns its id, increments message number and prepare packet with incremented number
                    if (!m_MessageCounter.ContainsKey(message.ServerId)) {
                        // The first message for a ServerId starts numbering from 0; a null
                        // ServerId makes the dictionary throw, which is caught and returned.
                        m_MessageCounter.Add(message.ServerId, 0);
                    }

                    // The number is passed by ref, and whatever value Encode leaves in it is
                    // stored back, so the next message for this ServerId continues from there.
                    long messageNumber = m_MessageCounter[message.ServerId];
                    msgBufferCollection = MessageEncoderDecoder.Encode(message, m_ProtocolVersion, ref messageNumber, m_MaxMessageSize);
                    m_MessageCounter[message.ServerId] = messageNumber;
                }

                int sentLenInBytes;
                SocketError socketErrorCode;

                // Buffers go out in encoder order; this Send overload reports socket errors
                // through socketErrorCode instead of throwing, so one failed buffer does not stop
                // the rest.
                foreach (byte[] singleMessageBuffer in msgBufferCollection)
                {
                    //We want to send message (with bytes). Only one of overloaded variant Socket.Send methods send whole buffer.
                    //https://msdn.microsoft.com/en-us/library/c4n0hw4c(v=vs.110).aspx
                    //https://stackoverflow.com/questions/13920332/sending-a-large-amount-of-data-via-udp-c-sharp
                    sentLenInBytes = m_Socket.Send(singleMessageBuffer, 0, singleMessageBuffer.Length, SocketFlags.None, out socketErrorCode);

                    if (socketErrorCode == SocketError.Success)
                    {
                        // A byte count below the buffer length is logged as a warning and does not
                        // turn into a returned error.
                        if (sentLenInBytes == singleMessageBuffer.Length)
                            m_Logger?.LogDebug("{0}Stats sent OK (message size: {1} B).", logDetails, sentLenInBytes);
                        else
                            m_Logger?.LogWarning("{0}Stats sent OK (but message size is: {1} B of {2} B).", logDetails, sentLenInBytes, singleMessageBuffer.Length);
                    }
                    else
                    {
                        m_Logger?.LogWarning("{0}Stats sent error:  {1}.", logDetails, socketErrorCode);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the caller gets the full exception object.
                m_Logger?.LogError("{0}Stats send failed. {1}", logDetails, e.Message);
                return e;
            }

            return null;
        }
        
        #region IDisposable Support
        /// <summary>
        /// Nothing is released when disposing is false, and the class has no finalizer that would
        /// call it that way.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_Socket != null)
                    m_Socket.Dispose();
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
