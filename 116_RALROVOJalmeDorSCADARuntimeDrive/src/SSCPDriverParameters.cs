/*
 * Holds the driver-wide SSCP settings: login credentials, how many variables go into one request,
 * a response timeout, a pause between requests and a proxy identifier. Each property is a plain
 * get/set over its backing field with no validation, so any range checks must happen where the
 * values are used.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
    public class SSCPDriverParameters : IDriverParameters
    {
        #region Fields

        private string m_UserName;
        private string m_Password;

        private int m_VariablesPerRequest;
        private ushort m_ResponseTimeout;
        private ushort m_PauseBetweenRequests;

        private string m_ProxyId;

        #endregion

        #region Properties

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public int VariablesPerRequest
        {
            get { return m_VariablesPerRequest; }
            set { m_VariablesPerRequest = value; }
        }

        public ushort ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }

        public ushort PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        public string ProxyId
        {
            get { return m_ProxyId; }
            set { m_ProxyId = value; }
        }

        #endregion

        /// <summary>
        /// Fills in defaults so a new instance is usable without configuration; stored settings
        /// replace them through the setters.
        /// </summary>
        public SSCPDriverParameters()
            : base()
        {
            m_UserName = "admin";
            m_Password = "rw";

            m_ProxyId = string.Empty;

            // Fifty variables per request; the two timing values are ushort, so they cannot go
            // above 65535.
            m_VariablesPerRequest = 50;
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
        }

        
    }
}
