/*
 * Mirrors the host-name variant for a resolved IP address: a one-byte device address and a proxy
 * id extend the base endpoint, and equality and hashing both cover the base plus these two values.
 */
using System;
using System.Net;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    class SscpIpEndPoint : RALROVO.SharkPLC.IDE.Definitions.Hw.TcpUdpLinkIpEndPoint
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


        public SscpIpEndPoint(IPAddress address, 
                            int port) : base(address, port) { }


        public override bool Equals(Object comparand)
        {
            var to_compare = comparand as SscpIpEndPoint;
            if (to_compare == null) return false;

            // Proxy ids compare with string ==, so matching is ordinal and case-sensitive, and two
            // null ids are equal.
            return base.Equals(comparand) &&
                m_DeviceAddress == to_compare.m_DeviceAddress && 
                m_ProxyId == to_compare.m_ProxyId;
        }        


        public override int GetHashCode()
        {            
            return HashCode.Combine(base.GetHashCode(), m_DeviceAddress, m_ProxyId);
        }
    }
}
