/*
 * Tag that merges another tag into itself, reporting a bool result.
 */
namespace RALROVO.Core.Extensibility
{
  public interface ITag
  {
    bool Merge(ITag other);
  }
}
