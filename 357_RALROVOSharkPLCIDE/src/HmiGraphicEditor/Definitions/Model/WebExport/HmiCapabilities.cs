/*
 * Persists three view switches of the HMI settings through the project's XML serialization, as
 * boolean elements in the shared HMI namespace. HmiSettings reads and writes this object as its
 * capabilities child.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Model.WebExport
{
	[SerializationGuid("BC2EFE65-E56D-439D-B52E-EA3C3080F1BD")]
	internal class HmiCapabilities : IRalrovoSerializable
	{
		private const string NsHmi = "http://hmi.example/shark-hmi";

		public bool LogView { get; set; }

		public bool AlarmView { get; set; }

		public bool ChartView { get; set; }

		/// <summary>
		/// Matches the element name that HmiSettings uses for this object.
		/// </summary>
		public string DefaultName
		{
			get { return "capabilities"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// A missing element reads as false, so a file without these elements turns all three
			// views off.
			LogView = (reader.ReadValueAsElement<bool>(NsHmi, "logView", false));
			AlarmView = (reader.ReadValueAsElement<bool>(NsHmi, "alarmView", false));
			ChartView = (reader.ReadValueAsElement<bool>(NsHmi, "chartView", false));
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement(NsHmi, "logView", LogView);
			writer.WriteValueAsElement(NsHmi, "alarmView", AlarmView);
			writer.WriteValueAsElement(NsHmi, "chartView", ChartView);
		}
	}
}
