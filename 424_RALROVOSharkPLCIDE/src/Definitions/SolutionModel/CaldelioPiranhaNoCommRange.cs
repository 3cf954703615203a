/*
 * Piranha no-communication time range: short (0) or long (1).
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioPiranhaNoCommRange
    {
        ShortTime = 0,
        LongTime = 1
    }
}
