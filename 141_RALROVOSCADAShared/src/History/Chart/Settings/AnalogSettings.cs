/*
 * Value struct with analog chart settings: stroke thickness, four ChartDataRange choices for min,
 * max, average and median, optional fixed Y-axis bounds and a decimal count. Each field maps to
 * one attribute, with FixedYMinValue and FixedYMaxValue stored as fixedYMinVal and fixedYMaxVal.
 * Because it is a struct, it is copied on assignment, so changing a copy taken from
 * TimeGraphSettings does not alter the stored one.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	[SerializationGuid("2B752805-73E6-4744-A3FA-E1ADC3C46BD3")]
	public struct AnalogSettings : IRalrovoSerializable
	{
		public int StrokeThickness;
		public ChartDataRange ShowMin;
		public ChartDataRange ShowMax;
		public ChartDataRange CalcAvg;
		public ChartDataRange CalcMed;
		public bool FixedYMin;
		public bool FixedYMax;
		/// <summary>
		/// These bounds are stored separately from the FixedYMin and FixedYMax flags, and are
		/// written even when the flags are false.
		/// </summary>
		public double FixedYMinValue;
		public double FixedYMaxValue;
		public int Decimals;

		#region Serialization
		public string DefaultName => "analogSettings";

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void ReadFrom(IReader reader)
		{
			// Read fallbacks differ from default(AnalogSettings): a file without strokeThickness
			// or decimals gives 1 for each, whereas an unread struct holds 0.
			StrokeThickness = reader.ReadValueAsAttribute<int>(ChartFile.XmlNamespace, "strokeThickness", 1);
			ShowMin = reader.ReadValueAsAttribute<ChartDataRange>(ChartFile.XmlNamespace, "showMin", ChartDataRange.None);
			ShowMax= reader.ReadValueAsAttribute<ChartDataRange>(ChartFile.XmlNamespace, "showMax", ChartDataRange.None);
			CalcAvg = reader.ReadValueAsAttribute<ChartDataRange>(ChartFile.XmlNamespace, "calcAvg", ChartDataRange.None);
			CalcMed = reader.ReadValueAsAttribute<ChartDataRange>(ChartFile.XmlNamespace, "calcMed", ChartDataRange.None);
			FixedYMin = reader.ReadValueAsAttribute<bool>(ChartFile.XmlNamespace, "fixedYMin", false);
			FixedYMax = reader.ReadValueAsAttribute<bool>(ChartFile.XmlNamespace, "fixedYMax", false);
			FixedYMinValue = reader.ReadValueAsAttribute<double>(ChartFile.XmlNamespace, "fixedYMinVal", 0);
			FixedYMaxValue = reader.ReadValueAsAttribute<double>(ChartFile.XmlNamespace, "fixedYMaxVal", 0);
			Decimals = reader.ReadValueAsAttribute<int>(ChartFile.XmlNamespace, "decimals", 1);
		}

		public void WriteTo(IWriter writer)
		{
			// WriteTo emits an attribute for each of the ten fields, under the same names ReadFrom
			// looks for.
			writer.WriteValueAsAttribute<int>(ChartFile.XmlNamespace, "strokeThickness", StrokeThickness);
			writer.WriteValueAsAttribute<ChartDataRange>(ChartFile.XmlNamespace, "showMin", ShowMin);
			writer.WriteValueAsAttribute<ChartDataRange>(ChartFile.XmlNamespace, "showMax", ShowMax);
			writer.WriteValueAsAttribute<ChartDataRange>(ChartFile.XmlNamespace, "calcAvg", CalcAvg);
			writer.WriteValueAsAttribute<ChartDataRange>(ChartFile.XmlNamespace, "calcMed", CalcMed);
			writer.WriteValueAsAttribute<bool>(ChartFile.XmlNamespace, "fixedYMin", FixedYMin);
			writer.WriteValueAsAttribute<bool>(ChartFile.XmlNamespace, "fixedYMax", FixedYMax);
			writer.WriteValueAsAttribute<double>(ChartFile.XmlNamespace, "fixedYMinVal", FixedYMinValue);
			writer.WriteValueAsAttribute<double>(ChartFile.XmlNamespace, "fixedYMaxVal", FixedYMaxValue);
			writer.WriteValueAsAttribute<int>(ChartFile.XmlNamespace, "decimals", Decimals);
		}
		#endregion
	}
}
