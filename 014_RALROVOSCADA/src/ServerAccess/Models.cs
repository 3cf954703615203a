/*
 * Holds results read from the server: data-point values grouped by project id with the server
 * time, and history records with their id. Values enter only through internal AddData and are read
 * back per project.
 */
namespace RALROVO.SCADA.ServerAccess
{
    using System;
    using System.Collections.Generic;
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.History;

    public class GetDataPointValuesResult
    {
        private Dictionary<Guid, List<DataPointValueItem>> m_Data;
        public DateTime ServerTime { get; internal set; }

        internal GetDataPointValuesResult()
        {
            m_Data = new Dictionary<Guid, List<DataPointValueItem>>();
        }

        /// <summary>
        /// Looks up the project's list; when none exists, creates an empty one with capacity 200
        /// and stores it only if addIfCreated is true.
        /// </summary>
        private List<DataPointValueItem> EnsureData(Guid projectId, bool addIfCreated)
        {
            if (!m_Data.TryGetValue(projectId, out var data))
            {
                data = new List<DataPointValueItem>(200);
                if (addIfCreated)
                {
                    m_Data[projectId] = data;
                }
            }
            return data;
        }

        internal void AddData(Guid projectId, IEnumerable<DataPointValueItem> data)
        {
            var currentData = EnsureData(projectId, true);
            // Appends, so repeated calls for one project accumulate values rather than replace
            // them.
            currentData.AddRange(data);
        }

        public IEnumerable<DataPointValueItem> GetDataByProjectId(Guid projectId)
        {
            // Passing false means an unknown project yields an empty list without adding a
            // dictionary entry.
            return EnsureData(projectId, false);
        }
    }

    /// <summary>
    /// История.
    /// </summary>
    public class GetHistoryResult
    {
        /// <summary>
        /// Id истории.
        /// </summary>
        public Uri HistoryId;

        /// <summary>
        /// Записи истории.
        /// </summary>
        public List<ValuePropertyHistoryItem> History;

        public GetHistoryResult() : base()
        {
            History = new List<ValuePropertyHistoryItem>();
        }
    }
}
