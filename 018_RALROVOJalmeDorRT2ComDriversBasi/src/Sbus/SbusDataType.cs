/*
 * Data type codes with explicit values 0 to 4; BasicDataType is the default.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	public enum SbusDataType
	{
		BasicDataType = 0,
		Float32 = 1,
		SystemTime = 2,
		TPG_TwoTransitionsPerDay = 3,
		TPG_FourTransitionsPerDay = 4
	}
}
