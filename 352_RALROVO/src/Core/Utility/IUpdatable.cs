/*
 * Updates this object from a source of reference type T and returns a bool result.
 */
namespace RALROVO.Core.Utility
{
    public interface IUpdatable<T> where T : class
    {
        bool Update(T source);
    }
}
