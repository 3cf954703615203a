/*
 * Root of the HMI settings document, holding the culture, the default user name and the optional
 * capabilities and handlers children. Export writes it to a stream as the root element named by
 * DefaultName. ReadFrom restores the same fields.
 */
using System;
using System.IO;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Model.WebExport
{
	[SerializationGuid("CDA34769-9070-4CA8-9F65-30A6C104D8F1")]
	internal class HmiSettings : IRalrovoSerializable
	{
		private const string NsHmi = "http://hmi.example/shark-hmi";

		public string Culture { get; set; }

		public string DefaultUser { get; set; }

		public HmiCapabilities Capabilities { get; set; }

		public HmiHandlers Handlers { get; set; }

		public void Export(Stream stream)
		{
			new RalrovoXmlSerializer(stream).WriteRoot(NsHmi, DefaultName, this);
		}

		public string DefaultName
		{
			get { return "hmiSettings"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// Missing values fall back to culture "en" and default user "Visitor". Elements are
			// read in the same order WriteTo writes them.
			Culture = (reader.ReadValueAsElement(NsHmi, "culture", "en"));
			DefaultUser = (reader.ReadValueAsElement(NsHmi, "defaultUser", "Visitor"));
			Capabilities = (reader.ReadObject<HmiCapabilities>(NsHmi, "capabilities"));
			Handlers = (reader.ReadObject<HmiHandlers>(NsHmi, "handlers"));
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement(NsHmi, "culture", Culture);
			writer.WriteValueAsElement(NsHmi, "defaultUser", DefaultUser);

			// Null children are skipped rather than written, so both objects are optional in the
			// output.
			if (Capabilities != null)
			{
				writer.WriteObject(NsHmi, "capabilities", Capabilities);
			}

			if (Handlers != null)
			{
				writer.WriteObject(NsHmi, "handlers", Handlers);
			}
		}
	}
}
