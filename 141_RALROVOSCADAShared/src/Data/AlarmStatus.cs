/*
 * Holds a data point's alarm state together with the user, importance, log line and the times the
 * alarm occurred, was acknowledged and appeared in memory. Two statuses are equal when all
 * persisted fields match, and the hash code uses a subset of those same fields, so it stays
 * consistent with equality. ReadFrom and WriteTo move each field as an attribute in one namespace,
 * using NoAlarm as the fallback and default values.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// The object which keeps the alarm status info - the actual alarming state plus the time stamps since which the actual state remains active.
    /// </summary>
    [SerializationGuid("05F98185-9D8B-492a-B426-0DE7BBAC7BFA")]
    public struct AlarmStatus : IRalrovoSerializable
    {
        private const string XmlNamespace = "http://dev.example/scada/datapoints";

        /// <summary>
        /// Default for every attribute in ReadFrom and WriteTo: state NoAlarm (0), all times
        /// DateTime.MinValue, and empty rather than null strings.
        /// </summary>
        public static readonly AlarmStatus NoAlarm = new AlarmStatus { User = string.Empty, LogLine = string.Empty };

        private AlarmState m_State;
        private Guid m_IncidentId;

        /// <summary>
        /// The getter assigns a new Guid the first time it is read while empty. Because this is a
        /// struct, that assignment changes only the instance the getter runs on, so two copies
        /// taken before the first read each end up with their own id.
        /// </summary>
        public Guid IncidentId
        {
            get
            {
                if (m_IncidentId == Guid.Empty)
                {
                    m_IncidentId = Guid.NewGuid();
                }
                return m_IncidentId;
            }
            set
            {
                m_IncidentId = value;
            }
        }

        public AlarmState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public string User;
        public double Importance;
        public DateTime OccurredTime;
        public DateTime AcknowledgedTime;
        public DateTime MemoryAppearedTime;
        public string LogLine;
        // Set by 414's Alarm on each change (with the data point's value and unit then); read by
        // the notification module. Not saved with the status.
        public DateTime LastChangeTime;
        public string ValueAsString;
        public string Unit;

        /// <summary>
        /// Compares the raw m_IncidentId rather than the IncidentId property, so comparing never
        /// generates an id. LastChangeTime, ValueAsString and Unit are not part of equality.
        /// </summary>
        public static bool operator ==(AlarmStatus x, AlarmStatus y)
        {
            return x.m_State == y.m_State &&
                x.OccurredTime == y.OccurredTime &&
                x.AcknowledgedTime == y.AcknowledgedTime &&
                x.User == y.User &&
                x.LogLine == y.LogLine &&
                x.Importance == y.Importance &&
                x.MemoryAppearedTime == y.MemoryAppearedTime &&
                x.m_IncidentId == y.m_IncidentId;
        }

        public static bool operator !=(AlarmStatus x, AlarmStatus y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            return (obj is AlarmStatus) && this == (AlarmStatus)obj;
        }

        public override int GetHashCode()
        {
            // Adds the state, two tick counts and the importance truncated to int as a long. The
            // final cast keeps only the low 32 bits in an unchecked context.
            return (int)((int)m_State + OccurredTime.Ticks + AcknowledgedTime.Ticks + (int)Importance);
        }

        /// <summary>
        /// Tells about the alarm status.
        /// </summary>
        public override string ToString()
        {
            // Shows only the alarm state flags, not the times or the user.
            return string.Format("{0}", m_State);
        }

        #region Serialization support

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "status";
            }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing attribute falls back to the matching NoAlarm value. The user and log line
            // strings are interned.
            m_State = reader.ReadValueAsAttribute(XmlNamespace, "state", NoAlarm.m_State);
            User = StringHelper.InternSafe(reader.ReadValueAsAttribute(XmlNamespace, "user", NoAlarm.User));
            Importance = reader.ReadValueAsAttribute(XmlNamespace, "importance", NoAlarm.Importance);
            AcknowledgedTime = reader.ReadValueAsAttribute(XmlNamespace, "ackTime", NoAlarm.AcknowledgedTime);
            MemoryAppearedTime = reader.ReadValueAsAttribute(XmlNamespace, "memoryTime", NoAlarm.MemoryAppearedTime);
            OccurredTime = reader.ReadValueAsAttribute(XmlNamespace, "occurredTime", NoAlarm.OccurredTime);
            LogLine = StringHelper.InternSafe(reader.ReadValueAsAttribute(XmlNamespace, "logLine", NoAlarm.LogLine));
            // Reading NoAlarm.IncidentId calls the getter on a copy of the readonly static field.
            // The default passed here is therefore a newly generated Guid, while NoAlarm itself
            // keeps an empty id.
            IncidentId = reader.ReadValueAsAttribute(XmlNamespace, "incidentId", NoAlarm.IncidentId);
        }

        public void WriteTo(IWriter writer)
        {
            // The defaults passed here match ReadFrom attribute by attribute. Writing incidentId
            // goes through the getter, so an empty id on this instance is generated and stored
            // before it is written.
            writer.WriteValueAsAttribute(XmlNamespace, "state", m_State, NoAlarm.m_State);
            writer.WriteValueAsAttribute(XmlNamespace, "user", User, NoAlarm.User);
            writer.WriteValueAsAttribute(XmlNamespace, "importance", Importance, NoAlarm.Importance);
            writer.WriteValueAsAttribute(XmlNamespace, "ackTime", AcknowledgedTime, NoAlarm.AcknowledgedTime);
            writer.WriteValueAsAttribute(XmlNamespace, "memoryTime", MemoryAppearedTime, NoAlarm.MemoryAppearedTime);
            writer.WriteValueAsAttribute(XmlNamespace, "occurredTime", OccurredTime, NoAlarm.OccurredTime);
            writer.WriteValueAsAttribute(XmlNamespace, "logLine", LogLine, NoAlarm.LogLine);
            writer.WriteValueAsAttribute(XmlNamespace, "incidentId", IncidentId, NoAlarm.IncidentId);
        }


        #endregion
    }

}
