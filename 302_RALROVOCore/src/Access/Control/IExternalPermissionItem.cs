namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Represents a permission item created from an external permission.
    /// </summary>
    public interface IExternalPermissionItem
    {
        /// <summary>
        /// Gets or sets information about the external permission the item was created from.
        /// </summary>
        ExternalPermissionInfo ExternalPermissionInfo { get; set; }
    }
}
