using System;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Server
{
    /// <summary>
    /// Special thread-safe generic container expected for client specific data storage.
    /// </summary>
    public abstract class ConnectedPrincipalStates<T> where T : ConnectedPrincipalState
    {
        // --- protected delegates ------------------------------------------

        protected delegate T CreateConnectedState_CalledUnderPrincipalStatesLock_Delegate(ConnectedPrincipal connectedPrincipal);

        // --- public constructor --------------------------------------

        public ConnectedPrincipalStates(ConnectedPrincipals connectedPrincipals)
        {
            // Reads and writes of the per-session states are guarded by locking this dictionary.
            m_PrincipalStates = new Dictionary<ConnectedPrincipalKey, T>();
            // A scratch set of the keys currently connected, refilled from the shared storage only
            // when the counts differ.
            m_ActiveConnectedPrincipals = new Dictionary<ConnectedPrincipalKey, bool>();
            m_ConnectedPrincipals = connectedPrincipals;
        }

        // --- protected members ------------------------------------------
            
        protected Dictionary<ConnectedPrincipalKey, T> m_PrincipalStates;     // The key is dictionary key stored in this object.

        // --- private members ------------------------------------------

        private Dictionary<ConnectedPrincipalKey, bool> m_ActiveConnectedPrincipals;
        private ConnectedPrincipals m_ConnectedPrincipals;

        // --- protected methods ----------------------------------------------------

        protected T EnsurePrincipalState(ConnectedPrincipal connectedPrincipal, CreateConnectedState_CalledUnderPrincipalStatesLock_Delegate stateCreator)
        {
            lock (m_PrincipalStates)
            {
                // The state count is passed as the "known" count, so the active-key table is
                // refilled only when the number of states differs from the number of connected
                // principals.
                bool removed = m_ConnectedPrincipals.FillActivePrincipalNamesIfCountNotEqual(m_PrincipalStates.Count, true, m_ActiveConnectedPrincipals);
                // Runs only when the table was refilled, and drops states whose key is no longer
                // connected.
                if (removed) DeleteStatesWithoutConnectedCredential_ReqStatesLock();

                T principalState;
                if (!m_PrincipalStates.TryGetValue(connectedPrincipal.PrincipalKey, out principalState))
                {
                    // add new principal shortcut.
                    principalState = stateCreator(connectedPrincipal);
                    m_PrincipalStates.Add(connectedPrincipal.PrincipalKey, principalState);
                }
                else
                {
                    // when old deprecated old password or changed revision, then overwrite by new principal state.
                    if (principalState.Principal.PrincipalHash != connectedPrincipal.Principal.PrincipalHash ||
                        principalState.RevisionHash != connectedPrincipal.RevisionHash)
                    {
                        principalState = stateCreator(connectedPrincipal);
                        m_PrincipalStates[connectedPrincipal.PrincipalKey] = principalState;
                    }
                }
                return principalState;
            }
        }

        /// <summary>
        /// When <c>EnsurePrincipalState</c> is called, the 2 shortest method calls in its body guarantee,
        /// that connected login credentials shortcuted in the <c>m_ActiveConnectedPrincipals</c>
        /// are either the same as those in <c>ConnectedSharedDataStorage.ConnectedPrincipals</c>
        /// or the message has been already removed from the <c>m_PrincipalStates</c>.
        /// </summary>
        protected void DeleteStatesWithoutConnectedCredential_ReqStatesLock()
        {
            List<T> removedStates = null;
            foreach (KeyValuePair<ConnectedPrincipalKey, T> pair in m_PrincipalStates)
            {
                if (!m_ActiveConnectedPrincipals.ContainsKey(pair.Key))
                {
                    if (removedStates == null) removedStates = new List<T>();
                    removedStates.Add(pair.Value);
                }
            }
            // Removal is deferred until after the loop because removing during enumeration throws.
            if (removedStates != null) for (int i = 0; i < removedStates.Count; i++) m_PrincipalStates.Remove(removedStates[i].PrincipalKey);
        }


        public void Clear()
        {
            lock(m_PrincipalStates) m_PrincipalStates.Clear();
        }
    }
}
