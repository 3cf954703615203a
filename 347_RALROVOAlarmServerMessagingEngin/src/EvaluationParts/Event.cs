/*
 * Models an event condition whose Active flag records when it last switched on. While it is
 * active, its action publishes the elapsed duration and the start time as metadata on its logical
 * value, under the two constant keys.
 */
using System;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
    public class Event : Condition, IEvent
    {
        private bool m_Active;
        private DateTime m_EventTime;
        private TimeSpan m_Duration;

        public const string VALUE_LOGICAL_META_DURATION = "logical_value_dur";
        public const string VALUE_LOGICAL_META_EVENTTIME = "logical_value_start";

        public Event(string id)
            : base(id, false)
        { }

        public TimeSpan Duration
        {
            get { return m_Duration; }
            private set { m_Duration = value; }
        }

        public DateTime EventTime
        {
            get { return m_EventTime; }
            private set { m_EventTime = value; }
        }

        public bool Active
        {
            get { return m_Active; }
            set
            {
                // The start time is taken only on a change from inactive to active, so setting
                // true again keeps the original time.
                if (value && !this.Active)
                {
                    EventTime = DateTime.UtcNow;
                }
                m_Active = value;
            }
        }

        protected override void ActionCore()
        {
            if (Active)
            {
                // Example: activated 90 seconds ago, Duration becomes 00:01:30. While inactive,
                // the metadata keeps its last values.
                Duration = DateTime.UtcNow - EventTime;
                LogicalValue[VALUE_LOGICAL_META_DURATION] = Duration;
                LogicalValue[VALUE_LOGICAL_META_EVENTTIME] = EventTime;
            }
        }
    }
}
