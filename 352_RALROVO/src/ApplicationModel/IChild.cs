/*
 * Child contract exposing ParentInfo, which describes its parent of type T.
 */
namespace RALROVO.ApplicationModel
{
    public interface IChild<out T>
    {
        IParentInfo<T> ParentInfo { get; }
    }
}
