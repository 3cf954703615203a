/*
 * Binds one dual-mode UDP socket and relays each datagram it receives to a callback client, while
 * sending packets going the other way out of the same socket. Start binds the socket and launches
 * a receive loop that runs until the running check fails or the socket is closed; the loop then
 * removes the instance from its UdpLocalEndPoints parent. Both receiving and forwarding push the
 * expiration time forward, and the parent polls Expired to stop idle instances. Start must run
 * before ForwardMessage or IsSocketLocalPoint, since both use the socket.
 */
using System;
using System.Net;

using System.Threading.Tasks;
using System.Net.Sockets;

using Microsoft.Extensions.Logging;

namespace RALROVO.DataSpy.Server.Shared
{

    public class UdpLocalEndPoint
    {
        /// <summary>
        /// This lock is static, so one lock guards the expiration time of every instance, not just
        /// this one.
        /// </summary>
        private static object m_ExpirationLock = new object();

        private Socket m_Socket;
        private readonly IUdpLocalPointReceiverClient m_CallbackClient;
        private readonly EndPoint m_SourceRemoteEndPoint;
        private readonly ILogger m_Logger;
        private readonly Func<bool> m_ServerRunning;
        private readonly UdpLocalEndPoints m_Parent;

        private readonly TimeSpan m_ExpirationPeriod;
        /// <summary>
        /// Guarded by m_ExpirationLock because the parent's cleanup reads it while the receive loop
        /// and ForwardMessage write it from other threads.
        /// </summary>
        private DateTime m_Expiration_ReqLock;
        /// <summary>
        /// Holds the receive loop started by Start so that Stop can hand it back to be awaited.
        /// </summary>
        private Task m_ExecutionTask;

        public UdpLocalEndPoint(ILogger logger, UdpLocalEndPoints parent, EndPoint sourceRemoteEndPoint, bool gatewayEndPoint, TimeSpan expirationPeriod, IUdpLocalPointReceiverClient callbackClient, Func<bool> serverRunning)
        {
            m_Logger = logger;
            m_Parent = parent;
            // A gateway endpoint has no single remote source, so it reports a null destination to
            // the callback.
            m_SourceRemoteEndPoint = gatewayEndPoint ? null : sourceRemoteEndPoint;
            m_CallbackClient = callbackClient ?? throw new ArgumentNullException(nameof(callbackClient));
            m_ServerRunning = serverRunning ?? throw new ArgumentNullException(nameof(serverRunning));

            m_ExpirationPeriod = expirationPeriod;
            // The first lifetime is twice the period. For example, a 30 s period means expiry 60 s
            // after creation, then 30 s after each later send or receive.
            m_Expiration_ReqLock = DateTime.UtcNow + 2 * expirationPeriod;
        }

        public bool Expired(DateTime utcNow)
        {
            lock (m_ExpirationLock)
            {
                return m_Expiration_ReqLock <= utcNow;
            }
        }

        private void RenewExpiration(DateTime utcNow)
        {
            lock (m_ExpirationLock)
            {
                m_Expiration_ReqLock = utcNow + m_ExpirationPeriod;
            }
        }

        /// <summary>
        /// The receive loop runs in the background and is not awaited, so the returned task is
        /// already complete. Socket and bind errors are thrown synchronously.
        /// </summary>
        public Task Start(EndPoint localEndpoint)
        {
            // An IPv6 socket in dual mode also carries IPv4 traffic, reporting IPv4 senders as
            // IPv4-mapped IPv6 addresses. This is why the other methods call MapToIPv4.
            m_Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Socket.DualMode' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            m_Socket.DualMode = true;
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'Socket.DualMode' is unsupported on: 'ios', 'maccatalyst', 'tvos'

            // ReuseAddress lets several sockets bind the same local port. Broadcast is needed for
            // ForwardMessage to send to a broadcast address.
            m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

            m_Socket.Bind(localEndpoint);

            m_ExecutionTask = ExecuteCommunication();

            return Task.CompletedTask;
        }

