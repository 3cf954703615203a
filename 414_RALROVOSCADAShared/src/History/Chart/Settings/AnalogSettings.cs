/*
 * Holds display options for one analog series: stroke width, which min, max, average and median
 * markers to show over which range, optional fixed Y limits and the number of decimals. ReadFrom
 * and WriteTo map each field to an attribute in the chart namespace. The attribute names in the
 * two methods must stay identical or values will not round-trip.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
  [SerializationGuid("2B752805-73E6-4744-A3FA-E1ADC3C46BD3")]
	public struct AnalogSettings : IRalrovoSerializable
	{
		/// <summary>
		/// The line width falls back to 1 when read from data that lacks it, although a newly
		/// constructed struct holds 0.
		/// </summary>
		public int StrokeThickness;

		/// <summary>
		/// Минимум
		/// </summary>
		public ChartDataRange ShowMin;

		/// <summary>
		/// Показывать сигнал Мах
		/// </summary>
		public ChartDataRange ShowMax;

		/// <summary> 
		/// Рассчитывать среднее значение 
		/// </summary>
		public ChartDataRange CalcAvg;

		/// <summary>
		/// Рассчитывать среднее значение
		/// </summary>
		public ChartDataRange CalcMed;

		/// <summary>
		/// Фиксировать минимум по Y
		/// </summary>
		public bool FixedYMin;

		/// <summary>
		/// Фиксировать максимум по Y
		/// </summary>
		public bool FixedYMax;

		/// <summary>
		/// Минимум по Y
		/// </summary>
		public double FixedYMinValue;

		/// <summary>
		/// Максимум по Y
		/// </summary>
		public double FixedYMaxValue;

		/// <summary>
		/// Количество знаков после запятой
		/// </summary>
		public int Decimals;


		public string DefaultName { get { return "analogSettings"; } }

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		public void ReadFrom(IReader reader)
		{
      // Missing attributes take the third argument as their value. StrokeThickness and Decimals
      // become 1, the four range markers become ChartDataRange.None, the fixed-limit flags become
      // false and their limit values become 0.
      StrokeThickness = reader.ReadValueAsAttribute<int>(Chart.Namespace, "strokeThickness", 1);
      ShowMin = reader.ReadValueAsAttribute<ChartDataRange>(Chart.Namespace, "showMin", ChartDataRange.None);
      ShowMax = reader.ReadValueAsAttribute<ChartDataRange>(Chart.Namespace, "showMax", ChartDataRange.None);
      CalcAvg = reader.ReadValueAsAttribute<ChartDataRange>(Chart.Namespace, "calcAvg", ChartDataRange.None);
      CalcMed = reader.ReadValueAsAttribute<ChartDataRange>(Chart.Namespace, "calcMed", ChartDataRange.None);
      FixedYMin = reader.ReadValueAsAttribute<bool>(Chart.Namespace, "fixedYMin", false);
      FixedYMax = reader.ReadValueAsAttribute<bool>(Chart.Namespace, "fixedYMax", false);
      // Limit values are stored whether or not the matching flag is set, so a limit survives being
      // switched off and on again.
      FixedYMinValue = reader.ReadValueAsAttribute<double>(Chart.Namespace, "fixedYMinVal", 0);
      FixedYMaxValue = reader.ReadValueAsAttribute<double>(Chart.Namespace, "fixedYMaxVal", 0);
      Decimals = reader.ReadValueAsAttribute<int>(Chart.Namespace, "decimals", (int)1);
		}

		/// <summary>
		/// Every field is written without a default. A default struct therefore round-trips with
		/// StrokeThickness and Decimals still 0 rather than taking the read fallback of 1.
		/// </summary>
		public void WriteTo(IWriter writer)
		{
      writer.WriteValueAsAttribute<int>(Chart.Namespace, "strokeThickness", StrokeThickness);
      writer.WriteValueAsAttribute<ChartDataRange>(Chart.Namespace, "showMin", ShowMin);
      writer.WriteValueAsAttribute<ChartDataRange>(Chart.Namespace, "showMax", ShowMax);
      writer.WriteValueAsAttribute<ChartDataRange>(Chart.Namespace, "calcAvg", CalcAvg);
      writer.WriteValueAsAttribute<ChartDataRange>(Chart.Namespace, "calcMed", CalcMed);
      writer.WriteValueAsAttribute<bool>(Chart.Namespace, "fixedYMin", FixedYMin);
      writer.WriteValueAsAttribute<bool>(Chart.Namespace, "fixedYMax", FixedYMax);
      writer.WriteValueAsAttribute<double>(Chart.Namespace, "fixedYMinVal", FixedYMinValue);
      writer.WriteValueAsAttribute<double>(Chart.Namespace, "fixedYMaxVal", FixedYMaxValue);
      writer.WriteValueAsAttribute<int>(Chart.Namespace, "decimals", Decimals);
		}
	}
}
