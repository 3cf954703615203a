/*
 * Collects, per project Guid, the ids of data points that passed data filters, together with the
 * ids of the filters that matched each one. It serializes that grouping along with a paging offset
 * and a server state string. The single-point Add builds or updates one entry at a time, while the
 * other Add appends whole per-project lists from another instance. On writing, each project's list
 * is wrapped in a FilteredDataPointsPersistentItem, so one 'fdp' element is emitted per project;
 * ReadFrom reverses this and replaces the current contents.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Serialized shape for one project: its id goes into the projId attribute and its point
    /// entries into a list of values under dps.
    /// </summary>
    [SerializationGuid("40B54605-3EF1-467B-9BA0-A82F2E9771A7")]
    struct FilteredDataPointsPersistentItem : IRalrovoSerializable {
        public Guid ProjectId;
        public IEnumerable<DpIdWithFilterIdReferences> DpIds;

        public string DefaultName => "fdps";
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "projId", Guid.Empty);
            DpIds = reader.ReadListOfValues<DpIdWithFilterIdReferences>("http://dev.vendor.example/scada/datapoints", "dps", "dpId");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "projId", ProjectId);
            // A null DpIds writes only the project attribute, with no dps list.
            if (DpIds != null)
                writer.WriteListOfValues("http://dev.vendor.example/scada/datapoints", "dps", "dpId", DpIds);
        }
    }

    [SerializationGuid("7E187E42-4B77-43D3-8AE3-946009F8B4D9")]
    public class FilteredDataPoints : IRalrovoSerializable, RemoteAccess.INextOffsetResponse
    {
        private int m_NextOffset;
        private string m_ServerState;
        /// <summary>
        /// Keyed by project id; the single-point Add keeps at most one entry per point id in each
        /// list.
        /// </summary>
        private Dictionary<Guid, List<DpIdWithFilterIdReferences>> m_DataPoints;

        public FilteredDataPoints()
        {
            m_DataPoints = new Dictionary<Guid, List<DpIdWithFilterIdReferences>>();
        }

        public void Add(Guid projectId, Guid dpId, ISuitabilityResult[] results = null)
        {
            // A project seen for the first time gets a new list, pre-sized for 50 entries.
            if (!m_DataPoints.TryGetValue(projectId, out List<DpIdWithFilterIdReferences> dps))
            {
                dps = new List<DpIdWithFilterIdReferences>(50);
                m_DataPoints.Add(projectId, dps);
            }

            var dpFound = false;
            var dpIndex = -1;
            var dp = default(DpIdWithFilterIdReferences);

            // Linear scan of the project's list that does not break early, so if duplicate ids are
            // present, the last match is the one updated.
            for (var i = 0; i < dps.Count; i++)
            {
                if (dps[i].DpId != dpId) continue;
                dpFound = true;
                dp = dps[i];
                dpIndex = i;
            }

            if (!dpFound)
            {
                dp = new DpIdWithFilterIdReferences { DpId = dpId };
            }

            if (results != null)
            {
                for (var i = 0; i < results.Length; i++)
                {
                    // Null results and results without a ReferenceId are skipped. The ids go into
                    // a HashSet, so results with ReferenceIds 3, null and 3 leave the set as {3}.
                    var refId = results[i]?.ReferenceId;
                    if (refId.HasValue)
                        dp.AddReferenceId(refId.Value);
                }
            }

            if (!dpFound)
            {
                dps.Add(dp);
            }
            else
            {
                // The entry is a struct, so dp is a copy. For a found point whose ReferenceIds was
                // null, AddReferenceId creates the set on the copy only, and without this
                // write-back the list entry would keep null.
                dps[dpIndex] = dp;
            }
        }

        /// <summary>
        /// Lists are appended rather than merged by point id, so a point present in both instances
        /// for the same project appears twice. For a project that only the other instance has, that
        /// list object itself is stored, and both instances then refer to it.
        /// </summary>
        public void Add(FilteredDataPoints otherDataPoints)
        {
            foreach (var item in otherDataPoints.m_DataPoints)
            {
                if (m_DataPoints.TryGetValue(item.Key, out List<DpIdWithFilterIdReferences> dps))
                {
                    dps.AddRange(item.Value);
                }
                else
                {
                    m_DataPoints.Add(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// The sum of list lengths across all projects, recomputed on each get.
        /// </summary>
        public int Count
        {
            get
            {
                var count = 0;
                foreach (var item in m_DataPoints)
                {
                    count += item.Value.Count;
                }
                return count;
            }
        }

        public Dictionary<Guid, List<DpIdWithFilterIdReferences>> DataPoints => m_DataPoints;

        public int NextOffset
        {
            get => m_NextOffset;
            set => m_NextOffset = value;
        }

        public string ServerState
        {
            get => m_ServerState;
            set => m_ServerState = value;
        }

        public string DefaultName { get { return "filteredDps"; } }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // A missing nextOffset reads as 0 and a missing serverState as null, matching WriteTo,
            // which omits a null serverState.
            m_NextOffset = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "nextOffset", 0);
            m_ServerState = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/datapoints", "serverState", null);
            var values = reader.ReadListOfObjects<FilteredDataPointsPersistentItem>("http://dev.vendor.example/scada/datapoints", "fdps", "fdp");
            // Clearing first makes ReadFrom a replacement; Dictionary.Add then throws if the input
            // repeats a project id.
            m_DataPoints.Clear();
            foreach (var value in values)
            {
                m_DataPoints.Add(value.ProjectId, new List<DpIdWithFilterIdReferences>(value.DpIds));
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "nextOffset", m_NextOffset);
            if (m_ServerState != null)
                writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "serverState", m_ServerState);
            var values = new List<FilteredDataPointsPersistentItem>(m_DataPoints.Count);
            foreach (var kvp in m_DataPoints)
            {
                values.Add(new FilteredDataPointsPersistentItem { ProjectId = kvp.Key, DpIds = kvp.Value });
            }
            writer.WriteListOfObjects("http://dev.vendor.example/scada/datapoints", "fdps", "fdp", values);
        }

        /// <summary>
        /// Returns null, not an empty list, for an unknown project id.
        /// </summary>
        public List<DpIdWithFilterIdReferences> GetDpsByProjectId(Guid projectId)
        {
            m_DataPoints.TryGetValue(projectId, out var ret);
            return ret;
        }
    }
}
