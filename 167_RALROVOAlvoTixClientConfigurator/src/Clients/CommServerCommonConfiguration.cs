/*
 * Holds the communication server's single client-wide setting, the path of a variable mapping
 * config file. It moves that path between XML and the edit control that CommServerClientProperties
 * supplies. The element and namespace names here repeat the COMM_SERVER constants as literals, so
 * the two must change together.
 */
using System.Xml;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
	public class CommServerCommonConfiguration : IClientCommonConfiguration
	{
		private string mVariableMappingConfigFile = "";

		public void SaveToXML(XmlWriter writer)
		{
			if(writer != null)
			{
				writer.WriteStartElement( "commServerCommonProperties",
										  "http://dev.jalmedor.net/xml/config/client/commServer" );
				writer.WriteStartElement("variableMappingConfigFile");
				writer.WriteString(mVariableMappingConfigFile);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}

		public void LoadFromXML(ClientConfiguration clientConfiguration, XmlNode node)
		{
			// Only the local name is checked, not the namespace. Skipping other nodes matters
			// because the manager offers every client-level client-specific node to this method.
			if(node != null && node.LocalName == "commServerCommonProperties")
			{
				string name;
				foreach(XmlNode childNode in node.ChildNodes)
				{
					// Name includes any prefix, so a prefixed child falls to default and is
					// ignored, as are unknown children.
					name = childNode.Name;
					switch(name)
					{
						case "variableMappingConfigFile":
							try
							{
								mVariableMappingConfigFile = childNode.InnerText;
							}
							catch
							{
								mVariableMappingConfigFile = "";
							}
							break;
						default:
							break;
					}
				}
				
			}
		}
		
		public void FillValues(Control edit_control)
		{
			// The as cast makes this and the sibling methods no-ops when given any other kind of
			// control.
			Clients.Properties.CommServerCommonProperties ev = edit_control as Clients.Properties.CommServerCommonProperties;
			if(ev != null)
			{
				ev.tbVariableMappingConfigFile.Text = mVariableMappingConfigFile;
			}
		}
		
		public void GetValues(Control edit_control)
		{
			Clients.Properties.CommServerCommonProperties ev = edit_control as Clients.Properties.CommServerCommonProperties;
			if(ev != null)
			{
				mVariableMappingConfigFile = ev.tbVariableMappingConfigFile.Text;
			}
		}
		
		public bool ValidateValues(Control edit_control,
									   bool show_info)
		{
			// Any path, including an empty one, is accepted.
			return true;
		}
	
		public bool ValuesChanged(Control edit_control)
		{
			Clients.Properties.CommServerCommonProperties ev = edit_control as Clients.Properties.CommServerCommonProperties;
			if(ev != null)
			{
				if(ev.tbVariableMappingConfigFile.Text != mVariableMappingConfigFile)
				{
					return true;
				}
			}
			return false;
		}
	}
}
