/*
 * Reads key/value pairs from the appSettings sections under the root element of an XML
 * configuration file into a table. It does this once at construction and again on each
 * RereadConfigFile call. Lookups go through the indexer, which returns null for a missing key.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration
{
	public class ConfigurationReader
	{
		private string m_config_file;
		private Hashtable m_config_properties;

		public string this [string key]
		{
			get { return m_config_properties[key] as string;}
		}

		public bool Contains(string key)
		{
			return m_config_properties.Contains(key);
		}
	
		public ConfigurationReader(string config_file)
		{
			m_config_properties = new Hashtable();
			m_config_file = config_file;

			ReadConfigFile();
		}

		private void ReadConfigFile()
		{
			FileStream inputXMLFile = null;

			try
			{
				inputXMLFile = new FileStream(m_config_file, FileMode.Open , FileAccess.Read, FileShare.Read);
				XmlDocument doc = new XmlDocument();
				// With a null resolver, Load does not fetch external DTDs or entities.
				doc.XmlResolver = null;
				doc.Load(inputXMLFile);
				// The table is cleared only after the file has opened and parsed. A reread that
				// fails there keeps the old values and still throws to the caller.
				m_config_properties.Clear();
				if (doc.DocumentElement != null)
				{
					// Reads from the document's root element, whatever nodes precede it.
					XmlNode xmlNode2 = doc.DocumentElement;
					foreach (XmlNode xmlNode in xmlNode2.ChildNodes)
					{
						if (xmlNode.Name == "appSettings")
						{
							foreach (XmlNode subNode in xmlNode.ChildNodes)
							{
								if (subNode.Name.ToUpper() == "ADD")
								{
									// A repeated key makes Hashtable.Add throw, which leaves the
									// table partly filled.
									m_config_properties.Add(Auxiliary.StringFromXMLAttribute(subNode.Attributes["key"]),
										Auxiliary.StringFromXMLAttribute(subNode.Attributes["value"]));
								}
							}
						}
					}
				}
			}
			finally
			{
				if (inputXMLFile != null) inputXMLFile.Close();
			}
		}

		public void RereadConfigFile()
		{
			ReadConfigFile();
		}
	}
}
