using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Modules.Notifications.Shared.Data
{
    /// <summary>
    /// Lifecycle of one incident, distinct from the flag-based point state.
    /// </summary>
    public enum NotificationsAlarmHistoryIncidentState : uint
    {
        Opened = 1,
        Closed = 2
    }


    //
    // Summary:
    //     [Flags] Enumeration of Alarm states in that user can find himself.  Unknown state
    //     which is received (at least hotfix 3) in case when alarm state is so new, that
    //     module does not understand does. It will remember alarm as active alarm, but 
    //     will not offer acknowledgement/memory reset.
    [Flags]
    public enum NotificationsAlarmState : uint
    {
        Unknown = 0,
        Ok = 1,
        Active = 2,
        Acknowledged = 4,
        Memory = 8
    }

    /// <summary>
    /// One alarm incident of a data point, with the state changes recorded during it.
    /// </summary>
    public class NotificationsAlarmHistoryIncident
    {
        public uint Id;
        public NotificationsAlarmHistoryIncidentState State;
        public Guid IncidentId;
        public Guid ProjectId;
        public Guid PointId;
        public IEnumerable<NotificationsAlarmHistoryIncidentData> IncidentData; // Ordered by PointStateSys ascending.

        public DateTime Start;
        public DateTime End;

        //
        // Summary:
        //     Copies all data from this instance to copied one. It makes deep copy.
        //
        // Returns:
        //     New copy of alarm incident.
        public NotificationsAlarmHistoryIncident Copy()
        {
            // Copies the value fields and GUIDs. IncidentData is replaced below so the copy does
            // not share entries with the original.
            var copied = (NotificationsAlarmHistoryIncident)MemberwiseClone();

            // A null IncidentData stays null in the copy, and the copy always holds a List even if
            // the source was another enumerable.
            if (IncidentData !=  null)
                copied.IncidentData = new List<NotificationsAlarmHistoryIncidentData>(IncidentData.Select(id => id.Copy()));

            return copied;
        }
    }

    public class NotificationsAlarmHistoryIncidentData
    {
        public uint Id;
        public string PointState; // Can be in most cases left null as alarm history does not give such information.
        public DateTime StoredTime;
        public NotificationsAlarmState PointStateSys;
        public string User; // May be empty, when no user is involved in this part of alarm life.
        public double Importance; // Not given by API delivering alarm history.
        public DateTime OccurredTime;
        public DateTime AcknowledgedTime;
        public DateTime MemoryAppearedTime;
        public string LogLine;

        //
        // Summary:
        //     Copies all data from this instance to copied one. It makes deep copy.
        //
        // Returns:
        //     New copy of incident data.
        public NotificationsAlarmHistoryIncidentData Copy()
        {
            // Every field is a value type or an immutable string, so a shallow clone is enough for
            // a deep copy.
            var copied = (NotificationsAlarmHistoryIncidentData)MemberwiseClone();

            return copied;
        }
    }

    public class NotificationsAlarmHistoryIncidentDataWithIncident : NotificationsAlarmHistoryIncidentData
    {
        public Guid IncidentId;

        public new NotificationsAlarmHistoryIncidentDataWithIncident Copy()
        {
            // MemberwiseClone keeps the runtime type, so the cast from the base copy succeeds;
            // IncidentId is already cloned and is reassigned explicitly.
            var spread = (NotificationsAlarmHistoryIncidentDataWithIncident)(object)base.Copy();
            spread.IncidentId = IncidentId;
            return spread;
        }
    }
}
