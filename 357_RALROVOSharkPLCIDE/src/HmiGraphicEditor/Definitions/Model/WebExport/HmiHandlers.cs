/*
 * Persists two boolean switches, schemas and variables, as elements in the shared HMI namespace.
 * HmiSettings holds this object as its handlers child.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Model.WebExport
{
	[SerializationGuid("AB505B66-53CE-47F0-89E5-386666AE94AB")]
	internal class HmiHandlers : IRalrovoSerializable
	{
		private const string NsHmi = "http://hmi.example/shark-hmi";

		public bool Schemas { get; set; }

		public bool Variables { get; set; }

		public string DefaultName
		{
			get { return "handlers"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// Each missing element reads as false. The element names here must stay the same as
			// those written by WriteTo.
			Schemas = (reader.ReadValueAsElement<bool>(NsHmi, "schemas", false));
			Variables = (reader.ReadValueAsElement<bool>(NsHmi, "variables", false));
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement(NsHmi, "schemas", Schemas);
			writer.WriteValueAsElement(NsHmi, "variables", Variables);
		}
	}
}
