namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Represents a simple tag which indicates metadata about the item . This metadata defines behavior of several algorithms like Merge or Exclusive.
    /// </summary>
    public interface ITag
    {
        /// <summary>
        /// Merges this tag marker with the other.
        /// </summary>
        /// <param name="other">other tag marker</param>
        /// <returns>true if successfull; otherwise false</returns>
        bool Merge(ITag other);
    }
}
