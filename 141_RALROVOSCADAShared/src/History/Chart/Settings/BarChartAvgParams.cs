/*
 * Single-attribute struct holding the reset text for bar chart averaging, nested under the
 * avgParams element of BarSettings. A missing reset attribute reads as an empty string.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	[SerializationGuid("76372E02-C045-4F16-8C47-CBE8F5E24EA2")]
	public struct BarChartAvgParams : IRalrovoSerializable
	{
		public string Reset;

		#region Serialization
		public string DefaultName => "avgParams";

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void ReadFrom(IReader reader)
		{
			Reset = reader.ReadValueAsAttribute<string>(ChartFile.XmlNamespace, "reset", "");
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>(ChartFile.XmlNamespace, "reset", Reset);
		}
		#endregion
	}
}
