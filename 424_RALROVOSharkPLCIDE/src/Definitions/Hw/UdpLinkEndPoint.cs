/*
 * Extends the framework's DNS and IP endpoint types with two flags, UseSsl and
 * CertificateValidation, and both flags start false. Each type overrides Equals and GetHashCode to
 * add both flags to the base comparison. Two endpoints are equal only when the base host or
 * address and port match and both flags match, and equal endpoints also hash alike.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class TcpUdpLinkDnsEndPoint : DnsEndPoint
    {
        private bool m_UseSsl = false;
        private bool m_CertificateValidation = false;

        public bool UseSsl
        {
            get { return m_UseSsl; }
            set { m_UseSsl = value; }
        }

        public bool CertificateValidation
        {
            get { return m_CertificateValidation; }
            set { m_CertificateValidation = value; }
        }

        /// <summary>
        /// The flags are not constructor arguments and must be set afterwards. Because they feed
        /// GetHashCode, set them before the endpoint is used as a key in a hashed collection.
        /// </summary>
        public TcpUdpLinkDnsEndPoint(string host, int port) : base(host, port) { }

        /// <summary>
        /// Comparing with anything other than this subclass, including a plain DnsEndPoint with the
        /// same host and port, returns false here.
        /// </summary>
        public override bool Equals(object comparand)
        {
            if (comparand is not TcpUdpLinkDnsEndPoint endpoint)
                return false;

            return base.Equals(comparand) &&
                   m_UseSsl == endpoint.m_UseSsl &&
                   m_CertificateValidation == endpoint.m_CertificateValidation;
        }

        /// <summary>
        /// The flags join the base hash, so endpoints that differ only in UseSsl usually hash
        /// differently.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), m_UseSsl, m_CertificateValidation);
        }
    }

    public class TcpUdpLinkIpEndPoint : IPEndPoint
    {
        private bool m_UseSsl = false;
        private bool m_CertificateValidation = false;

        public bool UseSsl
        {
            get { return m_UseSsl; }
            set { m_UseSsl = value; }
        }

        public bool CertificateValidation
        {
            get { return m_CertificateValidation; }
            set { m_CertificateValidation = value; }
        }

        public TcpUdpLinkIpEndPoint(IPAddress address, int port) : base(address, port) { }

        /// <summary>
        /// This is the same rule as for the DNS variant: only another TcpUdpLinkIpEndPoint with
        /// equal address, port and both flags counts as equal.
        /// </summary>
        public override bool Equals(object comparand)
        {
            if (comparand is not TcpUdpLinkIpEndPoint endpoint)
                return false;

            return base.Equals(comparand) &&
                   m_UseSsl == endpoint.m_UseSsl &&
                   m_CertificateValidation == endpoint.m_CertificateValidation;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), m_UseSsl, m_CertificateValidation);
        }
    }
}
