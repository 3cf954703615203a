namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Represents a container which holds an object with permissions.
    /// </summary>
    public interface IContainerOfObjectWithPermission
    {
        /// <summary>
        /// Returns the contained object with permissions.
        /// </summary>
        object ObjectWithPermission { get; }
    }
}
