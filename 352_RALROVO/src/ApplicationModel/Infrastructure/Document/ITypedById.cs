/*
 * Contract for objects that expose a string TypeId naming their type.
 */
namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public interface ITypedById
    {
        string TypeId { get; }
    }
}
