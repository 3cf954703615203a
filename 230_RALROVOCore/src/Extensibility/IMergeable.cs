/*
 * Merges another mergeable into this one, reporting the result as a bool.
 */
namespace RALROVO.Core.Extensibility
{
  public interface IMergeable
  {
    bool Merge(IMergeable other);
  }
}
