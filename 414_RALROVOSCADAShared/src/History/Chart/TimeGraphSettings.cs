/*
 * Extends the base series settings with a time graph's own values: line color, axis index, draw
 * order and null handling. It also holds one nested settings struct per chart kind. ReadFrom and
 * WriteTo both handle the base data first, then the same attributes and child elements in the same
 * order. All five nested structs are read and written every time, whichever chart kind the series
 * uses.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History.Chart
{
  [SerializationGuid("4221BD5D-0523-44F9-9EE1-0086FDE63467")]
  public class TimeGraphSettings : SerieSettings
  {
    public string Color;

    /// <summary>
    /// Индекс оси координат на графике времени
    /// </summary>
    public int AxisId;
    /// <summary>
    /// Sets the position of this series among the others.
    /// </summary>
    public int Order;

    /// <summary>
    /// Не вычислять значения графиков когда вычисленное значение равно null
    /// </summary>
    public bool ExcludeNullValues;


    public SCADA.Shared.History.Chart.Settings.TimeBasedSettings TimeBasedSettings;

    /// <summary>
    /// Значение для аналоговых значений.
    /// </summary>
    public SCADA.Shared.History.Chart.Settings.AnalogSettings AnalogSettings;

    public SCADA.Shared.History.Chart.Settings.ModuloSettings ModuloSettings;

    public SCADA.Shared.History.Chart.Settings.StringSettings StringSettings;

    public SCADA.Shared.History.Chart.Settings.BarSettings BarSettings;


    public override string DefaultName { get { return "settings"; } }

    public override void ReadFrom(IReader reader)
    {
      base.ReadFrom(reader);

      // Absent attributes fall back to "#FFFFFFFF" for the color, 0 for the axis and order, and
      // false for ExcludeNullValues.
      Color = reader.ReadValueAsAttribute<string>(Chart.Namespace, "color", "#FFFFFFFF");
      AxisId = reader.ReadValueAsAttribute<int>(Chart.Namespace, "axisId", 0);
      Order = reader.ReadValueAsAttribute<int>(Chart.Namespace, "order", 0);
      ExcludeNullValues = reader.ReadValueAsAttribute<bool>(Chart.Namespace, "excludeNullValues", false);
      // Each nested struct is read by its own ReadFrom. Because they are value types, these fields
      // receive copies, and later edits to a copy do not change the settings.
      TimeBasedSettings = reader.ReadObject<Settings.TimeBasedSettings>(Chart.Namespace, "timeBasedSettings");
      AnalogSettings = reader.ReadObject<Settings.AnalogSettings>(Chart.Namespace, "analogSettings");
      ModuloSettings = reader.ReadObject<Settings.ModuloSettings>(Chart.Namespace, "moduloSettings");
      StringSettings = reader.ReadObject<Settings.StringSettings>(Chart.Namespace, "stringSettings");
      BarSettings = reader.ReadObject<Settings.BarSettings>(Chart.Namespace, "barSettings");
    }

    public override void WriteTo(IWriter writer)
    {
      base.WriteTo(writer);
      writer.WriteValueAsAttribute<string>(Chart.Namespace, "color", Color);
      writer.WriteValueAsAttribute<int>(Chart.Namespace, "axisId", AxisId);
      // Order and ExcludeNullValues pass the writer a default of 0 and false, while Color and
      // AxisId are written without one.
      writer.WriteValueAsAttribute<int>(Chart.Namespace, "order", Order, 0);
      writer.WriteValueAsAttribute<bool>(Chart.Namespace, "excludeNullValues", ExcludeNullValues, false);
      writer.WriteObject(Chart.Namespace, "timeBasedSettings", TimeBasedSettings);
      writer.WriteObject(Chart.Namespace, "analogSettings", AnalogSettings);
      writer.WriteObject(Chart.Namespace, "moduloSettings", ModuloSettings);
      writer.WriteObject(Chart.Namespace, "stringSettings", StringSettings);
      writer.WriteObject(Chart.Namespace, "barSettings", BarSettings);
    }
  }
}
