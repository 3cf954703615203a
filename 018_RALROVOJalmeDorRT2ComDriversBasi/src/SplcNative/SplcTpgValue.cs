/*
 * Groups an item array, a special-event array and a single current-values item.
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
