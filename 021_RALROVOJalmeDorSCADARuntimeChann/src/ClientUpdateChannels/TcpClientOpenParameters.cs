using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels
{
	/// <summary>
	/// Open parameters of the TCP client channel.
	/// </summary>
	public class TcpClientOpenParameters : IUpdateChannelOpenParameters
	{
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="host">SCADA server host name or IP address.</param>
		/// <param name="port">SCADA server port number.</param>
		/// <param name="development_host">Development SCADA server host name or IP address.</param>
		/// <param name="development_port">Development SCADA server port number.</param>
		public TcpClientOpenParameters(
			string host, int port,
			string development_host, int development_port)
		{
			// Values are stored as given, with no check; an empty host or port 0 is only caught
			// when Open resolves and connects.
			m_host = host;
			m_port = port;
			
			// The development pair is kept beside the production pair so that one saved setting
			// serves both host types; Open picks between them by host type.
			m_development_host = 			development_host;
			m_development_port = 			development_port;
		}
		
		string m_host;
		
		/// <summary>
		/// Get or set the SCADA server host name or IP address.
		/// </summary>
		public string Host
		{
			get { return m_host; }
			set { m_host = value; }
		}
		
		int m_port;
		/// <summary>
		/// Get or set the SCADA server port number.
		/// </summary>
		public int Port
		{
			get { return m_port; }
			set { m_port = value; }
		}
		
		string m_development_host;
		/// <summary>
		/// Get or set the development SCADA server host name or IP address.
		/// </summary>
		public string DevelopmentHost
		{
			get { return m_development_host; }
			set { m_development_host = value; }
		}
		
		int m_development_port;
		/// <summary>
		/// Get or set the development SCADA server port number.
		/// </summary>
		public int DevelopmentPort
		{
			get { return m_development_port; }
			set { m_development_port = value; }
		}
	}
}
