/*
 * Keeps a project's charts in a dictionary keyed by chart Id, alongside a list of chart groups
 * that refer to those charts through TaggableChartItem entries. Charts are added one at a time or
 * in bulk while reading, and are renamed or removed by Id. Removing a chart also strips it from
 * every group and subgroup. Before writing, charts and groups pass through a filter driven by the
 * rights table supplied by the constructor or the ChartRightsTable property. ReadFrom restores the
 * data version, charts and groups but leaves the rights table untouched.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History.Chart.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.Core.Access.Control;

namespace RALROVO.SCADA.Shared.History.Chart
{
	[SerializationGuid(ProjectChartsGuidString)]
	public class ProjectCharts :IRalrovoSerializable, IDataVersion
	{

		public ProjectCharts()
		{
			m_Charts = new Dictionary<Guid, Chart>();
			m_ChartGroups = new List<TaggableGroup<TaggableChartItem>>();
		}

		public ProjectCharts(GenericEffectiveRightsTable chartRightsTable, string dataVersion) : this()
		{
			m_DataVersion = dataVersion;
			m_ChartRightsTable = chartRightsTable;
		}

		public IEnumerable<Chart> Charts
		{
			get { return m_Charts.Values; }
		}

		public List<TaggableGroup<TaggableChartItem>> ChartGroups
		{
			get { return m_ChartGroups; }
		}

		/// <summary>
		/// Returns null instead of throwing when no chart has the given Id.
		/// </summary>
		public Chart this[Guid id]
		{
			get
			{
				Chart result;
				if (m_Charts.TryGetValue(id, out result))
					return result;

				return null;
			}
		}

		public GenericEffectiveRightsTable ChartRightsTable
		{
			get
			{
				return m_ChartRightsTable;
			}
			set
			{
				m_ChartRightsTable = value;
			}
		}

		public void AddChart(Chart chart)
		{
			// Dictionary.Add throws ArgumentException if a chart with the same Id is already
			// present.
			m_Charts.Add(chart.Id, chart);
		}

		public void AddChartGroup(TaggableGroup<TaggableChartItem> group)
		{
			m_ChartGroups.Add(group);
		}

		internal void AddRange(IEnumerable<Chart> charts)
		{
			// A null sequence is ignored. A duplicate Id throws as in AddChart, leaving the charts
			// before it already added.
			if (charts != null)
				foreach (Chart chart in charts)
					m_Charts.Add(chart.Id, chart);
		}

		public bool RenameChart(Guid chartId, string newName)
		{
			if (m_Charts.ContainsKey(chartId))
			{
				m_Charts[chartId].Rename(newName);
				return true;
			}
			return false;
		}

		public bool RemoveChart(Guid chartId)
		{
			if (m_Charts.ContainsKey(chartId))
			{
				// Group entries are purged before the dictionary entry, so no group keeps pointing
				// at a chart that is no longer listed.
				foreach (var chartGroup in m_ChartGroups)
				{
					chartGroup.RemoveElementFromGroupAndSubgroups(item => item.Chart.Id == chartId);
				}
				m_Charts.Remove(chartId);
				return true;
			}
			return false;
		}

		#region IRalrovoSerializable members

		private const string ProjectChartsGuidString = "701A0542-C042-42DE-BC89-56AF799A7DF5";

		public static readonly Guid ProjectChartsSerializationGuid = new Guid(ProjectChartsGuidString);

		public const string ChartFileXmlNamespace = ChartFile.XmlNamespace;

		public string DefaultName
		{
			get { return "chartCollection"; }
		}

		private string m_DataVersion;
		
		private GenericEffectiveRightsTable m_ChartRightsTable;

		private Dictionary<Guid, Chart> m_Charts;
		private List<TaggableGroup<TaggableChartItem>> m_ChartGroups;

		public String DataVersion
		{
			get { return m_DataVersion;	}
			set { m_DataVersion = value; }
		}

		public void ReadFrom(IReader reader)
		{
			m_DataVersion = reader.ReadValueAsAttribute<string>(ChartFileXmlNamespace, "dataVersion", string.Empty);
			IList<Chart> charts = reader.ReadListOfObjects<Chart>(ChartFileXmlNamespace, "charts", "chart");
			// A fresh dictionary replaces the current one, so reading discards charts added
			// earlier rather than merging with them.
			m_Charts = new Dictionary<Guid, Chart>();
			AddRange(charts);
			m_ChartGroups = new List<TaggableGroup<TaggableChartItem>>(reader.ReadListOfObjects<TaggableGroup<TaggableChartItem>>(ChartFileXmlNamespace, "chartGroups", "group"));
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(ChartFileXmlNamespace, "dataVersion", m_DataVersion ?? string.Empty, string.Empty);

			IEnumerable<Chart> filteredCharts;
			IEnumerable<TaggableGroup<TaggableChartItem>> filteredChartGroups;
			// Filtering uses every available chart permission item prototype. A null result for
			// either output leaves that list out of the file.
			TaggableItem.FilterData(m_ChartRightsTable, m_Charts.Values, out filteredCharts, m_ChartGroups, out filteredChartGroups, ChartPermissionItem.AllAvailablePermissionItemPrototypes);

			if (filteredCharts != null)
			{
				writer.WriteListOfObjects(ChartFileXmlNamespace, "charts", "chart", filteredCharts);
			}
			if (filteredChartGroups != null)
			{
				writer.WriteListOfObjects(ChartFileXmlNamespace, "chartGroups", "group", filteredChartGroups);
			}
		}
		#endregion
	}
}
