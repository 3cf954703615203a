using System;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data.GenericAlarms
{
    /// <summary>
    /// Checks communication error quality of property
    /// </summary>
    [SerializationGuid("643CB356-4733-4A5D-8920-FC195921C58F")]
    public class CommErrorAlarm : IGenericAlarm
    {
        private static readonly string ALARM_TEXT = "CommError";

        /// <summary>
        /// Name of property to be checked
        /// </summary>
        private string m_PropertyToCheck;

        /// <summary>
        /// Constructor for serialization
        /// </summary>
        public CommErrorAlarm()
        {
        }

        /// <summary>
        /// Constructor for hardcoded alarms
        /// </summary>
        public CommErrorAlarm(string propName)
        {
            m_PropertyToCheck = propName;
        }

        /// <summary>
        /// Is alarm active?
        /// </summary>
        public bool IsActive(DataPoint dataPoint, out string alarmText)
        {
            alarmText = String.Empty;
            if (dataPoint != null)
            {
                DPValueProperty prop;
                // An unknown property name gives no alarm and does not throw an exception.
                if ((prop = dataPoint.GetValueProperty(m_PropertyToCheck)) != null)
                {
                    // The quality is treated as a set of flags, so the alarm fires whenever the
                    // CommError bits are set, even alongside other flags.
                    if ((prop.GetAttributes().Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError)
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
            get { return "commErrorAlarm"; }
        }

        /// <summary>
        /// Reads from stream
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            // When the "prop" attribute is missing, the "Output" property is checked.
            m_PropertyToCheck = reader.ReadValueAsAttribute<string>("http://schemas.example/scada/datapoints", "prop", "Output");
        }

        /// <summary>
        /// Writes to stream
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://schemas.example/scada/datapoints", "prop", m_PropertyToCheck);
        }
    }
}
