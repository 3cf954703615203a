/*
 * Groups time-program entries into regular items, special events and current values.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    public struct SplcTpgValue
    {
        public SplcTpgItem[] Items;
        public SplcTpgItem[] SpecialEvents;
        public SplcTpgItem CurrentValues;
    }
}
