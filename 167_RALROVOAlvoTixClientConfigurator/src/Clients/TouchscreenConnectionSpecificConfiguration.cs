/*
 * Per-connection settings object for the touchscreen kind. Apart from the connection ID it holds
 * nothing, and its edit methods do nothing while reporting values as valid and unchanged.
 */
using System.Xml;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{	
	public class TouchscreenConnectionSpecificConfiguration : IClientConnectionSpecificConfiguration
	{
	
		private string m_connection_id;
		public string ConnectionID
		{ 
			get { return m_connection_id; } 
			set { m_connection_id = value; }
		}
	
		public void SaveToXML(XmlWriter writer)
		{
			if(writer != null)
			{
				// The empty element marks the connection as a touchscreen one. On reload the
				// manager matches it by name and namespace and recreates this object, whose
				// LoadFromXML reads nothing.
				writer.WriteStartElement("touchscreen", "http://dev.jalmedor.net/xml/config/client/touchscreen");
				writer.WriteEndElement();
			}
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
