/*
 * Null-check operators for scalar request conditions, with explicit numeric values.
 */
namespace RALROVO.Service.Shared.Rest.V3
{
    public enum RequestConditionOperatorScalarWithImplicitV3
    {
        IsNull = 0,
        IsNotNull = 1,
        IsNullOrEmpty = 2,
    }
}
