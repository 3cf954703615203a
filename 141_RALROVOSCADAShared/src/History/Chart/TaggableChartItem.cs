/*
 * Wraps a Chart as a TaggableItem so it can sit in chart groups and be filtered by permissions.
 * ObjectWithPermission hands out the wrapped chart, and ProjectCharts.RemoveChart matches items
 * through the Chart property.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using System.Diagnostics.CodeAnalysis;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.History.Chart
{
	[SerializationGuid("69377C1D-8D63-4980-B778-B8535D938082")]
	public class TaggableChartItem : TaggableItem, IRalrovoSerializable
	{
		private Chart m_Chart;

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Chart Chart { get { return m_Chart; }}

		public TaggableChartItem()
		{
		}

		public TaggableChartItem(Chart chartTemplate)
		{
			m_Chart = chartTemplate;		
		}

		public override string DefaultName
		{
			get { return "chartItem"; }
		}

		public override void ReadFrom(IReader reader)
		{
			// The chart element is read before the base fields, in the same order WriteTo writes
			// them.
			m_Chart = reader.ReadObject<Chart>(ChartFile.XmlNamespace, "chart");
			base.ReadFrom(reader);
		}

		public override void WriteTo(IWriter writer)
		{
			writer.WriteObject(ChartFile.XmlNamespace, "chart", m_Chart);
			base.WriteTo(writer);
		}

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		public override object ObjectWithPermission
		{
			get { return m_Chart;}
		}

		public override string ToString()
		{
			// Relies on m_Chart having been set by the constructor or by ReadFrom.
			return $"{m_Chart.Name}";
		}
	}
}
