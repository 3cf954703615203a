/*
 * Describes the shared time-line layout of a chart: whether several Y axes are used, and the axes
 * themselves. Each axis has a name, unit, boundary mode, optional limits, a step and optional
 * labelled values. CommonSettings wraps TimeLineCommonSettings in a "timeline" element, which
 * writes an "axes" list of Axis entries, and each entry may hold a "values" list. Every read and
 * write pair uses the same attribute and element names in the chart namespace.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.ServerMonitor;
using System;
using System.Linq;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
  [SerializationGuid("28E47D16-A253-46A0-8418-7B9AC0CDD230")]
  public class TimeLineCommonSettings : IRalrovoSerializable
  {
    [SerializationGuid("989BEE1E-DEC4-4578-8285-ECB2D2D65A45")]
    public struct Axis : IRalrovoSerializable
    {
      public enum DirectionKind
      {
        /// <summary>
        /// Вертикальная ось
        /// </summary>
        Y
      }

      /// <summary>
      /// The flags combine: MinFixed | MaxFixed equals 3 and means both limits are set by hand,
      /// while 0 (Auto) means neither is.
      /// </summary>
      [Flags]
      public enum BoundaryKind
      {
        Auto = 0,

        /// <summary>
        /// Минимум устанавливается вручную
        /// </summary>
        MinFixed = 0b1,

        /// <summary>
        /// Максимум устанавливается вручную
        /// </summary>
        MaxFixed = 0b10
      }

      /// <summary>
      /// A labelled point on an axis. Order is read back as 0 and Text as an empty string when
      /// absent.
      /// </summary>
      [SerializationGuid("60519CA5-25FF-4378-99C2-9F7DEEE747C0")]
      public struct Value : IRalrovoSerializable
      {
        public string Text;
        public int Order;

        public string DefaultName { get { return "value"; } }
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public void ReadFrom(IReader reader)
        {
          Text = reader.ReadValueAsAttribute<string>(Chart.Namespace, "text", String.Empty);
          Order = reader.ReadValueAsAttribute<int>(Chart.Namespace, "order", 0);
        }

        public void WriteTo(IWriter writer)
        {
          writer.WriteValueAsAttribute<string>(Chart.Namespace, "text", Text);
          writer.WriteValueAsAttribute<int>(Chart.Namespace, "order", Order);
        }
      }

      public int Id;
      public DirectionKind Direction;
      public string Name;
      public string Unit;
      public BoundaryKind Boundary;
      /// <summary>
      /// Null means no limit was stored for that side of the axis.
      /// </summary>
      public double? Min;
      public double? Max;
      public double Step;


      public Value[] Values;


      public string DefaultName { get { return "axis"; } }
      public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

      public void ReadFrom(IReader reader)
      {
        Id = reader.ReadValueAsAttribute<int>(Chart.Namespace, "id", 0);
        Direction = reader.ReadValueAsAttribute<DirectionKind>(Chart.Namespace, "direction", DirectionKind.Y);
        Name = reader.ReadValueAsAttribute<string>(Chart.Namespace, "name", String.Empty);
        Unit = reader.ReadValueAsAttribute<string>(Chart.Namespace, "unit", null);
        Boundary = reader.ReadValueAsAttribute<BoundaryKind>(Chart.Namespace, "boundary", BoundaryKind.Auto);
        // The nullable default lets an absent min or max come back as null instead of 0.
        Min = reader.ReadValueAsAttribute<double>(Chart.Namespace, "min", default(double?));
        Max = reader.ReadValueAsAttribute<double>(Chart.Namespace, "max", default(double?));
        Step = reader.ReadValueAsAttribute<double>(Chart.Namespace, "step", 0);
        // The null-conditional keeps Values null when the reader returns no list.
        Values = reader.ReadListOfObjects<Value>(Chart.Namespace, "values", "value")?.ToArray();
      }

      public void WriteTo(IWriter writer)
      {
        writer.WriteValueAsAttribute<int>(Chart.Namespace, "id", Id);
        writer.WriteValueAsAttribute<DirectionKind>(Chart.Namespace, "direction", Direction);
        writer.WriteValueAsAttribute<string>(Chart.Namespace, "name", Name);
        // Unit, Min, Max and Step each pass the writer an explicit default equal to the fallback
        // used when reading: null for Unit, Min and Max, and 0 for Step.
        writer.WriteValueAsAttribute<string>(Chart.Namespace, "unit", Unit, null);
        writer.WriteValueAsAttribute<BoundaryKind>(Chart.Namespace, "boundary", Boundary);
        writer.WriteValueAsAttribute<double?>(Chart.Namespace, "min", Min, null);
        writer.WriteValueAsAttribute<double?>(Chart.Namespace, "max", Max, null);
        writer.WriteValueAsAttribute<double>(Chart.Namespace, "step", Step, 0);
        // An empty Values array is handled the same way as null, so no values element is written.
        if (Values != null && Values.Length > 0)
          writer.WriteListOfObjects(Chart.Namespace, "values", "value", Values);
      }
    }


    public bool
      MultipleYAxes { get; set; }

    public Axis[] Axes{ get; set; }

    #region IRalrovoSerializable Members

    public string DefaultName { get { return "timeLineCommonSettings"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

    public void ReadFrom(IReader reader)
    {
      MultipleYAxes = reader.ReadValueAsAttribute<bool>(Chart.Namespace, "multipleYAxes", false);
      // Axes stays null when the reader returns no list.
      Axes = reader.ReadListOfObjects<Axis>(Chart.Namespace, "axes", "axis")?.ToArray();
    }

    public void WriteTo(IWriter writer)
    {
      // Axes is written whenever it is non-null, even when empty, unlike Axis.Values.
      writer.WriteValueAsAttribute<bool>(Chart.Namespace, "multipleYAxes", MultipleYAxes, false);
      if (Axes != null)
        writer.WriteListOfObjects(Chart.Namespace, "axes", "axis", Axes);
    }
    #endregion
  }

  [SerializationGuid("1547EFF9-D74B-4578-B2B7-F2675BBFF70C")]
  public class CommonSettings: IRalrovoSerializable
  {
    #region IRalrovoSerializable Members

    public string DefaultName { get { return "commonSettings"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

    public TimeLineCommonSettings TimeLine { get; set; }

    public void ReadFrom(IReader reader)
    {
      // A missing timeline element leaves whatever ReadObject returns for it, so callers should
      // not assume TimeLine is set.
      TimeLine = reader.ReadObject<TimeLineCommonSettings>(Chart.Namespace, "timeline");
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteObject(Chart.Namespace, "timeline",TimeLine);
    }
    #endregion
  }
}
