/*
 * Caches authenticated principals under a prefixed token or credentials key, so repeated requests
 * can skip authentication, and keeps per-key derived states in step with that cache.
 * GetOrAskForAuthenticationAndCreate looks for an unexpired entry while holding the collection
 * lock. Otherwise it awaits the caller's authentication delegate outside the lock and stores the
 * result with a 30-second expiry. Expired entries are dropped when looked up, and by a sweep that
 * runs at most once per 15 seconds. A background pass, guarded by an interlocked counter, hands
 * recently used keys to a batch delegate and writes back what it returns. ConnectedPrincipalStates
 * takes its own lock first and then the collection's lock, and prunes states whose keys are no
 * longer cached.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading.Tasks;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;

namespace RALROVO.Core.Access.Server
{
	/// <summary>
	/// Represents a principal within a collection of connected principals.
	/// </summary>
	public sealed class ConnectedPrincipal
	{
		/// <summary>
		/// Cache key of the entry, fixed at construction from either the identity's full name or
		/// the token.
		/// </summary>
		ConnectedPrincipalKey m_PrincipalKey;
		DateTime m_LastUseTime;
		/// <summary>
		/// Stays MinValue until ConnectedPrincipals stores the entry, so an unstored instance
		/// already counts as expired under the &lt;= comparison against the current UTC time.
		/// </summary>
		DateTime m_ExpirationAndReauthenticationTime;		
		PrincipalBase m_Principal;		
		/// <summary>
		/// Set only by the credentials constructor; a lookup compares it with the hash of the
		/// supplied password before reusing the entry.
		/// </summary>
		DataHash m_PasswordHash;
		/// <summary>
		/// ConnectedPrincipalStates compares this with a state's RevisionHash to decide whether to
		/// rebuild the state.
		/// </summary>
		Guid m_RevisionHash;

		#region Time related settings.
		/// <summary>
		/// Lifetime given on each store. Example: an entry stored at t is reused by lookups before
		/// t+30s and removed by the first lookup from t+30s on.
		/// </summary>
		internal static readonly TimeSpan ReauthenticationPeriod= TimeSpan.FromSeconds(30.0);
		#endregion

		#region Properties
		public ConnectedPrincipalKey PrincipalKey
		{ 
			get { return m_PrincipalKey; } 
		}

		/// <summary>
		/// When the connection results in a login, the representing principal of the current connection scope is typically stored for subsequent operations.
		/// </summary>
		public PrincipalBase Principal
		{ 
			get { return m_Principal; } 
		}

		public Guid RevisionHash
		{ 
			get { return m_RevisionHash; } 
		}

		/// <summary>
		/// Expiration time. Also serves as updating time for session-based authentication.
		/// </summary>
		internal DateTime ExpirationAndReauthenticationTime_ReqConnectionsLock
		{
			// There is no synchronization here; every shown caller holds the lock on the
			// ConnectedPrincipals dictionary.
			get { return m_ExpirationAndReauthenticationTime; }
			set { m_ExpirationAndReauthenticationTime= value; }
		}

		/// <summary>
		/// Background principal names update time.
		/// </summary>
		internal DateTime LastUseTime_ReqConnectionsLock
		{
			// Stamped when the entry is stored; the background update selects entries whose value
			// falls within the last three update periods.
			get { return m_LastUseTime; }
			set { m_LastUseTime= value; }
		}

		/// <summary>
		/// Hash of the password used for a credentials-based login.
		/// </summary>
		public DataHash PasswordHash
		{
			get { return m_PasswordHash; }
			internal set { m_PasswordHash= value; }
		}
		#endregion

		ConnectedPrincipal()
		{
		}

		/// <summary>
		/// Keys the entry by the identity's full name with the credentials prefix and keeps only a
		/// hash of the password.
		/// </summary>
		public ConnectedPrincipal(PrincipalBase principal, PasswordEntry password, Guid revisionHash)
		{
			this.m_PrincipalKey= new ConnectedPrincipalKey(true, principal.Identity.Fullname);
			this.m_ExpirationAndReauthenticationTime= DateTime.MinValue;
			this.m_Principal= principal;
			this.m_RevisionHash= revisionHash;			
			this.m_PasswordHash= password.ComputeHash();
		}

		/// <summary>
		/// Keys the entry by the token itself, so a null or empty token throws
		/// ArgumentNullException; with no password hash, a token lookup does no password check.
		/// </summary>
		public ConnectedPrincipal(PrincipalBase principal, string token, Guid revisionHash)
		{
			this.m_PrincipalKey= new ConnectedPrincipalKey(false, token);
			this.m_ExpirationAndReauthenticationTime= DateTime.MinValue;
			this.m_RevisionHash= revisionHash;
			this.m_Principal= principal;
		}
	}

	/// <summary>
	/// Equality and hashing use only the prefixed string, so a token and a credentials id with the
	/// same text stay distinct, e.g. "T:abc" versus "C:abc".
	/// </summary>
	public struct ConnectedPrincipalKey
	{
		const string TokenPrefix= "T:";
		const string CredentialsPrefix= "C:";

		string m_Key;
		string m_Id;
		bool m_CredentialsBased;

		public string Id
		{
			get { return m_Id; }
		}

		public bool CredentialsBased
		{
			get { return m_CredentialsBased; }
		}

		/// <summary>
		/// Rejects null and empty ids alike; Id keeps the token for token keys and is null for
		/// credentials keys.
		/// </summary>
		public ConnectedPrincipalKey(bool credentials, string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException("id");
			}
			m_Id= credentials ? null : id;
			// The assignment inside the condition stores the flag and picks the prefix in one
			// step.
			m_Key= ((m_CredentialsBased= credentials) ? CredentialsPrefix :  TokenPrefix) + id;
		}

		public static bool operator == (ConnectedPrincipalKey x, ConnectedPrincipalKey y)
		{
			return x.m_Key == y.m_Key;
		}

		public static bool operator != (ConnectedPrincipalKey x, ConnectedPrincipalKey y)
		{
			return x.m_Key != y.m_Key;
		}

		public override bool Equals(object obj)
		{
			return obj is ConnectedPrincipalKey && m_Key == ((ConnectedPrincipalKey)obj).m_Key;
		}

		/// <summary>
		/// A default key has a null string: it hashes to 0 and equals only other default keys.
		/// </summary>
		public override int GetHashCode()
		{
			if (m_Key == null)
			{
				return 0;
			}
			else
			{
				return m_Key.GetHashCode();
			}
		}

		public override string ToString()
		{
			return m_Key;
		}
	}

	/// <summary>
	/// Represents a collections of connected principals.
	/// </summary>
	public sealed class ConnectedPrincipals
	{
		#region Time related settings.
		/// <summary>
		/// Minimum spacing between background passes; three periods (60 seconds) back from a pass
		/// is the cut-off for entries counted as in use.
		/// </summary>
		internal static readonly TimeSpan BackgroundUpdatePeriod= TimeSpan.FromSeconds(20);
		static readonly TimeSpan m_ExpiredClientDeletionPeriod= TimeSpan.FromSeconds(15);
		#endregion

		/// <summary>
		/// After construction it is read and written only inside
		/// UpdatePrincipalsForTokensInUseAsync, where the interlocked counter admits one pass at a
		/// time.
		/// </summary>
		DateTime m_NextBackgroundUpdate;
		DateTime m_NextExpiredClientsDeletion;
		
		/// <summary>
		/// Also serves as the lock object for the whole cache, including the entries' time fields
		/// and the sweep schedule.
		/// </summary>
		Dictionary<ConnectedPrincipalKey, ConnectedPrincipal> m_ConnectedPrincipals;
		/// <summary>
		/// Zero while no background pass runs; it is used with Interlocked as a non-blocking
		/// try-lock.
		/// </summary>
		int m_UpdatePrincipalsLock;

		public ConnectedPrincipals()
		{
			m_NextExpiredClientsDeletion= DateTime.UtcNow + m_ExpiredClientDeletionPeriod;
			m_NextBackgroundUpdate= DateTime.UtcNow + BackgroundUpdatePeriod;
			m_ConnectedPrincipals= new Dictionary<ConnectedPrincipalKey, ConnectedPrincipal>();
		}

		/// <summary>
		/// A cache hit is returned as is, without extending its expiry or last-use time. On a miss
		/// the delegate is awaited outside the lock, because await cannot appear inside a lock
		/// block. A non-null result is stamped and stored; a null result throws
		/// InvalidCredentialException.
		/// </summary>
		public async Task<ConnectedPrincipal> GetOrAskForAuthenticationAndCreate(ServerCredentials credentials, AuthenticateAndCreateConnectedPrincipalAsyncDelegate authenticateAndCreatePrincipal)
		{
			bool reauthenticationWanted;
			ConnectedPrincipal principal;

			lock (m_ConnectedPrincipals)
			{
				if ((principal= GetProlongedPrincipalsAndRemoveExpired_ReqLock(DateTime.UtcNow, credentials, out reauthenticationWanted)) != null)
				{
					return principal;
				}
			}
			
			if (reauthenticationWanted)
			{
				// Two concurrent misses for the same key can both run the delegate; the later
				// store replaces the earlier one.
				principal= await authenticateAndCreatePrincipal(credentials);
			}

			if (principal != null)
			{
				lock (m_ConnectedPrincipals)
				{
					principal.LastUseTime_ReqConnectionsLock= DateTime.UtcNow;
					principal.ExpirationAndReauthenticationTime_ReqConnectionsLock= DateTime.UtcNow + ConnectedPrincipal.ReauthenticationPeriod;
					// The stored key comes from the returned principal, so a later hit needs the
					// key built from the credentials to equal it.
					m_ConnectedPrincipals[principal.PrincipalKey]= principal;
				}
			}
			else
			{
				throw new InvalidCredentialException("Bad credentials.");
			}

			return principal;
		}

		/// <summary>
		/// Matches by identity equality and collects keys first, because removing from a Dictionary
		/// while enumerating it throws InvalidOperationException.
		/// </summary>
		public void RemoveConnectedPrincipals(IRalrovoIdentity identity)
		{
			List<ConnectedPrincipalKey> listOfKeys= null;
			lock (m_ConnectedPrincipals)
			{
				foreach (ConnectedPrincipal principal in m_ConnectedPrincipals.Values)
				{
					if (principal.Principal.Identity.Equals(identity))
					{
						if (listOfKeys == null)
						{
							listOfKeys= new List<ConnectedPrincipalKey>();
						}
						listOfKeys.Add(principal.PrincipalKey);
					}
				}
				if (listOfKeys != null)
				{
					for (int i= 0; i < listOfKeys.Count; i++)
					{
						m_ConnectedPrincipals.Remove(listOfKeys[i]);
					}
				}
			}
		}

		/// <summary>
		/// Removes a particular principal.
		/// </summary>
		public void RemoveConnectedPrincipalByToken(string tokenId)
		{
			lock (m_ConnectedPrincipals)
			{
				// An unknown token is a no-op; a null or empty one throws from the key
				// constructor.
				m_ConnectedPrincipals.Remove(new ConnectedPrincipalKey(false, tokenId));
			}
		}

		/// <summary>
		/// Compares only the counts. If they differ, every cached key is copied into table (cleared
		/// first when asked) and the method returns true. Otherwise table is left untouched and it
		/// returns false.
		/// </summary>
		internal bool FillActivePrincipalNamesIfCountNotEqual(int count, bool clearTable, Dictionary<ConnectedPrincipalKey, bool> table)
		{
			lock (m_ConnectedPrincipals)
			{
				if (count != m_ConnectedPrincipals.Count)
				{
					if (clearTable)
					{
						table.Clear();
					}
					foreach (ConnectedPrincipalKey key in m_ConnectedPrincipals.Keys)
					{						
						table[key]= true;						
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns the number of connection keys in this cache.
		/// </summary>
		/// <param name="removeExpiredConnections">If false, expired connections can be returned. Otherwise it is filtered.</param>
		public int GetCount(bool removeExpiredConnections)
		{
			lock (m_ConnectedPrincipals)
			{
				if (removeExpiredConnections)
				{
					// With no credentials, the helper runs only the scheduled sweep, and only once
					// its 15-second interval has come due.
					RemoveExpiredPrincipals_ReqLock();
				}

				return m_ConnectedPrincipals.Count;
			}
		}

		#region Non/public.
		#region Helpers
		void RemoveExpiredPrincipals_ReqLock()
		{
			bool dontCare;
			GetProlongedPrincipalsAndRemoveExpired_ReqLock(DateTime.UtcNow, default(ServerCredentials?), out dontCare);
		}

		/// <summary>
		/// The caller must hold the dictionary lock. The result is non-null only when a key could
		/// be built, the entry exists and is unexpired, and, for credentials keys, the supplied
		/// password hashes to the stored value.
		/// </summary>
		ConnectedPrincipal GetProlongedPrincipalsAndRemoveExpired_ReqLock(DateTime utcNow, ServerCredentials? credentials, out bool reauthenticationWanted)
		{
			reauthenticationWanted= true;

			// Obtains an optimistic, cached connected principal, if any.
			ConnectedPrincipal optimisticPrincipal= null;

			if (credentials != null)
			{
				bool foundKey= false;
				ConnectedPrincipalKey key= default(ConnectedPrincipalKey);

				// Item 1. Looks for a token-based principal key.
				if (credentials.Value.Token != null)
				{
					// A token takes precedence; the name, domain and password then play no part in
					// the key.
					key= new ConnectedPrincipalKey(false, credentials.Value.Token);
					foundKey= true;
				}
				else
				{
					// Item 2. Looks for a credential-based principal key.
					// Prepares the principal key.
					DomainEntityKey entityKey;
										
					entityKey= new DomainEntityKey();

					// With no domain, Name may carry a full name that parses into domain and name.
					if (string.IsNullOrWhiteSpace(credentials.Value.Domain))
					{
						// The entity key may contain both credentials in one name.
						entityKey= DomainEntityKey.Create_FromFullName(DomainEntityType.LoggedUser, credentials.Value.Name);
					}

					// Falls back to the separate Domain and Name whenever no domain has been found
					// yet.
					if (entityKey.Domain == null)
					{
						entityKey= new DomainEntityKey { Domain= credentials.Value.Domain, Name= credentials.Value.Name, Type= DomainEntityType.LoggedUser };
					}

					// If Domain is still null, no lookup happens and the caller authenticates.
					if (entityKey.Domain != null)
					{
						key= new ConnectedPrincipalKey(true, entityKey.FullName);
						foundKey= true;
					}
				}

				if (foundKey && m_ConnectedPrincipals.TryGetValue(key, out optimisticPrincipal))
				{
					// Check whether the principal has not expired.
					if (optimisticPrincipal.ExpirationAndReauthenticationTime_ReqConnectionsLock <= utcNow)
					{
						// An expired hit is removed at once, ahead of the periodic sweep.
						m_ConnectedPrincipals.Remove(key);
						optimisticPrincipal= null;
					}
					else if (key.CredentialsBased)
					{
						// A password mismatch leaves the entry cached until it expires or a new
						// store replaces it.
						if (new PasswordEntry(credentials.Value.PasswordEncoding, credentials.Value.Password).ComputeHash() != optimisticPrincipal.PasswordHash)
						{
							reauthenticationWanted= true;
							optimisticPrincipal= null;
						}
					}
				}
			}

			// Delete expired principals, if time is right.
			if (m_NextExpiredClientsDeletion <= utcNow)
			{
				// Rescheduled before the scan, measured from the time passed in.
				m_NextExpiredClientsDeletion= utcNow + m_ExpiredClientDeletionPeriod;

				List<ConnectedPrincipal> listOfExpiredConnections= null;

				// Collected first, since the dictionary cannot be modified during enumeration.
				foreach (ConnectedPrincipal con in m_ConnectedPrincipals.Values)
				{
					if (con.ExpirationAndReauthenticationTime_ReqConnectionsLock <= utcNow)
					{
						if (listOfExpiredConnections == null)
						{
							listOfExpiredConnections= new List<ConnectedPrincipal>();
						}
						listOfExpiredConnections.Add(con);
					}
				}

				if (listOfExpiredConnections != null)
				{
					for (int i= 0; i < listOfExpiredConnections.Count; i++)
					{
						m_ConnectedPrincipals.Remove(listOfExpiredConnections[i].PrincipalKey);
					}
				}
			}

			return optimisticPrincipal;
		}
		#endregion

		#region Logging.
		/// <summary>
		/// uniqueCredentialCount counts distinct Principal.Id values across both kinds of entry.
		/// Example: one principal with a token entry and a password entry gives total 2, tokens 1,
		/// credentials 1, unique 1.
		/// </summary>
		public void GetStats(out int totalConnectedPrincipalCount, out int totalTokenCount, out int totalCredentialCount, out int uniqueCredentialCount)
		{
			totalTokenCount= totalCredentialCount= 0;
			Dictionary<Guid, bool> uniqueCredentialsHashIds= new Dictionary<Guid, bool>();

			lock (m_ConnectedPrincipals)
			{
				totalConnectedPrincipalCount= m_ConnectedPrincipals.Count;

				foreach (KeyValuePair<ConnectedPrincipalKey, ConnectedPrincipal> kvp in m_ConnectedPrincipals)
				{					
					uniqueCredentialsHashIds[kvp.Value.Principal.Id]= true;

					if (kvp.Key.CredentialsBased)
					{
						totalCredentialCount++;
					}
					else
					{
						totalTokenCount++;
					}
				}
			}

			uniqueCredentialCount= uniqueCredentialsHashIds.Count;
		}
		#endregion

		public void Clear()
		{
			lock (m_ConnectedPrincipals)
			{
				m_ConnectedPrincipals.Clear();
			}
		}

		/// <summary>
		/// Returns without work when another pass is running or the 20-second schedule is not yet
		/// due.
		/// </summary>
		public async Task UpdatePrincipalsForTokensInUseAsync(BatchUpdatePrincipalsInUseAsyncDelegate batchUpdatePrincipalsInUse)
		{
			// Increment returns 1 only for the caller that found no pass running; every other
			// caller undoes its increment and leaves.
			if (System.Threading.Interlocked.Increment(ref m_UpdatePrincipalsLock) > 1)
			{
				System.Threading.Interlocked.Decrement(ref m_UpdatePrincipalsLock);
				return;
			}

			try
			{
				DateTime utcNow= DateTime.UtcNow;

				// This return still passes through finally, which releases the counter.
				if (utcNow < m_NextBackgroundUpdate)
				{
					return;
				}

				m_NextBackgroundUpdate= utcNow + BackgroundUpdatePeriod; // This will also serve to delay updates if there is a problem with a server.

				// Example: a pass at t selects entries whose LastUseTime is after t−60s.
				DateTime cachedPrincipalValidityThreshold= utcNow - BackgroundUpdatePeriod - BackgroundUpdatePeriod - BackgroundUpdatePeriod; // BackgroundUpdatePeriod of the waiting interval'ish + the ensuing waiting interval + some extra time?

				Dictionary<ConnectedPrincipalKey, ConnectedPrincipal> principalsToUpdate= new Dictionary<ConnectedPrincipalKey, ConnectedPrincipal>();

				lock (m_ConnectedPrincipals)
				{
					foreach (KeyValuePair<ConnectedPrincipalKey, ConnectedPrincipal> kvp in m_ConnectedPrincipals)
					{
						if (kvp.Value.LastUseTime_ReqConnectionsLock > cachedPrincipalValidityThreshold)
						{
							// Values start null and are written back below only where the delegate
							// has set them.
							principalsToUpdate.Add(kvp.Key, null);
						}
					}
				}

				if (principalsToUpdate.Count > 0)
				{
					// Runs without the lock, so the cache can change while it is awaited.
					await batchUpdatePrincipalsInUse(principalsToUpdate);
				}

				lock (m_ConnectedPrincipals)
				{
					foreach (KeyValuePair<ConnectedPrincipalKey, ConnectedPrincipal> kvp in principalsToUpdate)
					{
						if (kvp.Value != null && m_ConnectedPrincipals.ContainsKey(kvp.Key))
						{
							// A refreshed entry is written back only if it is still cached, so one
							// removed during the await stays removed.
							m_ConnectedPrincipals[kvp.Key]= kvp.Value;
						}
					}
				}
			}
			finally
			{
				// Runs on every exit after a successful acquire, including when the delegate
				// throws, so later passes are not blocked.
				System.Threading.Interlocked.Decrement(ref m_UpdatePrincipalsLock);
			}
		}
		#endregion
	}

	/// <summary>
	/// Abstract base class for all engine principal states.
	/// </summary>
	public abstract class ConnectedPrincipalState
	{
		/// <summary>
		/// Snapshot taken when the state is built; EnsurePrincipalState compares
		/// Principal.PrincipalHash and RevisionHash against the current connected principal.
		/// </summary>
		protected PrincipalBase m_Principal;
		protected ConnectedPrincipalKey m_PrincipalKey;
		protected Guid m_RevisionHash;

		public PrincipalBase Principal
		{
			get { return m_Principal; }
		}

		public ConnectedPrincipalKey PrincipalKey
		{
			get { return m_PrincipalKey; }
		}

		public Guid RevisionHash
		{
			get { return m_RevisionHash; }
		}

		public ConnectedPrincipalState(PrincipalBase principal, ConnectedPrincipalKey principalKey, Guid revisionHash)
		{
			m_Principal= principal;
			m_PrincipalKey= principalKey;
			m_RevisionHash= revisionHash;
		}
	}

	/// <summary>
	/// Represents a connected principal state.
	/// A given server client's standard state contains only their own file root permitted according to their roles and/or direct user assignment.
	/// With sessions, it's necessary to keep a principal state somewhere, which in turn an abstraction for both sides of the connection: client and a server.
	/// </summary>
	public abstract class ConnectedPrincipalStates<T>
		where T: ConnectedPrincipalState
	{
		/// <summary>
		/// Called while m_PrincipalStates is locked and no other lock is held.
		/// </summary>
		protected delegate T CreateConnectedState_CalledUnderPrincipalStatesLock_Delegate(ConnectedPrincipal connectedPrincipal);

		protected Dictionary<ConnectedPrincipalKey, T> m_PrincipalStates;
		/// <summary>
		/// Scratch set of cached keys, refilled by FillActivePrincipalNamesIfCountNotEqual and read
		/// only under the states lock.
		/// </summary>
		Dictionary<ConnectedPrincipalKey, bool> m_ActiveConnectedPrincipals;
		ConnectedPrincipals m_ConnectedPrincipals;

		public ConnectedPrincipalStates(ConnectedPrincipals connectedPrincipals)
		{
			m_PrincipalStates= new Dictionary<ConnectedPrincipalKey, T>();
			m_ActiveConnectedPrincipals= new Dictionary<ConnectedPrincipalKey, bool>();
			m_ConnectedPrincipals= connectedPrincipals;
		}

		/// <summary>
		/// Takes the locks in the order states, then principal cache; nothing shown takes them the
		/// other way round. Pruning runs only when the state count differs from the cached
		/// principal count. A missing state is created, and an existing one is replaced when either
		/// hash differs.
		/// </summary>
		protected T EnsurePrincipalState(ConnectedPrincipal connectedPrincipal, CreateConnectedState_CalledUnderPrincipalStatesLock_Delegate stateCreator)
		{
			lock (m_PrincipalStates)
			{
				if (m_ConnectedPrincipals.FillActivePrincipalNamesIfCountNotEqual(m_PrincipalStates.Count, true, m_ActiveConnectedPrincipals))
				{
					DeleteStatesWithoutConnectedCredential_ReqStatesLock();
				}

				T principalState;

				if (!m_PrincipalStates.TryGetValue(connectedPrincipal.PrincipalKey, out principalState))
				{
					principalState= stateCreator(connectedPrincipal);
					m_PrincipalStates.Add(connectedPrincipal.PrincipalKey, principalState);
				}
				else if (principalState.Principal.PrincipalHash != connectedPrincipal.Principal.PrincipalHash  // First check the principal.
					|| principalState.RevisionHash != connectedPrincipal.RevisionHash) // If ok, check the revision.
				{
					principalState= stateCreator(connectedPrincipal);
					m_PrincipalStates[connectedPrincipal.PrincipalKey]= principalState;
				}

				return principalState;
			}
		}

		/// <summary>
		/// Deletes unused states from a cache.
		/// User requests a lock on principal states prior calling this method.
		/// </summary>
		protected void DeleteStatesWithoutConnectedCredential_ReqStatesLock()
		{
			// Removes by each state's own PrincipalKey, so a creator must give a state the key it
			// is stored under.
			List<T> keysToDelete= null;

			foreach (KeyValuePair<ConnectedPrincipalKey, T> kvp in m_PrincipalStates)
			{
				if (!m_ActiveConnectedPrincipals.ContainsKey(kvp.Key))
				{
					if (keysToDelete == null)
					{
						keysToDelete= new List<T>();
					}
					keysToDelete.Add(kvp.Value);
				}
			}

			if (keysToDelete != null)
			{
				for (int i= 0; i < keysToDelete.Count; i++)
				{
					m_PrincipalStates.Remove(keysToDelete[i].PrincipalKey);
				}
			}
		}

		/// <summary>
		/// Removes all rights.
		/// </summary>
		public void Clear()
		{
			// The principal cache is untouched; states are recreated by later EnsurePrincipalState
			// calls.
			lock (m_PrincipalStates)
			{
				m_PrincipalStates.Clear();
			}
		}
	}
}
