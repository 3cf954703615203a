/*
 * Child with a tree Depth and an AbsoluteOrder position within the tree.
 */
namespace RALROVO.ApplicationModel
{
    public interface ITreeOrder<out T> : IChild<T>
    {
        int Depth { get; }

        int AbsoluteOrder { get; }
    }
}
