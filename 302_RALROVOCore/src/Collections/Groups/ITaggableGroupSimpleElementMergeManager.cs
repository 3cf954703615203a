using RALROVO.Core.Extensibility;

namespace RALROVO.Core.Collections.Groups
{
    /// <summary>
    /// This interface can equality comparison, creation a deep copy of the item of type T and merging two items of type T which have tags on.
    /// </summary>
    public interface ITaggableGroupSimpleElementMergeManager<T>
    {
        /// <summary>
        /// This method should create an equal copy of the item.
        /// </summary>
        /// <param name="other">The item to be copied.</param>
        /// <returns>A copy of <c>other</c>.</returns>
        T CreateItemFromOtherItem(T other);

        /// <summary>
        /// This methods should determine if the two items are equal. This method is called before the merge.
        /// For instance if you are merging tests, this kind of determine is done by comparing their names.
        /// 
        /// NOTE: <see cref="EqualsForMerge"/> method should not test if any of items is allowed to be merged, it is tested internally.
        /// </summary>
        /// <param name="x">The first item to be compared.</param>
        /// <param name="y">The second item to be compared.</param>
        /// <returns>True if equal; false if not.</returns>
        bool EqualsForMerge(T x, T y);
    }
}
