/*
 * Applies changes to stored users (profile fields, last-update stamps, auth info, last login,
 * metadata, domain moves and domain roles) and keeps the store's caches and change notifications
 * in step. Most methods follow one sequence: validate input, run StoreRules checks, join the
 * caller's transaction or open their own, write an audit message, delegate the write to the
 * provider's store, clear caches, notify ChangeController, then commit. A transaction opened here
 * is committed or rolled back here, while a caller's transaction is left for the caller to finish.
 * Any non-DomainException is wrapped as UnknownStorageException, so callers only see
 * DomainException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.StatServer.Shared.Logging;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store.DataBase;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Tariffs;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Changes;
using RALROVO.Domain2.Store.Messages;
using RALROVO.Domain2.Store.PlanedOperations;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Core;
using RALROVO.Domain2.Store.MariaDB;

namespace RALROVO.Domain2.Store
{
  public partial class Store
  {
    // Users related

    public async System.Threading.Tasks.Task UpdateUserInfoBaseAsync(
      UserInfoBase userInfoBase, List<UserInfoBase.UserInfoBaseKeys> keysToUpdate, List<UserInfoDetail.UserInfoDetailKeys> keysToUpdateDetail, List<UserInfoBaseData.UserInfoBaseDataKeys> keysToUpdateBaseData, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      // The statistics scope spans the whole operation and gets the caller's transaction name,
      // which may still be unset at this point because any local transaction is opened later.
      using (new StoreStatisticsOperator(transactionName, "UpdateUserInfoBase"))
      {
        try
        {
          // The role lookup, cache clearing and change notification below all rely on Guid.Value,
          // so an update without a Guid is rejected before any store access.
          if (!userInfoBase.Guid.HasValue)
            throw new DomainException(DomainExceptionType.UnknownStorageException, "Guid can't be null on UPDATE");

          // Login rules run only when Login is among the base-data keys, so a null list or one
          // without Login skips both the letter check and the uniqueness check.
          if (keysToUpdateBaseData != null && keysToUpdateBaseData.Contains(UserInfoBaseData.UserInfoBaseDataKeys.Login))
          {
            StoreRules.CheckLoginLetters(userInfoBase);

            await StoreRules.CheckLoginUniqueness(userInfoBase, transactionName, auditMessageCtx);
          }

          // Check if we are removing the last admin
          if (keysToUpdate != null && keysToUpdate.Contains(UserInfoBase.UserInfoBaseKeys.DomainInfoRole))
          {
            // Loads the stored user to compare its current role with the requested one; indexing
            // with [0] assumes the lookup returns at least one user for this Guid.
            UserInfoBase userToUpdate = (await GetUserInfoBaseAsync(null, userInfoBase.Guid, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];

            // Only a demotion from DomainAdmin triggers the check: stored DomainAdmin with new
            // role User runs it, while DomainAdmin to DomainAdmin or User to DomainAdmin skips it.
            if (userToUpdate.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DomainAdmin &&
                userInfoBase.DomainInfoRole.Role != DomainInfoRole.DomainInfoRoleKeys_Role.DomainAdmin)
            {
              // The domain is taken from the stored user, not from the incoming object, so the
              // check covers the domain the user actually belongs to.
              await StoreRules.CheckIfLastDomainAdminInDomain(
                userToUpdate.OwnerContext_Domain,
                true, transactionName, auditMessageCtx);
            }
          }

          // If the caller already runs this transaction, the method joins it; otherwise it opens
          // its own under a name made unique by a new Guid, so concurrent calls never share one.
          bool isTransactionSet =  IsTransactionSet(transactionName);
          if (!isTransactionSet)
          {
            transactionName = "UpdateUserInfoBaseAsync_" + Guid.NewGuid().ToString();
            StartTransaction(transactionName);
          }

          try
          {
            // The audit entry is written before the update, so the snapshot fetched as its
            // argument inside the transaction still holds the old values next to the new
            // userInfoBase.
            await StoreRules.InsertAuditDataMessageAsync(
              auditMessageCtx,
              "User updated",
              transactionName,
              null,
              userInfoBase,
              await GetUserInfoBaseAsync(null, userInfoBase.Guid, null, null, null, null, false, true, true, false, transactionName, auditMessageCtx), null);

            // The write goes to the provider's store under the same transaction name, so it
            // commits or rolls back together with the audit row.
            await StoreProvider.GetProvider().GetStore().UpdateUserInfoBaseAsync(userInfoBase, keysToUpdateDetail, keysToUpdateBaseData, transactionName, null);

            // Clear cache
            m_UserCache.ClearCachedItem(userInfoBase);
            // Clearing the cache first means code that reacts to the change notification reloads
            // fresh data rather than the cached user.
            ChangeController.Instance.UserChanged(userInfoBase.OwnerContext_Domain, userInfoBase.Guid.Value);

            // Commit happens only for a transaction opened above; a caller's transaction is
            // committed by the caller.
            if (!isTransactionSet)
              CommitTransaction(transactionName);
          }
          catch
          {
            // The rollback is limited to the locally opened transaction, and the rethrow lets the
            // outer handlers convert the exception.
            if (!isTransactionSet)
              RollbackTransaction(transactionName);
            throw;
          }
        }
        catch (DomainException de)
        {
          // DomainExceptions, including the rule violations above, reach the caller as they are.
          throw de;
        }
        catch (Exception e)
        {
          // Any other failure becomes UnknownStorageException with the original exception as its
          // cause.
          throw new DomainException(DomainExceptionType.UnknownStorageException, e);
        }
      }
    }

    /// <summary>
    /// Stamps the user's detail record with who changed it and when, either at once or through the
    /// lazy operation queue.
    /// </summary>
    public async System.Threading.Tasks.Task UpdateUserLastUpdateAsync(Guid authUserGuid, Guid userGuid, DateTime lastUpdate, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
    {
      using (new StoreStatisticsOperator(transactionName, "UpdateUserLastUpdate"))
      {
        try
        {
          // Only the Guids and the two stamp fields are set; the timestamp comes from
          // DateTime.UtcNow at the moment this object is built.
          UserInfoBase dataToUpdate = new UserInfoBase()
          {
            Guid = userGuid,
            UserInfoDetail = new UserInfoDetail()
            {
              Guid = userGuid,
              LastUpdate = DateTime.UtcNow,
              LastUpdater = authUserGuid
            }
          };

          // This key list confines the write to LastUpdater and LastUpdate, so the other unset
          // fields of the object are not written.
          List<UserInfoDetail.UserInfoDetailKeys> keysToUpdate = new List<UserInfoDetail.UserInfoDetailKeys>(new[] { UserInfoDetail.UserInfoDetailKeys.LastUpdater, UserInfoDetail.UserInfoDetailKeys.LastUpdate });

          // The direct path writes under the caller's transaction; the lazy path does not use
          // transactionName at all.
          if (!doItLazily)
            await StoreProvider.GetProvider().GetStore().UpdateUserInfoBaseAsync(dataToUpdate, keysToUpdate, null, transactionName, null);
          else
          {
            // LazyOperationManager provides its own transaction name when it runs the action, and
            // any exception from that later run is raised there rather than caught by this
            // method's handlers.
            LazyOperationManager.AddAction(
              (lazyTransactionName) =>
              {
                // The action is synchronous, so it blocks on the async store call with Wait()
                // until the write finishes.
                new Action(() => StoreProvider.GetProvider().GetStore().UpdateUserInfoBaseAsync(dataToUpdate, keysToUpdate, null, lazyTransactionName, null).Wait())();
              });
          }
        }
        catch (DomainException de)
        {
          throw de;
        }
        catch (Exception e)
        {
          throw new DomainException(DomainExceptionType.UnknownStorageException, e);
        }
      }
    }

    /// <summary>
    /// Replaces one of the user's auth entries, matched by its Type, inside a transaction with an
    /// audit record of the old and new values.
    /// </summary>
    public async System.Threading.Tasks.Task UpdateUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, List<AuthInfo.AuthInfoKeys> keysToUpdate, bool updateAuthData, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      try
      {
        // The transaction is resolved before the statistics scope opens, so the scope receives the
        // effective name, including a generated one.
        bool isTransactionSet =  IsTransactionSet(transactionName);
        if (!isTransactionSet)
        {
          transactionName = "UpdateUserAuthInfoAsync_" + Guid.NewGuid().ToString();
          StartTransaction(transactionName);
        }

        using (new StoreStatisticsOperator(transactionName, "UpdateUserAuthInfo"))
        {
          try
          {
            // Indexing with [0] assumes the user exists; the loaded user is needed only to fetch
            // its auth entries.
            UserInfoBase user = (await GetUserInfoBaseAsync(null, userGuid, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx))[0];
            // The existing entry of the same Type becomes the audit's "before" value.
            AuthInfo oldAuthInfoType = (await GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx)).FirstOrDefault(x => x.Type == authInfo.Type);

            // A Type the user does not have yet is an error here; this method only updates
            // existing entries.
            if (oldAuthInfoType == null)
              throw new DomainException(DomainExceptionType.UnknownStorageException, "Internal store error: original authInfo not found");

            await StoreRules.InsertAuditDataMessageAsync(
              auditMessageCtx,
              "User AuthInfo updated",
              transactionName,
              oldAuthInfoType,
              authInfo, null, null);

            await StoreProvider.GetProvider().GetStore().UpdateUserAuthInfoAsync(userGuid, authInfo, keysToUpdate, updateAuthData, transactionName, null);

            // Clear cache
            m_UserAuthInfoCache.ClearCachedItem(userGuid);
            // The auth info cache is keyed by user Guid, and this notification is awaited within
            // the same transaction.
            await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx);

            if (!isTransactionSet)
              CommitTransaction(transactionName);
          }
          catch
          {
            if (!isTransactionSet)
              RollbackTransaction(transactionName);
            throw;
          }
        }
      }
      catch (DomainException de)
      {
        throw de;
      }
      catch (Exception e)
      {
        throw new DomainException(DomainExceptionType.UnknownStorageException, e);
      }
    }

    /// <summary>
    /// Update user last login
    /// </summary>
    /// <param name="userGuid"></param>
    /// <param name="authInfoType"></param>
    /// <param name="lastLogin"></param>
    /// <param name="transactionName"></param>
    /// <param name="auditMessageCtx"></param>
    /// <param name="doItLazily">if true it is update to Sync DB as soon as possible (there can where some delay, because activity is cached in file system at first)</param>
    public async System.Threading.Tasks.Task UpdateUserAuthInfoLastLoginAsync(
      Guid userGuid, AuthInfo.AuthInfoKeys_Type authInfoType, DateTime lastLogin, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
    {
      // Neither path writes an audit entry or opens a transaction; the lazy path only hands the
      // values to UpdateUserAuthInfoLastLoginCache.
      using (new StoreStatisticsOperator(transactionName, "UpdateUserAuthInfoLastLogin"))
      {
        try
        {
          if (!doItLazily)
            await StoreProvider.GetProvider().GetStore().UpdateUserAuthInfoLastLoginAsync(userGuid, authInfoType, lastLogin, transactionName, null);
          else
            UpdateUserAuthInfoLastLoginCache(userGuid, authInfoType, lastLogin);
        }
        catch (DomainException de)
        {
          throw de;
        }
        catch (Exception e)
        {
          throw new DomainException(DomainExceptionType.UnknownStorageException, e);
        }
      }
    }

    /// <summary>
    /// To update user's metadata
    /// </summary>
    /// <param name="userGuid"></param>
    /// <param name="userMetadataInfo"></param>
    /// <param name="transactionName"></param>
    /// <param name="auditMessageCtx"></param>
    public async System.Threading.Tasks.Task UpdateUserMetadataInfoAsync(Guid userGuid, UserMetadataInfo userMetadataInfo, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      using (new StoreStatisticsOperator(transactionName, "pdateUserMetadataInfo"))
      {
        try
        {
          // Metadata, ApplicationInfo and its Id are required, and every metadata item needs a
          // Guid; an empty Metadata list still passes, because All is true for no elements.
          if (userMetadataInfo.Metadata != null && userMetadataInfo.ApplicationInfo != null 
            && userMetadataInfo.ApplicationInfo.Id.HasValue && userMetadataInfo.Metadata.All(x => x.Guid.HasValue))
          {
            // Metadata for the same application Id must already exist, so this method cannot
            // create a first entry for an application.
            if ((await GetUserMetadataInfoAsync(userGuid, userMetadataInfo.ApplicationInfo.Id, transactionName, auditMessageCtx)).FirstOrDefault(x =>
                x.ApplicationInfo.Id == userMetadataInfo.ApplicationInfo.Id) == null)
              throw new DomainException(DomainExceptionType.UnknownStorageException, "Internal store error: original metadata not found");

            // The write goes through MetadataCache rather than the provider's store, and no
            // transaction name is passed to it.
            await MetadataCache.GetInstance().UpdateMetadata(userGuid, userMetadataInfo, auditMessageCtx);
            await ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx);
          }
          else
            throw new DomainException(DomainExceptionType.UnknownStorageException, "On update metadata must contains Metadata (with Guid), ApplicationInfo, ApplicationInfo.Id");
        }
        catch (DomainException de)
        {
          throw de;
        }
        catch (Exception e)
        {
          throw new DomainException(DomainExceptionType.UnknownStorageException, e);
        }
      }
    }

    /// <summary>
    /// Moving a user to another domain. 
    /// </summary>
    /// <param name="userInfoBase">only Guid, UserInfoBaseData.Login and DomainInfoRole are used in underlying method</param>
    /// <param name="newDomainGuid"></param>
    /// <param name="moveUserPermissions"></param>
    /// <param name="removeUserFromOldDomainGroups"></param>
    public async System.Threading.Tasks.Task MoveUserToAnotherDomainAsync(UserInfoBase userInfoBase, Guid newDomainGuid, bool moveUserPermissions, bool removeUserFromOldDomainGroups, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      try
      {
        // Login and DomainInfoRole must be present because the uniqueness check and the last-admin
        // check below read them.
        if (!userInfoBase.Guid.HasValue || userInfoBase.OwnerContext_Domain == Guid.Empty ||
            newDomainGuid == Guid.Empty || userInfoBase.UserInfoBaseData == null || string.IsNullOrEmpty(userInfoBase.UserInfoBaseData.Login) || userInfoBase.DomainInfoRole == null)
          throw new DomainException(DomainExceptionType.UnknownStorageException, "User, domainGuid, UserInfoBaseData.Login or userInfoBase.DomainInfoRole can't be empty on MOVING to another domain");

        if (userInfoBase.OwnerContext_Domain == newDomainGuid)
          throw new DomainException(DomainExceptionType.UnknownStorageException, "Old and new domain are the same");

        // The target domain's account limit is checked before any transaction is opened, so a full
        // domain fails without starting one.
        await StoreRules.CheckDomainLimits(newDomainGuid, DomainLimitation.DomainLimitationsKeys_Key.AccountsCount, transactionName, auditMessageCtx);

        bool isTransactionSet =  IsTransactionSet(transactionName);
        if (!isTransactionSet)
        {
          transactionName = "MoveUserToAnotherDomainAsync_" + Guid.NewGuid().ToString();
          StartTransaction(transactionName);
        }


        using (new StoreStatisticsOperator(transactionName, "MoveUserToAnotherDomain"))
        {
          try
          {
            // Uniqueness is checked against the login in the target domain, where the user will
            // end up.
            await StoreRules.CheckLoginUniqueness(userInfoBase.UserInfoBaseData.Login, newDomainGuid, transactionName, auditMessageCtx);

            // Check if we are removing the last admin
            if (userInfoBase.DomainInfoRole.Role == DomainInfoRole.DomainInfoRoleKeys_Role.DomainAdmin)
            {
              // The role is read from the passed object, and the check runs on the old domain the
              // user is leaving.
              await StoreRules.CheckIfLastDomainAdminInDomain(
                userInfoBase.OwnerContext_Domain,
                true, transactionName, auditMessageCtx);
            }

            // The audit text records the move as old domain Guid => new domain Guid.
            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, string.Format("User moved to another domain: {0} => {1}", userInfoBase.OwnerContext_Domain, newDomainGuid), transactionName, null, null, null, null);

            await StoreProvider.GetProvider().GetStore().MoveUserToAnotherDomainAsync(userInfoBase, newDomainGuid, moveUserPermissions, removeUserFromOldDomainGroups, transactionName, null);

            // Clear cache
            m_UserCache.ClearCachedItem(userInfoBase);      // clear old domain
            // The user cache is cleared through the object that still carries the old domain,
            // group memberships are dropped by user Guid, the whole group cache is reset, and both
            // the user and the target domain are reported as changed before cached permissions are
            // removed.
            m_UserGroupsCache.ClearCachedItem(userInfoBase.Guid.Value);
            m_GroupCache.ResetCache();
            ChangeController.Instance.UserChanged(userInfoBase);
            ChangeController.Instance.DomainChanged(newDomainGuid);
            PermissionManager.RemoveUsersCachedData(userInfoBase);

            if (!isTransactionSet)
              CommitTransaction(transactionName);
          }
          catch
          {
            if (!isTransactionSet)
              RollbackTransaction(transactionName);
            throw;
          }
        }
      }
      catch (DomainException de)
      {
        throw de;
      }
      catch (Exception e)
      {
        throw new DomainException(DomainExceptionType.UnknownStorageException, e);
      }
    }

    /// <summary>
    /// Sets the user's role in a given domain, which may be the user's own domain or one where the
    /// user holds an external role.
    /// </summary>
    public async System.Threading.Tasks.Task ChangeUserDomainRoleAsync(UserInfoBase userInfoBase, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      using (new StoreStatisticsOperator(transactionName, "ChangeUserDomainRole"))
      {
        try
        {
          // Both roles must be complete because the audit text and the domain comparison read
          // them.
          if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue || !domainInfoRole.Role.HasValue ||
              !userInfoBase.Guid.HasValue || userInfoBase.DomainInfoRole == null || !userInfoBase.DomainInfoRole.Role.HasValue)
            throw new DomainException(DomainExceptionType.UnknownStorageException, "domainInfoRole and userInfoBase can't be null on UPDATE");

          // The "before" role for the audit defaults to the role in the user's owner domain.
          DomainInfoRole.DomainInfoRoleKeys_Role actualRole = (DomainInfoRole.DomainInfoRoleKeys_Role)userInfoBase.DomainInfoRole.Role;

          // For another domain the old role comes from the user's external memberships; if there
          // is no membership in domain B, this fails with UserNotInAnyDomain instead of adding
          // one.
          if (userInfoBase.OwnerContext_Domain != domainInfoRole.DomainInfo.Guid)
          {
            DomainInfoRole fullRoleInNewDomain = (await GetUserExternalDomainsAsync(userInfoBase.Guid.Value, transactionName, auditMessageCtx)).FirstOrDefault(x => x.OwnerContext_Domain == domainInfoRole.DomainInfo.Guid);

            if (fullRoleInNewDomain == null)
              throw new DomainException(DomainExceptionType.UserNotInAnyDomain, "User hasn't role in this domain yet");

            actualRole = (DomainInfoRole.DomainInfoRoleKeys_Role)fullRoleInNewDomain.Role;
          }
          
          // For example, a change from User to DomainAdmin is logged as "User {guid} role in
          // domain {domain} changed: User => DomainAdmin".
          await StoreRules.InsertAuditDataMessageAsync(
            auditMessageCtx,
            string.Format("User {3} role in domain {0} changed: {1} => {2}", domainInfoRole.DomainInfo.Guid.ToString(), actualRole, domainInfoRole.Role, userInfoBase.Guid.ToString()),
            transactionName, null, null, null, null);

          // No local transaction is opened here, so the audit write and the role change run under
          // whatever transactionName the caller supplied.
          await StoreProvider.GetProvider().GetStore().ChangeUserDomainRoleAsync(userInfoBase, domainInfoRole, transactionName, null);

          // Clear cache
          m_UserCache.ClearCachedItem(userInfoBase);
          // The user and the domain whose role changed are both reported, because the change
          // affects that domain's membership view as well as the user.
          ChangeController.Instance.UserChanged(userInfoBase);
          ChangeController.Instance.DomainChanged(domainInfoRole.DomainInfo.Guid.Value);
        }
        catch (DomainException de)
        {
          throw de;
        }
        catch (Exception e)
        {
          throw new DomainException(DomainExceptionType.UnknownStorageException, e);
        }
      }
    }
  }
}
