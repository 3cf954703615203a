/*
 * Lists the three JSON properties of AmDatapointAlarmSettingsInfo, each with its JSON name and a
 * position index, and gathers them in a read-only map from name to index.
 */
namespace RALROVO.SCADA.Shared
{
    public static class AmDatapointAlarmSettingsInfo_Def
    {
        public const string Name = "AmDatapointAlarmSettingsInfo";
        public const int AlarmSettingsSource_Index = 0;
        public const string AlarmSettingsSource_JsonName = "alarmSettingsSource";
        public const int DatapointCoreGuid_Index = 1;
        public const string DatapointCoreGuid_JsonName = "datapointCoreGuid";
        public const int DatapointCoreName_Index = 2;
        public const string DatapointCoreName_JsonName = "datapointCoreName";
        /// <summary>
        /// The keys and values here must match the _JsonName and _Index constants above, because
        /// Write passes those constants and GetDefinition returns this map.
        /// </summary>
        public static readonly global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new global::System.Collections.Generic.Dictionary<string, int>{ { "alarmSettingsSource", 0 },{ "datapointCoreGuid", 1 },{ "datapointCoreName", 2 } });
    }
}
