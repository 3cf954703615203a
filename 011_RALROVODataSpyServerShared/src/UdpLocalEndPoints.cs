/*
 * Keeps a registry of UdpLocalEndPoint instances keyed by source endpoint, creating and starting
 * one on first request and stopping those that have gone idle. All registry access goes through a
 * lock on the dictionary, which the endpoints also take from their own threads: through
 * ShouldSendMessageFrom on each receive and Remove when a loop ends. It also answers two address
 * questions. The first is whether a sender is one of this machine's own sockets, using a
 * process-wide set of local addresses. The second is whether a sender matches the single
 * configured gateway address and port. At most one registered endpoint is tracked as the gateway
 * endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace RALROVO.DataSpy.Server.Shared
{
    public class UdpLocalEndPoints
    {
        /// <summary>
        /// Filled once in the static constructor and only read afterwards. It holds Any, IPv6Any
        /// and every unicast IPv4 or IPv6 address of the interfaces present when the type is first
        /// used.
        /// </summary>
        private static readonly HashSet<IPAddress> m_LocalAddresses;

        private readonly Func<bool> m_ServerRunning;
        private readonly ILogger m_Logger;
        private readonly IPAddress m_AddrToSendByGateway;
        private readonly int m_PortToSendByGateway;
        /// <summary>
        /// Points to the endpoint created with gatewayEndPoint true. It is cleared whenever that
        /// endpoint expires, is removed or is stopped.
        /// </summary>
        private UdpLocalEndPoint m_GatewayLocalEndpoint;
        /// <summary>
        /// Guarded by the dictionary lock. It starts at MinValue so the first
        /// EnsureEndPointAndCallbackClient call runs a cleanup pass.
        /// </summary>
        private DateTime m_NextCleaning_ReqEndPointsLock;

        /// <summary>
        /// Keyed by the source endpoint passed to EnsureEndPointAndCallbackClient. It also serves
        /// as the lock object for the registry and the gateway reference.
        /// </summary>
        private readonly Dictionary<EndPoint, UdpLocalEndPoint> m_EndPoints_ReqOwnLock;

        internal bool IsLocalAddress(IPAddress address)
        {
            return m_LocalAddresses.Contains(address);
        }

        static UdpLocalEndPoints()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            m_LocalAddresses = new HashSet<IPAddress>()
            {
                IPAddress.Any,
                IPAddress.IPv6Any
            };

            foreach (NetworkInterface interf in interfaces)
            {
                foreach (UnicastIPAddressInformation a in interf.GetIPProperties().UnicastAddresses)
                {
                    if (a.Address.AddressFamily == AddressFamily.InterNetwork ||
                        a.Address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        m_LocalAddresses.Add(a.Address);
                    }
                }
            }
        }

        public UdpLocalEndPoints(Func<bool> serverRunning, IPEndPoint epToSendByGateway, ILogger logger)
        {
            m_ServerRunning = serverRunning;

            m_Logger = logger;
            m_EndPoints_ReqOwnLock = new Dictionary<EndPoint, UdpLocalEndPoint>();
            m_NextCleaning_ReqEndPointsLock = DateTime.MinValue;

            // With no gateway endpoint the address stays null and the port 0, which makes
            // ShouldBeSentByGateway always return false.
            if (epToSendByGateway != null)
            {
                m_PortToSendByGateway = epToSendByGateway.Port;
                m_AddrToSendByGateway = epToSendByGateway.Address;
                // Stored as plain IPv4 so it compares equal with the addresses that
                // ShouldBeSentByGateway also unmaps.
                if (m_AddrToSendByGateway.IsIPv4MappedToIPv6)
                {
                    m_AddrToSendByGateway = m_AddrToSendByGateway.MapToIPv4();
                }
            }
            else
            {
                m_AddrToSendByGateway = null;
            }
        }

        internal bool ShouldBeSentByGateway(IPEndPoint ep)
        {
            if (ep == null) return false;
            if (m_AddrToSendByGateway == null) return false;

            if (m_PortToSendByGateway != ep.Port)
            {
#pragma warning disable IDE0011 // Add braces
                return false;
#pragma warning restore IDE0011 // Add braces
            }

            IPAddress addr = ep.Address;

            if (addr.IsIPv4MappedToIPv6)
            {
                addr = addr.MapToIPv4();
            }

            return m_AddrToSendByGateway.Equals(addr);
        }

        /// <summary>
        /// Returns the existing endpoint for sourceEndPoint or creates and starts one. With
        /// useGateway the gateway endpoint is returned as is, which may be null if no gateway
        /// endpoint is currently registered.
        /// </summary>
        public UdpLocalEndPoint EnsureEndPointAndCallbackClient(EndPoint localEndPoint, EndPoint sourceEndPoint, bool useGateway, bool gatewayEndPoint, TimeSpan expirationPeriod, IUdpLocalPointReceiverClient callbackClient)
        {

            lock (m_EndPoints_ReqOwnLock)
            {
                // A gateway request returns before any cleanup or creation, and gives null when no
                // gateway endpoint is registered.
                if (useGateway)
                {
                    return m_GatewayLocalEndpoint;
                }

                DateTime utcNow = DateTime.UtcNow;

                UdpLocalEndPoint udpLocal;

                // Cleanup runs at most once a minute, and only when this method is called, so idle
                // endpoints stay registered between calls.
                if (m_NextCleaning_ReqEndPointsLock <= utcNow)
                {
                    m_NextCleaning_ReqEndPointsLock = utcNow.AddMinutes(1);

                    List<EndPoint> expiredEndpoints = null;

                    foreach (KeyValuePair<EndPoint, UdpLocalEndPoint> kvp in m_EndPoints_ReqOwnLock)
                    {
                        if (kvp.Value.Expired(utcNow))
                        {
                            if (expiredEndpoints == null)
                            {
                                expiredEndpoints = new List<EndPoint>();
                            }

                            expiredEndpoints.Add(kvp.Key);

                            // The stop task is not awaited here. Closing the socket ends that
                            // endpoint's receive loop later, and the loop's Remove call then finds
                            // no entry.
                            kvp.Value.Stop();

                            if (kvp.Value == m_GatewayLocalEndpoint)
                            {
                                m_GatewayLocalEndpoint = null;
                            }
                        }
                    }

                    // Keys are collected during the scan and removed afterwards, because a
                    // Dictionary cannot be changed while it is being enumerated.
                    if (expiredEndpoints != null)
                    {
                        foreach (EndPoint ep in expiredEndpoints)
                        {
                            m_EndPoints_ReqOwnLock.Remove(ep);
                        }
                    }
                }

                // An existing endpoint is returned unchanged. The local endpoint, gateway flag,
                // expiration period and callback given in this call are ignored for it.
                if (!m_EndPoints_ReqOwnLock.TryGetValue(sourceEndPoint, out udpLocal))
                {
                    udpLocal = new UdpLocalEndPoint(m_Logger, this, sourceEndPoint, gatewayEndPoint, expirationPeriod, callbackClient, m_ServerRunning);

                    // Registering before Start means the new socket is already counted by
                    // ShouldSendMessageFrom when its loop begins.
                    m_EndPoints_ReqOwnLock[sourceEndPoint] = udpLocal;

                    if (gatewayEndPoint)
                    {
                        m_GatewayLocalEndpoint = udpLocal;
                    }

                    // Binds the socket while the lock is held. A bind failure throws out of this
                    // method, and the returned task is already complete, so it is not kept.
                    udpLocal.Start(localEndPoint);
                }
                return udpLocal;
            }
        }

        /// <summary>
        /// Stop tasks are collected under the lock but returned through WhenAll rather than awaited
        /// there. Each loop's ending calls Remove, which needs the same lock.
        /// </summary>
        public Task Stop()
        {
            List<Task> tasks = new List<Task>();

            lock (m_EndPoints_ReqOwnLock)
            {
                foreach (UdpLocalEndPoint udpLocal in m_EndPoints_ReqOwnLock.Values)
                {
                    tasks.Add(udpLocal.Stop());
                }

                // The registry is emptied at once, so the Remove calls made as the loops finish
                // find nothing to remove.
                m_EndPoints_ReqOwnLock.Clear();
                m_GatewayLocalEndpoint = null;
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Returns false when ep is the local point of any registered socket. For example, a
        /// broadcast sent by one endpoint bound to port 5000 and heard by another arrives from a
        /// local address on port 5000, so it is dropped.
        /// </summary>
        internal bool ShouldSendMessageFrom(EndPoint ep)
        {
            lock (m_EndPoints_ReqOwnLock)
            {
                foreach (UdpLocalEndPoint udpLocal in m_EndPoints_ReqOwnLock.Values)
                {
                    if (udpLocal.IsSocketLocalPoint(ep))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes by value with a linear scan, because the endpoint does not know its own key. If
        /// the entry is already gone, only the gateway reference is checked.
        /// </summary>
        internal void Remove(UdpLocalEndPoint udpLocalEndPoint)
        {
            lock (m_EndPoints_ReqOwnLock)
            {
                EndPoint ep = null;
                
                foreach (KeyValuePair<EndPoint, UdpLocalEndPoint> kvp in m_EndPoints_ReqOwnLock)
                {
                    if (kvp.Value == udpLocalEndPoint)
                    {
                        ep = kvp.Key;
                        break;
                    }
                }

                if (ep != null)
                {
                    m_EndPoints_ReqOwnLock.Remove(ep);
                }

                if (m_GatewayLocalEndpoint == udpLocalEndPoint)
                {
                    m_GatewayLocalEndpoint = null;
                }
            }
        }
    }

}
