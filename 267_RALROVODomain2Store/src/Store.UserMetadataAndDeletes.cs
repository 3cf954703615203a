/*
 * Handles the Store's user-side writes: inserting user metadata under a per-user limit with
 * key-collision handling, adding a user to another domain, deleting a user permanently or by
 * marking them deleted, and removing auth info, auth history, group membership or a single
 * metadata entry. Each method wraps its work in a StoreStatisticsOperator and a
 * TimePerformanceVer2 Start/Stop pair. Each rethrows DomainException unchanged and wraps any other
 * exception as UNKNOWN_ERROR. AddUserToDomainAsync, DeleteUserAsync, DeleteUserAuthInfoAsync and
 * RemoveUserFromGroupAsync open a uniquely named local transaction when the caller's name is not
 * an open transaction. They commit it at the end and roll it back on failure; with the caller's
 * transaction they do neither. Work flows through StoreRules checks and audit messages, then the
 * provider store or MetadataCache/TokenCache, then cache clearing and ChangeController notices.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Exception;


using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Changes;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Metadata writes go to MetadataCache, not to the provider store, and no transaction is
        /// opened; transactionName only reaches statistics, the limit and key lookups and the
        /// change notice. When keys are replaced, the caller's userMetadataInfo.Metadata list is
        /// changed in place, so afterward it holds only the entries that were inserted as new.
        /// </summary>
        public async Task InsertUserMetadataInfoAsync(Guid userGuid, UserMetadataInfo userMetadataInfo, bool replaceKeyIfExists, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "InsertUserMetadataInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertUserMetadataInfo", null, false);
                try
                {
                    // ApplicationInfo is cast to object so the null test is a plain reference
                    // comparison rather than any == operator the type may define. An empty
                    // Metadata list passes validation and leads to no insert, only the change
                    // notice.
                    if (userMetadataInfo.Metadata == null || (object)userMetadataInfo.ApplicationInfo == null || !userMetadataInfo.ApplicationInfo.Id.HasValue) throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "On insert metadata must contains Metadata, ApplicationInfo, ApplicationInfo.Id");


                    // Besides this StoreRules check, the code below enforces the MetadataPerUser
                    // limit itself by counting stored entries.
                    await StoreRules.CheckDomainLimits(userMetadataInfo.OwnerContext_Domain, DomainLimitation.DomainLimitationsKeys_Key.MetadataPerUser, transactionName, auditMessageCtx);

                    var limits = await GetDomainLimitationsAsync(userMetadataInfo.OwnerContext_Domain, transactionName, auditMessageCtx);
                    // A missing MetadataPerUser entry, or one whose ValueAsInt is null, means no
                    // count is made and the insert is not limited here.
                    var userLimit = limits.FirstOrDefault(x => x.Key == DomainLimitation.DomainLimitationsKeys_Key.MetadataPerUser);
                    if (userLimit != null)
                    {
                        if (userLimit.ValueAsInt != null)
                        {
                            // The count sums Metadata entries across all UserMetadataInfo groups
                            // the lookup returns and does not include the entries being inserted.
                            // With a limit of 10, 10 stored entries throw, while 9 stored entries
                            // let a batch of 3 through.
                            int userMetadataCount = 0;
                            var userMetadata = await GetUserMetadataInfoAsync(userGuid: userGuid, null, transactionName, auditMessageCtx);
                            foreach (var item in userMetadata)
                            {
                                userMetadataCount += item.Metadata.Count;
                            }
                            if (userMetadataCount >= userLimit.ValueAsInt.Value) throw new DomainException(DomainExceptionType.DOMAIN_LIMITS_EXCEEDED, "MetadataPerUser");
                        }
                    }



                    // Stored entries whose keys collide with incoming ones; an empty list skips
                    // straight to the insert.
                    List<UserMetadataInfoData> existingKeys = await StoreRules.GetAlreadyExistingKeys(userGuid, userMetadataInfo, transactionName, auditMessageCtx);
                    if (existingKeys.Count > 0)
                    {
                        if (replaceKeyIfExists == true)
                        {                            
                            // Collects the incoming entries whose key matches a stored one; these,
                            // paired with the incoming ApplicationInfo, become the update sent to
                            // the cache.
                            UserMetadataInfo metadata = new UserMetadataInfo
                            {
                                ApplicationInfo = userMetadataInfo.ApplicationInfo,
                                Metadata = userMetadataInfo.Metadata.Where(x => existingKeys.Exists(y => y.Key == x.Key)).ToList()
                            };

                            // Drops each colliding key from the incoming list so the later
                            // InsertMetadata call carries only new keys. Remove(existingKey)
                            // depends on entry equality, while the key loop removes every entry
                            // sharing the key either way. ToArray takes a snapshot, because
                            // removing from the list while the Where query enumerates it would
                            // throw InvalidOperationException.
                            foreach (var existingKey in existingKeys)
                            {
                                userMetadataInfo.Metadata.Remove(existingKey);
                                foreach (var item in userMetadataInfo.Metadata.Where(x => x.Key == existingKey.Key).ToArray())
                                {
                                    userMetadataInfo.Metadata.Remove(item);
                                }
                            }

                            // Replaced values go to the cache as an update before the remaining
                            // new keys are inserted.
                            await MetadataCache.GetInstance().UpdateMetadata(userGuid, metadata, auditMessageCtx);
                        }
                        else
                        {
                            // Without replaceKeyIfExists, any collision rejects the whole call
                            // before anything is written. The message names the first colliding
                            // key and the total, e.g. two collisions report the first key and
                            // count 2.
                            throw new DomainException(1012u, String.Format("StoreRules: Key in metadata already exist. First: {0}, count: {1}", existingKeys[0].Key, existingKeys.Count));
                        }
                    }


                    // Skipped when every incoming key was a replacement, so such a call only
                    // updates.
                    if (userMetadataInfo.Metadata.Count > 0)
                    {
                        await MetadataCache.GetInstance().InsertMetadata(userGuid, userMetadataInfo, auditMessageCtx);
                    }
                    // Raised whenever no exception occurred, even if nothing was inserted.
                    await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx, ChangeController.ChangeRegisterType.Full);
                }
                catch (DomainException)
                {
                    // DomainException passes through unchanged so its type and code reach the
                    // caller; any other exception is wrapped as UNKNOWN_ERROR with the original
                    // passed along.
                    throw;
                }
                catch (System.Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    // Runs on every exit path, so each Start is matched by a Stop under the same
                    // name.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertUserMetadataInfo", null, false);
                }
            }
        }

        /// <summary>
        /// Adds a role for the user in the domain of domainInfoRole. The user's home role sits in
        /// userInfoBase.DomainInfoRole, further roles live in external domains, and a domain the
        /// user already has any role in is refused.
        /// </summary>
        public async Task AddUserToDomainAsync(UserInfoBase userInfoBase, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Read once, before transactionName may be replaced below; this flag decides whether
            // this method commits or rolls back. With the caller's open transaction, the work runs
            // under that name and the caller owns commit and rollback.
            bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);

            using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "AddUserToDomain", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.AddUserToDomain", null, false);
                try
                {
                    if (!isTransactionSet)
                    {
                        // The GUID suffix makes the local transaction name unique per call; every
                        // later call in this method uses this name.
                        transactionName = "AddUserToDomainAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    // Validation runs after the local transaction starts, so a failure here goes
                    // through the rollback in the catch blocks.
                    if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue || !domainInfoRole.Role.HasValue || !userInfoBase.Guid.HasValue || userInfoBase.DomainInfoRole == null || !userInfoBase.DomainInfoRole.Role.HasValue) throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "domainInfoRole and userInfoBase can't be null on UPDATE");

                    // Limit check before the insert; it is repeated after the insert, as explained
                    // below.
                    await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.Users, transactionName, auditMessageCtx);


                    // Gathers every role the user holds: the home role first, then those returned
                    // for external domains.
                    var existingRoles = new List<DomainInfoRole>();
                    existingRoles.Add(userInfoBase.DomainInfoRole);
                    existingRoles.AddRange(await GetUserExternalDomainsAsync(userInfoBase, false, transactionName, auditMessageCtx));


                    // Any role whose owning domain equals the target domain rejects the call, home
                    // domain included, so a user holds at most one role per domain.
                    if (existingRoles.FirstOrDefault(x => x.OwnerContext_Domain == domainInfoRole.DomainInfo.Guid) != null) throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "this user already have an role in this domain");


                    await StoreProvider.GetProvider().GetStore().AddUserToDomainAsync(userInfoBase, domainInfoRole, transactionName, auditMessageCtx);

                    // The limits are checked again after the provider insert, so the count now
                    // includes the new member. The admin limit can only be checked at this point,
                    // because the new role is only counted once it is stored; a failure rolls the
                    // insert back with a transaction opened here.
                    await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.Users, transactionName, auditMessageCtx);
                    await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.LIMITATION_INFO_MAX_ADMINS_IN_DOMAIN, transactionName, auditMessageCtx);


                    // The placeholders take arguments by index: {2} is the user guid, {0} the
                    // domain guid and {1} the role.
                    await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, String.Format("User {2} role in domain {0} added: {1}",
                                                                    domainInfoRole.DomainInfo.Guid.ToString(),
                                                                    domainInfoRole.Role,
                                                                    userInfoBase.Guid.ToString()),
                                                                 transactionName: transactionName,
                                                                 orig: null,
                                                                 origs: null,
                                                                 change: null,
                                                                 changes: null,
                                                                 operResultType: DomainExceptionType.OK);


                    // Cache clearing and change notices follow the provider write and the audit
                    // message, and come before the commit.
                    m_UserCache.ClearCachedItem(userInfoBase, transactionName);


                    // These two notices are called without await, unlike the awaited UserChanged
                    // overload used elsewhere in this file.
                    ChangeController.Instance.UserChanged(userInfoBase, ChangeController.ChangeRegisterType.All);

                    ChangeController.Instance.DomainChanged(domainInfoRole.DomainInfo.Guid.Value, ChangeController.ChangeRegisterType.All);

                    // Commits only a transaction opened by this method.
                    if (!isTransactionSet)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException)
                {
                    // Both catch blocks roll back only a local transaction; the caller's
                    // transaction is left for the caller to resolve.
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw;
                }
                catch (System.Exception ex)
                {
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.AddUserToDomain", null, false);
                }
            }
        }

        /// <summary>
        /// With usersDomainIsDeleting set, a domain-wide delete skips the CanDeleteUser rule.
        /// Depending on m_PermanentlyDeleteUserOrDomain and StoreRules, the user is either removed
        /// through the provider or kept with State DELETED and a DeleteAfter date.
        /// </summary>
        public async Task DeleteUserAsync(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx, bool usersDomainIsDeleting = false)
        {
            bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);

            using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "DeleteUser", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteUser", null, false);
                try
                {
                    if (!isTransactionSet)
                    {
                        //Create local transaction and then commit

                        transactionName = "DeleteUserAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    // As in AddUserToDomainAsync, validation runs inside the local transaction, so
                    // a failure rolls it back.
                    if (user.UserInfoBaseData == null || !user.UserInfoBaseData.Guid.HasValue) throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Guid or UserInfoBaseData can't be null on DELETE");

                    if (usersDomainIsDeleting == false)
                    {
                        //When users domain is deleting then this check will be skipped 
                        if (await StoreRules.CanDeleteUser(user, transactionName, auditMessageCtx) == false)
                        {
                            // A false result from CanDeleteUser is reported with numeric code 1011
                            // and the user guid in the message.
                            throw new DomainException(1011u, "This user couldn't be deleted. It's probably last domain admin in domain or other checking rule was raised: " + user.Guid.ToString());
                        }
                    }


                    //Before delete cache related data

                    var user2deleteOrig = (await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(null, user.UserInfoBaseData.Guid, null, null, null, null, false, true, true, false, transactionName, auditMessageCtx))[0]; //Must be loaded before delete

                    // The record loaded just above, read before anything changes, feeds the audit
                    // message, the permission-cache removal and the domain given to UserRemoved.
                    // An empty result makes the [0] index throw, which is wrapped as UNKNOWN_ERROR
                    // and rolled back. With m_PermanentlyDeleteUserOrDomain set, || short-circuits
                    // and StoreRules is not consulted.
                    if (m_PermanentlyDeleteUserOrDomain || await StoreRules.PermanentlyDeleteUserOrUpdateStateOnly(user, transactionName, auditMessageCtx))
                    {
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "User deleted",
                                                                     transactionName: transactionName,
                                                                     orig: user2deleteOrig,
                                                                     origs: null,
                                                                     change: null,
                                                                     changes: null,
                                                                     operResultType: DomainExceptionType.OK);

                        //Permanently delete
                        await StoreProvider.GetProvider().GetStore().DeleteUserAsync(user, transactionName, auditMessageCtx);

                        // Cached permission data is removed using the record loaded before the
                        // delete.
                        PermissionManager.RemoveUsersCachedData(user2deleteOrig);
                    }
                    else
                    {
                        //Set only state
                        user.UserInfoBaseData.State = UserInfoBaseData.UserInfoBaseDataKeys_State.DELETED;
                        // For a soft delete, DeleteAfter is the current UTC time plus
                        // m_MaxDaysToPermanentDeleteUserOrDomain days; a value of 30 gives a date
                        // 30 days from now.
                        user.UserInfoBaseData.DeleteAfter = DateTime.UtcNow.AddDays(m_MaxDaysToPermanentDeleteUserOrDomain);
                        // PermissionInfo_Diff is cleared, and the update is limited to the
                        // DeleteAfter and State keys. UpdateUserInfoBaseAsync receives the
                        // transaction name in use here.
                        user.PermissionInfo_Diff = null;

                        await UpdateUserInfoBaseAsync(user, null, null, new List<UserInfoBaseData.UserInfoBaseDataKeys>() { UserInfoBaseData.UserInfoBaseDataKeys.DeleteAfter, UserInfoBaseData.UserInfoBaseDataKeys.State }, transactionName, auditMessageCtx);
                    }


                    // Both branches end here: the cache entry is cleared and UserRemoved is raised
                    // with the domain from the pre-delete record, so a soft-deleted user is
                    // reported as removed too.
                    m_UserCache.ClearCachedItem(user, transactionName);


                    ChangeController.Instance.UserRemoved(user2deleteOrig.OwnerContext_Domain, user.UserInfoBaseData.Guid.Value);


                    if (!isTransactionSet)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException)
                {
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw;
                }
                catch (System.Exception ex)
                {
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteUser", null, false);
                }
            }
        }

        /// <summary>
        /// Validation comes before any transaction starts, so a missing Type or Guid goes straight
        /// to the outer catch with nothing to roll back. The transaction is opened outside the
        /// statistics block, which therefore records the local name.
        /// </summary>
        public async Task DeleteUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {

                if (authInfo.Type == null || authInfo.Guid == null) throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "On deleting authInfo Type and Guid must be set");


                bool isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    //Create local transaction and then commit

                    transactionName = "DeleteUserAuthInfoAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }

                using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "DeleteUserAuthInfo", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteUserAuthInfo", null, false);
                    try
                    {
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, String.Format("Users authInfo ({0}) deleted", authInfo.Type),
                                                                     transactionName: transactionName,
                                                                     orig: null,
                                                                     origs: null,
                                                                     change: null,
                                                                     changes: null,
                                                                     operResultType: DomainExceptionType.OK);


                        await StoreProvider.GetProvider().GetStore().DeleteUserAuthInfoAsync(userGuid, authInfo, transactionName, auditMessageCtx);

                        // After the provider delete, every cached token of this user for the
                        // deleted auth type is removed, with doItLazily false.
                        var tokens = await TokenCache.GetInstance().GetTokens(userGuid, authInfo.Type, auditMessageCtx);
                        foreach (var item in tokens)
                        {
                            await TokenCache.GetInstance().DeleteToken(item.Token, transactionName, auditMessageCtx, doItLazily: false);
                        }


                        m_UserAuthInfoCache.ClearCachedItem(userGuid, transactionName);

                        await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx, ChangeController.ChangeRegisterType.All);

                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        // This catch-all only rolls back a local transaction and rethrows; the
                        // outer catch blocks then pass DomainException through or wrap anything
                        // else.
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteUserAuthInfo", null, false);
                    }
                }
            }
            catch (DomainException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
            }
        }

        /// <summary>
        /// Unlike DeleteUserAuthInfoAsync, only Guid is required. The call opens no transaction,
        /// writes no audit message and clears no cache or token; it only forwards to the provider
        /// store.
        /// </summary>
        public async Task DeleteUserAuthHistoryInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "DeleteUserAuthHistoryInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteUserAuthHistoryInfo", null, false);
                try
                {
                    if (authInfo.Guid == null) throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "On deleting authInfoHistory Guid must be set");

                    await StoreProvider.GetProvider().GetStore().DeleteUserAuthHistoryInfoAsync(userGuid, authInfo, transactionName, auditMessageCtx);

                }
                catch (DomainException)
                {
                    throw;
                }
                catch (System.Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteUserAuthHistoryInfo", null, false);
                }
            }
        }

        /// <summary>
        /// Membership is checked first, under the caller's transaction name. When the user is not
        /// in the group, the method returns without error, audit message or notice.
        /// </summary>
        public async Task RemoveUserFromGroupAsync(Guid userGuid, Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "RemoveUserFromGroup", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.RemoveUserFromGroup", null, false);
                try
                {
                    if (await StoreRules.CheckUserInGroup(userGuid, groupGuid, transactionName, auditMessageCtx) == true)
                    {

                        // The local transaction opens only after membership is confirmed, so the
                        // check itself never runs inside it.
                        bool isTransactionSet = IsTransactionSet(transactionName);
                        if (!isTransactionSet)
                        {
                            //Create local transaction and then commit
                            transactionName = "RemoveUserFromGroupAsync_" + Guid.NewGuid().ToString();
                            StartTransaction(transactionName, false);
                        }

                        try
                        {
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, String.Format("User {0} removed from {1}", userGuid, groupGuid),
                                                                     transactionName: transactionName,
                                                                     orig: null,
                                                                     origs: null,
                                                                     change: null,
                                                                     changes: null,
                                                                     operResultType: DomainExceptionType.OK);

                            await StoreProvider.GetProvider().GetStore().RemoveUserFromGroupAsync(userGuid, groupGuid, transactionName, auditMessageCtx);

                            // Only the user's cache entry is cleared, through the three-argument
                            // overload with null in the middle. Both the user and the group
                            // notices are raised before the commit.
                            m_UserCache.ClearCachedItem(userGuid, null, transactionName);

                            await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx, ChangeController.ChangeRegisterType.All);
                            await ChangeController.Instance.GroupChanged(groupGuid, transactionName, auditMessageCtx, ChangeController.ChangeRegisterType.All);

                            if (!isTransactionSet)
                            {
                                CommitTransaction(transactionName);
                            }
                        }
                        catch
                        {
                            if (!isTransactionSet)
                            {
                                RollbackTransaction(transactionName);
                            }
                            throw;
                        }
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (System.Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.RemoveUserFromGroup", null, false);
                }
            }
        }

        /// <summary>
        /// Works entirely on MetadataCache: no transaction is opened, and transactionName only
        /// reaches statistics and the change notice.
        /// </summary>
        public async Task DeleteUserMetadataAsync(Guid metadataGuid, Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator sso = new StoreStatisticsOperator(transactionName, "DeleteUserMetadata", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteUserMetadata", null, false);
                try
                {
                    // Flattens all of the user's cached metadata groups and requires an entry
                    // whose Guid is metadataGuid. A guid stored under another user is not found
                    // for this userGuid and is rejected.
                    if ((await MetadataCache.GetInstance().GetMetadata(userGuid, null, auditMessageCtx)).SelectMany(x => x.Metadata).FirstOrDefault(x => x.Guid == metadataGuid) == null) throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal store error: original metadata not found");

                    await MetadataCache.GetInstance().DeleteMetadata(userGuid, metadataGuid, auditMessageCtx);


                    // Full change notice, the same kind InsertUserMetadataInfoAsync raises.
                    await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx, ChangeController.ChangeRegisterType.Full);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (System.Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteUserMetadata", null, false);
                }
            }
        }
    }
}
