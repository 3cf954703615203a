using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels
{
	/// <summary>
	/// Represents channel open parameters for TCP data update channel
	/// This object required to create TCP data update channel instance
	/// </summary>
	public class TcpClientOpenParameters : IUpdateChannelOpenParameters
	{
		/// <summary>
		/// Target host for release configuration
		/// </summary>
		private string m_host;
		/// <summary>
		/// Target port
		/// </summary>
		private int m_port;
        /// <summary>
        /// use SSL/TLS
        /// </summary>
        private bool m_Ssl;
		/// <summary>
		/// Target host for development configuration
		/// </summary>
		private string m_development_host;
		/// <summary>
		/// Target port for development configuration
		/// </summary>
		private int m_development_port;

		/// <summary>
		/// Gets or sets target host for release configuration
		/// </summary>
		public string Host
		{
			get
			{
				return m_host;
			}
			set
			{
				m_host = value;
			}
		}
		/// <summary>
		/// Gets or sets target port
		/// </summary>
		public int Port
		{
			get
			{
				return m_port;
			}
			set
			{
				m_port = value;
			}
		}
        /// <summary>
        /// Gets or sets whether SSL/TLS is used
        /// </summary>
		public bool Ssl
		{
			get
			{
				return m_Ssl;
			}
			set
			{
				m_Ssl = value;
			}
		}
		/// <summary>
		/// Gets or sets target host for development configuration
		/// </summary>
		public string DevelopmentHost
		{
			get
			{
				return m_development_host;
			}
			set
			{
				m_development_host = value;
			}
		}
		/// <summary>
		/// Gets or sets target port for development configuration
		/// </summary>
		public int DevelopmentPort
		{
			get
			{
				return m_development_port;
			}
			set
			{
				m_development_port = value;
			}
		}

		/// <summary>
		/// Constructor for TCP channel open parameters object
		/// </summary>
		/// <param name="host">Target host for release configuration</param>
		/// <param name="port">Target port</param>
		/// <param name="development_host">Target host for development configuration</param>
		/// <param name="development_port">Target port for development configuration</param>
		/// <param name="ssl">Whether SSL/TLS is used</param>
		public TcpClientOpenParameters(string host, int port, string development_host, int development_port, bool ssl)
		{
			// Values are stored as given, with no checks; an empty host or a port outside 0..65535
			// is only rejected when the channel builds its endpoint.
			m_host = host;
			m_port = port;
            m_Ssl = ssl;
			m_development_host = development_host;
			m_development_port = development_port;
		}
	}
}
