using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    /// <summary>
    /// Insert or update of one alarm group; ProcessGraphs decides whether the graphs inside
    /// AlarmGroupObj are written as well.
    /// </summary>
    public class AlarmGroupSetRequest
    {
        public NotificationLibrary.Alarm.Data.AlarmGroup AlarmGroupObj { get; set; }

        /// <summary>
        /// If true, then server will update also graphs belongs to the group. If false, given graphs are not updated.
        /// </summary>
        public bool ProcessGraphs { get; set; }

        /// <summary>
        /// If true, then server will run the SET immediately, despite an interval for checking changes. This property is recommended for UI clients.
        /// </summary>
        public bool DoItImmediately { get; set; }

        /// <summary>
        /// This value defines an interval in which HSAS will not generate actions and won't store history changes, which will avoid to process Flapping.
        /// </summary>
        public TimeSpan? TimeSpanForSkippingActions { get; set; }
    }
}
