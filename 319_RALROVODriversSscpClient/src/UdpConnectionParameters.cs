/*
 * Carries the settings for a UDP connection: a remote host and port, plus a local bind address and
 * listen port. They are fixed at construction and exposed read-only.
 */
namespace RALROVO.Drivers.SscpClient
{
    public class UdpConnectionParameters : IConnectionParameters
    {
        private string m_BindAddress;
        private string m_Host;
        private int m_ListenPort;
        private int m_Port;

        public string BindAddress
        {
            get
            {
                return m_BindAddress;
            }
        }
        public string Host
        {
            get
            {
                return m_Host;
            }
        }
        public int ListenPort
        {
            get
            {
                return m_ListenPort;
            }
        }
        public int Port
        {
            get
            {
                return m_Port;
            }
        }

        /// <summary>
        /// The argument order (host, port, bindAddress, listenPort) differs from the field order,
        /// so callers must follow this signature rather than the property list.
        /// </summary>
        public UdpConnectionParameters(string host, int port, string bindAddress, int listenPort)
        {
            m_BindAddress = bindAddress;
            m_Host = host;
            m_ListenPort = listenPort;
            m_Port = port;
        }
    }
}
