/*
 * Holds the settings for a serial-port connection as a read-only value: the constructor stores
 * each argument unchanged and the properties only return them. Parity and StopBits use the
 * System.IO.Ports enums, and the class is exposed through IConnectionParameters.
 */
using System.IO.Ports;

namespace RALROVO.Drivers.SscpClient
{
    public class SerialConnectionParameters : IConnectionParameters
    {
        private string m_Port;
        private int m_Baudrate;
        private Parity m_Parity;
        private int m_DataBits;
        private StopBits m_StopBits;

        public string Port
        {
            get
            {
                return m_Port;
            }
        }
        public int Baudrate
        {
            get
            {
                return m_Baudrate;
            }
        }
        public Parity Parity
        {
            get
            {
                return m_Parity;
            }
        }
        public int DataBits
        {
            get
            {
                return m_DataBits;
            }
        }
        public StopBits StopBits
        {
            get
            {
                return m_StopBits;
            }
        }

        /// <summary>
        /// No argument is checked here, so a null port or a zero baud rate is kept exactly as
        /// given.
        /// </summary>
        public SerialConnectionParameters(string port, int baudrate, Parity parity, int dataBits, StopBits stopBits)
        {
            m_Port = port;
            m_Baudrate = baudrate;
            m_Parity = parity;
            m_DataBits = dataBits;
            m_StopBits = stopBits;
        }
    }
}
