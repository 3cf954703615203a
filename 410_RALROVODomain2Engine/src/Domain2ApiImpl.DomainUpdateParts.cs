/*
 * Applies create, update and delete changes to a domain's contact and address records through the
 * store singleton. It also checks whether a requested permission change stays inside the limits
 * set for the acting user's role in a domain. The two update methods share one transaction
 * pattern: they join the caller's named transaction if it is open, otherwise open a private one
 * that they alone commit, or roll back before rethrowing. Each item's action follows from its
 * state: no Guid means insert, a Guid with keys to write means update, and a Guid with no keys
 * means delete. A refused PermissionManager check throws DomainException. The limit checks get the
 * acting user's role from the role lookups, which read the entity's own DomainInfoRole first and
 * the store's external-domain rows second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        #region Parts of CreateDomainAsync method

        /// <summary>
        /// Processes contacts in list order inside one transaction. The first refused permission or
        /// store exception stops the batch; if this call opened the transaction it is rolled back,
        /// otherwise the exception is left for the caller's transaction owner to handle.
        /// </summary>
        async Task UpdateContactAsync(List<ContactInfo> contacts, Guid domain, 
            UserInfoBase authUser, PermissionDataKeys.PermissionTypes permissionType, PermissionDataKeys.PermissionContext permissionCtx,
            uint operType, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Whether transactionName names an open store transaction decides ownership: only the
            // method that started the transaction commits or rolls it back.
            bool isTransactionSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                // The Guid suffix gives the private transaction a name distinct from any other
                // open one, and the rest of the method uses this new name.
                transactionName = "UpdateContactAsync_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName, false);
            }
            try
            {
                foreach (ContactInfo info in contacts)
                {
                    if (info.Guid == null)
                    {
                        // When operType equals CreateUpdate the create-permission check is skipped
                        // and the insert goes ahead for any caller; otherwise the given permission
                        // type is converted to its create form before checking.
                        if ((operType == (uint)DB.OperType.CreateUpdate) || 
                            PermissionManager.IsPermitted<ContactInfo, ContactInfo.ContactInfoKeys>(authUser, info, ContactInfo.ContactInfoKeys.Guid, 
                        permissionType.TransmutatePermissionToCreate(), permissionCtx))
                        {
                            await Store.Store.GetInstance().InsertContactInfoAsync(info, transactionName, auditMessageCtx);
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to create ContactInfo");
                        }
                    }
                    else
                    {
                        // Collects the keys whose values are to be written, excluding Guid; their
                        // count picks the action. A contact sent with only its Guid yields zero
                        // keys and is deleted, while one sent with its Guid and one changed field
                        // yields one key and is updated.
                        var keysToUpdateByNullValue = info.GetKeysToUpdateByNullValueNoGuid<ContactInfo, ContactInfo.ContactInfoKeys>();
                        // 261's ContactInfo carries no creation date (DateCreatedUTC has no
                        // counterpart, Domain2Names-joins.md), so there is nothing to strip here.
                        if (keysToUpdateByNullValue.Count > 0)
                        {
                            // Update is checked against permissionType as given, while insert and
                            // delete use its converted create and delete forms.
                            if (PermissionManager.IsPermitted<ContactInfo, ContactInfo.ContactInfoKeys>(authUser, info, ContactInfo.ContactInfoKeys.Guid,
                            permissionType, permissionCtx))
                            {
                                // Only the collected keys are passed to the store, so fields not
                                // among them are not written.
                                await Store.Store.GetInstance().UpdateContactInfoAsync(info, 
                                    keysToUpdateByNullValue /* DateModifiedUTC has no counterpart; the sent keys are written */
                                , transactionName, auditMessageCtx);
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to update ContactInfo");
                            }
                        }
                        else if (keysToUpdateByNullValue.Count == 0)
                        {
                            // Reached when the contact carries its Guid and nothing else to write,
                            // which this method reads as a delete request.
                            if (PermissionManager.IsPermitted<ContactInfo, ContactInfo.ContactInfoKeys>(authUser, info, ContactInfo.ContactInfoKeys.Guid,
                            permissionType.TransmutatePermissionToDelete(), permissionCtx))
                            {
                                // The cast cannot fail because this branch runs only for a
                                // non-null Guid; the domain Guid is passed along with the
                                // contact's Guid.
                                await Store.Store.GetInstance().DeleteContactInfoAsync((Guid)info.Guid,  domain, transactionName, auditMessageCtx);
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to delete ContactInfo");
                            }
                        }

                        // Detail rows are visited only in this existing-contact branch, after
                        // whichever insert, update or delete was applied to the parent; a null or
                        // empty ContactDetail list is skipped.
                        if ((info.ContactDetail != null) && (info.ContactDetail.Count > 0))
                        {
                            foreach (ContactInfoData infoData in info.ContactDetail)
                            {
                                // Each detail row follows the same rule as its parent: no Guid
                                // inserts, keys to write update, no keys delete.
                                if (infoData.Guid == null)
                                {
                                    if (PermissionManager.IsPermitted<ContactInfoData, ContactInfoData.ContactInfoDataKeys>(authUser, infoData,
                                    ContactInfoData.ContactInfoDataKeys.Guid, permissionType.TransmutatePermissionToCreate(), permissionCtx))
                                    {
                                        // A new detail row is inserted under the parent contact's
                                        // Guid, which is non-null in this branch.
                                        await Store.Store.GetInstance().InsertContactInfoDataAsync((Guid)info.Guid, infoData, transactionName, auditMessageCtx);
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to delete ContactInfoData");
                                    }
                                }
                                else
                                {
                                    // Same key collection as for the parent, applied to the detail
                                    // row.
                                    var keysToUpdateByNullValue2 = infoData.GetKeysToUpdateByNullValueNoGuid<ContactInfoData, ContactInfoData.ContactInfoDataKeys>();
                                    if (keysToUpdateByNullValue2.Count > 0)
                                    {
                                        if (PermissionManager.IsPermitted<ContactInfoData, ContactInfoData.ContactInfoDataKeys>(authUser, infoData,
                                            ContactInfoData.ContactInfoDataKeys.Guid, permissionType, permissionCtx))
                                        {
                                            // Detail updates are checked against permissionType
                                            // unchanged, as parent updates are.
                                            await Store.Store.GetInstance().UpdateContactInfoDataAsync(infoData, keysToUpdateByNullValue2, transactionName, auditMessageCtx);
                                        }
                                        else
                                        {
                                            throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to update ContactInfoData");
                                        }
                                    }
                                    else  if (PermissionManager.IsPermitted<ContactInfoData, ContactInfoData.ContactInfoDataKeys>(authUser, infoData,
                                        ContactInfoData.ContactInfoDataKeys.Guid, permissionType.TransmutatePermissionToDelete(), permissionCtx))
                                    {
                                        // Detail delete with the row's own Guid and the domain,
                                        // reached when no keys were sent.
                                        await Store.Store.GetInstance().DeleteContactInfoDataAsync((Guid)infoData.Guid,  domain, transactionName, auditMessageCtx);
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to delete ContactInfoData");
                                    }
                                }
                            }
                        }
                    }
                }

                // Commit only when this call opened the transaction; a caller's open transaction
                // is left for the caller to commit.
                if (!isTransactionSet)
                {
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
            }
            catch
            {
                // The private transaction is rolled back before the original exception is rethrown
                // unchanged; an ambient transaction is not touched.
                if (!isTransactionSet)
                    Store.Store.GetInstance().RollbackTransaction(transactionName);

                throw;
            }
        }

        /// <summary>
        /// Same create, update and delete rules as the contact method, for addresses, which have no
        /// child rows; failure handling and transaction ownership are identical.
        /// </summary>
        async Task UpdateAddressAsync(List<AddressInfo> addresses, Guid domain, UserInfoBase authUser, 
            PermissionDataKeys.PermissionTypes permissionType, PermissionDataKeys.PermissionContext permissionCtx,
            uint operType, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "UpdateAddressAsync_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName, false);
            }
            try
            {
                foreach (AddressInfo info in addresses)
                {
                    if (info.Guid == null)
                    {
                        if ((operType == (uint)DB.OperType.CreateUpdate) || 
                            PermissionManager.IsPermitted<AddressInfo, AddressInfo.AddressInfoKeys>(authUser, info, AddressInfo.AddressInfoKeys.Guid, 
                        permissionType.TransmutatePermissionToCreate(), permissionCtx))
                        {
                            await Store.Store.GetInstance().InsertAddressInfoAsync(info, transactionName, auditMessageCtx);
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to create AddressInfo");
                        }
                    }
                    else
                    {
                        // Zero keys means delete and one or more means update. For example, an
                        // address sent with its Guid and a changed street yields one key.
                        var keysToUpdateByNullValue = info.GetKeysToUpdateByNullValueNoGuid<AddressInfo, AddressInfo.AddressInfoKeys>();
                        if (keysToUpdateByNullValue.Count > 0)
                        {
                            if (PermissionManager.IsPermitted<AddressInfo, AddressInfo.AddressInfoKeys>(authUser, info, AddressInfo.AddressInfoKeys.Guid,
                            permissionType, permissionCtx))
                            {
                                await Store.Store.GetInstance().UpdateAddressInfoAsync(info, keysToUpdateByNullValue, transactionName, auditMessageCtx);
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to update AddressInfo");
                            }
                        }
                        else if (info.Guid != null)
                        {
                            // The Guid is non-null here because the outer branch already tested
                            // it, so a zero key count always leads to this delete check.
                            if (PermissionManager.IsPermitted<AddressInfo, AddressInfo.AddressInfoKeys>(authUser, info, AddressInfo.AddressInfoKeys.Guid,
                            permissionType.TransmutatePermissionToDelete(), permissionCtx))
                            {
                                await Store.Store.GetInstance().DeleteAddressInfoAsync((Guid)info.Guid,  domain, transactionName, auditMessageCtx);
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights to delete AddressInfo");
                            }
                        }
                    }
                }

                if (!isTransactionSet)
                {
                    // Commit happens only for a transaction this call started.
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
            }
            catch
            {
                // Rollback only for a private transaction; the exception is rethrown in every
                // case.
                if (!isTransactionSet)
                    Store.Store.GetInstance().RollbackTransaction(transactionName);

                throw;
            }
        }

        #endregion

        #region Parts of UpdateDomainAsync method

        /// <summary>
        /// Checks only the permissions in otherUser's diff list. When that list is null or empty
        /// nothing is changing, so it returns true without any store call.
        /// </summary>
        async Task<bool> CheckPermissionLimitsAsync(UserInfoBase authUser, UserInfoBase otherUser, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if ((otherUser.PermissionInfo_Diff == null) || (otherUser.PermissionInfo_Diff.Count == 0))
            {
                return true;
            }

            // The role looked up is the acting user's role in the domain, not otherUser's, so the
            // limits come from the actor's role.
            var roleAuth = await GetUserRoleInDomainAsync(authUser, domain, transactionName, auditMessageCtx);
            return await CheckPermissionLimitsAsync(authUser, otherUser.PermissionInfo_Diff, domain, roleAuth, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Group variant with the same empty-diff shortcut; the role again comes from authUser, not
        /// from the group.
        /// </summary>
        async Task<bool> CheckPermissionLimitsAsync(UserInfoBase authUser, GroupInfo group, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if ((group.PermissionInfo_Diff == null) || (group.PermissionInfo_Diff.Count == 0))
            {
                return true;
            }

            var roleAuth = await GetUserRoleInDomainAsync(authUser, domain, transactionName, auditMessageCtx);
            return await CheckPermissionLimitsAsync(authUser, group.PermissionInfo_Diff, domain, roleAuth, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Returns true when every permission to change is allowed by the role's limit list, and
        /// false at the first one that is not.
        /// </summary>
        async Task<bool> CheckPermissionLimitsAsync(UserInfoBase authUser, List<PermissionInfo> permissionsToChange, Guid domain, 
            DomainInfoRole.DomainInfoRoleKeys_Role role, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var authUserPerms = authUser;
            // When the acting user's effective permissions are null or empty, the user is reloaded
            // from the store and the first returned entry is used, so the system-admin test below
            // reads loaded permissions.
            if ((authUser.PermissionInfo_Effective == null) || (authUser.PermissionInfo_Effective.Count == 0))
                authUserPerms = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, authUser.Guid, null, null, null, null,
                false, false, false, true, transactionName, auditMessageCtx, false))[0];
            // A system admin passes every limit check and the role limits are never queried.
            if (authUserPerms.IsSystemAdmin())
            {
                return true;
            }

            // Distinct app names narrow the limit query to the apps the changed permissions belong
            // to; for example, three permissions in two apps send two names.
            string[] appNames = permissionsToChange.Select(x => x.AppName).Distinct().ToArray();
            var roleLimitsPerms = await Store.Store.GetInstance().GetRoleLimitPermissionsAsync(domain, role, appNames, transactionName, auditMessageCtx);
            // A null or empty limit list imposes no limit, so the method falls through and returns
            // true.
            if ((roleLimitsPerms != null) && (roleLimitsPerms.Count > 0))
            {
                // Each requested permission must match a limit permission by Guid. For example,
                // with a change list P1, P2 and limits {P1}, P1 matches, P2 finds no match and the
                // method returns false.
                foreach (var userPerm in permissionsToChange)
                {
                    bool isPermForDomainRoleLimitFound = false;
                    foreach (var roleLimitPerm in roleLimitsPerms)
                    {
                        if (userPerm.Guid == roleLimitPerm.Guid)
                        {
                            isPermForDomainRoleLimitFound = true;
                            break;
                        }
                    }
                    if (!isPermForDomainRoleLimitFound)
                    {
                        // Logs the domain, role and permission name before refusing, so the
                        // refusal can be traced.
                        this.Logger.LogInformation("RALROVO.Domain2 Server CheckPermissionLimits: Permission is out of domain limits: D={0};R={1};P={2}",
                            domain.ToString(), role.ToString(), userPerm.Name);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the user's effective role in the domain, or Unknown when none matches.
        /// 261's model holds one DomainInfoRole (the owning domain); the roles in other
        /// domains are the store's external-domain rows (GetUserExternalDomainsAsync), so the
        /// effective roles are those two together.
        /// </summary>
        async Task<DomainInfoRole.DomainInfoRoleKeys_Role> GetUserRoleInDomainAsync(UserInfoBase user,  Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Reloads the user when its own role is not loaded; if the store returns nothing,
            // the passed user is kept.
            if (user.DomainInfoRole == null || user.DomainInfoRole.DomainInfo == null)
            {
                // Loads the user with a different set of flags than the permission reload above.
                var userList = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, user.Guid, null, null,
                        null, null, false, false, true, false, transactionName, auditMessageCtx);
                if ((userList != null) && (userList.Count > 0)) user = userList[0];
            }
            // The user's own role counts only when its DomainInfo Guid equals the requested domain
            // and a role value is set.
            if (user.DomainInfoRole?.DomainInfo?.Guid == domain && user.DomainInfoRole.Role.HasValue)
                return user.DomainInfoRole.Role.Value;
            // A null result from the store is treated as an empty list; the first external row
            // matching the domain with a set role wins.
            foreach (var x in await Store.Store.GetInstance().GetUserExternalDomainsAsync(user, false, transactionName, auditMessageCtx) ?? new List<DomainInfoRole>())
            {
                if (x.DomainInfo?.Guid == domain && x.Role.HasValue)
                    return x.Role.Value;
            }
            // Unknown is returned when neither the own role nor any external row matches the
            // domain.
            return DomainInfoRole.DomainInfoRoleKeys_Role.Unknown;
        }

        /// <summary>
        /// Returns the group's effective role in the domain, or Unknown when none matches
        /// (own role, then the store's external-domain rows, as for users).
        /// </summary>
        async Task<DomainInfoRole.DomainInfoRoleKeys_Role> GetGroupRoleInDomainAsync(GroupInfo group, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The group is reloaded only when its own role or that role's DomainInfo is not
            // loaded.
            if (group.DomainInfoRole == null || group.DomainInfoRole.DomainInfo == null)
            {
                var groupList = await Store.Store.GetInstance().GetGroupInfoAsync(null, group.Guid, null, null,
                        null, null, false, false, false, false, transactionName, auditMessageCtx);
                // If the store returns nothing, the passed group is kept.
                if ((groupList != null) && (groupList.Count > 0)) group = groupList[0];
            }
            // The own role counts only when its domain Guid matches and a role value is set.
            if (group.DomainInfoRole?.DomainInfo?.Guid == domain && group.DomainInfoRole.Role.HasValue)
                return group.DomainInfoRole.Role.Value;
            // Needs group.Guid to have a value, since .Value is read directly; a null store result
            // is treated as an empty list.
            foreach (var x in await Store.Store.GetInstance().GetGroupExternalDomainsAsync(group.Guid.Value, transactionName, auditMessageCtx) ?? new List<DomainInfoRole>())
            {
                if (x.DomainInfo?.Guid == domain && x.Role.HasValue)
                    return x.Role.Value;
            }
            // Unknown is returned when no own or external role matches the domain.
            return DomainInfoRole.DomainInfoRoleKeys_Role.Unknown;
        }

        #endregion
    }
}
