/*
 * Five analog ranges coded 1 to 5; the TRv2 enum reuses codes 1, 3 and 5.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioTVRCv2AnalogType
    {
        Temperature_m50_150 = 1,
        Voltage_0_10V = 2,
        Resistance_1600Ohm = 3,
        Current_0_20mA = 4,
        Resistance_5000Ohm = 5,
    }
}
