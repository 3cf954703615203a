namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Defines the behaviour of the merging algorithm.
    /// </summary>
    public enum MergeOperation
    {
        /// <summary>
        /// Merges two items if they are similar.
        /// </summary>
        Merge = 0,

        /// <summary>
        /// The same items are merged as well. However, if the item is marked with <tt>Exclusive</tt> tag, the inner items are excluded
        /// from the result if their parent doesnt exists any more.
        /// </summary>
        Exclusive = 1
    }
}
