/*
 * Converts a TPGValue to and from an XML text fragment, so it can be stored as one string element.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.SCADA.Data.CommunicationDPProperties.ExtensionMethods
{
	[Obsolete("Nahradime to normalni XML serializaci.")]
	public static class TPGValueExtensions
	{
		public static string GetXMLString(this TPGValue tpgValue)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				XmlWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
				tpgValue.SaveToXMLInTheNewFormat(xmlTextWriter);
				// Flushing pushes the writer's buffered output into the stream. Without it, the
				// text read back could be empty or cut short.
				xmlTextWriter.Flush();

				memoryStream.Seek(0, SeekOrigin.Begin); //Reset the position to start of the stream.

				TextReader textReader = new StreamReader(memoryStream);
				return textReader.ReadToEnd();
			}
		}


		public static TPGValue CreateFromXMLString(string xmlString)
		{
			using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
			{
				XmlDocument doc = new XmlDocument();
				XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
				XmlElement root = doc.CreateElement("TPGValue");
				// There is no document element yet, so InsertBefore gets a null reference and
				// appends. The declaration therefore comes first, and the root is appended after
				// it.
				doc.InsertBefore(xmldecl, doc.DocumentElement);
				doc.AppendChild(root);

				TextReader textReader = new StreamReader(memoryStream);
				// The string becomes the content of the TPGValue root. It must be a well-formed
				// fragment, or this setter throws an XmlException.
				doc.DocumentElement.InnerXml = textReader.ReadToEnd();
				return TPGValue.LoadFromXMLAndMakeWellDefined(doc.DocumentElement);
			}
		}
	}
}
