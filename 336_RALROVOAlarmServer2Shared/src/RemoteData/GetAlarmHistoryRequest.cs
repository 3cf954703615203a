using System;
using RALROVO.AlarmServer2.Shared.Data;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    /// <summary>
    /// Filters for incident history; null filters are ignored, and IncidentId narrows the result to
    /// one incident.
    /// </summary>
    public class GetAlarmHistoryRequest
    {
        /// <summary>
        /// If not null only for entered incident, otherwise will get all incidents by parameters bellow.
        /// </summary>
        public Nullable<Guid> IncidentId { get; set; }
        public Nullable<AlarmHistoryIncidentState> IncidentState { get; set; }
        public Nullable<Guid> ProjectId { get; set; }
        public Nullable<Guid> PointId { get; set; }
        /// <summary>
        /// Changed from to actual.
        /// </summary>
        public Nullable<DateTime> ChangedFrom { get; set; }

        /// <summary>
        /// When false, incidents come back without their IncidentData entries, which keeps the
        /// response smaller.
        /// </summary>
        public bool FillData { get; set; }
    }
}
