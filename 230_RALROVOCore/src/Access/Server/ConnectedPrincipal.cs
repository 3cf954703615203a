using System;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.Core.Access.Server
{
    /// <summary>
    /// Represents an authenticated object.
    /// </summary>
    public sealed class ConnectedPrincipal
    {
        /// <summary>
        /// Key of this object in the connected principals list.
        /// </summary>
        private ConnectedPrincipalKey m_PrincipalKey;

        /// <summary>
        /// Last time the instance was used.
        /// </summary>
        private DateTime m_LastUseTime;

        /// <summary>
        /// Reauthentication time. Used only in token based authentication mode.
        /// Moment when subsequent user identity verification will be requested.
        /// </summary>
        private DateTime m_ExpirationAndReauthenticationTime;

        /// <summary>
        /// Principal itself.
        /// </summary>
        private PrincipalBase m_Principal;

        /// <summary>
        /// Password hash the principal was authorized with in username / password authentication mode.
        /// </summary>
        private DataHash m_PasswordHash;

        /// <summary>
        /// Revision hash of the principal model with which the principal has been associated.
        /// </summary>
        private Guid m_RevisionHash;

        /// <summary>
        /// Gets the key of this object in the connected principals list.
        /// </summary>
        public ConnectedPrincipalKey PrincipalKey { get { return m_PrincipalKey; } }

        /// <summary>
        /// Gets the principal itself.
        /// </summary>
        public PrincipalBase Principal { get { return m_Principal; } }

        /// <summary>
        /// Gets the revision hash of the principal model with which the principal has been associated.
        /// </summary>
        public Guid RevisionHash { get { return m_RevisionHash; } }

        /// <summary>
        /// Gets and sets the reauthentication time. Access is always synchronized with m_Connections lock object.
        /// Used only in token based authentication mode.
        /// Moment when subsequent user identity verification will be requested.
        /// </summary>
        internal DateTime ExpirationAndReauthenticationTime_ReqConnectionsLock { get { return m_ExpirationAndReauthenticationTime; } set { m_ExpirationAndReauthenticationTime = value; } }

        /// <summary>
        /// Gets and sets the last time the connected principal was used. Access to this member is always synchronized
        /// with m_Connections lock object.
        /// </summary>
        internal DateTime LastUseTime_ReqConnectionsLock { get { return m_LastUseTime; } set { m_LastUseTime = value; } }

        /// <summary>
        /// Gets and sets the password hash the principal was authorized with in username / password authentication mode.
        /// </summary>
        public DataHash PasswordHash { get { return m_PasswordHash; } internal set { m_PasswordHash = value; } }

        /// <summary>
        /// Private parameterless constructor; external callers must supply a principal.
        /// </summary>
        private ConnectedPrincipal()
        {
        }

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        public ConnectedPrincipal(PrincipalBase principal, PasswordEntry password, Guid revisionHash)
        {
            // The first key argument is true for password logins and false in the token
            // constructor, so the two kinds of key stay apart.
            m_PrincipalKey = new ConnectedPrincipalKey(true, principal.Identity.Fullname);
            // MinValue means the reauthentication time has already passed until someone sets it.
            m_ExpirationAndReauthenticationTime = DateTime.MinValue;
            m_Principal = principal;
            m_RevisionHash = revisionHash;
            // Only a hash of the password entry is stored on the instance.
            m_PasswordHash = password.ComputeHash();
        }

        /// <summary>
        /// Token logins store no password hash, so PasswordHash stays null.
        /// </summary>
        public ConnectedPrincipal(PrincipalBase principal, string token, Guid revisionHash)
        {
            m_PrincipalKey = new ConnectedPrincipalKey(false, token);
            m_ExpirationAndReauthenticationTime = DateTime.MinValue;
            m_RevisionHash = revisionHash;
            m_Principal = principal;
        }

        /// <summary>
        /// Defines how long the login token is valid.
        /// </summary>
        internal static readonly TimeSpan ReauthenticationPeriod = TimeSpan.FromSeconds(30);
    }
}
