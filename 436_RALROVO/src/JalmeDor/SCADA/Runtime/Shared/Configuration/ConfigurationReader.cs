/*
 * Loads key/value pairs from the appSettings element under an XML file's root and serves them by
 * key. The constructor reads the file at once, and RereadConfigFile repeats the same load.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration
{
	public class ConfigurationReader
	{
		private string m_config_file;
		Hashtable m_config_properties;

		public ConfigurationReader( string config_file )
		{
			m_config_properties = new Hashtable();
			m_config_file = config_file;
			ReadConfigFile();
		}

		private void ReadConfigFile()
		{
			using ( FileStream file_stream = new FileStream(m_config_file, FileMode.Open, FileAccess.Read, FileShare.Read) )
			{
				XmlDocument document = new XmlDocument();
				document.Load( file_stream );

				// The table is emptied first so that a reread drops keys removed from the file. If
				// a later Add throws, the table is left partly filled.
				m_config_properties.Clear();

				if( document.DocumentElement != null )
				{
					// Takes the document element as the root, whether or not an XML
					// declaration comes first.
					XmlNode root_node = document.DocumentElement;
					foreach( XmlNode node in root_node.ChildNodes)
					{
						if( node.Name == "appSettings" )
						{
							foreach( XmlNode sub_node in node.ChildNodes )
							{
								// ADD matches in any letter case, but appSettings must match
								// exactly. A repeated key makes Hashtable.Add throw
								// ArgumentException.
								if ( sub_node.Name.ToUpper() == "ADD" )
									m_config_properties.Add( Auxiliary.StringFromXMLAttribute( sub_node.Attributes["key"] ), 
										Auxiliary.StringFromXMLAttribute( sub_node.Attributes["value"] ) );
							}
						}
					}
				}
			}
		}

		public void RereadConfigFile()
		{
			ReadConfigFile();
		}

		public string this[ string key ]
		{
			get
			{
				// A missing key gives null.
				return m_config_properties[key] as string;
			}
		}
	}
}
