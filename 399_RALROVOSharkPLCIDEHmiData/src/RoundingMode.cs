/*
 * Rounding strategy choice; an unset field defaults to Truncate, the zero member.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public enum RoundingMode
    {
        Truncate,
        Floor,
        Round,
        Ceiling
    }
}
