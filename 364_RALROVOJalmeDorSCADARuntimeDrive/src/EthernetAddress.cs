/*
 * Wraps an IP endpoint as a physical BACnet address. Clone builds a fresh endpoint from the
 * address bytes and the port, so the copy shares no IPAddress instance with the original, and
 * ToString renders it as address:port.
 */
using System.Net;
using System.Net.Sockets;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client {
    public class EthernetAddress : IBacnetPhysicalAddress {
        private IPEndPoint m_Ip;
        public IPEndPoint Ip {
            get { return m_Ip; }
            set { m_Ip = value; }
        }

        public IBacnetPhysicalAddress Clone() {
            EthernetAddress newAddress = new EthernetAddress();
            if (newAddress != null) {
                newAddress.Ip = new IPEndPoint(new IPAddress(m_Ip.Address.GetAddressBytes()), m_Ip.Port);
            }
            return newAddress;
        }

        public override string ToString() {
            return m_Ip.Address.ToString() + ":" + m_Ip.Port.ToString();
        }
    }
}
