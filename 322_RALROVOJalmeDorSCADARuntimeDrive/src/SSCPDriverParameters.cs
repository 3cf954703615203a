/*
 * Holds the settings the SSCP driver uses to connect and poll: user name and password, how many
 * variables go in one request, response timeout, pause between requests, proxy and slave ids,
 * router mode and TCP timeout. The constructor supplies the starting values, and each property
 * reads or writes its field with no range checks. For persistence the class reports a fixed
 * default name and a type id taken from its SerializationGuid attribute.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.Core.Persistence.Serialization;
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
    [SerializationGuid("D9E85070-D05D-4BE9-A648-32688BE19CFE")]
    public class SSCPDriverParameters : IDriverParameters, IRalrovoSerializable
    {
        public const int SSCP_DEFAULT_RECONNECT_TIMEOUT = 30;
        /// <summary>
        /// Starting value for TcpTimeout, which the constructor assigns.
        /// </summary>
        public const int SSCP_DEFAULT_TCP_TIMEOUT = 20000;

        string m_UserName;
        string m_Password;
        int m_VariablesPerRequest;
        /// <summary>
        /// Held as ushort, so 65535 is the largest response timeout that can be stored; larger
        /// numbers must be narrowed by the caller before assignment.
        /// </summary>
        ushort m_ResponseTimeout;
        ushort m_PauseBetweenRequests;
        string m_ProxyId;
        byte m_SlaveId;
        bool m_RouterMode;
        int m_TcpTimeout;

        public string UserName
        {
            get
            {
                return m_UserName;
            }
            set
            {
                m_UserName = value;
            }
        }
        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
            }
        }

        public int VariablesPerRequest
        {
            get
            {
                return m_VariablesPerRequest;
            }
            set
            {
                m_VariablesPerRequest = value;
            }
        }
        public ushort ResponseTimeout
        {
            get
            {
                return m_ResponseTimeout;
            }
            set
            {
                m_ResponseTimeout = value;

            }
        }

        public ushort PauseBetweenRequests
        {
            get
            {
                return m_PauseBetweenRequests;
            }
            set
            {
                m_PauseBetweenRequests = value;
            }
        }

        public string ProxyId
        {
            get
            {
                return m_ProxyId;
            }
            set
            {
                m_ProxyId = value;
            }
        }

        public byte SlaveId
        {
            get { return m_SlaveId; }
            set { m_SlaveId = value; }
        }

        public bool RouterMode
        {
            get { return m_RouterMode; }
            set { m_RouterMode = value; }
        }

        public int TcpTimeout
        {
            get { return m_TcpTimeout; }
            set { m_TcpTimeout = value; }
        }

        /// <summary>
        /// Sets every setting except SlaveId, which keeps the language default of 0. ProxyId starts
        /// as an empty string rather than null, and VariablesPerRequest starts at 50.
        /// </summary>
        public SSCPDriverParameters()
        {
            m_UserName = "admin";
            m_Password = "rw";
            m_ProxyId = string.Empty;
            m_VariablesPerRequest = 50;
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
            m_RouterMode = false;
            m_TcpTimeout = SSCP_DEFAULT_TCP_TIMEOUT;
        }

        public void LoadFromXML(System.Xml.XmlReader reader)
        {

        }

        public void SaveToXML(System.Xml.XmlWriter writer)
        {

        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            // Constant name handed to the serialization framework for this object.
            get { return "sscpDriverParams"; }
        }

        public System.Guid TypeId
        {
            // Calls GetType() instead of naming this class, so the GUID is looked up from the
            // attribute on the instance's actual runtime type.
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
         
        }

        public void WriteTo(IWriter writer)
        {
            
        }

        #endregion
    }
}
