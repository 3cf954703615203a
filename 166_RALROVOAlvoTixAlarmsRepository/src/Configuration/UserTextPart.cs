/*
 * Represents one piece of a user message text, either fixed text or a variable reference, with
 * separate C#- and C++-style formatting strings. SaveToXml writes it as a TextPart element, and
 * LoadFromXml reads back the attributes of the same names.
 */
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration {
	public class UserTextPart {
		public enum PartType {
			Static,
			Variable
		}

		public PartType TextPartType;
		public string Text;
		public string CSFormattingString;
		public string CPPFormattingString;
		
		public UserTextPart(PartType type, string text, string csFormattingString, string cppFormattingString)
		{
			TextPartType = type;
			Text = text;
			CSFormattingString = csFormattingString;
			CPPFormattingString = cppFormattingString;
		}

		internal void SaveToXml(XmlWriter writer) {
			writer.WriteStartElement("TextPart");
			writer.WriteAttributeString("Text", Text);
			writer.WriteAttributeString("PartType", TextPartType.ToString());
            writer.WriteAttributeString("CSFormattingString", CSFormattingString);
            writer.WriteAttributeString("CPPFormattingString", CPPFormattingString);
			writer.WriteEndElement();
		}

		internal static UserTextPart LoadFromXml(XmlNode node) {
			try
			{
				UserTextPart newPart = new UserTextPart(
					(PartType) Auxiliary.EnumParse(typeof(PartType), Auxiliary.StringFromXMLAttribute(node.Attributes["PartType"])),
					Auxiliary.StringFromXMLAttribute(node.Attributes["Text"]),
					Auxiliary.StringFromXMLAttribute(node.Attributes["CSFormattingString"]),
					Auxiliary.StringFromXMLAttribute(node.Attributes["CPPFormattingString"])
					);
				return newPart;
			}
			catch
			{
			}
			// Any exception while building the part is swallowed and null is returned, so callers
			// must check the result for null.
			return null;
		}
	}
}
