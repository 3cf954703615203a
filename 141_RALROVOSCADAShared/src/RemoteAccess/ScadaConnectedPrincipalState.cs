/*
 * Connection state of a principal that adds a server-admin flag, a kernel rights table and an
 * optional project whitelist limiting what ProjectAvailable reports.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public class ScadaConnectedPrincipalState : ConnectedPrincipalState
    {
        /// <summary>
        /// Used as a set of allowed project ids; null means no restriction.
        /// </summary>
        private Dictionary<Guid, bool> m_ForcedProjectWhiteList;

        private bool m_IsServerAdmin;

        public bool IsServerAdmin
        {
            get { return m_IsServerAdmin; }
        }

        private EffectiveRightsTable m_KernelRightsTable;


        public EffectiveRightsTable KernelRightsTable
        {
            get { return m_KernelRightsTable; }
        }


        public ScadaConnectedPrincipalState(ConnectedPrincipal connectedPrincipal, bool isServerAdmin, EffectiveRightsTable kernelRights, Guid[] projectWhiteList) : base(connectedPrincipal.Principal, connectedPrincipal.PrincipalKey, connectedPrincipal.RevisionHash)
        {
            this.m_IsServerAdmin = isServerAdmin;
            this.m_KernelRightsTable = kernelRights;
            // A null or empty whitelist array leaves the dictionary null, so every project is
            // available. Duplicates in the array simply overwrite the same key.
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
            // For example, with whitelist [A], A gives true and B gives false; with no whitelist,
            // both give true.
            return m_ForcedProjectWhiteList == null || m_ForcedProjectWhiteList.ContainsKey(projectGuid);
        }

    }

}
