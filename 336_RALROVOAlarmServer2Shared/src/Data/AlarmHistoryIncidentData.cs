/*
 * One stored point state of an incident. Copy is complete because every field is a value or a
 * string.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.Data
{
    public class AlarmHistoryIncidentData
    {
        public UInt32 Id;
        public String PointState;
        public DateTime StoredTime;

        public AlarmHistoryIncidentData Copy()
        {
            return (AlarmHistoryIncidentData)base.MemberwiseClone();
        }
    }
}
