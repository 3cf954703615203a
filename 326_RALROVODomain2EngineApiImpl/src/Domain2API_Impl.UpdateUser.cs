/*
 * Applies a partial update to one user inside a store transaction, section by section: base data
 * with permission differences, auth entries, group membership, application metadata and devices.
 * Each section runs only when its part of userInfo is present. A transaction that already exists
 * under the given name is joined and left for the caller to finish; otherwise a private one is
 * started, committed at the end and rolled back on any exception. For auth entries, metadata and
 * devices the item's shape decides the action: no Guid means create, a Guid with changed keys
 * means update, a Guid with nothing changed means delete. PermissionManager checks guard each
 * action.
 */
using System;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store;
using System.Collections.Generic;
using System.ServiceModel;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Core.Logging;
using RALROVO.Domain2.Shared.Exception;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Permissions;
using System.Linq;
using Newtonsoft.Json;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Enum;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Store.Rules;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    [ServiceBehavior(
        Namespace = "http://dev.vendor.example/DS_API_REST",
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)
    ]    
    public partial class Domain2API_Impl : I_DS_API
    {
        /// <summary>
        /// authUserChangeAfter1stLogin marks a caller who still has to change their authentication.
        /// Most sections turn it into a final AuthNewAuthRequired error; only replacing existing
        /// auth data avoids that error.
        /// </summary>
        private async Task UpdateUserAsync(UserInfoFull userInfo, Guid domain, UserInfoBase authUser, PermissionDataKeys.PermissionTypes permissionType, PermissionDataKeys.PermissionContext permissionCtx, uint operType, bool authUserChangeAfter1stLogin, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Set by every section that writes user data, so the user's last-update stamp is
            // refreshed once at the end instead of once per change.
            bool updateUserLastUpdate = false;

            const bool YES = true;
            // When the named transaction already exists it is joined, and this method then neither
            // commits nor rolls it back.
            bool isTransactionSet = Store.Store.GetInstance().IsTransactionSet(transactionName);

            if (!isTransactionSet)
            {
                // A fresh unique name keeps concurrent calls apart, since the service is a single
                // instance that accepts concurrent calls.
                transactionName = "UpdateUser_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName, false);
            }

            try
            {
                // Each section except replacing existing auth data copies
                // authUserChangeAfter1stLogin into this flag. A true value ends the method with
                // AuthNewAuthRequired inside the try, so a private transaction is rolled back and
                // none of that call's changes persist.
                bool throwChangeAfter1stLoginExc = false;
                //Can't delete or create UserInfo in C and D phase
                if (userInfo.UserInfoBase != null)
                {
                    // An update needs the id of an existing user; a UserInfoBase without a Guid
                    // would mean creating one, which is refused here.
                    if (!userInfo.UserInfoBase.Guid.HasValue)
                    {
                        throw new DomainException(DomainExceptionType.BadInput, "Can't create user here");
                    }

                    throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                    //Get keys that must be set to null in store
                    List<UserInfoBase.UserInfoBaseKeys> keysToUpdate = userInfo.UserInfoBase.GetKeysToUpdateByNullValueNoGuid();

                    // The detail and base data parts are optional; a missing part adds no keys
                    // instead of failing.
                    List<UserInfoDetail.UserInfoDetailKeys> keysToUpdate_Detail = userInfo.UserInfoBase.UserInfoDetail == null ? null
                        : userInfo.UserInfoBase.UserInfoDetail.GetKeysToUpdateByNullValueNoGuid();

                    List<UserInfoBaseData.UserInfoBaseDataKeys> keysToUpdate_BaseData = userInfo.UserInfoBase.UserInfoBaseData == null ? null
                        : userInfo.UserInfoBase.UserInfoBaseData.GetKeysToUpdateByNullValueNoGuid();

                    // Permission differences are computed against the target user's role in the
                    // requesting domain before anything is stored.
                    if (userInfo.UserInfoBase.PermissionInfo_Diff != null && userInfo.UserInfoBase.PermissionInfo_Diff.Count > 0)
                    {
                        // When the user's home domain is the request domain, the user's own role
                        // is used; otherwise the role comes from the user's external domain
                        // memberships.
                        if (userInfo.UserInfoBase.OwnerContext_Domain == domain)
                        {
                            //User is in same domain
                            UserInfoBase targetUser = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userInfo.UserInfoBase.Guid.Value, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];

                            // The stored user's role decides how the permission difference is
                            // computed.
                            await StoreRules.ComputeUserDIFFPermision(userInfo.UserInfoBase, domain, targetUser.DomainInfoRole.Role.Value, transactionName, auditMessageCtx);
                        }
                        else
                        {
                            //User is in a different domain, look up his role there
                            List<DomainInfoRole> guidsOfAllowedDomain = await Store.Store.GetInstance().GetUserExternalDomainsAsync(userInfo.UserInfoBase.Guid.Value, transactionName, auditMessageCtx);

                            DomainInfoRole externalDomain = null;

                            if (guidsOfAllowedDomain != null && guidsOfAllowedDomain.Count > 0)
                            {
                                // Only the first membership that belongs to the requesting domain
                                // is used.
                                externalDomain = guidsOfAllowedDomain.FirstOrDefault(x => x.OwnerContext_Domain == domain);
                            }

                            // Without a role in this domain the user's permissions cannot be
                            // changed from this domain.
                            if (externalDomain == null) { throw new DomainException(DomainExceptionType.BadInput, "User hasn't role in this domain"); }

                            await StoreRules.ComputeUserDIFFPermision(userInfo.UserInfoBase, externalDomain.OwnerContext_Domain, externalDomain.Role.Value, transactionName, auditMessageCtx);
                        }
                    }

                    // Something has to change: keys to null, detail, base data or a permission
                    // difference. A UserInfoBase that carries nothing else would read as a delete
                    // request and is rejected.
                    if ((keysToUpdate != null && keysToUpdate.Count > 0) ||
                        (keysToUpdate_Detail != null && keysToUpdate_Detail.Count > 0) ||
                        (keysToUpdate_BaseData != null && keysToUpdate_BaseData.Count > 0) ||
                        (userInfo.UserInfoBase.PermissionInfo_Diff != null && userInfo.UserInfoBase.PermissionInfo_Diff.Count > 0))
                    {
                        await Store.Store.GetInstance().UpdateUserInfoBaseAsync(userInfo.UserInfoBase, keysToUpdate, keysToUpdate_Detail, keysToUpdate_BaseData, transactionName, auditMessageCtx);
                        updateUserLastUpdate |= YES;
                    }
                    else
                    {
                        throw new DomainException(DomainExceptionType.BadInput, "Can't delete user here");
                    }
                }

                // Auth changes need the target user's base record; when the request has none, it
                // is loaded by the owner domain and user id.
                if (userInfo.AuthInfo != null && userInfo.AuthInfo.Count > 0)
                {
                    UserInfoBase userInfoBase = userInfo.UserInfoBase;

                    if (userInfoBase == null)
                    {
                        userInfoBase = (await Store.Store.GetInstance().GetUserInfoBaseAsync(userInfo.OwnerContext_Domain, userInfo.OwnerContext_User, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx))[0];
                    }

                    foreach (AuthInfo authInfo in userInfo.AuthInfo)
                    {
                        #region New auth info, create it

                        // No Guid and no OldAuthData creates a new auth entry. No Guid but with
                        // OldAuthData replaces the existing entry of that type, which is allowed
                        // only for a user who must change authentication after first login.
                        if (!authInfo.Guid.HasValue)
                        {
                            if (authInfo.OldAuthData == null)
                            {
                                //Can't update authInfo after this call
                                throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                                // The create permission is derived from the permission type the
                                // call was made with.
                                if (PermissionManager.IsPermitted<AuthInfo, AuthInfo.AuthInfoKeys>(authUser, authInfo, 0, permissionType.TransmutatePermissionToCreate(), permissionCtx))
                                {
                                    //Without check if is there some ver of AuthType for userGuid
                                    await AuthProvider.GetInstance().CreateNewAuthAsync(authInfo, userInfoBase, transactionName, auditMessageCtx);
                                    updateUserLastUpdate |= YES;
                                }
                                else
                                {
                                    throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to create AuthInfo");
                                }
                            }
                            else  //Change of auth info, allowed only after first login
                            {
                                if (authUserChangeAfter1stLogin)
                                {
                                    // The stored entry is found by auth type, and exactly one
                                    // match is required to learn which Guid to update.
                                    var resourceAuthInfo = await Store.Store.GetInstance().GetUserAuthInfoAsync(userInfoBase, authInfo.Type, null, transactionName, auditMessageCtx);
                                    if (resourceAuthInfo.Count != 1)
                                    {
                                        throw new DomainException(DomainExceptionType.TechnologyError, string.Format("Internal error: System could not find original AuthInfo: {0}({1})", userInfoBase.OwnerContext_User, authInfo.Type));
                                    }

                                    // userInfoBase may come from the request or from the store
                                    // lookup above; either way it must belong to the user named in
                                    // userInfo, so this path only ever changes one's own auth.
                                    if (userInfoBase.OwnerContext_User != userInfo.OwnerContext_User)
                                    {
                                        throw new DomainException(DomainExceptionType.BadInput, string.Format("User can change only self auth: {0}/{1}", userInfoBase.OwnerContext_User, userInfo.OwnerContext_User));
                                    }

                                    // The stored Guid is copied in so the update targets that
                                    // entry. ChangeAfter1stLogin is cleared because this is the
                                    // change that was required. This branch never sets the flag,
                                    // so this change can commit.
                                    authInfo.Guid = resourceAuthInfo[0].Guid;
                                    authInfo.ChangeAfter1stLogin = false;
                                    //Without check if is there some ver of AuthType for userGuid
                                    await AuthProvider.GetInstance().UpdateAuthAsync(authInfo, userInfoBase, transactionName, auditMessageCtx);
                                    updateUserLastUpdate |= YES;
                                }
                                else
                                {
                                    throw new DomainException(DomainExceptionType.BadInput, "Unsupported operation in AuthInfo");
                                }
                            }
                        }
                        #endregion

                        //Edit exists authinfo
                        else if (authInfo.GetKeysToUpdateByNullValueNoGuid().Count > 0)
                        {
                            // With new AuthData and no OldAuthData the entry is reset under the
                            // permission type stripped of SELF and with no context; with
                            // OldAuthData it is an ordinary update under the given type and
                            // context.
                            if (authInfo.AuthData != null)
                            {
                                if (authInfo.OldAuthData == null)
                                {
                                    //new auth info
                                    if (PermissionManager.IsPermitted<AuthInfo, AuthInfo.AuthInfoKeys>(authUser, authInfo, 0, permissionType.GetPermissionWithoutSELF(), null))
                                    {
                                        //Without check if is there some ver of AuthType for userGuid
                                        await AuthProvider.GetInstance().ResetAuthAsync(authInfo, userInfoBase, transactionName, auditMessageCtx);
                                        updateUserLastUpdate |= YES;
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to reset AuthInfo");
                                    }
                                }
                                else //Reset auth info only (forgot password case)
                                {
                                    if (PermissionManager.IsPermitted<AuthInfo, AuthInfo.AuthInfoKeys>(authUser, authInfo, 0, permissionType, permissionCtx))
                                    {
                                        await AuthProvider.GetInstance().UpdateAuthAsync(authInfo, userInfoBase, transactionName, auditMessageCtx);
                                        updateUserLastUpdate |= YES;
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to update AuthInfo");
                                    }
                                }
                            }
                            else //Update only not auth data (ValidTo, ...)
                            {
                                // Without auth data only ChangeDataDisabled, ChangeAfter1stLogin
                                // and ValidTo may change. A request that sets none of them is
                                // rejected as unsupported.
                                bool supportedOperation = false;

                                List<AuthInfo.AuthInfoKeys> keys = new List<AuthInfo.AuthInfoKeys>();

                                if (authInfo.ChangeDataDisabled != null)
                                {
                                    keys.Add(AuthInfo.AuthInfoKeys.ChangeDataDisabled);
                                    supportedOperation = YES;
                                }

                                if (authInfo.ChangeAfter1stLogin != null)
                                {
                                    keys.Add(AuthInfo.AuthInfoKeys.ChangeAfter1stLogin);
                                    supportedOperation = YES;
                                }

                                if (authInfo.ValidTo != null)
                                {
                                    keys.Add(AuthInfo.AuthInfoKeys.ValidTo);
                                    supportedOperation = YES;
                                }

                                // The update sends only the keys collected above, so other fields
                                // of the entry stay as stored.
                                if (keys.Count > 0)
                                {
                                    await AuthProvider.GetInstance().UpdateAuthInfoWithoutAuthDataAsync(authInfo, keys, userInfoBase, transactionName, auditMessageCtx);
                                }

                                if (!supportedOperation)
                                {
                                    throw new DomainException(DomainExceptionType.BadInput, "Unsupported operation in AuthInfo");
                                }
                            }
                        }
                        //Delete exists authinfo
                        else
                        {
                            // A Guid with no changed keys means the caller wants the auth entry
                            // deleted, which needs delete permission.
                            if (PermissionManager.IsPermitted<AuthInfo, AuthInfo.AuthInfoKeys>(authUser, authInfo, 0, permissionType.TransmutatePermissionToDelete(), permissionCtx))
                            {
                                await Store.Store.GetInstance().DeleteUserAuthInfoAsync(userInfo.OwnerContext_User, authInfo, transactionName, auditMessageCtx);
                                updateUserLastUpdate |= YES;
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to delete AuthInfo");
                            }
                        }
                    }
                }

                
                // The list is taken as the complete desired membership even when it is empty: any
                // group the user belongs to but that is not listed is removed, so an empty list
                // removes every group.
                if (userInfo.GroupInfo != null)
                {
                    throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                    foreach (GroupInfo grpInfo in userInfo.GroupInfo)
                    {
                        // Every entry is checked for a Guid before any membership changes, so a
                        // bad list fails before this section removes or assigns anything.
                        if (!grpInfo.Guid.HasValue) { throw new DomainException(DomainExceptionType.BadInput, "Group in list hasn't Guid"); }
                    }

                    #region remove unkept groups

                    List<Tuple<Guid, DateTime?>> userParentsGroups = await Store.Store.GetInstance().GetUserParentGroupsAsync(userInfo.OwnerContext_User, transactionName, auditMessageCtx);
                    foreach (Tuple<Guid, Nullable<DateTime>> groupGuid in userParentsGroups)
                    {
                        //Group has not setted in target user
                        if (userInfo.GroupInfo.FirstOrDefault(x => x.Guid.Value == groupGuid.Item1) == null)
                        {
                            GroupInfo gItm = (await Store.Store.GetInstance().GetGroupInfoAsync(null, groupGuid.Item1, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];

                            //Is user in autz domain?
                            if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>
                                (authUser, gItm, GroupInfo.GroupInfoKeys.Disabled,
                                authUser.DeterminePermissionType(permissionCtx, null, gItm.OwnerContext_Domain, operType), 
                                permissionCtx))
                            {
                                throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for assign/remove user from group: " + gItm.Guid.ToString());
                            }

                            // Each removal also refreshes the group's last-update stamp, credited
                            // to the acting user.
                            await Store.Store.GetInstance().RemoveUserFromGroupAsync(userInfo.OwnerContext_User, groupGuid.Item1, transactionName, auditMessageCtx);
                            await UpdateGroupLastUpdateAsync(authUser.Guid.Value, groupGuid.Item1);
                        }
                    }

                    #endregion

                    // Every listed group is passed to the assign call, including groups the user
                    // already belongs to; the same permission check guards both assigning and
                    // removing.
                    foreach (GroupInfo groupInfo in userInfo.GroupInfo)
                    {
                        //Is user in autz domain?
                        GroupInfo gItm = (await Store.Store.GetInstance().GetGroupInfoAsync(null, groupInfo.Guid.Value, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];

                        if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>
                            (authUser, gItm, GroupInfo.GroupInfoKeys.Disabled,
                            authUser.DeterminePermissionType(permissionCtx, null, gItm.OwnerContext_Domain, operType),
                            permissionCtx))
                        {
                            throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for assign/remove user from group: " + gItm.Guid.ToString());
                        }

                        await Store.Store.GetInstance().AssignUserToGroupAsync(userInfo.OwnerContext_User, groupInfo.Guid.Value, transactionName, auditMessageCtx);
                        await UpdateGroupLastUpdateAsync(authUser.Guid.Value, groupInfo.Guid.Value);
                    }
                }

                //Create_update_delete metadata
                if (userInfo.UserMetadataInfo != null && userInfo.UserMetadataInfo.Count > 0)
                {
                    throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                    foreach (UserMetadataInfo metadataInfo in userInfo.UserMetadataInfo)
                    {
                        //Transmit application info to items

                        List<UserMetadataInfoData> lst2Insert = new List<UserMetadataInfoData>();
                        // Inserts and updates are collected per application block and sent with
                        // one call each, while deletions run right away, item by item.
                        List<UserMetadataInfoData> lst2Update = new List<UserMetadataInfoData>();

                        if (metadataInfo.Metadata != null && metadataInfo.Metadata.Count > 0)
                        {
                            foreach (UserMetadataInfoData metadataItm in metadataInfo.Metadata)
                            {
                                // A missing Guid or Guid.Empty both mark a new metadata item that
                                // needs create permission.
                                if (!metadataItm.Guid.HasValue || metadataItm.Guid == Guid.Empty)
                                {
                                    //Check permissions for create
                                    if (PermissionManager.IsPermitted<UserMetadataInfoData, UserMetadataInfoData.UserMetadataInfoDataKeys>(authUser, metadataItm, 0, permissionType.TransmutatePermissionToCreate(), permissionCtx))
                                    {
                                        lst2Insert.Add(metadataItm);
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to create metadata");
                                    }
                                }
                                else
                                {
                                    // An existing item with no changed keys is deleted; one with
                                    // changed keys is queued for update.
                                    if (metadataItm.GetKeysToUpdateByNullValueNoGuid().Count > 0)
                                    {
                                        //All users can update its's appinfo metadata
                                        lst2Update.Add(metadataItm);
                                    }
                                    else
                                    {
                                        //Check permissions for delete
                                        if (PermissionManager.IsPermitted<UserMetadataInfoData, UserMetadataInfoData.UserMetadataInfoDataKeys>(authUser, metadataItm, 0, permissionType.TransmutatePermissionToDelete(), permissionCtx))
                                        {
                                            await Store.Store.GetInstance().DeleteUserMetadataAsync(metadataItm.Guid.Value, userInfo.OwnerContext_User, transactionName, auditMessageCtx);
                                            updateUserLastUpdate |= YES;
                                        }
                                        else
                                        {
                                            throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to delete AuthInfo");
                                        }
                                    }
                                }
                            }
                        }

                        if (lst2Insert.Count > 0)
                        {
                            // A new UserMetadataInfo carries only the collected items, while
                            // keeping the block's application and owner fields.
                            await Store.Store.GetInstance().InsertUserMetadataInfoAsync(userInfo.OwnerContext_User, new UserMetadataInfo() { ApplicationInfo = metadataInfo.ApplicationInfo, Metadata = lst2Insert, OwnerContext_Domain = metadataInfo.OwnerContext_Domain, OwnerContext_User = metadataInfo.OwnerContext_User }, false, transactionName, auditMessageCtx);
                            updateUserLastUpdate |= YES;
                        }

                        if (lst2Update.Count > 0)
                        {
                            await Store.Store.GetInstance().UpdateUserMetadataInfoAsync(userInfo.OwnerContext_User, new UserMetadataInfo() { ApplicationInfo = metadataInfo.ApplicationInfo, Metadata = lst2Update, OwnerContext_Domain = metadataInfo.OwnerContext_Domain, OwnerContext_User = metadataInfo.OwnerContext_User }, transactionName, auditMessageCtx);
                            updateUserLastUpdate |= YES;
                        }
                    }
                }

                //Create_update_delete devices
                if (userInfo.DeviceInfo != null && userInfo.DeviceInfo.Count > 0)
                {
                    throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                    foreach (DeviceInfo deviceInfo in userInfo.DeviceInfo)
                    {
                        // The lists are rebuilt for every device, so each holds at most one item
                        // and insert or update runs once per device.
                        List<DeviceInfo> lst2Insert = new List<DeviceInfo>();
                        List<DeviceInfo> lst2Update = new List<DeviceInfo>();

                        if (!deviceInfo.Guid.HasValue || deviceInfo.Guid == Guid.Empty)
                        {
                            //Check permissions for create
                            if (PermissionManager.IsPermitted<DeviceInfo, DeviceInfo.DeviceInfoKeys>(authUser, deviceInfo, 0, permissionType.TransmutatePermissionToCreate(), permissionCtx))
                            {
                                lst2Insert.Add(deviceInfo);
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to create deviceInfo");
                            }
                        }
                        else
                        {
                            if (deviceInfo.GetKeysToUpdateByNullValueNoGuid().Count > 0)
                            {
                                lst2Update.Add(deviceInfo);
                            }
                            else
                            {
                                //Check permissions for delete
                                if (PermissionManager.IsPermitted<DeviceInfo, DeviceInfo.DeviceInfoKeys>(authUser, deviceInfo, 0, permissionType.TransmutatePermissionToDelete(), permissionCtx))
                                {
                                    await Store.Store.GetInstance().DeleteDeviceAsync(userInfo.OwnerContext_User, deviceInfo.Guid.Value, transactionName, auditMessageCtx);
                                    updateUserLastUpdate |= YES;
                                }
                                else
                                {
                                    throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to delete deviceInfo");
                                }
                            }
                        }

                        if (lst2Insert.Count > 0)
                        {
                            foreach (DeviceInfo item in lst2Insert)
                            {
                                // Owner fields left empty on a device are filled from the
                                // request's user and domain before it is stored.
                                if (item.OwnerContext_User == Guid.Empty)
                                {
                                    item.OwnerContext_User = userInfo.OwnerContext_User;
                                }

                                if (item.OwnerContext_Domain == Guid.Empty)
                                {
                                    item.OwnerContext_Domain = userInfo.OwnerContext_Domain;
                                }

                                await Store.Store.GetInstance().InsertDeviceAsync(item, transactionName, auditMessageCtx);
                            }

                            updateUserLastUpdate |= YES;
                        }

                        if (lst2Update.Count > 0)
                        {
                            foreach (DeviceInfo item in lst2Update)
                            {
                                if (item.OwnerContext_User == Guid.Empty)
                                {
                                    item.OwnerContext_User = userInfo.OwnerContext_User;
                                }

                                if (item.OwnerContext_Domain == Guid.Empty)
                                {
                                    item.OwnerContext_Domain = userInfo.OwnerContext_Domain;
                                }

                                await Store.Store.GetInstance().UpdateDeviceInfoAsync(item, transactionName, auditMessageCtx);
                            }

                            updateUserLastUpdate |= YES;
                        }
                    }
                }


                // This runs before the check below, so it is called even when the method then
                // throws AuthNewAuthRequired.
                if (updateUserLastUpdate)
                {
                    await UpdateUserLastUpdateAsync(authUser.Guid.Value, userInfo.OwnerContext_User);
                }

                // The error is thrown inside the try: a private transaction is rolled back by the
                // catch, while with a joined transaction the caller gets the exception and decides
                // what to do.
                if (throwChangeAfter1stLoginExc)
                {
                    throw new DomainException(DomainExceptionType.AuthNewAuthRequired, "User must change his authentication");
                }

                // Only a transaction started by this call is committed here.
                if (!isTransactionSet)
                {
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
            }
            catch
            {
                // Only a transaction started by this call is rolled back; the exception is then
                // rethrown unchanged.
                if (!isTransactionSet)
                {
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                }
                throw;
            }
        }
    }
}
