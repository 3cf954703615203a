namespace RALROVO.Core.Collections.Groups
{
    /// <summary>
    /// Enum of iterator kind.
    /// </summary>
    public enum EnumeratorKind
    {
        /// <summary>
        /// Pre-order tree traversal.
        /// </summary>
        Pre = 0,
        /// <summary>
        /// Post-order tree traversal.
        /// </summary>
        Post = 1
    }
}
