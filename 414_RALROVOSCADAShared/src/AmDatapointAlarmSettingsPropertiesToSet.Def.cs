/*
 * Names the three JSON properties of AmDatapointAlarmSettingsPropertiesToSet (enabled,
 * alarmSettings and genericAlarmSettings) and pairs each with its index in a read-only map.
 */
namespace RALROVO.SCADA.Shared
{
    public static class AmDatapointAlarmSettingsPropertiesToSet_Def
    {
        public const string Name = "AmDatapointAlarmSettingsPropertiesToSet";
        public const int Enabled_Index = 0;
        public const string Enabled_JsonName = "enabled";
        public const int AlarmSettings_Index = 1;
        public const string AlarmSettings_JsonName = "alarmSettings";
        public const int GenericAlarmSettings_Index = 2;
        public const string GenericAlarmSettings_JsonName = "genericAlarmSettings";
        /// <summary>
        /// Must agree with the constants above, because Write passes those indexes and
        /// GetDefinition returns this map.
        /// </summary>
        public static readonly global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new global::System.Collections.Generic.Dictionary<string, int>{ { "enabled", 0 },{ "alarmSettings", 1 },{ "genericAlarmSettings", 2 } });
    }
}
