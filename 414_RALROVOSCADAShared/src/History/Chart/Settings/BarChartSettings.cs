/*
 * Defines bar-chart series options: which value type to plot, whether to show an average or the
 * value at the moment of reading, and averaging parameters nested as their own element. Both
 * structs serialize into the chart namespace. BarSettings hands the avgParams element to
 * BarChartAvgParams.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
  [SerializationGuid("76372E02-C045-4F16-8C47-CBE8F5E24EA2")]
  public struct BarChartAvgParams : IRalrovoSerializable
	{
    /// <summary>
    /// ISO-формат сброса среднего значения
    /// </summary>
    public string Reset;

    #region IRalrovoSerializable Members

    public string DefaultName { get { return "avgParams"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    public void ReadFrom(IReader reader)
    {
      // An absent reset attribute yields an empty string, not null.
      Reset = reader.ReadValueAsAttribute<string>(Chart.Namespace, "reset", "");
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<string>(Chart.Namespace, "reset", Reset);
    }

    #endregion
  }


  [SerializationGuid("C12830CB-547E-4CDF-A594-4FA295169B08")]
  public struct BarSettings : IRalrovoSerializable
  {
    public BarChartValueType ValueType;

    /// <summary>
    /// Среднее или значения на момент чтения данных
    /// </summary>
    public BarChartShowMode ShowMode;

    public BarChartAvgParams AvgParams;


    public string DefaultName { get { return "barSettings"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    public void ReadFrom(IReader reader)
    {
      // Absent attributes fall back to Accumulated and Avg. The avgParams child is read through
      // BarChartAvgParams.ReadFrom.
      ValueType = reader.ReadValueAsAttribute<BarChartValueType>(Chart.Namespace, "valueType", BarChartValueType.Accumulated);
      ShowMode = reader.ReadValueAsAttribute<BarChartShowMode>(Chart.Namespace, "showMode", BarChartShowMode.Avg);
      AvgParams = reader.ReadObject<BarChartAvgParams>(Chart.Namespace, "avgParams");
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<BarChartValueType>(Chart.Namespace, "valueType", ValueType);
      writer.WriteValueAsAttribute<BarChartShowMode>(Chart.Namespace, "showMode", ShowMode);
      // The child element name must match the one used in ReadFrom.
      writer.WriteObject(Chart.Namespace, "avgParams", AvgParams);
    }
  }
}
