/*
 * Seven single-letter element kinds numbered 0 to 6 in declaration order.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	public enum ElementType
	{
		R,
		F,
		I,
		O,
		T,
		K,
		C
	}
}
