/*
 * Defines the single JSON property id of AmStringInputAlarmSettingsActiveStates with index 0, and
 * a read-only map that holds that one entry.
 */
namespace RALROVO.SCADA.Shared
{
    public static class AmStringInputAlarmSettingsActiveStates_Def
    {
        public const string Name = "AmStringInputAlarmSettingsActiveStates";
        public const int Id_Index = 0;
        public const string Id_JsonName = "id";
        public static readonly global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new global::System.Collections.Generic.Dictionary<string, int>{ { "id", 0 } });
    }
}
