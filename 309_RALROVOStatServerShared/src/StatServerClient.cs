/*
 * Sends encoded Message datagrams over UDP to one host and port chosen at construction. The
 * constructor opens a dual-mode IPv6 socket when the OS supports IPv6, otherwise an IPv4 one, and
 * connects it so each Send goes to that endpoint; SendMessage encodes with the stored protocol
 * version and size limit and sends each datagram in turn. Dispose closes the socket.
 */
using RALROVO.Core.Platforms;
using System;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;


namespace RALROVO.StatServer.Shared
{
    public class StatServerClient : IDisposable
    {
        private Socket m_Socket;
        private int m_MaxMessageSize;
        private ProtocolVersion m_ProtocolVersion;
        private ILoggerFactory m_LoggerFactory;
        private ILogger m_Logger;

        public StatServerClient(String host, Int32 port, Int32 maxMessageSize, ProtocolVersion protocolVersion, ILoggerFactory loggerFactory = null)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<StatServerClient>();

            // Dual mode lets the IPv6 socket reach IPv4 hosts as well, so either kind of address
            // from host resolution works.
            if (Socket.OSSupportsIPv6)
            {
                m_Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                m_Socket.DualMode = true;
            }
            else
            {
                m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            }

            // For UDP, Connect only fixes the default remote endpoint and exchanges no packets
            // with the server.
            m_Socket.Connect(host, port);
            m_MaxMessageSize = maxMessageSize;
            m_ProtocolVersion = protocolVersion;
        }

        public void SendMessage(Message message, string logDetails = null)
        {
            // Encoding errors, such as an empty message or too small a limit, are thrown to the
            // caller; socket errors below are only logged.
            byte[][] binaryMessages = MessageEncoderDecoder.Encode(message, m_ProtocolVersion, m_MaxMessageSize);

            if (binaryMessages != null)
            {
                foreach (byte[] binaryMessage in binaryMessages)
                {
                    if (binaryMessage != null)
                    {
                        SocketError socketError;
                        // This Send overload reports errors through socketError instead of
                        // throwing, so a failed datagram is logged and the loop goes on with the
                        // next one.
                        int actualSize = m_Socket.Send(binaryMessage, 0, binaryMessage.Length, SocketFlags.None, out socketError);
                        if (socketError == SocketError.Success)
                        {
                            if (actualSize != binaryMessage.Length)
                            {
                                m_Logger?.LogWarning("{0}. Stats sent OK (but message size is: {1} B of {2} B).", logDetails, actualSize, binaryMessage.Length);
                            }
                        }
                        else
                        {
                            m_Logger?.LogWarning("{0}. Stats sent error:  {1}.", logDetails, socketError);
                        }
                    }
                }
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing && m_Socket != null)
            {
                m_Socket.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
