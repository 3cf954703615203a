/*
 * Numeric library identifiers. A member without an explicit value takes the previous value plus
 * one, so GFR_DLL_ID is 17 and LINDE_DLL_ID is 103. Declaration order is not numeric order:
 * ADC_DLL_ID = 256 precedes 115.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
	public enum LegacyDriverDllId
	{
		SAIA_DLL_ID = 16,
		GFR_DLL_ID,
		SAUTER_DLL_ID = 18,
		LANDIS_DLL_ID = 20,
		LANDIS_RVD_DLL_ID,
		MODICON_DLL_ID,
		HITACHI_DLL_ID,
		SIMATIC_DLL_ID = 26,
		STAEFA_DLL_ID,
		ADAM_DLL_ID,
		BR_DLL_ID = 32,
		ALLEN_DLL_ID = 34,
		TECO_DLL_ID,
		ZALRATOR_DLL_ID,
		THERMO_DLL_ID,
		TRACER_DLL_ID = 40,
		ESSER_DLL_ID = 42,
		MBUS_DLL_ID = 45,
		HONEYWELL_DLL_ID = 50,
		SAIA_EX_DLL_ID = 64,
		OPC_DLL_ID = 70,
		DDE_DLL_ID,
		OMRON_DLL_ID = 75,
		IWKA_DLL_ID = 80,
		UPS_DLL_ID = 82,
		ELECTRICITY_DLL_ID = 84,
		MODBUS_TCP_DLL_ID,
		JCI_DLL_ID,
		EPS_SEMERAK_UDP_DLL_ID = 100,
		BAC_NET_DLL_ID = 102,
		LINDE_DLL_ID,
		HAUSER_DLL_ID = 105,
		ELINK_DLL_ID = 108,
		NOVAPRO_DLL_ID = 111,
		FUJITSU_DLL_ID,
		ADC_DLL_ID = 256,
		ALVOTIX_LINK_DLL_ID = 115,
		SSCP_DLL_ID = 117
	}
}
