/*
 * Incident history record whose project and point setters rebuild a combined text key. Its Copy
 * clones the record and either shares or duplicates the data entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.AlarmServer2.Shared.Data
{
    public class AlarmHistoryIncident
    {
        public UInt32 Id;
        public AlarmHistoryIncidentState State;
        public Guid IncidentId;
        public IEnumerable<AlarmHistoryIncidentData> IncidentData;
        Guid m_ProjectId;
        public Guid ProjectId
        {
            get { return m_ProjectId; }
            set
            {
                m_ProjectId = value;
                SetId();
            }
        }
        Guid m_PointId;
        public Guid PointId
        {
            get { return m_PointId; }
            set
            {
                m_PointId = value;
                SetId();
            }
        }

        string m_Id;
        /// <summary>
        /// Both setters run this, so the key stays current after either one changes. For example,
        /// project A and point B give "A_B". Before any setter runs, GetId returns null.
        /// </summary>
        void SetId()
        {
            m_Id = $"{m_ProjectId}_{m_PointId}";
        }
        public string GetId()
        {
            return m_Id;
        }

        public AlarmHistoryIncident Copy(bool copyIncidentDataToo)
        {
            // MemberwiseClone copies the key and, unless the data is copied below, the same
            // IncidentData reference.
            AlarmHistoryIncident t = (AlarmHistoryIncident)base.MemberwiseClone();

            if (copyIncidentDataToo && this.IncidentData != null)
            {
                t.IncidentData = new List<AlarmHistoryIncidentData>(this.IncidentData.Select(id => id.Copy()));
            }
            
            return t;
        }
    }
}