        private async Task ExecuteCommunication()
        {
            try
            {
                EndPoint localEndPoint = m_Socket.LocalEndPoint;

                // One buffer serves every receive, so the callback gets a slice that stays valid
                // only until it returns. Data needed longer must be copied.
                byte[] buffer = new byte[Constants.MaxUdpBufferLen];
                // The receive call needs an endpoint of the right address family; the actual
                // sender comes back in the result.
                IPEndPoint anyEndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);

                // The running check is evaluated only between datagrams. A pending receive is
                // ended by Stop closing the socket.
                while (m_ServerRunning())
                {
                    SocketReceiveMessageFromResult result = await m_Socket.ReceiveMessageFromAsync(buffer, SocketFlags.None, anyEndPoint);

                    RenewExpiration(DateTime.UtcNow);

                    // Drops datagrams whose sender is one of the parent's own sockets, so traffic
                    // sent out by this set is not relayed back.
                    if (m_Parent.ShouldSendMessageFrom(result.RemoteEndPoint))
                    {
                        // Broadcast is set only when the receive result carries the Broadcast
                        // flag; every other datagram counts as Direct.
                        UdpTransmissionPacket.SendModeType sendMode = (result.SocketFlags & SocketFlags.Broadcast) == SocketFlags.Broadcast ? UdpTransmissionPacket.SendModeType.Broadcast : UdpTransmissionPacket.SendModeType.Direct;

                        if (m_Parent.ShouldBeSentByGateway(result.RemoteEndPoint as IPEndPoint))
                        {
                            sendMode |= UdpTransmissionPacket.SendModeType.UseGateway;
                        }

                        // The callback is awaited before the next receive, which keeps the shared
                        // buffer from being overwritten while the callback still reads it.
                        await m_CallbackClient.DataReceived(buffer.AsMemory(0, result.ReceivedBytes), result.RemoteEndPoint, m_SourceRemoteEndPoint, sendMode);
                    }
                }
            }
            finally
            {
                // This runs however the loop ends, including the exception a closed socket raises
                // in the pending receive, so the parent never keeps a dead endpoint.
                try
                {
                    m_Socket.Close();
                }
                catch
                {
                }

                m_Parent.Remove(this);
            }
        }

        public Task Stop()
        {
            try
            {
                m_Socket.Close();
            }
            catch
            {
            }

            // Returns the receive-loop task, or a completed task if Start never ran. Close errors,
            // such as when no socket was created yet, are swallowed.
            return m_ExecutionTask ?? Task.CompletedTask;
        }

        /// <summary>
        /// Target precedence is the broadcast flag first, then the packet's own destination, then
        /// the network's direct endpoint. For example, a packet with Broadcast set and a
        /// destination still goes to networkInfo.BroadcastEndPoint.
        /// </summary>
        public Task<int> ForwardMessage(UdpTransmissionPacket packet, NetworkInfo networkInfo)
        {
            EndPoint targetEndPoint;

            if ((packet.SendMode & UdpTransmissionPacket.SendModeType.Broadcast) == UdpTransmissionPacket.SendModeType.Broadcast)
            {
                targetEndPoint = networkInfo.BroadcastEndPoint;
            }
            else if (packet.DestinationEndPoint != null)
            {
                targetEndPoint = packet.DestinationEndPoint;
            }
            else
            {
                targetEndPoint = networkInfo.DirectEndPoint;
            }

            Memory<byte> packetPayload = packet.Payload;

            RenewExpiration(DateTime.UtcNow);

            // ToArray copies the payload before the send starts, and the task yields the number of
            // bytes sent.
            return m_Socket.SendToAsync(packetPayload.ToArray(), SocketFlags.None, targetEndPoint);
        }

        /// <summary>
        /// Returns true when ep uses this socket's port and an address of this machine. The address
        /// need not equal the socket's own, so any address in the parent's local set, Any included,
        /// counts. ep is expected to be an IPEndPoint, and the socket must be bound.
        /// </summary>
        internal bool IsSocketLocalPoint(EndPoint ep)
        {
            IPEndPoint epIP = ep as IPEndPoint;
            IPEndPoint socketEp = m_Socket.LocalEndPoint as IPEndPoint;

            if (socketEp.Port == epIP.Port)
            {
                IPAddress epAddr = epIP.Address;

                // The parent's set holds plain IPv4 addresses, so mapped addresses from the
                // dual-mode socket are converted before the lookup.
                if (epAddr.IsIPv4MappedToIPv6)
                {
                    epAddr = epAddr.MapToIPv4();
                }

                return m_Parent.IsLocalAddress(epAddr);
            }

            return false;
        }
    }

}
