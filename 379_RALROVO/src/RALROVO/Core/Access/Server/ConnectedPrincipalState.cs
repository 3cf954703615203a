using System;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.Core.Access.Server
{
    /// <summary>
    /// Base for per-session data. It records the principal, its key and the revision it was built
    /// from, so a stale state can be detected and rebuilt.
    /// </summary>
    public abstract class ConnectedPrincipalState
    {
        protected PrincipalBase m_Principal;
        protected ConnectedPrincipalKey m_PrincipalKey;
        protected Guid m_RevisionHash;

        public PrincipalBase Principal { get { return m_Principal; } }

        public ConnectedPrincipalKey PrincipalKey { get { return m_PrincipalKey; } }

        /// <summary>
        /// This readonly property corresponds to that of <see cref="AuthenticationManager.RevisionHash"/>.
        /// </summary>
        public Guid RevisionHash { get { return m_RevisionHash; } }

        /// <param name="revisionHash">This reference type should refer to the same instance as that from <see cref="AuthenticationManager"/>.</param>
        public ConnectedPrincipalState(PrincipalBase principal, ConnectedPrincipalKey principalKey, Guid revisionHash)
        {
            m_Principal = principal;
            m_PrincipalKey = principalKey;
            m_RevisionHash = revisionHash;
        }
    }
}
