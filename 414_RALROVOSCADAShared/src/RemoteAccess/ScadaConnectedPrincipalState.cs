/*
 * Holds the access state of one connected principal on the SCADA side: whether it is a server
 * admin, its kernel rights table, and an optional set of projects it is limited to. The
 * constructor passes the principal's identity to the base class and turns the project array into a
 * lookup set, which ProjectAvailable then checks. Credentials for requests forwarded on the
 * principal's behalf come from its principal key.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public class ScadaConnectedPrincipalState : ConnectedPrincipalState
    {
        /// <summary>
        /// Only the keys matter and every value is true. Null means the principal is not restricted
        /// to any project list.
        /// </summary>
        private Dictionary<Guid, bool> m_ForcedProjectWhiteList;
        private bool m_IsServerAdmin;
        private EffectiveRightsTable m_KernelRightsTable;

        public bool IsServerAdmin
        {
            get { return m_IsServerAdmin; }
        }

        public EffectiveRightsTable KernelRightsTable
        {
            get { return m_KernelRightsTable; }
        }

        public ScadaConnectedPrincipalState(ConnectedPrincipal connectedPrincipal, bool isServerAdmin, EffectiveRightsTable kernelRights, Guid[] projectWhiteList)
            : base(connectedPrincipal.Principal, connectedPrincipal.PrincipalKey, connectedPrincipal.RevisionHash)
        {
            m_IsServerAdmin = isServerAdmin;
            m_KernelRightsTable = kernelRights;
            // A null array and a zero-length array both leave the list null, so every project is
            // available. Duplicate GUIDs collapse into one key.
            if (projectWhiteList != null && projectWhiteList.Length > 0)
            {
                m_ForcedProjectWhiteList = new Dictionary<Guid, bool>(projectWhiteList.Length);
                for (int i = 0; i < projectWhiteList.Length; i++)
                {
                    m_ForcedProjectWhiteList[projectWhiteList[i]] = true;
                }
            }
            else
            {
                m_ForcedProjectWhiteList = null;
            }
        }

        public bool ProjectAvailable(Guid projectGuid)
        {
            // Example: with no list, any GUID gives true. With a list of {A, B}, A gives true and
            // C gives false.
            return m_ForcedProjectWhiteList == null || m_ForcedProjectWhiteList.ContainsKey(projectGuid);
        }

        /// <summary>
        /// The credentials a request forwarded on this principal's behalf carries: its token when
        /// the principal connected by token. A login-and-password connection keeps no password
        /// (only its hash), so it gives the empty credentials, which the kernel does not accept.
        /// </summary>
        public ServerCredentials ConvertToClientCredentialsForRequest()
        {
            // A token-based key whose Id is null or empty also gives the empty credentials.
            return PrincipalKey.CredentialsBased || string.IsNullOrEmpty(PrincipalKey.Id) ? ServerCredentials.Empty : new ServerCredentials(PrincipalKey.Id);
        }
    }
}
