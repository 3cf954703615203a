/*
 * Per-connection settings object for the communication server kind. It keeps only the connection
 * ID, writes and reads no XML, and its edit methods do nothing while reporting values as valid and
 * unchanged.
 */
using System.Xml;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
	public class CommServerConnectionSpecificConfiguration : IClientConnectionSpecificConfiguration
	{
		private string m_connection_id;
		public string ConnectionID
		{ 
			get { return m_connection_id; } 
			set { m_connection_id = value; }
		}
	
		public void SaveToXML(XmlWriter writer)
		{
		}

		public void LoadFromXML(XmlNode node)
		{
		}
		
		public void FillValues(Control edit_control)
		{
		}
		
		public void GetValues(Control edit_control)
		{
		}
		
		public bool ValidateValues(Control edit_control,
			bool show_info)
		{
			return true;
		}
	
		public bool ValuesChanged(Control edit_control)
		{
			return false;
		}
	}
}
