/*
 * Digital input sample periods, coded 0 to 3 from shortest to longest.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioPiranhaSampleRateForDi
    {
        Sample_20ns = 0,
        Sample_1ms = 1,
        Sample_3p33ms = 2,
        Sample_33p3ms = 3
    }
}
