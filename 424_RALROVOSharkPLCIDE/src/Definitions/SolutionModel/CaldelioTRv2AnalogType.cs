/*
 * Temperature or resistance ranges; codes 1, 3 and 5 match the TVRCv2 codes.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioTRv2AnalogType
    {
        Temperature_m50_150 = 1,
        Resistance_1600Ohm = 3,
        Resistance_5000Ohm = 5
    }
}
