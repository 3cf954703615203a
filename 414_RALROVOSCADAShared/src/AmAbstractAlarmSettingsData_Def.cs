/*
 * Gives the abstract alarm settings type its registered name and an empty read-only property map,
 * because it declares no JSON properties of its own.
 */
namespace RALROVO.SCADA.Shared
{
    public static class AmAbstractAlarmSettingsData_Def
    {
        public const string Name = "AmAbstractAlarmSettingsData";
        public static readonly global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new global::System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new global::System.Collections.Generic.Dictionary<string, int>());
    }
}
