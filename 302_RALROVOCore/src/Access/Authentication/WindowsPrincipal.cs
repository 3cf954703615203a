using System;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Represents authenticated user with roles.
    /// </summary>
    [Obsolete("Used only by AS v1")]
    public partial class SessionPrincipal : PrincipalBase
    {
        /// <summary>
        /// Returns session ID or null for clients.
        /// </summary>
        public string SessionId { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SessionPrincipal(Identity identity, Guid id, IEnumerable<Group> roles) : this(null, identity, id, roles) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SessionPrincipal(string sessionId, Identity identity, Guid id, IEnumerable<Group> roles) : base (identity, id, roles, null)
        {
            // This is null when the principal was created through the constructor without a
            // session ID.
            SessionId = sessionId;
        }
    }

    /// <summary>
    /// Represents authenticated user session with roles and permissions.
    /// In new version of the server this should be used also as the session key / identity.
    /// </summary>
    /// <param name="identity">Gets the identity of the user.</param>
    /// <param name="id">Unique identification for the object this principal is created for.</param>
    /// <param name="roles">List of roles the user is in.</param>
    /// <param name="externalPermissions">List of external permissions the user is in.</param>
    public partial class SessionLessPrincipal : PrincipalBase
    {
        /// <summary>
        /// This base constructor receives the external permissions, while SessionPrincipal always
        /// passes null for them.
        /// </summary>
        public SessionLessPrincipal(IRalrovoIdentity identity, Guid id, IList<Group> roles, IEnumerable<ExternalPermission> externalPermissions) : base(identity, id, roles, externalPermissions)
        {

        }
    }
}
