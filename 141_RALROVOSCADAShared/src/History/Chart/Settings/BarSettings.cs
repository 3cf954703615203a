/*
 * Bar chart settings: a value type, a show mode and nested averaging parameters. Missing
 * attributes read as Accumulated and Avg, while AvgParams is a child element parsed by its own
 * ReadFrom.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	[SerializationGuid("C12830CB-547E-4CDF-A594-4FA295169B08")]
	public struct BarSettings : IRalrovoSerializable
	{
		public BarChartValueType ValueType;
		public BarChartShowMode ShowMode;
		public BarChartAvgParams AvgParams;

		#region Serialization

		public string DefaultName
		{
			get
			{
				return "barSettings";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(this.GetType());
			}
		}

		public void ReadFrom(IReader reader)
		{
			this.ValueType = reader.ReadValueAsAttribute<BarChartValueType>(ChartFile.XmlNamespace, "valueType", BarChartValueType.Accumulated);
			this.ShowMode = reader.ReadValueAsAttribute<BarChartShowMode>(ChartFile.XmlNamespace, "showMode", BarChartShowMode.Avg);
			// The element name avgParams matches BarChartAvgParams.DefaultName, and the struct
			// result is copied into this field.
			this.AvgParams = reader.ReadObject<BarChartAvgParams>(ChartFile.XmlNamespace, "avgParams");
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<BarChartValueType>(ChartFile.XmlNamespace, "valueType", this.ValueType);
			writer.WriteValueAsAttribute<BarChartShowMode>(ChartFile.XmlNamespace, "showMode", this.ShowMode);
			// Written as a child element rather than an attribute, matching the ReadObject call in
			// ReadFrom.
			writer.WriteObject(ChartFile.XmlNamespace, "avgParams", this.AvgParams);
		}

		#endregion
	}
}
