/*
 * Serves reads of user data through in-memory caches and falls back to the provider store when the
 * cached data is missing or incomplete. User objects are kept in m_UserCache, guarded by
 * m_UserCacheLock and found by guid or fully qualified name. Reads from the store are merged into
 * the cache through SetOrUpdateUserCacheGetCopy, and callers get copies. Last-login and
 * last-access times per user and auth type are held in dictionaries under one reader-writer lock.
 * Each login update also queues a database write, which a timer handler passes to the lazy
 * operation manager once its 30-second window has passed. Auth info, parent group and metadata
 * reads use their own caches, and the async read methods wrap non-domain exceptions as StoreError.
 */
using RALROVO.Core.Data;
using RALROVO.Domain2.Shared.Access;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.SourceProfiler;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        #region UserAuthInfoLastLogin

        #region UserCache
        /// <summary>
        /// Ensures that UserCache stores most updated version of any 'user'
        /// Returns copy of 'user' object provided OR of cached object if cached object it contains more detailed information related to Effecive Permissions & AurhInfo
        /// </summary>
        /// <param name="user"></param>
        private async Task<Shared.DataModel.UserInfoBase> SetOrUpdateUserCacheGetCopy(Shared.DataModel.UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx, bool test = false)
        {
            // The statistics scope is tied to the caller's transaction name with the label
            // "SetOrUpdateUserCache", and the using block disposes it on every return path,
            // including exceptions.
            using (new StoreStatisticsOperator(transactionName, "SetOrUpdateUserCache"))
            {
                Shared.DataModel.UserInfoBase result = null;

                // check if all data is set
                // if not - check if cache is not full enough
                if (user.PermissionInfo_Effective == null || user.PermissionInfo_Effective.Count == 0)
                {
                    // A user whose effective permissions are empty but whose diff is present is
                    // one whose permissions can be derived. When both are missing, the method goes
                    // straight to the merge step below.
                    if (user.PermissionInfo_Diff != null)
                    {
                        // if item was cached data is filled with cached version of data
                        lock (m_UserCacheLock)
                        {
                            // The lookup key is the guid plus the fully qualified name when
                            // UserInfoBaseData exists; without base data the name passed is null.
                            Shared.DataModel.UserInfoBase dc = m_UserCache.GetCachedItem(user.Guid, user.UserInfoBaseData?.FullyQualifiedName);
                            if (dc != null)
                            {
                                result = dc.Copy(); // make a copy so that original will not be modified 
                            }
                        }

                        // compute prpermission if needed ...
                        if (result == null || result.PermissionInfo_Effective == null)
                        {
                            // this should not happen, but we never the less calculate missing permissions

                            // for temporary time measurement
                            string tid = "__" + CallIdentifier.GetRandomString();
                            // Timing and tracing run only in test mode. The random suffix in tid
                            // keeps the Start and Stop labels of concurrent calls apart.
                            if (test)
                            {
                                TimePerformance.GetInstance.Start("Store.ComputeUserPermission.0" + tid);
                                Shared.Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                                                               System.Threading.Thread.CurrentThread.ManagedThreadId,
                                                                               "ComputeUserPermission.0");
                                Shared.Domain2TraceSource.Engine.Flush();
                            }

                            // The incoming user is passed here, not the cached copy. Any value
                            // placed in result by the first lookup is replaced by the second
                            // lookup below.
                            await StoreRules.ComputeUserPermission(user, transactionName, auditMessageCtx, test);
                            if (test)
                            {
                                TimePerformance.GetInstance.Stop("Store.ComputeUserPermission.0" + tid);
                            }
                        }
                    }
                }

                // The lock is taken a second time because C# does not allow an await inside a lock
                // block. The cache is read again, since another caller may have stored this user
                // during the await.
                lock (m_UserCacheLock)
                {
                    result = m_UserCache.GetCachedItem(user.Guid, user.UserInfoBaseData?.FullyQualifiedName);
                    if (result != null)
                    {
                        // The merge only fills gaps, and a field already present in the cached
                        // entry is never replaced. For example, if the cached entry has base data
                        // but no UserInfoDetail and the incoming user has a detail, the result
                        // keeps its base data and takes the incoming detail.
                        if (result.DomainInfoRole.DomainInfo == null && user.DomainInfoRole.DomainInfo != null)
                            result.DomainInfoRole.DomainInfo = user.DomainInfoRole.DomainInfo;

                        if (result.UserInfoBaseData == null && user.UserInfoBaseData != null)
                            result.UserInfoBaseData = user.UserInfoBaseData;

                        if (result.UserInfoDetail == null && user.UserInfoDetail != null)
                            result.UserInfoDetail = user.UserInfoDetail;

                        if (result.PermissionInfo_Diff == null && user.PermissionInfo_Diff != null)
                            result.PermissionInfo_Diff = user.PermissionInfo_Diff;

                        if (result.PermissionInfo_Effective == null && user.PermissionInfo_Effective != null)
                            result.PermissionInfo_Effective = user.PermissionInfo_Effective;

                        // A hit returns a copy of the merged cached entry.
                        return result.Copy();
                    }
                    else
                    {
                        // A miss stores a copy in the cache but returns the incoming object
                        // itself, so later changes the caller makes to it do not reach the cached
                        // entry.
                        m_UserCache.SetItemToCache(user.Copy());

                        return user;
                    }
                }
            }
        }
        #endregion UserCache

        /// <summary>
        /// Records a login time in two places. The read cache holds the latest time, and the
        /// pending-update map holds the time plus a due time for its database write. Calls repeated
        /// within the window keep the first due time. A login at T sets the due time to T+30s, and
        /// a second login at T+20s replaces the stored time but keeps the due time at T+30s. As a
        /// result, one database write carries the latest login.
        /// </summary>
        void UpdateUserAuthInfoLastLoginCache(Guid userGuid, AuthInfoKeys_Type authInfoType, DateTime lastLogin)
        {
            // A write lock is needed because either dictionary may get a new per-user entry.
            m_UserAuthInfoLastLoginLock.EnterWriteLock();
            try
            {
                if (!m_UserAuthInfoLastLogin_ForDbUpdate.ContainsKey(userGuid))
                {
                    m_UserAuthInfoLastLogin_ForDbUpdate.Add(userGuid, new Dictionary<AuthInfoKeys_Type, Tuple<DateTime, DateTime>>());
                }

                if (!m_UserAuthInfoLastLogin.ContainsKey(userGuid))
                {
                    m_UserAuthInfoLastLogin.Add(userGuid, new Dictionary<AuthInfoKeys_Type, DateTime>());
                }

                // The due time is in UTC, matching the DateTime.UtcNow comparison in the timer
                // handler.
                DateTime updateTime = DateTime.UtcNow.AddSeconds(30);

                // handle update operation
                if (!m_UserAuthInfoLastLogin_ForDbUpdate[userGuid].ContainsKey(authInfoType))
                {
                    m_UserAuthInfoLastLogin_ForDbUpdate[userGuid].Add(authInfoType,
                                                                      new Tuple<DateTime, DateTime>(lastLogin,
                                                                                                    updateTime));
                }
                else
                {
                    // we have to keep old tieout date
                    var t = m_UserAuthInfoLastLogin_ForDbUpdate[userGuid][authInfoType].Item2;

                    // DateTime.MinValue marks an entry whose write has already been queued. A
                    // login after that starts a fresh 30-second window instead of reusing the old
                    // due time.
                    m_UserAuthInfoLastLogin_ForDbUpdate[userGuid][authInfoType] =
                        new Tuple<DateTime, DateTime>(lastLogin,
                                                      t == DateTime.MinValue ? updateTime : t);

                }

                // handle cache
                m_UserAuthInfoLastLogin[userGuid][authInfoType] = lastLogin;
            }
            finally
            {
                m_UserAuthInfoLastLoginLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns null when the user or the auth type has no recorded login. The read lock lets
        /// lookups run side by side while writers are kept out.
        /// </summary>
        DateTime? GetUserAuthInfoLastLoginFromCache(Guid userGuid, AuthInfoKeys_Type authInfoType)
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
        /// The timer handler scans under an upgradeable read lock, so ordinary readers are not
        /// blocked. It takes the write lock only when at least one entry is due. An entry is due
        /// when its due time is set, meaning not MinValue, and already past. ToArray fixes the set
        /// before the loop changes the dictionary.
        /// </summary>
        void UpdateUserAuthInfoLastLoginCacheEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_UserAuthInfoLastLoginLock.EnterUpgradeableReadLock();
            try
            {
                // valid expired cache records for updae
                var toUpdate = m_UserAuthInfoLastLogin_ForDbUpdate.SelectMany(x => x.Value.Select(y => new { UserGuid = x.Key, AuthInfoType = y.Key, Times = y.Value }))
                                                                  .Where(x => x.Times.Item2 != DateTime.MinValue && x.Times.Item2 < DateTime.UtcNow)
                                                                  .ToArray();
                // When nothing is due, no write lock is taken and the pending map is left
                // untouched.
                if (toUpdate.Length > 0)
                {
                    m_UserAuthInfoLastLoginLock.EnterWriteLock();
                    try
                    {
                        foreach (var itemToUpdate in toUpdate)
                        {
                            // Each due entry becomes a deferred action that calls
                            // UpdateUserAuthInfo on the provider store with the stored login time.
                            // The foreach variable is captured per iteration, so each action keeps
                            // its own user, type and time.
                            LazyOperations.LazyOperationManager.AddAction(
                            (lazyOpName) =>
                            {
                                StoreProvider.GetProvider()
                                             .GetStore()
                                             .UpdateUserAuthInfo(itemToUpdate.UserGuid,
                                                                 itemToUpdate.AuthInfoType,
                                                                 itemToUpdate.Times.Item1,
                                                                 true,
                                                                 lazyOpName,
                                                                 null);

                            });
                            // remove irrespective of exception
                            // as postponed update was already created
                            m_UserAuthInfoLastLogin_ForDbUpdate[itemToUpdate.UserGuid][itemToUpdate.AuthInfoType] = new Tuple<DateTime, DateTime>(itemToUpdate.Times.Item1, DateTime.MinValue);
                        }
                    }
                    finally
                    {
                        // The write lock must be released before the upgradeable lock that was
                        // held when it was taken.
                        m_UserAuthInfoLastLoginLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                m_UserAuthInfoLastLoginLock.ExitUpgradeableReadLock();
            }
        }
        #endregion UserAuthInfoLastLogin

        /// <summary>
        /// Last-access times use the same lock as last-login times but have no pending database
        /// write; they live only in memory. A new value overwrites the old one without comparison,
        /// so an older time can replace a newer one.
        /// </summary>
        public void UpdateUserAuthInfoLastAccessCache(Guid userGuid, AuthInfoKeys_Type authInfoType, DateTime lastAccess)
        {
            m_UserAuthInfoLastLoginLock.EnterWriteLock();
            try
            {
                if (!m_UserAuthInfoLastAccess.ContainsKey(userGuid))
                {
                    m_UserAuthInfoLastAccess.Add(userGuid, new Dictionary<AuthInfoKeys_Type, DateTime>());
                }
                m_UserAuthInfoLastAccess[userGuid][authInfoType] = lastAccess;
            }
            finally
            {
                m_UserAuthInfoLastLoginLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns null when no access time is recorded for this user and type.
        /// GetUserAuthInfoAsync then falls back to the login time.
        /// </summary>
        public DateTime? GetUserAuthInfoLastAccessFromCache(Guid userGuid, AuthInfoKeys_Type authInfoType)
        {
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

        /// <summary>
        /// Provides User information
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="userGuid"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <param name="pageFrom"></param>
        /// <param name="pageTo"></param>
        /// <param name="includingDomainInfoDetail"></param>
        /// <param name="includingUserInfoBaseData"></param>
        /// <param name="includingUserInfoDetail"></param>
        /// <param name="includingPermissions"></param>
        /// <param name="transactionName"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        public async Task<List<UserInfoBase>> GetUserInfoBaseAsync(Guid? domainGuid, Guid? userGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, bool includingDomainInfoDetail, bool includingUserInfoBaseData, bool includingUserInfoDetail, bool includingPermissions, string transactionName, AuditMessageCtx auditMessageCtx, bool test = false)
        {
            // for temporary time measurement
            string tid = "__" + CallIdentifier.GetRandomString();
            // In test mode only the first filter key and value pair is traced, and an empty string
            // is traced when there is no filter.
            if (test)
            {
                Shared.Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                                               System.Threading.Thread.CurrentThread.ManagedThreadId,
                                                               (filter != null && filter.Count > 0) ? "key=" + filter.Keys.ElementAt(0) + ";value=" + filter.Values.ElementAt(0) : "");
                
                TimePerformance.GetInstance.Start("Store.GetUserInfoBaseAsync.0" + tid);
            }


            // The method reads one user from the cache when the request names a single user, by
            // guid or by a concrete login. It reads from the store when a requested part is
            // missing. For any other query it reads from the store and merges every row into the
            // cache. In both cases fields the caller did not request are stripped from the copies
            // before returning.
            using (new StoreStatisticsOperator(transactionName, "GetUserInfoBase"))
            {
                List<UserInfoBase> result = new List<UserInfoBase>();

                try
                {
                    // The filter keys are "UserInfoBaseData." plus the enum name, for example
                    // "UserInfoBaseData.Login".
                    string loginFilterKey = "UserInfoBaseData." + UserInfoBaseData.UserInfoBaseDataKeys.Login.ToString();
                    string fullyQualifiedNameFilterKey = "UserInfoBaseData." + UserInfoBaseData.UserInfoBaseDataKeys.FullyQualifiedName.ToString();

                    // new we're going to check whether we really want to query cache or the Store
                    // if filter provides a concrete value of UserInfoBaseDataKeys.Login then querying cache
                    // even if cached object does not contain UserInfoBaseData it can be then requested from the DB
                    bool loginFilterIsForCache = (filter != null
                                                  && ((filter.ContainsKey(loginFilterKey)
                                                       && IsConcreteLogin(filter[loginFilterKey])
                                                       && domainGuid.HasValue)
                                                      || (filter.ContainsKey(fullyQualifiedNameFilterKey)
                                                          && IsConcreteLogin(filter[fullyQualifiedNameFilterKey]))));

                    // The cache path is used when a user guid is given or the filter holds a
                    // concrete login. A login filter counts only together with a domain guid,
                    // while a fully qualified name filter counts on its own. Filters on other
                    // fields go to the store, because the cache cannot answer them.
                    if (userGuid != null || loginFilterIsForCache)
                    {
                        // last session call will look like filter: { "UserInfoBaseData.FullyQualifiedName", "domain\login" }
                        // so first set the FullyQualified name to search cache
                        string fullName = null;
                        if (filter != null)
                        {
                            if (filter.ContainsKey(fullyQualifiedNameFilterKey))
                            {
                                fullName = filter[fullyQualifiedNameFilterKey];
                            }
                            else if (filter.ContainsKey(loginFilterKey) && domainGuid.HasValue)
                            {
                                // get domain name
                                var domain = (await GetDomainInfoDetailAsync(domainGuid, null, null, null, null, transactionName, auditMessageCtx)).FirstOrDefault();
                                if (domain != null && !string.IsNullOrEmpty(domain.DomainName))
                                {
                                    fullName = domain.DomainName + "\\" + filter[loginFilterKey];
                                }
                            }
                        }

                        Shared.DataModel.UserInfoBase resultItem = null;

                        lock (m_UserCacheLock)
                        {
                            Shared.DataModel.UserInfoBase ui = m_UserCache.GetCachedItem(userGuid, fullName);
                            if (ui != null)
                            {
                                // if domain id was not provided or was checked
                                if (domainGuid != null && ui.OwnerContext_Domain != (Guid)domainGuid)
                                {
                                    // A cached user owned by another domain is reported as not
                                    // found instead of being read from the store. The lock
                                    // statement releases the lock as the exception leaves the
                                    // block, and the DomainException catch below passes it on
                                    // unchanged.
                                    throw new DomainException(DomainExceptionType.ObjectNotFound, "Domain guid mismatch");
                                }
                                resultItem = ui.Copy();
                            }
                        }

                        if (test)
                        {
                            Shared.Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                                                            System.Threading.Thread.CurrentThread.ManagedThreadId,
                                                                                resultItem == null || resultItem.UserInfoBaseData == null ? "NULL" : resultItem.UserInfoBaseData.Login);
                            Shared.Domain2TraceSource.Engine.Flush();
                        }

                        // if data for each valid tuple does not exist READ from the store
                        // If we query Store based on some parameter other than UserGuid we must ensure to query w/o cache
                        // because these queries would not return the same results as Caching Engine
                        if (resultItem == null
                           || (includingDomainInfoDetail && resultItem.DomainInfoRole.DomainInfo == null)
                           || (includingUserInfoBaseData && resultItem.UserInfoBaseData == null)
                           || (includingUserInfoDetail && resultItem.UserInfoDetail == null)
                           || (includingPermissions && resultItem.PermissionInfo_Effective == null))
                        {
                            if (test)
                            {
                                Shared.Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                                                               System.Threading.Thread.CurrentThread.ManagedThreadId,
                                                                               "READ from DB");
                                Shared.Domain2TraceSource.Engine.Flush();
                            }

                            // this will write auth information in the user object retrieved from Store
                            List<UserInfoBase> userFound = await GetUserInfoBaseInternalAsync(domainGuid, userGuid, filter, orderBy, pageFrom, pageTo, includingDomainInfoDetail, true, includingUserInfoDetail, includingPermissions, transactionName, null).ConfigureAwait(false);

                            // The store read always asks for UserInfoBaseData, whatever
                            // includingUserInfoBaseData is, and the reset loop removes it later if
                            // it was not requested. The audit context is passed as null. Exactly
                            // one row must come back: none gives ObjectNotFound and more than one
                            // gives StoreError.
                            if (userFound == null || userFound.Count == 0)
                            {
                                throw new DomainException(DomainExceptionType.ObjectNotFound);
                            }
                            if (userFound.Count > 1)
                            {
                                throw new DomainException(DomainExceptionType.StoreError, "Too many objects found");
                            }

                            // setup cache
                            resultItem = await SetOrUpdateUserCacheGetCopy(userFound[0], transactionName, auditMessageCtx, test);
                        }
                        if (resultItem != null)
                        {
                            result.Add(resultItem);
                        }
                    }
                    // Else user can be cached if detailed info was set, or cached if no detailed info was requested, full info can not be determined
                    else
                    {
                        // required to be sync
                        foreach (var u in await GetUserInfoBaseInternalAsync(domainGuid, userGuid, filter, orderBy, pageFrom, pageTo, includingDomainInfoDetail, true, includingUserInfoDetail, includingPermissions, transactionName, null).ConfigureAwait(false))
                        {
                            // Rows are merged into the cache one at a time, each awaited in turn,
                            // with the test flag fixed to false.
                            result.Add(await SetOrUpdateUserCacheGetCopy(u, transactionName, auditMessageCtx, false));
                        }
                    }

                    // reset unwanted fields
                    foreach (Shared.DataModel.UserInfoBase u in result)
                    {
                        // The cache may hold more than the caller asked for, so each unrequested
                        // part is nulled on the returned copies. A caller that passes
                        // includingPermissions false loses both the effective permissions and the
                        // diff.
                        if (!includingDomainInfoDetail)
                            u.DomainInfoRole.DomainInfo = null;
                        if (!includingUserInfoBaseData)
                            u.UserInfoBaseData = null;
                        if (!includingUserInfoDetail)
                            u.UserInfoDetail = null;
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
                    // Domain exceptions, including the domain mismatch and not-found cases above,
                    // reach the caller as they are; any other exception is wrapped as StoreError
                    // below.
                    throw de;
                }
                catch (System.Exception de)
                {
                    throw new DomainException(DomainExceptionType.StoreError, de);
                }
                finally
                {
                    // for temporary time measurement
                    if (test)
                        TimePerformance.GetInstance.Stop("Store.GetUserInfoBaseAsync.0" + tid);
                }
            }
        }

        /// <summary>
        /// Returns the auth info of a user, optionally for one type, with cached login and access
        /// times laid over it. When no user guid is given, a type or a domain guid must be set, or
        /// a StoreError is thrown.
        /// </summary>
        public async Task<List<AuthInfo>> GetUserAuthInfoAsync(Shared.DataModel.UserInfoBase user, AuthInfoKeys_Type? type, Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)                                                                                             
        {
            using (new StoreStatisticsOperator(transactionName, "GetUserAuthInfo"))
            {
                try
                {
                    if (user == null || !user.Guid.HasValue)
                    {
                        if (!type.HasValue && !domainGuid.HasValue)
                        {
                            throw new DomainException(DomainExceptionType.StoreError, "Filter for GetUserAuthInfo must be set, all parameters are null");
                        }
                    }
                    // hall all AuthInfo because we want to cache it
                    // once it is retrieved

                    List<AuthInfo> allUserAuthInfo = null;

                    if (user != null && user.Guid.HasValue)
                    {
                        // The auth info cache is keyed by user guid and holds the user's full,
                        // unfiltered list, so one entry serves requests for any type.
                        allUserAuthInfo = m_UserAuthInfoCache.GetCachedItem((Guid)user.Guid);
                    }

                    if (allUserAuthInfo == null)
                    {
                        // When a user is given, the store is queried without a type filter so that
                        // the complete list can be cached. The type filter is passed only when
                        // there is no user guid.
                        allUserAuthInfo = await StoreProvider.GetProvider().GetStore().GetUserAuthInfoAsync(user, (user == null || !user.Guid.HasValue) ? type : null, domainGuid, transactionName, null);

                        // The list is cached only when a user guid is known. Lists read by type or
                        // domain alone are not cached.
                        if (user != null && user.Guid.HasValue)
                        {
                            // values will be updated independently 
                            m_UserAuthInfoCache.SetItemToCache((Guid)user.Guid, allUserAuthInfo);
                        }
                    }

                    // select AuthInfo of 'type'
                    List<AuthInfo> authInfo = null;

                    if (!type.HasValue)
                    {
                        authInfo = allUserAuthInfo;
                    }
                    else
                    {
                        // With a type given, only entries of that type are kept, and the list may
                        // be empty.
                        authInfo = allUserAuthInfo.Where(a => a.Type == type).ToList();
                    }

                    // assign lastLogin cached in 


                    foreach (var ai in authInfo)
                    {
                        // Without a user guid there is nothing to look up, so the LastLogin read
                        // from the store is kept. Otherwise a cached login time, when present,
                        // replaces it.
                        var lastLogin = (user == null || !user.Guid.HasValue) ? (DateTime?)null : GetUserAuthInfoLastLoginFromCache((Guid)user.Guid, (AuthInfoKeys_Type)ai.Type);
                        if (lastLogin.HasValue)
                        {
                            ai.LastLogin = lastLogin;
                        }

                        // The access time falls back to the login time. With no cached access time
                        // and a LastLogin of T, LastAccess becomes T. When both are missing,
                        // LastAccess is set to null, because the assignment below always runs.
                        var lastAccess = (user == null || !user.Guid.HasValue) ? (DateTime?)null : GetUserAuthInfoLastAccessFromCache((Guid)user.Guid, (AuthInfoKeys_Type)ai.Type);
                        if (null == lastAccess && ai.LastLogin.HasValue)
                            lastAccess = (DateTime)ai.LastLogin;

                        ai.LastAccess = lastAccess;

                    }

                    return authInfo;

                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (System.Exception de)
                {
                    throw new DomainException(DomainExceptionType.StoreError, de);
                }                
            }
        }

        /// <summary>
        /// History reads go straight to the provider store without any cache, and the audit context
        /// is passed as null.
        /// </summary>
        public async Task<List<AuthInfo>> GetUserAuthHistoryInfoAsync(Shared.DataModel.UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetUserAuthHistoryInfo"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetUserAuthHistoryInfoAsync(user, transactionName, null);
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (System.Exception de)
                {
                    throw new DomainException(DomainExceptionType.StoreError, de);
                }                                
            }
        }

        /// <summary>
        /// Parent groups are read from the cache by user guid. On a miss they are read from the
        /// store and the result is stored under the same guid, so later calls for that user skip
        /// the store.
        /// </summary>
        public async Task<List<Tuple<Guid, DateTime?>>> GetUserParentGroupsAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetUserParentGroups"))
            {
                try
                {
                    List<Tuple<Guid, DateTime?>> gl = m_UserGroupsCache.GetCachedItem(userGuid);
                    if (gl == null)
                    {
                        gl = await StoreProvider.GetProvider().GetStore().GetUserParentGroupsAsync(userGuid, transactionName, null);

                        m_UserGroupsCache.SetItemToCache(userGuid, gl);
                    }
                    return gl;
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (System.Exception de)
                {
                    throw new DomainException(DomainExceptionType.StoreError, de);
                }
            }
        }

        /// <summary>
        /// Metadata comes from the MetadataCache singleton and is copied into a new list. appId is
        /// passed through and may be null.
        /// </summary>
        public async Task<List<UserMetadataInfo>> GetUserMetadataInfoAsync(Guid userGuid, uint? appId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetUserMetadataInfo"))
            {
                try
                {
                    return (await Cache.MetadataCache.GetInstance().GetMetadata(userGuid, appId)).ToList();
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (System.Exception de)
                {
                    throw new DomainException(DomainExceptionType.StoreError, de);
                }
            }
        }
    }
}
