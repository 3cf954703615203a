namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Represents type of the security permission owner.
    /// </summary>
    public enum PermissionOwnerType
    {
        /// <summary>
        /// Owner of the permission is identified and authenticated user.
        /// </summary>
        User,
        /// <summary>
        /// Owner of the permission is group of the identified and authenticated users.
        /// </summary>
        Group,
        /// <summary>
        /// Owner of the permission is everyone. That includes identified and authenticated users.
        /// </summary>
        Everyone,
        // an owner named by role (the SCADA project read/write roles, 414)
        Role
    }
}
