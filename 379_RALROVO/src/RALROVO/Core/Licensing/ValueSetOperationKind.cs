/*
 * Names two kinds of value-set operation: intersection count or exact specification.
 */
namespace RALROVO.Core.Licensing
{
    public enum ValueSetOperationKind
    {
        IntersectionCount,
        ExactSpecification
    }
}
