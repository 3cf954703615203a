/*
 * Handles user-related reads and writes for the store. Reads of auth info, auth history and parent
 * groups go to the store provider, and metadata comes from MetadataCache. Auth info is cached per
 * user in m_UserAuthInfoCache, and cached last-login and last-access times are laid over the
 * returned records. Updates check validation rules, write an audit message with old and new
 * values, write through the provider, clear the matching cache, and raise a change notification.
 * Each method records statistics and timing, lets DomainException through, and wraps any other
 * exception as a STORE_ERROR DomainException.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.Cache;
namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Returns auth records filtered by user, type or domain; at least one of them must be set.
        /// When a user is given, the full list for that user is read from the cache or loaded and
        /// cached, and the type filter is applied afterwards in memory. Each returned record then
        /// gets its LastLogin and LastAccess replaced by cached values where they exist.
        /// </summary>
        public async Task<List<AuthInfo>> GetUserAuthInfoAsync(UserInfoBase user, AuthInfo.AuthInfoKeys_Type? type, Guid? domainGuid, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // The statistics operator is disposed when the using block ends, and the timing Start
            // here is paired with the Stop in finally under the same key, so timing ends even when
            // an exception is thrown.
            using (new StoreStatisticsOperator(transactionName, "GetUserAuthInfo", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserAuthInfo");
                try
                {
                    // A user only counts as a filter when it has a Guid. Type and domain count
                    // when they have a value.
                    if ((user == null || !user.Guid.HasValue) && !type.HasValue && !domainGuid.HasValue)
                        throw new DomainException(Domain2.Shared.Exception.DomainExceptionType.STORE_ERROR, "Filter for GetUserAuthInfo must be set, all parameters are null");

                    List<Shared.DataModel.AuthInfo> retval = null;
                    if (user != null)
                    {
                        // A null result means a cache miss and falls through to the provider load
                        // below.
                        retval = m_UserAuthInfoCache.GetCachedItem(user.Guid.Value);
                    }
                    if (retval == null)
                    {
                        // With a user, type is passed as null so the provider returns every type
                        // for that user. The cache then holds the complete set, and later calls
                        // with any type can be served from it. Without a user, the type filter
                        // goes to the provider and nothing is cached.
                        retval = await StoreProvider.GetProvider().GetStore().GetUserAuthInfoAsync(user, user != null ? null : type, domainGuid, transactionName, auditMessageCtx);
                        if (user != null)
                        {
                            // The cache key is the user Guid alone, so a later call for the same
                            // user with a different domainGuid gets this same cached list.
                            m_UserAuthInfoCache.SetItemToCache(user.Guid.Value, retval);
                        }
                    }

                    IEnumerable<AuthInfo> filteredValues = null;
                    if (type == null)
                        filteredValues = retval;
                    else
                    {
                        // For example, if the cached list holds records of types A and B and type
                        // is A, only the A records are kept. ToList keeps the result a List so the
                        // cast on return succeeds.
                        filteredValues = retval.Where(a => a.Type == type).ToList();
                    }
                    foreach (var record in filteredValues)
                    {
                        // The cached last login is written over the stored value. It is the value
                        // recorded by the lazy path of UpdateUserAuthInfoLastLoginAsync.
                        DateTime? cachedValue = user != null ? GetUserAuthInfoLastLoginFromCache(user.Guid.Value, record.Type.Value) : null;
                        if (cachedValue.HasValue)
                        {
                            record.LastLogin = cachedValue;
                        }
                        // LastAccess takes the cached access time if there is one, otherwise the
                        // LastLogin just set, otherwise null. For example, a record with no cached
                        // access time and LastLogin 10:00 ends up with LastAccess 10:00.
                        cachedValue = user != null ? GetUserAuthInfoLastAccessFromCache(user.Guid.Value, record.Type.Value) : null;
                        if (!cachedValue.HasValue)
                        {
                            if(record.LastLogin.HasValue)
                                cachedValue = record.LastLogin.Value;
                        }
                        record.LastAccess = cachedValue;
                    }
                    // Both branches above produce a List<AuthInfo>, so this cast gives the list
                    // rather than null.
                    return filteredValues as List<AuthInfo>;
                }
                catch (DomainException ex)
                {
                    // Domain errors pass through unchanged. Other exceptions are wrapped below so
                    // callers only see DomainException.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserAuthInfo");
                }
            }
        }

        /// <summary>
        /// Passes the history query straight to the provider, with no caching or filtering, inside
        /// the same statistics, timing and exception wrapping.
        /// </summary>
        public async Task<List<AuthInfo>> GetUserAuthHistoryInfoAsync(UserInfoBase user, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetUserAuthHistoryInfo", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserAuthHistoryInfo");
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetUserAuthHistoryInfoAsync(user, transactionName, auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserAuthHistoryInfo");
                }
            }

        }
        /// <summary>
        /// Passes the query to the provider. Each tuple pairs a parent group Guid with an optional
        /// DateTime as the provider returns it.
        /// </summary>
        public async Task<List<Tuple<Guid, DateTime?>>> GetUserParentGroupsAsync(Guid userGuid, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetUserParentGroups", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserParentGroups");
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetUserParentGroupsAsync(userGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserParentGroups");
                }
            }

        }
        /// <summary>
        /// Metadata is read through MetadataCache rather than the provider. appId is passed along
        /// to narrow the result.
        /// </summary>
        public async Task<List<UserMetadataInfo>> GetUserMetadataInfoAsync(Guid userGuid, uint? appId, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetUserMetadataInfo", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserMetadataInfo");
                try
                {
                    // The cache result is copied into a new list before it is returned.
                    return (await Cache.MetadataCache.GetInstance().GetMetadata(userGuid, appId, auditMessageCtx)).ToList();
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserMetadataInfo");
                }
            }

        }
        /// <summary>
        /// Updates a user after running the rules for the fields being changed. It then audits and
        /// writes the change, clears the user cache and raises a change notification, all inside a
        /// transaction. It opens that transaction itself when the caller has none.
        /// </summary>
        public async Task UpdateUserInfoBaseAsync(UserInfoBase userInfoBase, List<UserInfoBase.UserInfoBaseKeys> keysToUpdate, List<UserInfoDetail.UserInfoDetailKeys> keysToUpdateDetail, List<UserInfoBaseData.UserInfoBaseDataKeys> keysToUpdateBaseData, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateUserInfoBase", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateUserInfoBase");
                try
                {
                    Guid? nullGuid = null;
                    // An update is only valid for an existing user, identified by Guid.
                    if (userInfoBase.Guid == null)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Guid can't be null on UPDATE");
                    // Returns without doing anything when no key list has entries, there is no
                    // permission diff, and no role is set. A DomainInfoRole with a Role counts as
                    // a change even when every key list is empty.
                    if ((keysToUpdate == null || keysToUpdate.Count == 0) && (keysToUpdateDetail == null || keysToUpdateDetail.Count == 0) && (keysToUpdateBaseData == null || keysToUpdateBaseData.Count == 0) && (userInfoBase.PermissionInfo_Diff == null || userInfoBase.PermissionInfo_Diff.Count == 0) && ((userInfoBase.DomainInfoRole == null) || (userInfoBase.DomainInfoRole.Role == null)))
                        return;
                    // Login changes must pass the letter check before the uniqueness check.
                    if (keysToUpdateBaseData != null && keysToUpdateBaseData.Contains(UserInfoBaseData.UserInfoBaseDataKeys.Login))
                    {
                        RALROVO.Domain2.Store.Rules.StoreRules.CheckLoginLetters(userInfoBase);
                        await Rules.StoreRules.CheckLoginUniqueness(userInfoBase, true, transactionName, auditMessageCtx);
                    }
                    // The mail rule runs only when Mail is among the detail keys to update.
                    if (keysToUpdateDetail != null && keysToUpdateDetail.Contains(UserInfoDetail.UserInfoDetailKeys.Mail))
                    {
                        Rules.StoreRules.CheckMailValidity(userInfoBase.UserInfoDetail);
                    }
                    if (keysToUpdate != null && keysToUpdate.Contains(UserInfoBase.UserInfoBaseKeys.DomainInfoRole))
                    {
                        //check if we are not trying to disable the last admin in the domain
                        var originalUser = (await GetUserInfoBaseAsync(nullGuid, userInfoBase.Guid, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];
                        // Only demoting a current DOMAIN_ADMIN triggers the last-admin check. For
                        // example, DOMAIN_ADMIN to another role is checked, while another role to
                        // DOMAIN_ADMIN is not. This read and check run before this method opens
                        // its own transaction.
                        if (originalUser.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN && userInfoBase.DomainInfoRole.Role != DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN)
                            await Rules.StoreRules.CheckIfLastDomainAdminInDomain(originalUser.OwnerContext_Domain, true, transactionName, auditMessageCtx);
                    }

                    // The transaction belongs to this method only when none is active. It gets a
                    // name made unique with a new Guid, and only in that case is it committed or
                    // rolled back here.
                    bool isTransactionSet = IsTransactionSet(transactionName);
                    if (!isTransactionSet)
                    {
                        transactionName = "UpdateUserInfoBaseAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }
                    try
                    {
                        // The copy and the reloaded original both have effective permissions
                        // cleared before they go into the audit message.
                        var change = userInfoBase.Copy();
                        change.PermissionInfo_Effective = null;

                        // The original is loaded again inside the transaction, so the audit shows
                        // the state just before the write.
                        var originalUser = (await GetUserInfoBaseAsync(nullGuid, userInfoBase.Guid, null, null, null, null, false, true, true, false, transactionName, auditMessageCtx))[0];
                        originalUser.PermissionInfo_Effective = null;

                        // The audit message is written before the provider update, within the same
                        // transaction, so a failed update rolls back the audit entry too when this
                        // method owns the transaction.
                        await Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "User updated", transactionName, null, change, new UserInfoBase[] { originalUser }, null);
                        await StoreProvider.GetProvider().GetStore().UpdateUserInfoBaseAsync(userInfoBase, keysToUpdateDetail, keysToUpdateBaseData, transactionName, auditMessageCtx);
                        // Clearing the cached user makes later reads load the updated data instead
                        // of the stale entry.
                        m_UserCache.ClearCachedItem(userInfoBase, transactionName); //clear the userCache
                        // The notification is keyed by the user's owning domain and Guid and
                        // registers all change types.
                        Changes.ChangeController.Instance.UserChanged(userInfoBase.OwnerContext_Domain, userInfoBase.Guid.Value, Changes.ChangeController.ChangeRegisterType.All);
                        if (!isTransactionSet)
                            CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // Any failure rolls back only a transaction this method opened and is then
                        // rethrown. A caller's transaction is left for the caller to resolve.
                        if (!isTransactionSet)
                            RollbackTransaction(transactionName);
                        throw;
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateUserInfoBase");
                }
            }
        }
        /// <summary>
        /// Sets the user's last-update time to the current UTC time and records authUserGuid as the
        /// updater. The write happens immediately in the caller's transaction, or is queued to the
        /// lazy operation manager when doItLazily is set.
        /// </summary>
        public async Task UpdateUserLastUpdateAsync(Guid authUserGuid, Guid userGuid, DateTime lastUpdate, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateUserLastUpdate", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateUserLastUpdate");
                try
                {
                    // The detail object only carries the three values read out of it below. The
                    // provider gets them as separate arguments.
                    UserInfoDetail dataToUpdate = new UserInfoDetail();
                    dataToUpdate.Guid = userGuid;
                    dataToUpdate.LastUpdate = DateTime.UtcNow;
                    dataToUpdate.LastUpdater = authUserGuid;

                    List<UserInfoDetail.UserInfoDetailKeys> keysToUpdate = new List<UserInfoDetail.UserInfoDetailKeys>()
                    {
                         UserInfoDetail.UserInfoDetailKeys.LastUpdater,UserInfoDetail.UserInfoDetailKeys.LastUpdate
                    };
                    if (!doItLazily)
                        await StoreProvider.GetProvider().GetStore().UpdateUserInfoBaseLastUpdateAsync(dataToUpdate.Guid.Value, dataToUpdate.LastUpdate.Value, dataToUpdate.LastUpdater.Value, transactionName, auditMessageCtx);
                    else
                    {
                        // The queued action captures dataToUpdate and later runs with the
                        // transaction name the manager supplies. It blocks on the asynchronous
                        // write with Wait.
                        LazyOperations.LazyOperationManager.AddAction((lazyTransactionName) =>
                        {
                            StoreProvider.GetProvider().GetStore().UpdateUserInfoBaseLastUpdateAsync(dataToUpdate.Guid.Value, dataToUpdate.LastUpdate.Value, dataToUpdate.LastUpdater.Value, lazyTransactionName, auditMessageCtx).Wait();
                        }, true);
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateUserLastUpdate");
                }
            }
        }
        /// <summary>
        /// Replaces one auth record of a user, matched by Type. It audits the old and new records,
        /// writes through the provider, clears the auth cache and notifies of the change. It opens
        /// its own transaction when the caller has none.
        /// </summary>
        public async Task UpdateUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, List<AuthInfo.AuthInfoKeys> keysToUpdate, bool updateAuthData, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // The transaction is set up before the statistics operator is created, so the
                // operator and every later call use the generated name when this method owns the
                // transaction.
                bool isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    transactionName = "UpdateUserAuthInfoAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }
                using (new StoreStatisticsOperator(transactionName, "UpdateUserAuthInfo", auditMessageCtx))
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateUserAuthInfo");
                    try
                    {
                        var user = await GetUserInfoBaseAsync(null, userGuid, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx);
                        // The original comes from GetUserAuthInfoAsync, so it may be served from
                        // the auth cache and carry the overlaid last-login and last-access times.
                        var originalAuthInfo = (await GetUserAuthInfoAsync(user[0], null, null, transactionName, auditMessageCtx)).FirstOrDefault(x => x.Type == authInfo.Type);
                        // Only an auth type the user already has can be updated. An unknown type
                        // fails here before any audit or write.
                        if (originalAuthInfo == null)
                        {
                            throw new DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.STORE_ERROR, "Internal store error: original authInfo not found");
                        }

                        // The audit entry is written before the provider update, so both are part
                        // of the same transaction.
                        await Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "User AuthInfo updated", transactionName, originalAuthInfo, authInfo, null, null);
                        await StoreProvider.GetProvider().GetStore().UpdateUserAuthInfoAsync(userGuid, authInfo, keysToUpdate, updateAuthData, transactionName, auditMessageCtx);
                        // Clearing the per-user auth cache makes the next GetUserAuthInfoAsync
                        // reload from the provider.
                        m_UserAuthInfoCache.ClearCachedItem(userGuid, transactionName); //clear the cache
                        // The notification is keyed by user Guid and transaction and registers all
                        // change types.
                        await RALROVO.Domain2.Store.Changes.ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx, Changes.ChangeController.ChangeRegisterType.All);
                        if (!isTransactionSet)
                            CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // Rollback happens only when this method started the transaction. The
                        // exception is then rethrown and wrapped by the outer handlers.
                        if (!isTransactionSet)
                            RollbackTransaction(transactionName);
                        throw;
                    }
                    finally
                    {
                        RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateUserAuthInfo");
                    }
                }
            }
            catch (DomainException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Records a login time for one auth type of a user. Without doItLazily it is written
        /// through the provider. With it, only the in-memory cache is updated, and that cache is
        /// what GetUserAuthInfoAsync lays over stored LastLogin values.
        /// </summary>
        public async Task UpdateUserAuthInfoLastLoginAsync(Guid userGuid, AuthInfo.AuthInfoKeys_Type authInfoType, DateTime lastLogin, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateUserAuthInfoLastLogin", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateUserAuthInfoLastLogin");
                try
                {
                    if (!doItLazily)
                        await StoreProvider.GetProvider().GetStore().UpdateUserAuthInfoLastLoginAsync(userGuid, authInfoType, lastLogin, transactionName, auditMessageCtx);
                    else
                    {
                        // Nothing is written to the store on this path here. Readers still see the
                        // new time through the overlay in GetUserAuthInfoAsync.
                        UpdateUserAuthInfoLastLoginCache(userGuid, authInfoType, lastLogin);
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateUserAuthInfoLastLogin");
                }
            }
        }
        /// <summary>
        /// Updates one application's metadata for a user through MetadataCache after checking the
        /// input and confirming that metadata already exists for that application. It then raises a
        /// Full change notification.
        /// </summary>
        public async Task UpdateUserMetadataInfoAsync(Guid userGuid, UserMetadataInfo userMetadataInfo, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "pdateUserMetadataInfo", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.pdateUserMetadataInfo");
                try
                {
                    //check that Metadata, ApplicationInfo and ApplicationInfo.Id are given
                    if (userMetadataInfo.Metadata == null || userMetadataInfo.ApplicationInfo == null || !userMetadataInfo.ApplicationInfo.Id.HasValue)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "On update metadata must contains Metadata (with Guid), ApplicationInfo, ApplicationInfo.Id");
                    //check that every metadata item has its Guid
                    if (!userMetadataInfo.Metadata.All(x => x.Guid.HasValue))
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "On update metadata must contains Metadata (with Guid), ApplicationInfo, ApplicationInfo.Id");
                    //check if original metadata are there
                    var orig = (await GetUserMetadataInfoAsync(userGuid, userMetadataInfo.ApplicationInfo.Id, transactionName, auditMessageCtx)).FirstOrDefault(x => x.ApplicationInfo.Id == userMetadataInfo.ApplicationInfo.Id);
                    // The update is refused when the user has no metadata for the given
                    // ApplicationInfo.Id. For example, sending metadata for an application the
                    // user has never stored fails here.
                    if (orig == null)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Internal store error: original metadata not found");
                    }

                    // The write goes through MetadataCache, not the store provider.
                    // transactionName is not passed to it, so it is not part of any store
                    // transaction.
                    await Cache.MetadataCache.GetInstance().UpdateMetadata(userGuid, userMetadataInfo, auditMessageCtx);
                    // The notification runs only after the cache update has completed, and it
                    // registers the change as Full rather than All.
                    await RALROVO.Domain2.Store.Changes.ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx, Changes.ChangeController.ChangeRegisterType.Full);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.pdateUserMetadataInfo");
                }
            }
        }


    }
}
