/*
 * Adds a one-byte device address and a proxy id to a host-name endpoint, and redefines equality so
 * both must match along with the base comparison; the hash combines the same parts so equal
 * endpoints hash alike.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    class SscpDnsEndPoint : RALROVO.SharkPLC.IDE.Definitions.Hw.TcpUdpLinkDnsEndPoint
    {
        private byte m_DeviceAddress;
        private string m_ProxyId;


        public byte DeviceAddress
        {
            get { return m_DeviceAddress; }
            set { m_DeviceAddress = value; }
        }

        public string ProxyId
        {
            get { return m_ProxyId; }
            set { m_ProxyId = value; }
        }


        public SscpDnsEndPoint(String host, 
                            int port) : base(host, port) { }


        public override bool Equals(Object comparand)
        {
            var to_compare = comparand as SscpDnsEndPoint;
            // Any object that is not this endpoint type, including null, is never equal.
            if (to_compare == null) return false;

            return base.Equals(comparand) &&
                m_DeviceAddress == to_compare.m_DeviceAddress &&
                m_ProxyId == to_compare.ProxyId;
        }


        public override int GetHashCode()
        {            
            return HashCode.Combine(base.GetHashCode(), m_DeviceAddress, m_ProxyId);
        }
    }
}
