/*
 * Command codes stored as 16-bit unsigned values; paired names sit on adjacent numbers, such as
 * RCCM_GET_STATUS 512 and RCCM_STATUS 513.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
	public enum RcCommands : ushort
	{
		RCCM_ESTABILISH = 0,
		RCCM_GET_STATUS = 512,
		RCCM_STATUS = 513,
		RCCM_ACK = 1,
		RCCM_NAK = 2,
		RCCM_GET_ACT_DP = 256,
		RCCM_DP_ACT = 257,
		RCCM_GET_NEW_VALUES = 259,
		RCCM_NEW_VALUES = 260,
		RCCM_PRESS_BUTTON = 18,
		RCCM_WRITE_VALUE_TO_INTERFACE = 258
	}
}
