/*
 * Reads a static label's location, text and visual attributes from its Label element; it binds no
 * variables, so loading returns null and Refresh does nothing.
 */
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class LabelGadget : Gadget
	{
		private string m_text;

		public string Text { get { return m_text; } }

		public LabelGadget() : base(null)
		{
		}

		public override string[] LoadFromXML(XmlReader reader, string definiton_file_path)
		{
			if (!reader.IsEmptyElement)
                while (Auxiliary.ReadAndMoveToContent(reader))
				{
					if (reader.NodeType != XmlNodeType.EndElement)
					{
						switch (reader.LocalName)
						{
							case "Location":
								GadgetLocation = ObjectLocation.LoadFromXML(reader);
								break;
							case "Text":
								try
								{
									m_text = Auxiliary.StringFromXMLAttribute(reader, "Value");
								}
								catch { }
								break;
							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
								break;
						}
					}
					// Loading ends at the closing Label element.
					if (reader.LocalName == "Label" && reader.NodeType == XmlNodeType.EndElement)
						break;
				}
			return null;
		}

		public override void Refresh(bool is_visible)
		{
		}
	}
}
