/*
 * A TCP client channel that records host, port, SSL use and certificate validation from either an
 * IP or a DNS endpoint; these values are read-only after construction.
 */
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.BasicChannels {
	public class TcpClientChannel : NetReadWriteStreamChannel {

		private readonly string m_Host;
		private readonly int m_Port;
		private readonly bool m_Ssl;
		private readonly bool m_ValidateCertificate;

		/// <summary>
		/// The parent id comes from the endpoint's Parent cast with as, so a parent that isn't a
		/// ChannelSection makes the constructor throw NullReferenceException.
		/// </summary>
		public TcpClientChannel(TcpUdpIPEndPoint v4Ep) : base(v4Ep.ChannelId, (v4Ep.Parent as ChannelSection).ChannelId) {
			m_Host = v4Ep.GetHost();
			m_Port = v4Ep.Port;
			m_Ssl = v4Ep.UseSsl;
			m_ValidateCertificate = v4Ep.CertificateValidation;
		}

		public TcpClientChannel(TcpUdpDnsEndPoint dnsEp) : base(dnsEp.ChannelId, (dnsEp.Parent as ChannelSection).ChannelId) {
			// A DNS endpoint supplies its Hostname directly, whereas an IP endpoint's host comes
			// from GetHost().
			m_Host = dnsEp.Hostname;
			m_Port = dnsEp.Port;
			m_Ssl = dnsEp.UseSsl;
			m_ValidateCertificate = dnsEp.CertificateValidation;
		}

		public string Host => m_Host;
		public int Port => m_Port;
		public bool Ssl => m_Ssl;
		public bool ValidateCertificate => m_ValidateCertificate;
	}
}
