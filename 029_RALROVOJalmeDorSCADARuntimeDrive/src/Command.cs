/*
 * Maps command names to fixed codes from 50 to 221, then defines upper-case aliases that reuse
 * nine of those codes. An alias and its target share one value, so they compare equal, and parsing
 * either name gives the same command.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora
{
    public enum Command
    {
        StateRequest                = 50,
        MeasureRequest              = 59,
        FlagsSwitchReading			= 67,
        CumFloatEnergyReading       = 68,
        DateTimeReading      		= 70,
        CumEnergyReading            = 78,
        TimersCounterReadReset		= 80,
        LastFourAlarms              = 86,
        MonitorJunctionBoxStatus    = 103,
        WindTableParamRead			= 110,
        ReadPartnerDeviceRam		= 116,
        PowerReduction				= 151,
        CosFiRequest				= 152,
        NewStateRequest				= 153,
        JunctionBoxStateRequest     = 200,
        JunctionBoxValueRequest     = 201,
        JunctionBoxDIRequest        = 221,
        // The names the address editor (030) uses
        GET_METEO_DATA = StateRequest, GET_DSP_DATA = MeasureRequest, GET_FLOAT_ENERGY = CumFloatEnergyReading, GET_CUMULATED_ENERGY = CumEnergyReading,
        /// <summary>
        /// Inside the enum body a bare StateRequest means this enum's member, value 50, not the
        /// StateRequest enum type. For a shared value, Enum.ToString may return either the alias or
        /// the original name.
        /// </summary>
        GET_TIMER_VALUE = TimersCounterReadReset, GET_MONITORING = MonitorJunctionBoxStatus, GET_WIND_TABLE_PARAMETER = WindTableParamRead,
        GET_VFDINFO = ReadPartnerDeviceRam, GET_JUNCTION_BOX_PARAMETER = JunctionBoxValueRequest,
    }
}
