/*
 * Names the overall state codes, each set explicitly. Values 0 to 27, 30 to 38 and 98 to 101 are
 * named; 28, 29 and 39 to 97 are not. Such a number cast to GlobalState has no name,
 * Enum.IsDefined reports false for it, and ToString prints the digits.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora
{
	public enum GlobalState
	{
		SendingParameters	= 0,
		WaitSunGrid         = 1,
		CheckingGrid        = 2,
		MeasuringRiso       = 3,
		DcDcStart           = 4,
		InverterStart       = 5,
		Run                 = 6,
		Recovery            = 7,
		Pause               = 8,
		GroundFault         = 9,
		OTHFault            = 10,
		AddressSetting		= 11,
		SelfTest            = 12,
		SelfTestFail        = 13,
		SensorTest          = 14,
		LeakFault           = 15,
		WaitForManRst		= 16,
		IntE026             = 17,
		IntE027             = 18,
		IntE028             = 19,
		IntE029             = 20,
		IntE030             = 21,
		SendingWindTable	= 22,
		FailSendTable		= 23,
		UTHFault			= 24,
		RemoteOff			= 25,
		InterlockFail       = 26,
		ExecAutotest		= 27,
		/// <summary>
		/// Numbering skips 28 and 29 before this member.
		/// </summary>
		WaitSun             = 30,
		TemperatureFault	= 31,
		FanStaucked         = 32,
		IntComFail          = 33,
		SlaveInsertion      = 34,
		DCSwitchOpen		= 35,
		TRASSwitchOpen      = 36,
		MasterExclusion     = 37,
		AutoExclusion		= 38,
		ErasingIntEeprom    = 98,
		ErasingExtEeprom	= 99,
		CountingEeprom      = 100,
		Freeze				= 101
	}
}
