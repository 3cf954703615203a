namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Represents a base interface for mergeable objects.
    /// </summary>
    public interface IMergeable
    {
        /// <summary>
        /// Merges this object with the other object.
        /// </summary>
        /// <param name="other">other object</param>
        /// <returns>true if successfull; otherwise false</returns>
        bool Merge(IMergeable other);
    }
}
