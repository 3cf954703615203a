namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Generic user identity interface. 
    /// </summary>
    public interface IRalrovoPrincipal
    {
        /// <summary>
        /// The identity of the current principal.
        /// </summary>
        IRalrovoIdentity Identity { get; }

        /// <summary>
        /// Determines whether the current principal belongs to any of the Application Server roles.
        /// </summary>
        /// <param name="groupName">The name of the group.</param>
        /// <returns>true when the current principal is a member of the specified group; otherwise, false.</returns>
        bool IsInGroup(string groupName);

        /// <summary>
        /// Determines whether the current principal belongs to any of the Application Server roles.
        /// </summary>
        /// <param name="domainName">Name of the security domain. Can be null or empty.</param>
        /// <param name="groupName">The name of the group.</param>
        /// <returns>true when the current principal is a member of the specified group; otherwise, false.</returns>
        bool IsInGroup(string domainName, string groupName);
    }
}
