using System;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data.GenericAlarms
{
    /// <summary>
    /// Checks time of property
    /// </summary>
    [SerializationGuid("69B63BA2-F76C-41AF-BECB-868803C76793")]
    public class ActTimeDiffAlarm : IGenericAlarm
    {
        private static readonly string ALARM_TEXT = "ActTimeDiff";

        /// <summary>
        /// Name of property to be checked
        /// </summary>
        private string m_PropertyToCheck;

        /// <summary>
        /// Maximum period of time allowed before considering property result to be inactive
        /// </summary>
        private TimeSpan m_MaxDiff;

        /// <summary>
        /// Constructor for serialization
        /// </summary>
        public ActTimeDiffAlarm()
        {
        }

        /// <summary>
        /// Constructor for hardcoded alarms
        /// </summary>
        public ActTimeDiffAlarm(string propName, TimeSpan maxDiff)
        {
            m_PropertyToCheck = propName;
            m_MaxDiff = maxDiff;
        }

        /// <summary>
        /// Is alarm active?
        /// </summary>
        public bool IsActive(DataPoint dataPoint, out string alarmText)
        {
            alarmText = String.Empty;
            // A missing data point or property never raises the alarm.
            if (dataPoint != null)
            {
                DPValueProperty prop;
                if ((prop = dataPoint.GetValueProperty(m_PropertyToCheck)) != null)
                {
	                // Active when the timestamp is older than now minus m_MaxDiff. For example,
	                // with 5 minutes and now at 12:00 UTC, a timestamp before 11:55 raises the
	                // alarm. The timestamp is expected to be in UTC.
	                if (prop.GetAttributes().TimeStamp < DateTime.UtcNow.Subtract(m_MaxDiff))
	                {
	                    alarmText = ALARM_TEXT;
	                    return true;
	                }
                }
            }

            return false;
        }

        /// <summary>
        /// TypeId
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Default name
        /// </summary>
        public string DefaultName
        {
            get { return "actTimeDiffAlarm"; }
        }

        /// <summary>
        /// Reads from stream
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_PropertyToCheck = reader.ReadValueAsAttribute<string>("http://schemas.example/scada/datapoints", "prop", "Output");
            // When the attributes are missing, the property defaults to "Output" and the allowed
            // age to 365 days.
            m_MaxDiff = reader.ReadValueAsAttribute<TimeSpan>("http://schemas.example/scada/datapoints", "maxDiff", TimeSpan.FromDays(365));
        }

        /// <summary>
        /// Writes to stream
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://schemas.example/scada/datapoints", "prop", m_PropertyToCheck);
            writer.WriteValueAsAttribute<TimeSpan>("http://schemas.example/scada/datapoints", "maxDiff", m_MaxDiff);
        }
    }
}
