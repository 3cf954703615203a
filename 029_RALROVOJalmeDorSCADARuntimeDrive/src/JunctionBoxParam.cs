/*
 * Names the junction-box parameter codes 0 to 16, with no gaps.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora
{
    public enum JunctionBoxParam
    {
        /// <summary>
        /// Current0 to Current9 equal 0 to 9, so casting a channel index n in that range gives
        /// CurrentN directly.
        /// </summary>
        Current0            = 0,
        Current1            = 1,
        Current2			= 2,
        Current3			= 3,
        Current4			= 4,
        Current5			= 5,
        Current6			= 6,
        Current7			= 7,
        Current8			= 8,
        Current9			= 9,
        Tint                = 10,
        GlobalParallelVoltage = 11,
        AnalogIn1			= 12,
        AnalogIn2			= 13,
        AnalogIn3			= 14,
        AnalogIn4			= 15,
        GlobalStringCurrent = 16
    }
}
