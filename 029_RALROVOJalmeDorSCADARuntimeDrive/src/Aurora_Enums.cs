/*
 * Gives names to fixed integer codes used by the driver: requested states, driver states, reported
 * inverter, DC/DC and alarm states, wind table fields, transmission results, energy periods and
 * measurement selectors. Every member has an explicit value, so casts to and from int follow those
 * numbers rather than declaration order.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora
{
    public enum StateRequest
    {
        InverterState   = 0,
        DcDcChannel1    = 1,
        DcDcChannel2    = 2,
        AlarmState      = 3
    }

    public enum DriverState
    {
        Init            = 0,
        ReadResponse    = 1,
        SendAck         = 2,
        Error           = 3,
        Stop            = 4
    }

    /// <summary>
    /// Only 0 and 2 are named. Any other code cast to this type is still a valid value but has no
    /// name, so ToString gives the digits and a switch over the members falls to its default.
    /// </summary>
    public enum InverterState
    {
        StandBy     = 0,
        Run			= 2
    }

    /// <summary>
    /// Named codes are 0, 2 and 7; other numbers are unnamed, as in InverterState.
    /// </summary>
    public enum DcDcState
    {
        DcDcOff     = 0,
        MPPT        = 2,
        InputLow    = 7
    }

    /// <summary>
    /// Only zero has a name, so every non-zero code cast here is unnamed.
    /// </summary>
    public enum AlarmState
    {
        NoAlarm     = 0
    }

    public enum WindTableParameter
    {
        VoltageFrequency    = 0,
        PowerValue          = 1,
        MFactor             = 2,
        QFactor             = 3,
        EmptyCellFlag       = 4
    }

    /// <summary>
    /// Ok is 0 and every other named result lies in 51 to 58; 1 to 50 have no member.
    /// </summary>
    public enum TransmissionState
    {
        Ok                  = 0,
        NotImplemented      = 51,
        VarDoesntExist      = 52,
        VarOutOfRange		= 53,
        EepromInaccesible   = 54,
        NoServiceMode       = 55,
        CannotSendCmd       = 56,
        NotExecuted         = 57,
        VarNotAvail         = 58
    }

	/// <summary>
	/// The member names match CumulatedFloatEnergy, but not all the values do. CurrentDay and
	/// CurrentWeek are 0 and 1 here and 1 and 2 there, so converting between the two by casting the
	/// number shifts the period. Here 2 and 5 are unnamed.
	/// </summary>
	public enum CumulatedEnergy
	{
		CurrentDay          = 0,
		CurrentWeek         = 1,
		CurrentMonth        = 3,
		CurrentYear         = 4,
		TotalEnergy         = 6,
		PartialEnergy       = 7
	}

	public enum CumulatedFloatEnergy
	{
		CurrentDay          = 1,
		CurrentWeek         = 2,
		CurrentMonth        = 3,
		CurrentYear         = 4,
		TotalEnergy         = 6,
		PartialEnergy       = 7
	}
	
	/// <summary>
	/// No member has the values 10 to 20, 24, 66 to 76 or 80 to 94. Fan speeds appear twice: as 53
	/// to 57, and as the seven _v5 members at 95 to 101.
	/// </summary>
	public enum DspReading
	{
		GridVoltage			= 1,
		GridCurrent			= 2,
		GridPower			= 3,
        Frequency           = 4,
		Vbulk				= 5,
		IleakDcDc			= 6,
		IleakInv			= 7,
		Pin1				= 8,
		Pin2				= 9,
		InverterTemperature = 21,
		BoosterTemperature  = 22,
		Input1Voltage       = 23,
		Input1Current       = 25,
		Input2Voltage       = 26,
		Input2Current       = 27,
        GridVoltageDcDc     = 28,
        GridFrequencyDcDc   = 29,
        IsolationResistance = 30,
        VbulkDcDc           = 31,
        AverageGridVoltage  = 32,
        VbulkMid            = 33,
        PowerPeak           = 34,
        PowerPeakToday      = 35,
        GridVoltageNeutral  = 36,
        WindGenFrequency    = 37,
        GridVoltageNeutralPhase = 38,
        GridCurrentPhaseR   = 39,
        GridCurrentPhaseS   = 40,
        GridCurrentPhaseT   = 41,
        FrequencyPhaseR     = 42,
        FrequencyPhaseS     = 43,
        FrequencyPhaseT     = 44,
        VbulkPos            = 45,
        VbulkNeg            = 46,
        SupervisorTemp      = 47,
        AlimTemperature     = 48,
        HeatSinkTemperature = 49,
        Temperature1        = 50,
        Temperature2        = 51,
        Temperature3        = 52,
        Fan1Speed           = 53,
        Fan2Speed           = 54,
        Fan3Speed           = 55,
        Fan4Speed           = 56,
        Fan5Speed           = 57,
        PowerSaturationLimit = 58,
        RiferimentoAnelloBulk = 59,
        Vpanelmicro         = 60,
        GridVoltagePhaseR   = 61,
        GridVoltagePhaseS   = 62,
        GridVoltagePhaseT   = 63,
        PowerLimit          = 64,
        CosFi               = 65,
        ActualPowerVsNominalPowerRatio = 77,
        NominalPower        = 78,
        AverageGndVoltage   = 79,
        Fan1Speed_v5        = 95,
        Fan2Speed_v5        = 96,
        Fan3Speed_v5        = 97,
        Fan4Speed_v5        = 98,
        Fan5Speed_v5        = 99,
        Fan6Speed_v5        = 100,
        Fan7Speed_v5        = 101
    }
}
