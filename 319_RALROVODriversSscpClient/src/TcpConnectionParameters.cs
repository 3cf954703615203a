/*
 * Carries the settings for a TCP connection: host, port and two SSL flags. They are set once
 * through the constructor and exposed through read-only properties under IConnectionParameters,
 * like the serial and UDP settings.
 */
namespace RALROVO.Drivers.SscpClient
{
    public class TcpConnectionParameters : IConnectionParameters
    {
        private string m_Host;
        private int m_Port;
        private bool m_SslEnabled;
        private bool m_CertificateValidation;

        public string Host
        {
            get
            {
                return m_Host;
            }
        }
        public int Port
        {
            get
            {
                return m_Port;
            }
        }
        public bool SslEnabled
        {
            get
            {
                return m_SslEnabled;
            }
        }
        public bool CertificateValidation
        {
            get
            {
                return m_CertificateValidation;
            }
        }

        /// <summary>
        /// CertificateValidation is stored independently of SslEnabled; nothing here ties the two
        /// flags together or checks host and port.
        /// </summary>
        public TcpConnectionParameters(string host, int port, bool sslEnabled, bool certificateValidation)
        {
            m_Host = host;
            m_Port = port;
            m_SslEnabled = sslEnabled;
            m_CertificateValidation = certificateValidation;
        }
    }
}
