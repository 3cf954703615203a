/*
 * Implements IPrincipal from an identity, a role list and an optional session id, answering role
 * checks against a private copy of the roles.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Authentication
{
    public class Principal
        : IPrincipal
    {
        string m_SessionId;

        public string SessionId
        {
            get { return m_SessionId; }
        }

        IList<string> m_Groups;
        Identity m_Identity;

        /// <summary>
        /// The session id is left null here.
        /// </summary>
        public Principal(Identity identity, IList<string> roles)
            : this(null, identity, roles)
        {
        }

        public Principal(string sessionId, Identity identity, IList<string> roles)
        {
            m_SessionId = sessionId;
            m_Identity = identity;
            // Copying the roles means later changes to the caller's list do not alter role checks,
            // and a null list throws.
            m_Groups = new List<string>(roles);
        }

        #region IPrincipal Members

        public IIdentity Identity
        {
            get { return m_Identity; }
        }

        public bool IsInRole(string role)
        {
            // Matching is exact and case-sensitive, so "Admin" does not match "admin".
            return m_Groups.Contains(role);
        }

        #endregion
    }
}
