using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data.GenericAlarms
{
    /// <summary>
    /// A serializable alarm rule evaluated against a data point.
    /// </summary>
    public interface IGenericAlarm : IRalrovoSerializable
    {
        /// <summary>
        /// Determines if the alarm is active.
        /// Possible alarm text.
        /// Alarm is supposed to be active when true is returned.
        /// Alarm is inactive when false is returned and alarmText should be set to null.
        /// If alarm should be active but no meaningful alarm text is provided alarmText can be set to string.Empty.
        /// </summary>
        /// <param name="dataPoint">The data point.</param>
        /// <param name="alarmText">Alarm text.</param>
        bool IsActive(DataPoint dataPoint, out string alarmText);
    }
}
