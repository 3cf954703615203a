/*
 * Wraps a Chart as a taggable item so it can be serialized with tags, and exposes that chart as
 * the object that carries permissions. The chart is stored as a "chart" child element ahead of the
 * base item's data.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence;
using RALROVO.Core.Access.Control;
using System.Collections.Concurrent;

namespace RALROVO.SCADA.Shared.History.Chart
{
  [SerializationGuid("69377C1D-8D63-4980-B778-B8535D938082")]
  public class TaggableChartItem : TaggableItem, IRalrovoSerializable
  {
    private SCADA.Shared.History.Chart.Chart m_Chart;
    internal SCADA.Shared.History.Chart.Chart Chart { get { return m_Chart; } }

    public TaggableChartItem() { }

    /// <summary>
    /// Создается объект на людовном графике с настройками chartTemplate
    /// </summary>
    public TaggableChartItem(Chart chartTemplate)
    {
      m_Chart = chartTemplate;
    }

    public override string DefaultName { get { return "chartItem"; } }

    /// <summary>
    /// The read order mirrors WriteTo: chart first, then the base data.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {
      m_Chart = reader.ReadObject<Chart>(Chart.Namespace, "chart");
      base.ReadFrom(reader);
    }
    public override void WriteTo(IWriter writer)
    {
      writer.WriteObject(Chart.Namespace, "chart", m_Chart);
      base.WriteTo(writer);
    }

    public override object ObjectWithPermission { get { return m_Chart; } }

    /// <summary>
    /// Needs m_Chart to have been set by the template constructor or by ReadFrom, since a null
    /// chart throws here.
    /// </summary>
    public override string ToString()
    {
      return string.Format(@"{0}", m_Chart.Name);
    }
  }
}
