/*
 * Caldelio M50x analog ranges, with explicit codes 10 through 15 rather than starting from 0.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioM50xAnalogType
    {
        Voltage_10V = 10,
        Voltage_5V = 11,
        Voltage_1V = 12,
        Voltage_p5V = 13,
        Voltage_p15V = 14,
        Current_20mA = 15
    }
}
