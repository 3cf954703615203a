/*
 * Holds the chart collection of one project: charts kept by id, plus chart groups, a rights table
 * and a data version. SetProject and SetImplicitDomainFunc push the project id and a domain
 * callback down to the charts and groups present, and AddChart, AddRange and AddChartGroup hand
 * the stored values to items added later. WriteTo passes charts and groups through
 * TaggableItem.FilterData, with the rights table or, when the NoRightsCheckDuringSave parameter is
 * true, with none, and writes what it returns.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History.Chart.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.History.Chart
{
    [SerializationGuid(ProjectChartsGuidString)]
    public class ProjectCharts : IRalrovoSerializable, IDataVersion
    {
        #region implementation
        
        /// <summary>
        /// One string feeds both the SerializationGuid attribute and
        /// ProjectChartsSerializationGuid, so the two always agree.
        /// </summary>
        private const string ProjectChartsGuidString = "701A0542-C042-42DE-BC89-56AF799A7DF5";
        public static readonly Guid ProjectChartsSerializationGuid = new Guid(ProjectChartsGuidString);
        /// <summary>
        /// Serialization parameter name; when it reads true, WriteTo passes no rights table to the
        /// filter.
        /// </summary>
        public const string NoRightsCheckDuringSave = "NoRightsCheckDuringSave";
        public const string ChartFileXmlNamespace = "http://xml.example/scada/charts";

        private string m_DataVersion;
        private GenericEffectiveRightsTable m_ChartRightsTable;
        /// <summary>
        /// Keyed by Chart.Id; a second chart with an id already present makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<Guid, Chart> m_Charts;
        private List<TaggableGroup<TaggableChartItem>> m_ChartGroups;
        private Guid? m_ProjectId;
        /// <summary>
        /// Held so that groups added later through AddChartGroup get the same callback; null until
        /// SetImplicitDomainFunc is called.
        /// </summary>
        private Func<string> m_GetImplicitDomain;
        #endregion

        #region public interface

        public string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }

        public ProjectCharts()
        {
            m_Charts = new Dictionary<Guid, Chart>();
            m_ChartGroups = new List<TaggableGroup<TaggableChartItem>>();
        }

        public ProjectCharts(GenericEffectiveRightsTable chartRightsTable, string dataVersion)
            : this()
        {
            m_DataVersion = dataVersion;
            m_ChartRightsTable = chartRightsTable;
        }

        public void SetProject(Guid? projectId)
        {
            m_ProjectId = projectId;
            // Only charts already in the collection are updated here; AddChart and AddRange give
            // the stored id to charts added afterwards.
            foreach (KeyValuePair<Guid, Chart> pair in m_Charts)
            {
                pair.Value.SetProject(projectId);
            }
        }

        public void SetImplicitDomainFunc(Func<string> getImplicitDomain)
        {
            m_GetImplicitDomain = getImplicitDomain;
            if (m_ChartGroups != null)
            {
                foreach (TaggableGroup<TaggableChartItem> taggableGroup in m_ChartGroups)
                {
                    taggableGroup?.SetImplicitDomainFunc(getImplicitDomain);
                }
            }
        }

        public IEnumerable<Chart> Charts { get { return m_Charts.Values; } }

        /// <summary>
        /// Each chart with the version of the charts it belongs to, which changes with any chart.
        /// </summary>
        public IEnumerable<ChartInfo> ProjectChartInfoItems { get { return m_Charts.Values.Select(c => new ChartInfo { Id = c.Id, LastChange = DataVersion }); } }

        public List<TaggableGroup<TaggableChartItem>> ChartGroups { get { return m_ChartGroups; } }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public Chart this[Guid id]
        {
            get
            {
                Chart chart;
                if (m_Charts.TryGetValue(id, out chart))
                {
                    return chart;
                }
                return null;
            }
        }

        public GenericEffectiveRightsTable ChartRightsTable
        {
            get { return m_ChartRightsTable; }
            set { m_ChartRightsTable = value; }
        }

        public void AddChart(Chart chart)
        {
            // The chart gets the project id first; if Add then throws on a duplicate id, the chart
            // keeps that id but is not stored.
            chart.SetProject(m_ProjectId);
            m_Charts.Add(chart.Id, chart);
        }
        public void AddChartGroup(TaggableGroup<TaggableChartItem> group)
        {
            // Passes the stored callback, which is null if SetImplicitDomainFunc has not run yet.
            group.SetImplicitDomainFunc(m_GetImplicitDomain);
            m_ChartGroups.Add(group);
        }

        internal void AddRange(IEnumerable<Chart> charts)
        {
            // A null sequence adds nothing; a duplicate id throws midway and leaves the charts
            // before it added.
            if (charts != null)
            {
                foreach (Chart chart in charts)
                {
                    chart.SetProject(m_ProjectId);
                    m_Charts.Add(chart.Id, chart);
                }
            }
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
                // Entries for the chart are dropped from every group and its subgroups before the
                // chart leaves the dictionary, so no group keeps a reference to a removed chart.
                foreach (TaggableGroup<TaggableChartItem> group in m_ChartGroups)
                {
                    group.RemoveElementFromGroupAndSubgroups(item => item.Chart.Id == chartId);
                }

                m_Charts.Remove(chartId);
                return true;
            }

            return false;
        }

        #endregion

        #region IRalrovoSerializable Members

        public string DefaultName { get { return "chartCollection"; } }

        public void ReadFrom(IReader reader)
        {
            m_DataVersion = reader.ReadValueAsAttribute<string>(ChartFileXmlNamespace, "dataVersion", string.Empty);
            // Charts read from the file get the project id held now; call SetProject after
            // ReadFrom to give them a different one.
            IList<Chart> chartCollection = reader.ReadListOfObjects<Chart>(ChartFileXmlNamespace, "charts", "chart");
            m_Charts = new Dictionary<Guid, Chart>();
            AddRange(chartCollection);
            // The read groups replace the whole list; call SetImplicitDomainFunc after ReadFrom to
            // give them the domain callback.
            m_ChartGroups = new List<TaggableGroup<TaggableChartItem>>(reader.ReadListOfObjects<TaggableGroup<TaggableChartItem>>(ChartFileXmlNamespace, "chartGroups", "group"));
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            // A null data version is written as an empty string, which is also the read default.
            writer.WriteValueAsAttribute(ChartFileXmlNamespace, "dataVersion", m_DataVersion ?? string.Empty, string.Empty);
            IEnumerable<Chart> resultCharts;
            IEnumerable<TaggableGroup<TaggableChartItem>> resultChartGroups;
            IList<PermissionItem> properties = new List<PermissionItem> {new ChartPermissionItem(ChartPermission.View, false)};

            bool noRightsCheck;
            writer.TryGetSerializationParameter(NoRightsCheckDuringSave, out noRightsCheck);

            // With noRightsCheck true the table passed is null; otherwise it is the stored rights
            // table, which may itself be null.
            TaggableItem.FilterData(noRightsCheck ? null : m_ChartRightsTable, m_Charts.Values, out resultCharts, m_ChartGroups, out resultChartGroups, properties);

            // A null result from the filter leaves the matching list out of the written node.
            if (resultCharts != null)
                writer.WriteListOfObjects(ChartFileXmlNamespace, "charts", "chart", resultCharts);
            if (resultChartGroups != null)
                writer.WriteListOfObjects(ChartFileXmlNamespace, "chartGroups", "group", resultChartGroups);
        }
        #endregion
    }

    /// <summary>
    /// A chart's id and the version it was last changed in (the clients' integrity code).
    /// </summary>
    public struct ChartInfo
    {
        public Guid Id;

        public string LastChange;
    }
}
