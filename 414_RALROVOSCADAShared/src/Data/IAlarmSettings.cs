using RALROVO.Core.Nt.Access.Authentication;
using RALROVO.Core.Ntp;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Specifies modes of setting alarm settings.
    /// </summary>
    public enum SetAlarmSettingsMode
    {
        /// <summary>
        /// Creates new alarm settings. If the settings already exists, an exception will be thrown.
        /// </summary>
        Create,

        /// <summary>
        /// Updates the alarm settings. If the settings does not exist, an exception will be thrown.
        /// </summary>
        Update,

        /// <summary>
        /// Deletes existing alarm settings. If the settings does not exist, an exception will be thrown.
        /// </summary>
        Delete,

        /// <summary>
        /// Resets existing alarm settings. If the settings does not exist, an exception will be thrown.
        /// </summary>
        Reset
    }

    /// <summary>
    /// Specifies the level an alarm operation applies to.
    /// </summary>
    public enum AlarmOperationType
    {
        /// <summary>
        /// Values are fixed explicitly, so reordering members keeps their numbers.
        /// </summary>
        Project = 0,
        Group = 1,
        Datapoint = 2
    }

    /// <summary>
    /// There are no explicit values here. Inserting or reordering members changes the numbers of
    /// those after the change. The default value is ClearAlarmIfNotEnabled, which is 0.
    /// </summary>
    public enum AlarmStatusChangeSource
    {
        ClearAlarmIfNotEnabled,
        AcknowledgeAlarm,
        ResetAlarmMemory,
        RaiseAlarm,
        AlarmStatusSetter,
        CancelAlarm
    }

    /// <summary>
    /// Interface for objects holding their own alarm settings.
    /// </summary>
    public interface ISpecificAlarmSettings
    {
        /// <summary>
        /// Gets the current alarm settings.
        /// </summary>
        AmAbstractAlarmSettingsData GetAlarmSettings();

        /// <summary>
        /// Verifies the alarm settings for the given mode.
        /// </summary>
        void VerifyAlarmSettings(SetAlarmSettingsMode mode, AmAbstractAlarmSettingsData data);

        /// <summary>
        /// Sets the alarm settings for the given mode.
        /// </summary>
        void SetAlarmSettings(SetAlarmSettingsMode mode, AmAbstractAlarmSettingsData verifiedData = null);
    }
}
