/*
 * Holds the settings UdpChannel needs to open its socket: a remote host, a remote port and a local
 * listening port base, each in a production and a development variant. UdpChannel picks one set by
 * its host type and adds its instance index to the chosen base. LoadFromXML and SaveToXML read and
 * write all six values.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.UDPChannel
{
    /// <summary>
    /// Plain mutable holder that checks no value; hosts and ports are first used when the channel
    /// resolves and binds them.
    /// </summary>
    public class UdpClientOpenParameters : IUpdateChannelOpenParameters
    {
        private string m_host;
        private int m_port;
        private int m_listening_port_base;
        private string m_development_host;
        private int m_development_port;
        private int m_development_listening_port_base;

        #region IUpdateChannelOpenParameters Members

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
        /// Not a port by itself: the channel binds this base plus its instance index.
        /// </summary>
        public int ListeningPortBase
        {
            get
            {
                return m_listening_port_base;
            }
            set
            {
                m_listening_port_base = value;
            }
        }

        #endregion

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

        public int DevelopmentListeningPortBase
        {
            get
            {
                return m_development_listening_port_base;
            }
            set
            {
                m_development_listening_port_base = value;
            }
        }

        /// <summary>
        /// The argument order puts both listening bases last, unlike the field order, so positional
        /// callers must pass host, port, development host and development port before the two
        /// bases.
        /// </summary>
        public UdpClientOpenParameters(string host, int port, string development_host,
            int development_port, int listening_port_base, int development_listening_port_base)
        {
            m_host = host;
            m_port = port;
            m_listening_port_base = listening_port_base;

            m_development_host = development_host;
            m_development_port = development_port;
            m_development_listening_port_base = development_listening_port_base;
        }

    }
}
