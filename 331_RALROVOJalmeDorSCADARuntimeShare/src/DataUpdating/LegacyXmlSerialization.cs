using System;
using System.IO;
using System.Reflection;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating
{
	/// <summary>
	/// The drivers, their parameters and hardware addresses written before the runtime interfaces
	/// took IRalrovoSerializable keep their settings in their own XML (SaveToXML/LoadFromXML).
	/// Their WriteTo/ReadFrom carry that XML as one element, so both ways store the same settings.
	/// </summary>
	public static class LegacyXmlSerialization
	{
		public static readonly string XmlNamespace = "http://dev.jalmedor.eu/plc-drivers/splc";

		public static void WriteTo(IWriter writer, Action<XmlWriter> save_to_xml)
		{
			StringWriter text = new StringWriter();
			using (XmlWriter xml = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
			{
				xml.WriteStartElement("Settings");
				save_to_xml(xml);
				xml.WriteEndElement();
			}
			writer.WriteValueAsElement(XmlNamespace, "xml", text.ToString());
		}

		public static void ReadFrom(IReader reader, Action<XmlReader> load_from_xml)
		{
			string text = reader.ReadValueAsElement(XmlNamespace, "xml", string.Empty);
			if (string.IsNullOrEmpty(text))
				return;
			using (XmlReader xml = XmlReader.Create(new StringReader(text)))
			{
				xml.MoveToContent();
				load_from_xml(xml);
			}
		}

		/// <summary>
		/// A parameters class of an older driver keeps no XML of its own: its driver writes and reads
		/// the parameters. The driver is made to write this object, or to read into a fresh one whose
		/// fields are then taken over.
		/// </summary>
		public static void SaveParameters(IDataUpdatingDriver driver, IDriverParameters parameters, XmlWriter writer)
		{
			driver.DriverParameters = parameters;
			driver.SaveToXML(writer);
		}

		public static void LoadParameters(IDataUpdatingDriver driver, IDriverParameters parameters, XmlReader reader)
		{
			driver.LoadFromXML(reader);
			object loaded = driver.DriverParameters;
			if (loaded == null || loaded.GetType() != parameters.GetType())
				return;
			for (Type t = parameters.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					field.SetValue(parameters, field.GetValue(loaded));
		}
	}
}
