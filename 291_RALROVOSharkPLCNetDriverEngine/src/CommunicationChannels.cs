/*
 * Keeps the registry of live communication channels, keyed by socket, and allows at most one
 * Signaling and one PortMonitor channel at a time. RegisterConnection creates and starts a channel
 * for a newly accepted socket. The channel then calls AssignChannel after its handshake and
 * RemoveChannel when it ends. Data channels stay only in the socket map, so any number of them can
 * exist together.
 */
using RALROVO.SharkPLC.NetDriver.Shared;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal class CommunicationChannels
    {
        private readonly INetDriverServer           m_Server;
        private readonly ILoggerFactory             m_LoggerFactory;
        private          CommunicationChannel       m_SignalingChannel;
        private          CommunicationChannel       m_PortMonitorChannel;
        /// <summary>
        /// Also serves as the lock for the two role fields; every read or write of them after
        /// construction happens under this lock.
        /// </summary>
        private readonly Dictionary<Socket, CommunicationChannel> m_Channels_ReqOwnLock;

        public CommunicationChannels(INetDriverServer server, ILoggerFactory loggerFactory)
        {
            m_Server            = server;
            m_LoggerFactory     = loggerFactory;
            m_Channels_ReqOwnLock= new Dictionary<Socket, CommunicationChannel>();
            m_SignalingChannel  = null;
            m_PortMonitorChannel= null;
        }

        internal void RegisterConnection(Socket socket)
        {
            CommunicationChannel channel;
            lock (m_Channels_ReqOwnLock)
            {
                // Registering the same socket twice throws before a second channel is created.
                if (m_Channels_ReqOwnLock.ContainsKey(socket))
                {
                    throw new ArgumentException("Socket already registered.");
                }
                channel = new CommunicationChannel(m_Server, m_LoggerFactory, this, socket);
                m_Channels_ReqOwnLock[socket] = channel;
            }
            channel.Start();
        }

        internal async ValueTask AssignChannel(ChannelType value, Socket socket, CommunicationChannel channel)
        {
            CommunicationChannel oldChannel = null;
            lock (m_Channels_ReqOwnLock)
            {
                switch (value)
                {
                    // A new channel in a role replaces the old one; Data and any other type leave
                    // both fields unchanged.
                    case ChannelType.Signaling  : oldChannel = m_SignalingChannel;   m_SignalingChannel   = channel; break;
                    case ChannelType.PortMonitor: oldChannel = m_PortMonitorChannel; m_PortMonitorChannel = channel; break;
                }
                if (oldChannel != null)
                {
                    m_Channels_ReqOwnLock.Remove(oldChannel.Socket);
                }
            }
            if (oldChannel != null)
            {
                // The displaced channel is stopped after the lock is released, because await is
                // not allowed inside a lock. Its own cleanup then calls RemoveChannel for a socket
                // that is already gone, and Dictionary.Remove simply returns false.
                await oldChannel.Stop();
            }
        }

        internal void RemoveChannel(Socket socket)
        {
            lock (m_Channels_ReqOwnLock)
            {
                m_Channels_ReqOwnLock.Remove(socket);
            }
        }
    }
}
