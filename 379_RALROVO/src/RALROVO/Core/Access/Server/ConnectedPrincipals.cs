using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Principal;
using System.Threading.Tasks;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;

namespace RALROVO.Core.Access.Server
{
    /// <summary>
    /// This class is a thread safe storage containing all connected principals.
    /// </summary>
    public sealed class ConnectedPrincipals
    {
        // --- private constants ------------------------------------------------

        private static readonly TimeSpan m_ExpiredClientDeletionPeriod = TimeSpan.FromSeconds(15);

        // --- private members --------------------------------------------------

        private DateTime m_NextExpiredClientsDeletion;
        /// <summary>
        /// Keyed by user name for credential logins and by token id for token logins, so one user
        /// can hold several entries at once. Every access goes through a lock on this dictionary.
        /// </summary>
        private Dictionary<ConnectedPrincipalKey, ConnectedPrincipal> m_ConnectedPrincipals;

        // --- public constructor -----------------------------------------------

        public ConnectedPrincipals()
        {
            // The first sweep for expired entries happens no sooner than one period after
            // construction.
            m_NextExpiredClientsDeletion = DateTime.UtcNow + m_ExpiredClientDeletionPeriod;
            m_ConnectedPrincipals = new Dictionary<ConnectedPrincipalKey, ConnectedPrincipal>();
        }

        // --- public methods ----------------------------------------------------


        /// <summary>
        /// Looks at the storage with already done authentications and returns the corresponding connected principal.
        /// If the required authentication is still not stored in the storage, user autentication is processed.
        /// If the autentication fails, <see cref="System.Security.Authentication.InvalidCredentialException"/> 
        /// exception is thrown. Otherwise, the connected principal is created, stored and returned.
        /// </summary>
        public async Task<ConnectedPrincipal> GetOrAskForAuthenticationAndCreate(
            ServerCredentials credentials, AuthenticateAndCreateConnectedPrincipalAsyncDelegate authenticateAndCreatePrincipal)
        {
            bool reauthenticationWanted;
            ConnectedPrincipal connectedPrincipal;

            // try quick authentication
            lock (m_ConnectedPrincipals)
            {
                // A hit both returns the cached principal and, in the same pass, may sweep other
                // expired entries, all under one lock.
                connectedPrincipal = GetProlongedPrincipalsAndRemoveExpired_ReqLock(DateTime.UtcNow, credentials, out reauthenticationWanted);
                if (connectedPrincipal != null) return connectedPrincipal;
            }

            // False only when a cached entry exists but the password hash differs; then no
            // authentication is attempted and the method throws below.
            if (reauthenticationWanted)
                connectedPrincipal = await authenticateAndCreatePrincipal(credentials);

            // The authentication delegate runs outside the lock, so two callers can authenticate
            // the same key at once; the indexer makes the later result overwrite the earlier one
            // instead of throwing.
            if (connectedPrincipal is ConnectedPrincipal) lock (m_ConnectedPrincipals)
                {
                    // The expiry is set here rather than by the delegate, so every stored
                    // principal gets a full reauthentication period from the moment it is stored.
                    connectedPrincipal.ExpirationAndReauthenticationTime_ReqConnectionsLock = DateTime.UtcNow + ConnectedPrincipal.ReauthenticationPeriod;
                    m_ConnectedPrincipals[connectedPrincipal.PrincipalKey] = connectedPrincipal;
                }
            else
                throw new InvalidCredentialException("Bad credentials.");

            return connectedPrincipal;
        }

        /// <summary>
        /// This method is useful when any user belonging to the connected principals 
        /// has been updated and its reauthentication is wanted.
        /// </summary>
        public void RemoveConnectedPrincipals(string userName)
        {
            List<ConnectedPrincipalKey> principalKeys = null;

            lock (m_ConnectedPrincipals)
            {
                // Keys are gathered first and removed afterwards, because removing from a
                // Dictionary while enumerating it throws.
                foreach (ConnectedPrincipal principal in m_ConnectedPrincipals.Values)
                {
                    if( principal.Principal.Identity.Name == userName)
                    {
                        if (principalKeys == null) principalKeys = new List<ConnectedPrincipalKey>();
                        principalKeys.Add(principal.PrincipalKey);
                    }
                }
                if (principalKeys != null) for (int i = 0; i < principalKeys.Count; i++) m_ConnectedPrincipals.Remove(principalKeys[i]);
            }
        }

        /// <summary>
        /// This method is useful when the client has been disconnected and
        /// whole client's login information should be removed.
        /// </summary>
        public void RemoveConnectedPrincipalByToken(string tokenId)
        {
            lock (m_ConnectedPrincipals)
            {
                // Only token-based entries are removed; a credential entry whose name equals the
                // token id is left alone.
                m_ConnectedPrincipals.Remove(new ConnectedPrincipalKey(false, tokenId));
            }
        }
        
