/*
 * Keeps an in-memory user cache plus per-user, per-auth-type last-login and last-access times for
 * the Store. GetUserInfoBaseAsync serves single-user lookups (by guid, by a concrete login with a
 * domain, or by fully qualified name) from m_UserCache when the cached entry holds every requested
 * part; otherwise it loads from the data layer and merges through SetOrUpdateUserCacheGetCopy.
 * List queries always load, then merge each user. The merge computes effective permissions when
 * they are absent and fills only the null parts of an existing cache entry, all under
 * m_UserCacheLock. Last-login changes get a due time 30 seconds ahead, and the elapsed-event
 * handler queues lazy store writes for entries that are due.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Rules;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Audit;
using Timer = System.Timers.Timer;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.LazyOperations;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Provides UserInfo with up-to-date effective permissions and sets them to the user cache  
        /// </summary>
        /// <param name="user">User</param>
        /// <param name="transactionName">Transaction Name</param>
        /// <param name="auditMessageCtx">Audit Context</param>
        /// <param name="returnObject">Return Object (UserInfo) or not</param>
        /// <param name="test">Development and Test - Diagnostic info in log</param>
        /// <returns>UserInfo with up-to-date effective permissions or null</returns>
        private async Task<UserInfoBase> SetOrUpdateUserCacheGetCopy(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx, bool returnObject, bool test = false)
        {
            // The statistics operator spans the whole method, including the awaited permission
            // computation, and is disposed when the method leaves.
            using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "SetOrUpdateUserCache", auditMessageCtx))
            {
                // Collects the names of the parts that were filled in; they are joined with commas
                // into the final diagnostic stop, e.g. "UserInfoDetail,PermissionInfo_Effective",
                // or "NewObject" when nothing was cached.
                List<string> diagnosticAdditionalInfo = new List<string>();
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UserCache.SetOrUpdateUserCache");
                try
                {
                    // Compute permissions
                    if (user.PermissionInfo_Effective == null || user.PermissionInfo_Effective.Count == 0)
                    {
                        // Permissions are computed only when a diff list is present; with a null
                        // diff and empty effective permissions, the user is merged as it is.
                        if (user.PermissionInfo_Diff != null)
                        {
                            bool compute = false;
                            // The cache is only checked under the lock; the computation runs
                            // outside it because C# does not allow await inside a lock body. Two
                            // concurrent calls for one user can therefore both compute, but the
                            // merge below only fills null parts, so the first stored result stays.
                            lock (m_UserCacheLock)
                            {
                                UserInfoBase userCached = m_UserCache.GetCachedItem(user.Guid, user.UserInfoBaseData?.FullyQualifiedName);
                                // If the cache already holds effective permissions, the merge
                                // below keeps them and ignores the caller's, so computing here
                                // would be wasted.
                                if (userCached == null || userCached.PermissionInfo_Effective == null)
                                {
                                    compute = true;
                                }
                            }

                            if (compute)
                            {
                                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UserCache.SetOrUpdateUserCache.ComputeUserPermission");
                                try
                                {
                                    string tid = null;
                                    // In test mode a random suffix makes the timer key unique, so
                                    // concurrent calls do not share one measurement.
                                    if (test)
                                    {
                                        tid = "__" + CallIdentifier.GetInstance.GetRandomString();
                                        TimePerformance.GetInstance.Start("Store.ComputeUserPermission.0" + tid);
                                        m_Logger.LogTrace("{0} ({1})", "ComputeUserPermission.0", auditMessageCtx?.Id);
                                    }

                                    // The merge below reads whatever this call leaves in
                                    // user.PermissionInfo_Effective.
                                    await StoreRules.ComputeUserPermission(user, transactionName, auditMessageCtx, test);

                                    if (test)
                                    {
                                        TimePerformance.GetInstance.Stop("Store.ComputeUserPermission.0" + tid);
                                    }
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UserCache.SetOrUpdateUserCache.ComputeUserPermission");
                                }
                            }
                        }                        
                    }

                    // The cache is read again because another caller may have added or changed the
                    // entry during the awaited computation.
                    lock (m_UserCacheLock)
                    {
                        UserInfoBase userCached = m_UserCache.GetCachedItem(user.Guid, user.UserInfoBaseData?.FullyQualifiedName);

                        // On a hit, the cached entry wins: each part is taken from user only where
                        // the cached part is null, so newer non-null data from the caller never
                        // replaces cached data here. The returned copy is made before filling, so
                        // each filled part is also set on it.
                        if (userCached != null)
                        {
                            // Return object
                            UserInfoBase returnUser = returnObject ? userCached.Copy() : null;

                            // Update cached
                            if (userCached.DomainInfoRole.DomainInfo == null && user.DomainInfoRole.DomainInfo != null)
                            {
                                // The cache gets Copy() of the part, while the returned object
                                // gets the caller's instance itself.
                                userCached.DomainInfoRole.DomainInfo = user.DomainInfoRole.DomainInfo.Copy();
                                diagnosticAdditionalInfo.Add("DomainInfo");

                                // returnUser is null when returnObject is false, so it may only be
                                // touched inside this guard.
                                if (returnObject)
                                {
                                    returnUser.DomainInfoRole.DomainInfo = user.DomainInfoRole.DomainInfo;
                                }
                            }

                            if (userCached.UserInfoBaseData == null && user.UserInfoBaseData != null)
                            {
                                userCached.UserInfoBaseData = user.UserInfoBaseData.Copy();
                                diagnosticAdditionalInfo.Add("UserInfoBaseData");

                                if (returnObject)
                                {
                                    returnUser.UserInfoBaseData = user.UserInfoBaseData;
                                }
                            }

                            if (userCached.UserInfoDetail == null && user.UserInfoDetail != null)
                            {
                                userCached.UserInfoDetail = user.UserInfoDetail.Copy();
                                diagnosticAdditionalInfo.Add("UserInfoDetail");

                                if (returnObject)
                                {
                                    returnUser.UserInfoDetail = user.UserInfoDetail;
                                }
                            }

                            if (userCached.PermissionInfo_Diff == null && user.PermissionInfo_Diff != null)
                            {
                                // The list is rebuilt element by element with Copy(), so the cache
                                // does not hold the caller's list instance.
                                userCached.PermissionInfo_Diff = user.PermissionInfo_Diff.Select(x => x.Copy()).ToList();
                                diagnosticAdditionalInfo.Add("PermissionInfo_Diff");

                                if (returnObject)
                                {
                                    returnUser.PermissionInfo_Diff = user.PermissionInfo_Diff;
                                }
                            }

                            if (userCached.PermissionInfo_Effective == null && user.PermissionInfo_Effective != null)
                            {
                                userCached.PermissionInfo_Effective = user.PermissionInfo_Effective.Select(x => x.Copy()).ToList();
                                diagnosticAdditionalInfo.Add("PermissionInfo_Effective");

                                if (returnObject)
                                {
                                    returnUser.PermissionInfo_Effective = user.PermissionInfo_Effective;
                                }
                            }

                            // Returns null when returnObject is false; otherwise the copy of the
                            // cached entry with any newly filled parts.
                            return returnUser;
                        }
                        else
                        {
                            // On a miss, the cache stores Copy() of the user and the caller gets
                            // the instance it passed in.
                            m_UserCache.SetItemToCache(user.Copy());
                            diagnosticAdditionalInfo.Add("NewObject");

                            return returnObject ? user : null;
                        }
                    }
                }
                finally
                {
                    // Runs on every exit, including exceptions, so the timer started above is
                    // always stopped.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UserCache.SetOrUpdateUserCache", string.Join(",", diagnosticAdditionalInfo));
                }
            }
        }

        #region UserAuthInfoLast...

        /// <summary>
        /// Records a login for the in-memory read map and for the pending database write map. In
        /// the write map, Item1 is the last login and Item2 the due time, where DateTime.MinValue
        /// means nothing is pending.
        /// </summary>
        private void UpdateUserAuthInfoLastLoginCache(Guid userGuid, AuthInfo.AuthInfoKeys_Type authInfoType, DateTime lastLogin)
        {
            m_UserAuthInfoLastLoginLock.EnterWriteLock();
            try
            {
                if (!m_UserAuthInfoLastLogin_ForDbUpdate.ContainsKey(userGuid))
                {
                    m_UserAuthInfoLastLogin_ForDbUpdate.Add(userGuid, new Dictionary<AuthInfo.AuthInfoKeys_Type, Tuple<DateTime, DateTime>>());
                }

                if (!m_UserAuthInfoLastLogin.ContainsKey(userGuid))
                {
                    m_UserAuthInfoLastLogin.Add(userGuid, new Dictionary<AuthInfo.AuthInfoKeys_Type, DateTime>());
                }

                // Example: a login at t=0s on an idle entry is due at t=30s; a second login at
                // t=20s replaces Item1 but keeps the t=30s due time, so both logins give one write
                // carrying the later value.
                var newTime = DateTime.UtcNow.AddSeconds(30);

                if (!m_UserAuthInfoLastLogin_ForDbUpdate[userGuid].ContainsKey(authInfoType))
                {
                    m_UserAuthInfoLastLogin_ForDbUpdate[userGuid].Add(authInfoType, new Tuple<DateTime, DateTime>(lastLogin, newTime));
                }
                else
                {
                    var storedTime = m_UserAuthInfoLastLogin_ForDbUpdate[userGuid][authInfoType].Item2;
                    // An already pending due time is kept; only an entry whose write was already
                    // queued (MinValue) gets a new due time.
                    m_UserAuthInfoLastLogin_ForDbUpdate[userGuid][authInfoType] = new Tuple<DateTime, DateTime>(lastLogin, storedTime == DateTime.MinValue ? newTime : storedTime);
                }

                // The read map always holds the newest value, whether or not its write is still
                // pending.
                m_UserAuthInfoLastLogin[userGuid][authInfoType] = lastLogin;
            }
            finally
            {
                m_UserAuthInfoLastLoginLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns null when either the user or the auth type has no entry; the read lock lets
        /// lookups run in parallel.
        /// </summary>
        private DateTime? GetUserAuthInfoLastLoginFromCache(Guid userGuid, AuthInfo.AuthInfoKeys_Type authInfoType)
        {
            m_UserAuthInfoLastLoginLock.EnterReadLock();
            try
            {
                if (m_UserAuthInfoLastLogin.ContainsKey(userGuid) && m_UserAuthInfoLastLogin[userGuid].ContainsKey(authInfoType))
                {
                    return m_UserAuthInfoLastLogin[userGuid][authInfoType];
                }
            }
            finally
            {
                m_UserAuthInfoLastLoginLock.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// Only one thread can hold the upgradeable read lock at a time, so overlapping timer ticks
        /// cannot both pick up the same due entries; the write lock is taken only when something is
        /// due.
        /// </summary>
        private void UpdateUserAuthInfoLastLoginCacheEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_UserAuthInfoLastLoginLock.EnterUpgradeableReadLock();
            try
            {
                // Selects entries with a pending due time that has passed. ToArray materializes
                // them, so the dictionary can be written inside the loop below without breaking an
                // open enumeration.
                var itemsToUpdate = m_UserAuthInfoLastLogin_ForDbUpdate.SelectMany(x => x.Value.Select(y => new { UserGuid = x.Key, AuthInfoType = y.Key, Times = y.Value })).Where(x => x.Times.Item2 != DateTime.MinValue && x.Times.Item2 < DateTime.UtcNow).ToArray();

                if (itemsToUpdate.Length > 0)
                {
                    m_UserAuthInfoLastLoginLock.EnterWriteLock();

                    try
                    {
                        foreach (var itemToUpdate in itemsToUpdate)
                        {
                            // The queued action captures this iteration's entry, so it writes the
                            // login value read at this tick; logins recorded later are written by
                            // a later tick after their own due time.
                            LazyOperationManager.AddAction(ctx =>
                            {
                                AuthInfo.AuthInfoKeys_Type usedAuthInfoType = (AuthInfo.AuthInfoKeys_Type)Enum.Parse(typeof(AuthInfo.AuthInfoKeys_Type), Enum.GetName(typeof(AuthInfo.AuthInfoKeys_Type), itemToUpdate.AuthInfoType));

                                // The store interface's last-login write, with the same values
                                StoreProvider.GetProvider().GetStore().UpdateUserAuthInfoLastLoginAsync(itemToUpdate.UserGuid, usedAuthInfoType, itemToUpdate.Times.Item1, ctx, null).Wait();
                            }, true);

                            // Set the due time to DateTime.MinValue so no more updates are needed
                            m_UserAuthInfoLastLogin_ForDbUpdate[itemToUpdate.UserGuid][itemToUpdate.AuthInfoType] = new Tuple<DateTime, DateTime>(itemToUpdate.Times.Item1, DateTime.MinValue);
                        }
                    }
                    finally
                    {
                        // The write lock is released before the upgradeable lock, the reverse of
                        // the order in which they were taken.
                        m_UserAuthInfoLastLoginLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                m_UserAuthInfoLastLoginLock.ExitUpgradeableReadLock();
            }
        }


        /// <summary>
        /// Last access shares m_UserAuthInfoLastLoginLock with the login maps. No due time is
        /// tracked; each call overwrites the stored value.
        /// </summary>
        public void UpdateUserAuthInfoLastAccessCache(Guid userGuid, AuthInfo.AuthInfoKeys_Type authInfoType, DateTime lastAccess)
        {
            m_UserAuthInfoLastLoginLock.EnterWriteLock();
            try
            {
                if (!m_UserAuthInfoLastAccess.ContainsKey(userGuid))
                {
                    m_UserAuthInfoLastAccess.Add(userGuid, new Dictionary<AuthInfo.AuthInfoKeys_Type, DateTime>());
                }

                m_UserAuthInfoLastAccess[userGuid][authInfoType] = lastAccess;
            }
            finally
            {
                m_UserAuthInfoLastLoginLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the cached last access time of the user.
        /// </summary>
        /// <param name="userGuid">guid of user</param>
        /// <param name="authInfoType">type of auth system (local domain, AD)</param>
        /// <returns></returns>
        public DateTime? GetUserAuthInfoLastAccessFromCache(Guid userGuid, AuthInfo.AuthInfoKeys_Type authInfoType)
        {
            // Returns null when the user or auth type has no recorded access.
            m_UserAuthInfoLastLoginLock.EnterReadLock();
            try
            {
                if (m_UserAuthInfoLastAccess.ContainsKey(userGuid) && m_UserAuthInfoLastAccess[userGuid].ContainsKey(authInfoType))
                {
                    return m_UserAuthInfoLastAccess[userGuid][authInfoType];
                }
            }
            finally
            {
                m_UserAuthInfoLastLoginLock.ExitReadLock();
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Returns users matching the arguments, with only the requested parts set. Lookups that
        /// name one user go through the cache and must yield exactly one user; other queries load a
        /// list.
        /// </summary>
        public async Task<List<UserInfoBase>> GetUserInfoBaseAsync(Guid? domainGuid, Guid? userGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, bool includingDomainInfoDetail, bool includingUserInfoBaseData, bool includingUserInfoDetail, bool includingPermissions, string transactionName, AuditMessageCtx auditMessageCtx, bool test = false)
        {
            // Testing purpose
            string tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            // Logs only the first filter entry, used here as the login being looked up.
            if (test)
            {
                // Based on login name
                m_Logger.LogTrace("{0} ({1})", ((filter != null && filter.Count > 0) ? ("key = " + filter.Keys.ElementAt(0) + "; value = " + filter.Values.ElementAt(0)) : ""), auditMessageCtx?.Id);
                TimePerformance.GetInstance.Start("Store.GetUserInfoBaseAsync.0" + tid);
            }

            using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "GetUserInfoBase", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserInfoBase");
                List<UserInfoBase> result = new List<UserInfoBase>();
                try
                {
                    // Is fullName Specified (filter)
                    string loginFilterKey = nameof(UserInfoBaseData) + "." + nameof(UserInfoBaseData.UserInfoBaseDataKeys.Login);
                    // nameof yields the identifiers, so the keys read "UserInfoBaseData.Login" and
                    // "UserInfoBaseData.FullyQualifiedName".
                    string fullNameFilterKey = nameof(UserInfoBaseData) + "." + nameof(UserInfoBaseData.UserInfoBaseDataKeys.FullyQualifiedName);
                    // The single-user path is taken for a given userGuid, a concrete login
                    // together with a domainGuid, or a concrete fully qualified name; every other
                    // query uses the list path below.
                    if (userGuid != null || (filter != null && ((filter.ContainsKey(loginFilterKey) && IsConcreteLogin(filter[loginFilterKey]) && domainGuid != null) || (filter.ContainsKey(fullNameFilterKey) && IsConcreteLogin(filter[fullNameFilterKey])))))
                    {
                        string fullName = null;
                        if (filter != null)
                        {
                            // A fully qualified name filter takes precedence over a login filter.
                            if (filter.ContainsKey(fullNameFilterKey))
                            {
                                fullName = filter[fullNameFilterKey];
                            }
                            else
                            {
                                if (filter.ContainsKey(loginFilterKey) && domainGuid != null)
                                {
                                    DomainInfoDetail diDetail = (await GetDomainInfoDetailAsync(domainGuid, null, null, null, null, transactionName, auditMessageCtx, true)).FirstOrDefault();
                                    if (diDetail != null && !string.IsNullOrEmpty(diDetail.DomainName))
                                    {
                                        fullName = diDetail.DomainName + "\\" + filter[loginFilterKey];
                                    }
                                }
                            }
                        }

                        UserInfoBase userFromCache = null;
                        lock (m_UserCacheLock)
                        {
                            UserInfoBase userCached = m_UserCache.GetCachedItem(userGuid, fullName);
                            if (userCached != null)
                            {
                                // A cached user owned by another domain is reported as not found;
                                // leaving the lock statement through the exception releases the
                                // lock.
                                if (domainGuid != null && domainGuid != userCached.OwnerContext_Domain)
                                {
                                    throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "Domain guid mismatch");
                                }

                                // The trimming at the end works on this Copy() result, not on
                                // userCached.
                                userFromCache = userCached.Copy();
                            }
                        }

                        if (test)
                        {
                            m_Logger.LogTrace("{0} ({1})", (userFromCache == null || userFromCache.UserInfoBaseData == null) ? "NULL" : userFromCache.UserInfoBaseData.Login, auditMessageCtx?.Id);
                        }

                        // Loads when the user is not cached or any requested part is missing from
                        // the cached entry.
                        if (userFromCache == null || (includingDomainInfoDetail && userFromCache.DomainInfoRole.DomainInfo == null) || (includingUserInfoBaseData && userFromCache.UserInfoBaseData == null)
                            || (includingUserInfoDetail && userFromCache.UserInfoDetail == null) || (includingPermissions && userFromCache.PermissionInfo_Effective == null))
                        {
                            if (test)
                            {
                                m_Logger.LogTrace("{0} ({1})", "READ from DB", auditMessageCtx?.Id);
                            }

                            // Base data is always requested (true), so the merged entry carries
                            // UserInfoBaseData and the FullyQualifiedName the cache is keyed by;
                            // it is removed again below when not requested.
                            List<UserInfoBase> loadedUsers = await GetUserInfoBaseInternalAsync(domainGuid, userGuid, filter, orderBy, pageFrom, pageTo, includingDomainInfoDetail, true, includingUserInfoDetail, includingPermissions, transactionName, auditMessageCtx).ConfigureAwait(false);

                            // This path expects exactly one user: none raises NO_DATA_FOUND, two
                            // or more raise UNKNOWN_ERROR.
                            if (loadedUsers == null || loadedUsers.Count == 0)
                            {
                                throw new DomainException(DomainExceptionType.NO_DATA_FOUND);
                            }
                            else if (loadedUsers.Count > 1)
                            {
                                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Too many objects found");
                            }

                            // The merge returns the cached version, so parts already cached
                            // override the freshly loaded ones.
                            userFromCache = await SetOrUpdateUserCacheGetCopy(loadedUsers[0], transactionName, auditMessageCtx, true, test);
                        }

                        if (userFromCache != null)
                        {
                            result.Add(userFromCache);
                        }
                    }
                    else
                    {
                        // The list path never reads the cache first, but each loaded user is still
                        // merged, so parts already cached replace the loaded ones in the result.
                        List<UserInfoBase> users = await GetUserInfoBaseInternalAsync(domainGuid, userGuid, filter, orderBy, pageFrom, pageTo, includingDomainInfoDetail, true, includingUserInfoDetail, includingPermissions, transactionName, auditMessageCtx).ConfigureAwait(false);
                        foreach (UserInfoBase u in users)
                        {
                            result.Add(await SetOrUpdateUserCacheGetCopy(u, transactionName, auditMessageCtx, true));
                        }
                    }

                    // Removes every part that was not requested; excluding permissions clears both
                    // the effective and the diff lists.
                    foreach (UserInfoBase u in result)
                    {
                        if (!includingDomainInfoDetail)
                        {
                            u.DomainInfoRole.DomainInfo = null;
                        }

                        if (!includingUserInfoBaseData)
                        {
                            u.UserInfoBaseData = null;
                        }

                        if (!includingUserInfoDetail)
                        {
                            u.UserInfoDetail = null;
                        }

                        if (!includingPermissions)
                        {
                            u.PermissionInfo_Effective = null;
                            u.PermissionInfo_Diff = null;
                        }
                    }

                    return result;
                }
                catch (DomainException de)
                {
                    // Domain exceptions raised above, such as a domain mismatch or no data found,
                    // pass through unwrapped; any other exception is wrapped as UNKNOWN_ERROR.
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    // The test timer is stopped only in test mode, matching where it was started.
                    if (test)
                    {
                        TimePerformance.GetInstance.Stop("Store.GetUserInfoBaseAsync.0" + tid);
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserInfoBase");
                }
            }
        }
    }
}
