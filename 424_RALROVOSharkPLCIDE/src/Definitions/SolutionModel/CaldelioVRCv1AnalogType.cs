/*
 * Five v1 ranges with implicit codes 0 to 4, unlike the explicit v2 codes.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioVRCv1AnalogType
    {
        Current_0_20mA,
        Resistance_200Ohm,
        Voltage_0_10V,
        Resistance_1600Ohm,
        Resistance_5000Ohm
    }
}
