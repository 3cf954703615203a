/*
 * Common contract for schema visual elements: saving to and loading from XML, access to the
 * effective visual attributes and the owning document, and removal from that document.
 */
using System.Xml;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public interface IPLCVisualBase
	{
		void SaveToXML(XmlWriter p_xml_writer);

		RALROVO.AlvoTix.IDE.GadgetVisualAttributes.PLCSchemaVisualAttributes ActualSchemaVisualAttributes
		{
			get;
		}

		PLCSchemaDocument ParentSchemaDocument
		{
			get;
		}

		void LoadFromXML(XmlReader reader, double fileVersion);
		
		void RemoveFromDocument();
	}
}
