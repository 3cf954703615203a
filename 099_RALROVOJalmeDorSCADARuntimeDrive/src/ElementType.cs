/*
 * Value kinds an element holds: signed 32-bit integer or 32-bit float.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	public enum ElementType
	{
		SignedInt32,
		Float32
	}
}
