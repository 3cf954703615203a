/*
 * Holds the SMTP settings used for outgoing alarm mail and writes them to, or reads them from, a
 * MailSettings XML element. The constructor sets port 25, SSL off and TLS 1.2, while server and
 * credentials stay null until set or loaded. LoadFromXML matches child elements by name and
 * ignores unknown ones, so missing elements keep their current values.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

/// <summary>
/// Contains the Configuration and runtime objects used by the AlarmsRepository APIs.
/// </summary>
namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
	/// <summary>
	/// Common mail parameters.
	/// </summary>
	public class CommonMailParameters
	{
		public const int DEFAULT_SMTP_PORT = 25;
		private	string m_server;
		private string m_authentication_user;
		private string m_authentication_password;
    private int    mPort;
    private bool   mEnableSsl;
		private System.Net.SecurityProtocolType m_SecurityProtocol;

		public string Server
		{
			get
			{
				return m_server;
			}
			set
			{
				m_server	= value;
			}
		}

		public string AuthenticationUser
		{
			get
			{
				return m_authentication_user;
			}
			set
			{
				m_authentication_user	= value;
			}
		}

		public string AuthenticationPassword
		{
			get
			{
				return m_authentication_password;
			}
			set
			{
				m_authentication_password	= value;
			}
		}

		public int Port
		{
			get
			{
				return mPort;
			}
			set
			{
				mPort				= value;
			}
		}
		public bool EnableSsl
		{
		  get
		  {
		    return mEnableSsl;
		  }
		  set
		  {
		    mEnableSsl      = value;
		  }
		}
		
		public System.Net.SecurityProtocolType SecurityProtocol
		{
		  get
		  {
		    return m_SecurityProtocol;
		  }
		  set
		  {
		    m_SecurityProtocol = value;
		  }
		}

		public CommonMailParameters():base()
		{
      mPort										= DEFAULT_SMTP_PORT;
			mEnableSsl              = false;
			// MailSender applies this protocol only when EnableSsl is true, so with the default of
			// SSL off it has no effect.
			m_SecurityProtocol      = System.Net.SecurityProtocolType.Tls12;
		}

		public void SaveToXML(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("MailSettings");
			writer.WriteElementString("Server", m_server);
			writer.WriteElementString("AuthenticationUser", m_authentication_user);
			writer.WriteElementString("AuthenticationPassword", m_authentication_password);
			writer.WriteElementString("Port", System.Xml.XmlConvert.ToString(mPort));
      // XmlConvert writes "true" or "false", which XmlConvert.ToBoolean reads back; it also
      // accepts "1" and "0".
      writer.WriteElementString("EnableSsl", System.Xml.XmlConvert.ToString(mEnableSsl));
			// Stored by enum member name and parsed back by name in LoadFromXML.
			writer.WriteElementString("SecurityProtocolType", m_SecurityProtocol.ToString());
			writer.WriteEndElement();
		}

		internal void LoadFromXML(System.Xml.XmlNode node)
		{
			foreach(System.Xml.XmlNode cnode in node.ChildNodes)
			{
				switch(cnode.Name)
				{
				case "Server":
					m_server									= cnode.InnerText;
					break;
				case "AuthenticationUser":
					m_authentication_user			= cnode.InnerText;
					break;
				case "AuthenticationPassword":
					m_authentication_password	= cnode.InnerText;
					break;
				// There is no fallback here: a non-integer Port makes XmlConvert.ToInt32 throw out
				// of LoadFromXML, with the fields read before it already assigned.
				case "Port":
					mPort							= System.Xml.XmlConvert.ToInt32(cnode.InnerText);
					break;
				case "EnableSsl":
          mEnableSsl					= System.Xml.XmlConvert.ToBoolean(cnode.InnerText);
					break;
				case "SecurityProtocolType":
				  m_SecurityProtocol      = (System.Net.SecurityProtocolType)Auxiliary.EnumParse(typeof(System.Net.SecurityProtocolType), cnode.InnerText);
          break;
				}
			}
		}
	}
}
