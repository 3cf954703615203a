/*
 * Sends and receives BACnet/IP frames over one UDP socket bound to ListenPort, or to Port when
 * ListenPort is 0. Every frame is sent to the single device endpoint resolved from Host and Port.
 * Outgoing data gets a 4-byte BVLC header. Incoming frames from the host's own addresses are
 * skipped, BVLC headers are stripped, and the sender's endpoint, or the forwarded original
 * address, is kept in OriginatorAddress for the network layer to clone. InitClass must run before
 * any other call, and ClearInput, SendTo and ReceiveFrom all share one 20 KB buffer.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client {
    public class EthernetPhysicalLayer : IBacnetPhysicalLayer {
        private byte[] m_Packet = new byte[1024 * 20];
        private Socket m_Socket;
        private IPEndPoint m_Device;
        /// <summary>
        /// All addresses of this host; datagrams from any of them, such as echoes of our own
        /// broadcasts, are skipped when receiving.
        /// </summary>
        private List<IPAddress> m_MyIp;
        private string m_Host;
        private int m_Port;
        private int m_ListenPort;
        /// <summary>
        /// One instance is overwritten for each external frame, which is why consumers clone it.
        /// </summary>
        private EthernetAddress m_OriginatorAddress = new EthernetAddress();
        private int m_TimeOut = 5000;

        #region " Public "
        public string Host {
            get { return m_Host; }
            set { m_Host = value; }
        }
        public int Port {
            get { return m_Port; }
            set { m_Port = value; }
        }
        public int ListenPort {
            get { return m_ListenPort; }
            set { m_ListenPort = value; }
        }
        public int TimeOut {
            get { return m_TimeOut; }
            set { m_TimeOut = value; }
        }
        public IBacnetPhysicalAddress OriginatorAddress {
            get { return m_OriginatorAddress; }
        }
        #endregion

        /// <summary>
        /// Writes type byte 0x81, the function byte and the total length big-endian; the length
        /// includes these 4 bytes. For example, a 20-byte NPDU gives a length of 24, written as
        /// 0x00, 0x18.
        /// </summary>
        private int BuildVlc(byte[] packet, int offset, int totalLength, BacnetVlc destination) {
            packet[offset] = 0x81;											// BACnet/IP
            packet[offset + 1] = (byte)destination;					        // bacnet/ip communication
            packet[offset + 2] = (byte)(totalLength >> 8);					// length hi
            packet[offset + 3] = (byte)(totalLength & 0xff);					// length lo
            return 4; // size of VLC
        }
        
        /// <summary>
        /// Prefers the first IPv4 address from DNS, otherwise takes the first address of any
        /// family. If the lookup throws, it tries to parse host as a literal. It returns
        /// IPAddress.None when both fail or DNS returns no addresses.
        /// </summary>
        public static IPAddress ResolveHost(string host) {
            try {
                IPHostEntry hostInfo = Dns.GetHostEntry(host);
                IPAddress[] addresses = hostInfo.AddressList;
                if (addresses.Length > 0) {
                    //use the first IPv4 one, else the first one
                    foreach (IPAddress address in addresses) {
                        if (address.AddressFamily == AddressFamily.InterNetwork) {
                            return address;
                        }
                    }
                    return addresses[0];
                }
            } catch (Exception) {
                try {
                    return IPAddress.Parse(host);
                } catch (Exception) {
                    // ignore
                }
            }
            return IPAddress.None;
        }

        #region " PhysicalLayer interface "

        public void InitClass() {
            // A host containing a dotted-quad pattern (digits or * in each part) is parsed
            // directly; anything else is resolved through DNS.
            if (!Regex.Match(m_Host, @"([0-9]{1,3}\.|\*\.){3}([0-9]{1,3}|\*){1}").Success) {
                m_Device = new IPEndPoint(ResolveHost(m_Host), m_Port);
            }
            else {
                m_Device = new IPEndPoint(IPAddress.Parse(m_Host), m_Port);
            }

            string hostName = Dns.GetHostName();
            IPHostEntry hostInfo = Dns.GetHostEntry(hostName);
            m_MyIp = new List<IPAddress>();
            for (int i = 0; i < hostInfo.AddressList.Length; i++)
                m_MyIp.Add(hostInfo.AddressList[i]);
            // IPv4 UDP socket with broadcast enabled and a 512 KB receive buffer, bound on all
            // interfaces.
            m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try {
                m_Socket.EnableBroadcast = true;
                m_Socket.ReceiveBufferSize = 1024 * 512;
                m_Socket.Bind(new IPEndPoint(IPAddress.Any, (m_ListenPort == 0 ? m_Port : m_ListenPort)));
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        
        public void Close() {
            try {
                m_Socket.Close();
            }
            catch {

            }
        }
        
        /// <summary>
        /// Reads and discards every datagram already waiting, so stale datagrams are not read as
        /// replies to the next request. An error ends the draining silently.
        /// </summary>
        public void ClearInput() {
            if (m_Socket != null) {
                try {
                    while (m_Socket.Available > 0) {
                        m_Socket.Receive(m_Packet);
                    }
                }
                catch {

                }
            }
        }

        /// <summary>
        /// Uses the original-broadcast BVLC only for Broadcast addresses and unicast otherwise. The
        /// datagram always goes to m_Device, whatever the address says. Returns the bytes sent, or
        /// 0 on any exception.
        /// </summary>
        public int SendTo(byte[] packet, int offset, int length, BacnetNetworkAddress address) {
            int bytes = 0;
            try {
                BacnetVlc vlc = BacnetVlc.OrigUnicast;
                if (address != null) {
                    vlc = (address.AddressType != BacnetNetAddressType.Broadcast ? BacnetVlc.OrigUnicast : BacnetVlc.OrigBroadcast);
                }
                int vlcSize = BuildVlc(m_Packet, offset, length + 4, vlc); //size of offset
                for (int i = 0; i < length; i++) {
                    m_Packet[i + vlcSize] = packet[i];
                }
                bytes = m_Socket.SendTo(m_Packet, vlcSize + length, SocketFlags.None, m_Device);
            }
            catch {

            }
            return bytes;
        }
        
        /// <summary>
        /// Reads up to 10 waiting datagrams, looking for one that did not come from this host, and
        /// returns 0 as soon as nothing is waiting. For a 0x81 frame, unicast and broadcast frames
        /// lose their 4 header bytes, and forwarded frames lose 10 header bytes, with the
        /// originator taken from bytes 4-9.
        /// </summary>
        public int ReceiveFrom(byte[] packet, int offset, int maxLength) {
            EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
            IPEndPoint senderEp = (IPEndPoint)endPoint;
            int bytes = 0;
            try {
                //searching for packet that is not from our address
                bool localPacket = true;
                int attemptCount = 10 /*limit search */;
                while (localPacket && attemptCount-- > 0) {
                    if (m_Socket.Available > 0) {
                        bytes = m_Socket.ReceiveFrom(m_Packet, offset, 5 * maxLength, SocketFlags.None, ref endPoint);
                        senderEp = (IPEndPoint)endPoint;
                        localPacket = m_MyIp.IndexOf(senderEp.Address) >= 0;
                        if (!localPacket) { //we want only external packets
                            // Cleared first so that a frame which is not BACnet/IP leaves no
                            // originator from an earlier frame.
                            m_OriginatorAddress.Ip = null;
                            if (m_Packet[offset] == 0x81) {
                                m_OriginatorAddress.Ip = senderEp;
                                switch ((BacnetVlc)m_Packet[offset + 1]) {
                                    case BacnetVlc.OrigUnicast:
                                    case BacnetVlc.OrigBroadcast: {

                                            bytes -= 4; //omitting BVLC bytes
                                            for (int i = offset; i < offset + bytes; i++) {
                                                packet[i] = m_Packet[i + 4]; //skipping BVLC
                                            }
                                        }
                                        break;
                                    case BacnetVlc.Forwarded: {
                                            //we do have forwarded BVLC - so the remote peer sender (its IP) is forwarded BVLC 

                                            if (bytes > 10) { // just a check BVLC + BDT entry size

                                                // Bytes 4-7 are combined with byte 4 as the lowest
                                                // byte, which is the order the IPAddress(long)
                                                // constructor reads as the first octet. For example,
                                                // 192, 168, 1, 10 becomes 192.168.1.10. The port is
                                                // read big-endian, e.g. 0xBA 0xC0 gives 47808.
                                                long ipMask = ((long)m_Packet[offset + 7] << 24) | ((long)m_Packet[offset + 6] << 16) | ((long)m_Packet[offset + 5] << 8) | ((long)m_Packet[offset + 4]);
                                                int portMask = (m_Packet[offset + 8] << 8) | m_Packet[offset + 9];
                                                m_OriginatorAddress.Ip = new IPEndPoint(new IPAddress(ipMask), portMask);
                                                bytes -= 10; //omitting BVLC bytes
                                                for (int i = offset; i < offset + bytes; i++) {
                                                    packet[i] = m_Packet[i + 10]; //skipping BVLC
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                            return bytes;
                        }
                    }
                    else {
                        localPacket = false;//stop searching
                    }
                }
            }
            catch (Exception) {
            }
            return 0;
        }
        
        public bool Poll(TimeSpan timeOut) {
            // Socket.Poll takes microseconds, so the TimeSpan is converted from milliseconds by
            // multiplying by 1000.
            bool wait = m_Socket.Poll(((int)timeOut.TotalMilliseconds) * 1000, SelectMode.SelectRead);
            return wait;
        }

        #endregion
    }
}
