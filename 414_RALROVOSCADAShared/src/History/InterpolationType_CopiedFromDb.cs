/*
 * Ways to fill gaps in history; the names pair a border rule with an inner rule.
 */
namespace RALROVO.SCADA.Shared.History
{
    public enum InterpolationType_CopiedFromDb
    {
        None = 0,
        MissingBorderDefaultInnerDefault,
        MissingBorderDefaultInnerInterpolate,
        MissingBorderInterpolateInnerInterpolate,
        MissingBorderOmittedInnerOmitted,
        MissingBorderCopyInnerCopy,
    }
}
