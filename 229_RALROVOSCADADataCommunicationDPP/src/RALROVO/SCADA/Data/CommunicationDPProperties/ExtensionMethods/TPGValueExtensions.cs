/*
 * Converts a TPGValue to and from an XML string. GetXMLString writes the value into a UTF-8 memory
 * stream and reads it back as text. CreateFromXMLString wraps the given markup in a new TPGValue
 * root element and loads the value from that element.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace RALROVO.SCADA.Data.CommunicationDPProperties.ExtensionMethods
{
	[Obsolete("Nahradime to normalni XML serializaci.")]
    public static class TPGValueExtensions
	{
		public static string GetXMLString(this RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue tpgValue)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				XmlWriter xw = new XmlTextWriter(memoryStream, Encoding.UTF8);
				tpgValue.SaveToXMLInTheNewFormat(xw);
				// Flush pushes buffered output into the stream before it is rewound and read.
				xw.Flush();

				memoryStream.Seek(0, SeekOrigin.Begin);
				return new StreamReader(memoryStream).ReadToEnd();
			}
		}

		public static TPGValue CreateFromXMLString(string xmlString)
		{
			using (MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlString)))
			{
				XmlDocument xmlDocument = new XmlDocument();
				XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);

				XmlElement root = xmlDocument.CreateElement("TPGValue");
				xmlDocument.InsertBefore(xmlDeclaration, xmlDocument.DocumentElement);
				xmlDocument.AppendChild(root);

				TextReader tr = new StreamReader(memoryStream);
				// The string is parsed as the root's child content, so it need not contain the
				// TPGValue element itself.
				xmlDocument.DocumentElement.InnerXml = tr.ReadToEnd();

				return TPGValue.LoadFromXMLAndMakeWellDefined(xmlDocument.DocumentElement);
			}
		}
	}
}
