/*
 * Caches, per instance, which projects each user may access and which user name each access token
 * resolves to, so repeated requests skip the remote lookups for 30 seconds.
 * EnsureAccessTablesAndGetAvailableProjects drives the flow. It resolves the user from the token
 * cache or the first callback, then takes the user's project set from cache or refreshes it
 * through the second callback. One ReaderWriterLockSlim guards both dictionaries: lookups take the
 * read lock and updates the write lock. Expired entries are pruned at most every five minutes,
 * during project registration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;

namespace RALROVO.SCADA.Extensions.Iis
{
	internal class ProjectAccess
	{
		public ProjectAccess()
		{
			this.m_NextCleaningTime_ReqProjectAccessLock = DateTime.UtcNow.Add(ProjectAccess.CleaningPeriod);
			this.m_ProjectAccessLock = new ReaderWriterLockSlim();
			this.m_TokenInfos_ReqProjectAccessLock = new Dictionary<string, TokenInfo>();
			this.m_UserProjectAccess_ProjectAccessLock = new Dictionary<string, ProjectAccessibilityList>();
		}

		private static readonly TimeSpan ProjectAccessRefreshPeriod = TimeSpan.FromSeconds(30.0);
		private static readonly TimeSpan TokenRefreshPeriod = TimeSpan.FromSeconds(30.0);
		private static readonly TimeSpan CleaningPeriod = TimeSpan.FromMinutes(5.0);

		/// <summary>
		/// A token takes precedence over a plain name. A name that stays null or empty, including a
		/// token the callback cannot resolve, throws ArgumentNullException. Example: a token
		/// registered at 10:00:00 is served from cache until 10:00:30 and is re-resolved on the
		/// first request after that.
		/// </summary>
		internal async Task<HashSet<Guid>> EnsureAccessTablesAndGetAvailableProjects(ServerCredentials credentials,
			Func<string, Task<string>> RetrieveUserNameFromTokenAsync,
			Func<ServerCredentials, Task<HashSet<Guid>>> UpdateProjectAccessAsync)
		{
			DateTime utcNow = DateTime.UtcNow;
			string nameOfUserThatExecutesRequest = null;
			if (credentials.Token != null)
			{
				// Both Check methods return true when the entry is missing or stale, meaning a
				// refresh is needed.
				bool tokenIsInvalid = this.CheckTokenValidity(credentials.Token, utcNow, out nameOfUserThatExecutesRequest);
				if (tokenIsInvalid)
				{
					string tokenId = credentials.Token;
					nameOfUserThatExecutesRequest = await RetrieveUserNameFromTokenAsync(tokenId);
					if (nameOfUserThatExecutesRequest != null)
					{
						this.RegisterToken(tokenId, nameOfUserThatExecutesRequest);
					}
				}
			}
			else if (credentials.Name != null)
			{
				nameOfUserThatExecutesRequest = credentials.Name;
			}
			if (string.IsNullOrEmpty(nameOfUserThatExecutesRequest))
			{
				throw new ArgumentNullException("credentials");
			}
			HashSet<Guid> availableProjIds;
			bool projectAccessIsInvalid = this.CheckProjectAccessValidity(utcNow, nameOfUserThatExecutesRequest, out availableProjIds);
			if (projectAccessIsInvalid)
			{
				// The callback runs outside the lock, so concurrent requests for the same user may
				// each call it; the last RegisterNewProjects call wins.
				availableProjIds = await UpdateProjectAccessAsync(credentials);
				this.RegisterNewProjects(nameOfUserThatExecutesRequest, availableProjIds);
			}
			return availableProjIds;
		}

		private void RegisterToken(string tokenId, string nameOfUserThatExecutesRequest)
		{
			DateTime utcNow = DateTime.UtcNow;
			this.m_ProjectAccessLock.EnterWriteLock();
			try
			{
				this.m_TokenInfos_ReqProjectAccessLock[tokenId] = new TokenInfo
				{
					UserName = nameOfUserThatExecutesRequest,
					NextRefreshTime = utcNow.Add(ProjectAccess.TokenRefreshPeriod),
				};
			}
			finally
			{
				this.m_ProjectAccessLock.ExitWriteLock();
			}
		}

		private void RegisterNewProjects(string nameOfUserThatExecutesRequest, HashSet<Guid> projIds)
		{
			// projIds is copied to avoid external modification.
			HashSet<Guid> accessibleProjectIds = new HashSet<Guid>(projIds);
			ProjectAccessibilityList accessPermissions = new ProjectAccessibilityList
			{
				NextRefreshTime = DateTime.UtcNow.Add(ProjectAccess.ProjectAccessRefreshPeriod),
				AccessibleProjectIds = accessibleProjectIds,
			};
			this.m_ProjectAccessLock.EnterWriteLock();
			try
			{
				this.m_UserProjectAccess_ProjectAccessLock[nameOfUserThatExecutesRequest] = accessPermissions;
				// Pruning runs only here, inside the write lock already held, so the callee must
				// not take the lock itself.
				this.RemoveDeadItems_ReqProjectAccessLock_Write();
			}
			finally
			{
				this.m_ProjectAccessLock.ExitWriteLock();
			}
		}

		private void RemoveDeadItems_ReqProjectAccessLock_Write()
		{
			DateTime dateTime = DateTime.UtcNow;
			// Example: at 12:00:00 with cleaning due, the threshold becomes 12:00:30, so a token
			// valid until 12:00:15 is removed too and is re-resolved on its next use.
			if (this.m_NextCleaningTime_ReqProjectAccessLock <= dateTime)
			{
				/* add some grace to avoid that again on the next call cleaning task runs into lock and waits. */
				dateTime = dateTime.AddSeconds(30.0);
				List<string> deadItems = null;
				foreach (KeyValuePair<string, TokenInfo> currEntry in this.m_TokenInfos_ReqProjectAccessLock)
				{
					if (currEntry.Value.NextRefreshTime <= dateTime)
					{
						if (deadItems == null)
						{
							deadItems = new List<string>();
						}
						deadItems.Add(currEntry.Key);
					}
				}
				if (deadItems != null)
				{
					for (int i = 0; i < deadItems.Count; i++)
					{
						this.m_TokenInfos_ReqProjectAccessLock.Remove(deadItems[i]);
					}
					// The list is cleared and reused for the project pass.
					deadItems.Clear();
				}
				foreach (KeyValuePair<string, ProjectAccessibilityList> currEntry2 in this.m_UserProjectAccess_ProjectAccessLock)
				{
					if (currEntry2.Value.NextRefreshTime <= dateTime)
					{
						if (deadItems == null)
						{
							deadItems = new List<string>();
						}
						deadItems.Add(currEntry2.Key);
					}
				}
				if (deadItems != null)
				{
					for (int i = 0; i < deadItems.Count; i++)
					{
						this.m_UserProjectAccess_ProjectAccessLock.Remove(deadItems[i]);
					}
				}
				// The next run is scheduled from the current time, not from the graced threshold.
				this.m_NextCleaningTime_ReqProjectAccessLock = DateTime.UtcNow.Add(ProjectAccess.CleaningPeriod);
			}
		}

		private bool CheckProjectAccessValidity(DateTime utcNow, string nameOfUserThatExecutesRequest, out HashSet<Guid> availableProjIds)
		{
			this.m_ProjectAccessLock.EnterReadLock();
			try
			{
				ProjectAccessibilityList access;
				if (this.m_UserProjectAccess_ProjectAccessLock.TryGetValue(nameOfUserThatExecutesRequest, out access) && access.NextRefreshTime >= utcNow)
				{
					// Callers receive the cached set itself, which RegisterNewProjects created as
					// its own copy.
					availableProjIds = access.AccessibleProjectIds;
					return false;
				}
			}
			finally
			{
				this.m_ProjectAccessLock.ExitReadLock();
			}
			availableProjIds = null;
			return true;
		}

		private bool CheckTokenValidity(string tokenId, DateTime utcNow, out string nameOfUserThatExecutesRequest)
		{
			this.m_ProjectAccessLock.EnterReadLock();
			try
			{
				TokenInfo tokenInfo;
				if (this.m_TokenInfos_ReqProjectAccessLock.TryGetValue(tokenId, out tokenInfo) && tokenInfo.NextRefreshTime >= utcNow)
				{
					nameOfUserThatExecutesRequest = tokenInfo.UserName;
					return false;
				}
			}
			finally
			{
				this.m_ProjectAccessLock.ExitReadLock();
			}
			nameOfUserThatExecutesRequest = null;
			return true;
		}

		/// <summary>
		/// Dropping a user's entry forces that user's next request to refresh through
		/// UpdateProjectAccessAsync; cached tokens are kept.
		/// </summary>
		internal void InvalidateProjectAccess(string userName)
		{
			this.m_ProjectAccessLock.EnterWriteLock();
			try
			{
				this.m_UserProjectAccess_ProjectAccessLock.Remove(userName);
			}
			finally
			{
				this.m_ProjectAccessLock.ExitWriteLock();
			}
		}

		#region Inner class
		private struct TokenInfo
		{
			internal string UserName;

			internal DateTime NextRefreshTime;
		}

		private struct ProjectAccessibilityList
		{
			internal HashSet<Guid> AccessibleProjectIds;
			internal DateTime NextRefreshTime;
		}
		#endregion

		/// <summary>
		/// Set in the constructor, then read and changed only under the write lock in
		/// RemoveDeadItems_ReqProjectAccessLock_Write.
		/// </summary>
		private DateTime m_NextCleaningTime_ReqProjectAccessLock;
		private ReaderWriterLockSlim m_ProjectAccessLock;
		private Dictionary<string, TokenInfo> m_TokenInfos_ReqProjectAccessLock;
		private Dictionary<string, ProjectAccessibilityList> m_UserProjectAccess_ProjectAccessLock;
	}
}