        /// <summary>
        /// This method is able to fill an input table with current end users logins
        /// only if count of them is not equal to the original count.
        /// </summary>
        /// <param name="count">As much as possible the latest count of connected principals.</param>
        /// <param name="table">Table to be filled.</param>
        /// <returns>Input <paramref name="table"/> has been filled if<c>true</c>.</returns>
        internal bool FillActivePrincipalNamesIfCountNotEqual(int count, bool clearTable, Dictionary<ConnectedPrincipalKey, bool> table)
        {
            lock (m_ConnectedPrincipals)
            {
                // Comparing counts is a cheap change test: if the caller's count already matches,
                // the table is left untouched and false is returned. A removal balanced by an
                // addition leaves the count equal and goes unnoticed.
                if (count != m_ConnectedPrincipals.Count)
                {
                    if (clearTable) table.Clear();
                    foreach (ConnectedPrincipalKey key in m_ConnectedPrincipals.Keys) table[key] = true;
                    return true;
                }
                return false;
            }
        }

        /// <param name="removeExpiredConnections">Expired connections are treated as not connected when <c>true</c>.</param>
        public int GetCount(bool removeExpiredConnections)
        {
            int currentCount;
            lock (m_ConnectedPrincipals)
            {
                if (removeExpiredConnections) RemoveExpiredPrincipals_ReqLock();
                currentCount = m_ConnectedPrincipals.Count;
            }
            return currentCount;
        }
        
        // -- private helper methods ------------------------------

        private void RemoveExpiredPrincipals_ReqLock()
        {
            bool reauthenticationWanted;
            // Passing null credentials skips the lookup, so only the periodic sweep runs, and only
            // once its period has passed.
            GetProlongedPrincipalsAndRemoveExpired_ReqLock(DateTime.UtcNow, null, out reauthenticationWanted);
        }

        /// <summary>
        /// First prolongs and returns connected principal corresponding to input <paramref name="credentials"/> in this storage.
        /// Concurrently, other old principals are also being cleaned up.
        /// </summary>
        private ConnectedPrincipal GetProlongedPrincipalsAndRemoveExpired_ReqLock(DateTime utcNow, ServerCredentials? credentials, out bool reauthenticationWanted)
        {
            // Defaults to true, so a missing or expired entry leads to a full authentication by
            // the caller.
            reauthenticationWanted = true;
            ConnectedPrincipal connectedPrincipal = null;

            if( credentials is ServerCredentials )
            {
                ConnectedPrincipalKey key;
                // The name takes precedence: when both a name and a token are set, the entry is
                // looked up by name.
                if (credentials.Value.Name != null) key = new ConnectedPrincipalKey(true, credentials.Value.Name);
                else if (credentials.Value.Token != null) key = new ConnectedPrincipalKey(false, credentials.Value.Token);
                else throw new InvalidCredentialException("Credentials or token must be used.");

                if (m_ConnectedPrincipals.TryGetValue(key, out connectedPrincipal))
                {
                    // An expired entry is dropped at once, even when the periodic sweep is not yet
                    // due.
                    if (connectedPrincipal.ExpirationAndReauthenticationTime_ReqConnectionsLock <= utcNow)
                    {
                        m_ConnectedPrincipals.Remove(key);
                        connectedPrincipal = null;
                    }
                    else if (key.CredentialsBased)
                    {
                        // check password
                        DataHash hash = new PasswordEntry(credentials.Value.PasswordEncoding, credentials.Value.Password).ComputeHash();
                        // Every cached credential hit re-hashes the supplied password and compares
                        // it with the stored hash, so a changed password cannot reuse a cached
                        // login.
                        if (hash != connectedPrincipal.PasswordHash)
                        {
                            reauthenticationWanted = false; // bad password, no reason for reauthentication.
                            connectedPrincipal = null;
                        }
                    }
                }
            }

            // check all principals if there are some that have expired
            if (m_NextExpiredClientsDeletion <= utcNow)
            {
                // Sweeps are throttled to at most one every 15 seconds, so a lookup does not scan
                // the whole dictionary each time.
                m_NextExpiredClientsDeletion = utcNow + m_ExpiredClientDeletionPeriod;

                List<ConnectedPrincipal> expired = null;
            
                foreach (ConnectedPrincipal principal in m_ConnectedPrincipals.Values)
                {
                    if (principal.ExpirationAndReauthenticationTime_ReqConnectionsLock <= utcNow)
                    {
                        if (expired == null) expired = new List<ConnectedPrincipal>();
                        expired.Add(principal);
                    }
                }
                if (expired != null)
                    for (int i = 0; i < expired.Count; i++)
                        m_ConnectedPrincipals.Remove(expired[i].PrincipalKey);
            }

            return connectedPrincipal;
        }

        public void GetStats(out int totalConnectedPrincipalCount, out int totalTokenCount, out int totalCredentialCount, out int uniqueCredentialCount)
        {
            totalTokenCount = totalCredentialCount = 0;
            // A user with both a credential entry and token entries is counted once here, because
            // the count is taken by principal id.
            Dictionary<Guid, bool> uniqueCredentials = new Dictionary<Guid, bool>();

            lock (m_ConnectedPrincipals)
            {
                totalConnectedPrincipalCount = m_ConnectedPrincipals.Count;

                foreach (KeyValuePair<ConnectedPrincipalKey, ConnectedPrincipal> pair in m_ConnectedPrincipals)
                {
                    uniqueCredentials[pair.Value.Principal.Id] = true;
                    if (pair.Key.CredentialsBased) totalCredentialCount++;
                    else totalTokenCount++;
                }
            }
            uniqueCredentialCount = uniqueCredentials.Count;
        }

        public void Clear()
        {
            lock(m_ConnectedPrincipals) m_ConnectedPrincipals.Clear();
        }
    }
}
