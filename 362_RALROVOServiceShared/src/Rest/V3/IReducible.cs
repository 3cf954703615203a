/*
 * Contract for values that report whether any sub-value is set and can reduce to a nullable
 * result.
 */
namespace RALROVO.Service.Shared.Rest.V3
{
    public interface IReducible<T>
    {
        bool HasAnySubValue { get; }

        NullableStruct<T> Reduce();
    }
}
