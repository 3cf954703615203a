using RALROVO.Core.Extensibility;

namespace RALROVO.Core.Collections.Groups
{
  public interface ITaggableGroupSimpleElementMergeManager<T>
  {
    /// <summary>
    /// Vytvoreni nove polozky. Typicky pri vytvareni noveho SimpleElem.
    /// </summary>
    T CreateItemFromOtherItem(T other);

    /// <summary>
    /// Decides whether two items are to be merged into one.
    /// </summary>
    bool EqualsForMerge(T x, T y);
  }
}
