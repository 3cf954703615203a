/*
 * Applies a partial update of a user inside one store transaction. The request is handled in a
 * fixed order: base attributes and permission diff, then authentication records, group membership,
 * application metadata and devices. Each part runs only when the request carries it. Each part
 * works out per item whether to create, update, reset or delete, checks the caller's rights
 * through PermissionManager, and writes through the Store or AuthProvider singletons, passing
 * along the same transaction name and audit context. A flag records whether anything was written,
 * so the user's last-update stamp is set once near the end. The transaction is then committed, or
 * rolled back on any exception, but only if this method opened it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Store.Rules;


namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        #region Update user

        /// <summary>
        /// Updates only what the request carries: null parts of userInfo are skipped, and within a
        /// part, keys whose values are null are left alone. An existing transactionName joins the
        /// caller's transaction, which the caller must then commit or roll back.
        /// authUserChangeAfter1stLogin marks a caller who still has to change their authentication.
        /// Most sections then make the call fail at the end, and the password-change branch is the
        /// only way the authentication is changed on that path.
        /// </summary>
        private async Task UpdateUserAsync(UserInfoFull userInfo, Guid domain, UserInfoBase authUser,
            PermissionDataKeys.PermissionTypes permissionType,
            PermissionDataKeys.PermissionContext permissionCtx,
            uint operType,
            bool authUserChangeAfter1stLogin,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            // Set by every branch that writes user-related data, so that UpdateUserLastUpdateAsync
            // runs once at the end rather than once per change.
            bool updateUserLastUpdate = false;

            // Create transaction
            bool startNewTransaction = !Store.Store.GetInstance().IsTransactionSet(transactionName);

            // Change parameters if new transaction is started
            if (startNewTransaction)
            {
                // Each call gets a unique name, so nested or concurrent calls never pick up this
                // transaction; the original transactionName is overwritten and used by every store
                // call below.
                transactionName = "UpdateUser_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName);
            }

            // Every write below sits inside this try, so any DomainException or store failure
            // reaches the catch and rolls back a transaction opened here.
            try
            {
                // Must remember if user endured changePasswordAfter1stLogin. 
                //  There is posibility, that user changed his info, but not his password followed by server exception.
                //  in this case, exception would be lost and client would be able to enter system without changing password
                // We need to call change password after everything is ready -> at the end of method
                bool throwChangeAfter1stLoginExc = false;

                // Update user attributes
                if (userInfo.UserInfoBase != null)
                {
                    // A base part without a Guid would be a create request, and creating is not
                    // handled here; the Guid is also needed for the original-user lookup and the
                    // store update below.
                    if (userInfo.UserInfoBase.Guid == null)
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't create user here");

                    // This is first time we are going to using this ->
                    throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                    // Get values, which has to be updated
                    var keysToUpdate = userInfo.UserInfoBase.GetKeysToUpdateByNullValueNoGuid<UserInfoBase, UserInfoBase.UserInfoBaseKeys>();
                    // Null when the detail sub-object is absent; the check further down treats a
                    // null list the same as an empty one.
                    var keysToUpdate_Detail = (userInfo.UserInfoBase.UserInfoDetail == null) ? null :
                                        userInfo.UserInfoBase.UserInfoDetail.GetKeysToUpdateByNullValueNoGuid<UserInfoDetail, UserInfoDetail.UserInfoDetailKeys>();
                    // Same as the detail keys: null when UserInfoBaseData is not sent.
                    var keysToUpdate_BaseData = (userInfo.UserInfoBase.UserInfoBaseData == null) ? null :
                                        userInfo.UserInfoBase.UserInfoBaseData.GetKeysToUpdateByNullValueNoGuid<UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys>();

                    // Compute DIFF permission - only if diff is set
                    if (userInfo.UserInfoBase.PermissionInfo_Diff != null && userInfo.UserInfoBase.PermissionInfo_Diff.Count > 0)
                    {
                        // Get user actuall role
                        if (userInfo.UserInfoBase.OwnerContext_Domain == domain)
                        {
                            // User is in same domain
                            UserInfoBase origUserInfo = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userInfo.UserInfoBase.Guid.Value, null, null, null, null, false, false,
                             false, false, transactionName, auditMessageCtx))[0];

                            // The target's current role comes from the stored record, not from the
                            // request, because the diff is computed against that role. Indexing
                            // [0] assumes the lookup by Guid returns at least one user.
                            await StoreRules.ComputeUserDIFFPermision(userInfo.UserInfoBase, domain, origUserInfo.DomainInfoRole.Role.Value, transactionName, auditMessageCtx);

                        }
                        else
                        {
                            // User is from external domain
                            // Find his role in domain
                            List<DomainInfoRole> extDomainRoles = await Store.Store.GetInstance().GetUserExternalDomainsAsync(userInfo.UserInfoBase, false, transactionName, auditMessageCtx);
                            // Stays null when the user has no external domains, which leads to the
                            // INPUT_ERROR below.
                            DomainInfoRole origDomainRoleInfo = null;
                            if (extDomainRoles != null && extDomainRoles.Count > 0)
                            {
                                // Takes the first external role owned by the requested domain; any
                                // other roles the user holds elsewhere are ignored.
                                origDomainRoleInfo = extDomainRoles.FirstOrDefault(x => x.OwnerContext_Domain == domain);
                            }

                            // Rejects a diff for a domain where the user holds no role, before
                            // anything is written.
                            if (origDomainRoleInfo == null)
                            {
                                // User has no role of this domain
                                throw new DomainException(DomainExceptionType.INPUT_ERROR, "User hasn't role in this domain");
                            }

                            // Compute DIFF permition
                            await StoreRules.ComputeUserDIFFPermision(userInfo.UserInfoBase, origDomainRoleInfo.OwnerContext_Domain, origDomainRoleInfo.Role.Value, transactionName, auditMessageCtx);
                        }
                    }

                    // If none of the four sources has something to apply, the request is read as a
                    // deletion and rejected. For example, a base part holding only its Guid, with
                    // Detail and BaseData null and no permission diff, gives empty or null key
                    // lists and ends in the throw below.
                    if ((keysToUpdate != null && keysToUpdate.Count > 0) || (keysToUpdate_Detail != null && keysToUpdate_Detail.Count > 0)
                            || (keysToUpdate_BaseData != null && keysToUpdate_BaseData.Count > 0) || (userInfo.UserInfoBase.PermissionInfo_Diff != null
                            && userInfo.UserInfoBase.PermissionInfo_Diff.Count > 0))
                    {
                        // Writes the base record with the three key lists, so only the named
                        // columns change; a null detail or base-data list is passed through as is.
                        await Store.Store.GetInstance().UpdateUserInfoBaseAsync(userInfo.UserInfoBase,
                            keysToUpdate, keysToUpdate_Detail, keysToUpdate_BaseData, transactionName, auditMessageCtx);
                        // Only this path marks the user as changed; the else branch always throws.
                        updateUserLastUpdate = true;
                    }
                    else
                    {
                        //this mean that user wanna to delete user
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't delete user here");
                    }
                }

                // Update AuthInfo
                if (userInfo.AuthInfo != null && userInfo.AuthInfo.Count > 0)
                {
                    // Since we update authentication info, we need userBase, which contains type of auth
                    UserInfoBase userInfoBase = userInfo.UserInfoBase;
                    // Authentication writes need the user's base record, including its auth type.
                    // When the request has no base part, it is loaded by owner domain and user;
                    // [0] assumes the user exists.
                    if (userInfoBase == null)
                    {
                        // Get information about this user - we need to know what Auth type we are inserting/updating..
                        userInfoBase = (await Store.Store.GetInstance().GetUserInfoBaseAsync(userInfo.OwnerContext_Domain,
                            userInfo.OwnerContext_User, null, null, null, null, false, true, false, false,
                            transactionName, auditMessageCtx))[0];
                    }



                    // Each AuthInfo is classified in this order. No Guid and no OldAuthData means
                    // create. No Guid with OldAuthData, from a caller flagged for change after
                    // first login, means a self password change. A Guid plus keys to update means
                    // reset, update or flag change. A Guid with nothing to update means delete.
                    foreach (AuthInfo authInfo in userInfo.AuthInfo)
                    {
                        // No Guid means the record is not addressed by id, so the branches below
                        // either create it or look it up by type.
                        if (authInfo.Guid == null)
                        {
                            //Identificate type of act
                            if (authInfo.OldAuthData == null)
                            {
                                // This is first time we are going to using this ->
                                throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                                //Create new auth info data
                                if (PermissionManager.IsPermitted(authUser, authInfo, default(AuthInfo.AuthInfoKeys),
                                    permissionType.TransmutatePermissionToCreate(), permissionCtx))
                                {
                                    // Creation needs the create variant of the caller's permission
                                    // type, checked just above.
                                    await AuthProvider.GetInstance().CreateNewAuthAsync(authInfo, userInfoBase, transactionName, auditMessageCtx);
                                    updateUserLastUpdate = true;
                                }
                                else
                                {
                                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                        "User hasn't rights to create AuthInfo");
                                }
                            }
                            else if (authUserChangeAfter1stLogin)
                            {
                                //Update auth info - this case is possible only if POWER USER is changing his own authentication (something like change password)

                                // Load original AuthInfo
                                List<AuthInfo> origAuthInfo = await Store.Store.GetInstance().GetUserAuthInfoAsync(userInfoBase, authInfo.Type, null, transactionName, auditMessageCtx);

                                // Exactly one stored record of this auth type must exist, because
                                // its Guid is copied onto the request. Zero or several matches are
                                // reported as a STORE_ERROR rather than an input error.
                                if (origAuthInfo.Count != 1)
                                {
                                    // This is Domain2 error not, user
                                    throw new DomainException(DomainExceptionType.STORE_ERROR,
                                        String.Format("Internal error: System could not find original AuthInfo: {0}({1})", userInfoBase.OwnerContext_User, authInfo.Type));
                                }

                                // Check, whether user is changing his own auth.
                                if (userInfoBase.OwnerContext_User != userInfo.OwnerContext_User)
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, String.Format("User can change only self auth: {0}/{1}",
                                        userInfoBase.OwnerContext_User, userInfo.OwnerContext_User));

                                // Set information about original auth - we need ID of record
                                authInfo.Guid = origAuthInfo[0].Guid;

                                // change2after1st must be FALSE
                                authInfo.ChangeAfter1stLogin = false;

                                // Update password
                                await AuthProvider.GetInstance().UpdateAuthAsync(authInfo, userInfoBase, transactionName, auditMessageCtx);
                                updateUserLastUpdate = true;
                            }
                            else
                            {
                                // Reached when OldAuthData is sent without a Guid by a caller not
                                // in the change-after-first-login state.
                                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Unsupported operation in AuthInfo");
                            }
                        }
                        else if (authInfo.GetKeysToUpdateByNullValueNoGuid<AuthInfo, AuthInfo.AuthInfoKeys>().Count > 0)
                        {
                            //Identificate type of act
                            if (authInfo.AuthData != null)
                            {
                                // There are special cases, where update of AuthData is special:
                                //  ie. when resetting user password -> we need to simulate, that password is never changed
                                //      when creating new password -> same as new password, and not reseted (who create it should be first recovered)
                                //      ect.
                                if (authInfo.OldAuthData == null)
                                {
                                    // Check, whether authentication can/should be reset
                                    if (PermissionManager.IsPermitted(authUser, authInfo, default(AuthInfo.AuthInfoKeys),
                                        PermissionHelpers.GetPermissionWithoutSELF(permissionType)))
                                    {
                                        // AuthData without OldAuthData means a reset. Its
                                        // permission is checked with the SELF part removed from
                                        // permissionType and without permissionCtx, unlike the
                                        // create and delete checks.
                                        await AuthProvider.GetInstance().ResetAuthAsync(authInfo, userInfoBase, transactionName, auditMessageCtx);
                                        updateUserLastUpdate = true;
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                            "User hasn't rights to reset AuthInfo");
                                    }
                                }
                                else
                                {
                                    //Update auth info and prohibit to create new after login
                                    await AuthProvider.GetInstance().UpdateAuthAsync(authInfo, userInfoBase, transactionName, auditMessageCtx);
                                    // OldAuthData is present here, and UpdateAuthAsync receives it
                                    // along with the new AuthData.
                                    updateUserLastUpdate = true;
                                }
                            }
                            else
                            {
                                // Supported update operations, MUST be set before any update will be processed 
                                bool supportedOperation = false;
                                // Collects only the flag fields that have a value, so the store
                                // update touches only those columns.
                                var keysToUpdate = new List<AuthInfo.AuthInfoKeys>();

                                // Change disable (lock)
                                if (authInfo.ChangeDataDisabled.HasValue)
                                {
                                    // The lock state counts as a supported change whether it is
                                    // set to true or false.
                                    keysToUpdate.Add(AuthInfo.AuthInfoKeys.ChangeDataDisabled);
                                    supportedOperation = true;
                                }

                                // Change auth after first login
                                if (authInfo.ChangeAfter1stLogin.HasValue)
                                {
                                    // Included whenever it is set, so an administrator can set or
                                    // clear the change-after-first-login flag.
                                    keysToUpdate.Add(AuthInfo.AuthInfoKeys.ChangeAfter1stLogin);
                                    supportedOperation = true;
                                }

                                // Valid to ... 
                                if (authInfo.ValidTo.HasValue)
                                {
                                    // An expiry date alone is also a supported change.
                                    keysToUpdate.Add(AuthInfo.AuthInfoKeys.ValidTo);
                                    supportedOperation = true;
                                }

                                // check and update
                                if (keysToUpdate.Count > 0)
                                {
                                    // Runs before the supported-operation check; if at least one
                                    // key was added, supportedOperation is already true.
                                    await AuthProvider.GetInstance().UpdateAuthInfoWithoutAuthDataAsync(authInfo, keysToUpdate, userInfoBase, transactionName, auditMessageCtx);
                                }

                                // Thrown when the keys to update came only from fields other than
                                // the three flag fields handled here.
                                if (!supportedOperation)
                                {
                                    // Unknown operation -> throw an exception
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Unsupported operation in AuthInfo");
                                }
                            }
                        }
                        else
                        {
                            //Delete auth in db - i think it never should happen
                            if (PermissionManager.IsPermitted(authUser, authInfo, default(AuthInfo.AuthInfoKeys),
                                    permissionType.TransmutatePermissionToDelete(), permissionCtx))
                            {
                                // Deletion is keyed by the request's OwnerContext_User, not by the
                                // loaded userInfoBase, and needs the delete variant of the
                                // permission type.
                                await Store.Store.GetInstance().DeleteUserAuthInfoAsync(userInfo.OwnerContext_User, authInfo, transactionName, auditMessageCtx);
                                updateUserLastUpdate = true;
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                    "User hasn't rights to delete AuthInfo");
                            }
                        }
                    }
                }

                // Change groups
                if (userInfo.GroupInfo != null)
                {
                    // This is first time we are going to using this ->
                    throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                    // At first: no group could be without guid
                    foreach (GroupInfo gInfo in userInfo.GroupInfo)
                    {
                        // Check guid
                        if (gInfo.Guid == null)
                        {
                            // All group Guids are checked before the first store call, because
                            // both loops below read Guid.Value, which would throw on a null.
                            throw new DomainException(DomainExceptionType.INPUT_ERROR,
                            "Group in list hasn't Guid");
                        }
                    }


                    // Second: Compare which groups person is already in and:
                    //  - assign, if not in
                    //  - remove, if not in list

                    // Get groups
                    List<Tuple<Guid, DateTime?>> usersParents = await Store.Store.GetInstance().GetUserParentGroupsAsync(userInfo.OwnerContext_User, transactionName, auditMessageCtx);

                    // Remove unused groups
                    foreach (var groupGuid in usersParents)
                    {
                        // Check, wheater isn't in list
                        if (userInfo.GroupInfo.FirstOrDefault(x => x.Guid.Value == groupGuid.Item1) == null)
                        {
                            // Set role of group to get proper permission
                            GroupInfo groupInfo = (await Store.Store.GetInstance().GetGroupInfoAsync(null, groupGuid.Item1, null, null,
                                        null, null, false, false, false, false, transactionName, auditMessageCtx))[0];

                            // Check permissions
                            if (PermissionManager.IsPermitted(authUser, groupInfo, GroupInfo.GroupInfoKeys.ChildUsers,
                                authUser.DeterminePermissionType(permissionCtx, null, groupInfo.OwnerContext_Domain, operType),
                                permissionCtx) == false)
                            {
                                // Rights come from the group's own domain through
                                // DeterminePermissionType, so one request can be refused for a
                                // single group in another domain after earlier groups were already
                                // removed; the rollback then undoes those removals only if this
                                // method opened the transaction.
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                    "User hasn't right for assign/remove user from group: " + groupInfo.Guid.ToString());
                            }

                            // Remove user from group
                            await Store.Store.GetInstance().RemoveUserFromGroupAsync(userInfo.OwnerContext_User, groupGuid.Item1, transactionName, auditMessageCtx);

                            // Update last change on group
                            await UpdateGroupLastUpdateAsync((Guid)authUser.Guid, groupGuid.Item1);
                        }
                    }

                    // Add missing groups
                    foreach (GroupInfo groupInfo in userInfo.GroupInfo)
                    {
                        // Set role of group to get proper permission
                        GroupInfo group = (await Store.Store.GetInstance().GetGroupInfoAsync(null, groupInfo.Guid.Value, null, null,
                            null, null, false, false, false, false, transactionName, auditMessageCtx))[0];

                        // Check permissions
                        if (PermissionManager.IsPermitted(authUser, group, GroupInfo.GroupInfoKeys.ChildUsers,
                            authUser.DeterminePermissionType(permissionCtx, null, group.OwnerContext_Domain, operType),
                            permissionCtx) == false)
                        {
                            // Each listed group is checked and assigned, not only those missing
                            // from usersParents.
                            throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                "User hasn't right for assign/remove user from group: " + group.Guid.ToString());
                        }

                        // Add missing group
                        await Store.Store.GetInstance().AssignUserToGroupAsync(userInfo.OwnerContext_User, groupInfo.Guid.Value, transactionName, auditMessageCtx);

                        // Update last change on group
                        await UpdateGroupLastUpdateAsync((Guid)authUser.Guid, groupInfo.Guid.Value);
                    }
                }
                
                // Change metadata
                if (userInfo.UserMetadataInfo != null && userInfo.UserMetadataInfo.Count > 0)
                {
                    // This is first time we are going to using this ->
                    throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                    // Each metadata block is processed on its own, with fresh insert and update
                    // lists, so one request can touch several applications.
                    foreach (var metaInfo in userInfo.UserMetadataInfo)
                    {
                        // metadata lists
                        List<UserMetadataInfoData> lst2Insert = new List<UserMetadataInfoData>();
                        // Updates are collected without a permission check here; inserts and
                        // deletes are checked one by one.
                        List<UserMetadataInfoData> lst2Update = new List<UserMetadataInfoData>();


                        // Divide metadat po inserte/update
                        if (metaInfo.Metadata != null && metaInfo.Metadata.Count > 0)
                        {
                            // A null Guid or Guid.Empty means a new record. Otherwise, non-null
                            // fields mean an update, and a record with only its Guid means a
                            // delete.
                            foreach (UserMetadataInfoData metadata in metaInfo.Metadata)
                            {
                                // Check: Insert/update/delete
                                if (metadata.Guid == null || metadata.Guid == Guid.Empty)
                                {
                                    // Insert
                                    if (PermissionManager.IsPermitted(authUser, metadata, default(UserMetadataInfoData.UserMetadataInfoDataKeys),
                                        permissionType.TransmutatePermissionToCreate(), permissionCtx))
                                    {
                                        // Inserts are batched and written once per metadata block
                                        // after the loop.
                                        lst2Insert.Add(metadata);
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                            "User hasn't rights to create metadata");
                                    }
                                    // Skips the update and delete classification, which would
                                    // otherwise run on a record without a Guid.
                                    continue;
                                }

                                // Check: delete/update
                                var keysToUpdate = metadata.GetKeysToUpdateByNullValueNoGuid<UserMetadataInfoData, UserMetadataInfoData.UserMetadataInfoDataKeys>();
                                // A record that carries only its Guid gives no keys and is
                                // deleted. For example, {Guid = g} with every other field null is
                                // removed rather than updated.
                                if (keysToUpdate.Count > 0)
                                {
                                    // Update
                                    lst2Update.Add(metadata);
                                }
                                else
                                {
                                    // Delete
                                    if (PermissionManager.IsPermitted(authUser, metadata, default(UserMetadataInfoData.UserMetadataInfoDataKeys),
                                        permissionType.TransmutatePermissionToDelete(), permissionCtx))
                                    {
                                        // Deletes are written right away, inside the loop, unlike
                                        // inserts and updates.
                                        await Store.Store.GetInstance().DeleteUserMetadataAsync((Guid)metadata.Guid, userInfo.OwnerContext_User, transactionName, auditMessageCtx);
                                        updateUserLastUpdate = true;
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                            "User hasn't rights to delete metadata");
                                    }
                                }
                            }
                        }

                        // Inserts
                        if (lst2Insert.Count > 0)
                        {
                            // Only the records that passed the create check are wrapped in a new
                            // UserMetadataInfo, with application and owner context copied from the
                            // source block.
                            await Store.Store.GetInstance().InsertUserMetadataInfoAsync(userInfo.OwnerContext_User, new UserMetadataInfo
                            {
                                ApplicationInfo = metaInfo.ApplicationInfo,
                                Metadata = lst2Insert,
                                OwnerContext_Domain = metaInfo.OwnerContext_Domain,
                                OwnerContext_User = metaInfo.OwnerContext_User
                            }, false, transactionName, auditMessageCtx); // Insert Metadata cant throw exception, but is necessary to know whether metadata will be inserted (because of updateUserLastUpdate)
                            // Marked once per block, however many records were inserted.
                            updateUserLastUpdate = true;
                        }

                        // Update
                        if (lst2Update.Count > 0)
                        {
                            // Sends only the records that had keys to update, under the same
                            // application and owner context.
                            await Store.Store.GetInstance().UpdateUserMetadataInfoAsync(userInfo.OwnerContext_User, new UserMetadataInfo
                            {
                                ApplicationInfo = metaInfo.ApplicationInfo,
                                Metadata = lst2Update,
                                OwnerContext_Domain = metaInfo.OwnerContext_Domain,
                                OwnerContext_User = metaInfo.OwnerContext_User
                            }, transactionName, auditMessageCtx);

                            // Any metadata update counts as a user change.
                            updateUserLastUpdate = true;
                        }

                    }
                        
                }
                
                // Change device
                if (userInfo.DeviceInfo != null && userInfo.DeviceInfo.Count > 0)
                {
                    // This is first time we are going to using this ->
                    throwChangeAfter1stLoginExc = authUserChangeAfter1stLogin;

                    // Each device is classified like a metadata record, so both lists below hold
                    // at most one entry per pass.
                    foreach (var deviceInfo in userInfo.DeviceInfo)
                    {
                        // metadata lists
                        List<DeviceInfo> lst2Insert = new List<DeviceInfo>();
                        // The per-device lists keep the insert and update steps shaped like the
                        // metadata section.
                        List<DeviceInfo> lst2Update = new List<DeviceInfo>();

                        // Check: Insert/update/delete
                        if (deviceInfo.Guid == null || deviceInfo.Guid == Guid.Empty)
                        {
                            // Insert
                            if (PermissionManager.IsPermitted(authUser, deviceInfo, default(DeviceInfo.DeviceInfoKeys),
                                permissionType.TransmutatePermissionToCreate(), permissionCtx))
                            {
                                // The device is written after classification, in the insert step
                                // below.
                                lst2Insert.Add(deviceInfo);
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                    "User hasn't rights to create deviceInfo");
                            }
                        }
                        else
                        {
                            // Check: delete/update
                            var keysToUpdate = deviceInfo.GetKeysToUpdateByNullValueNoGuid<DeviceInfo, DeviceInfo.DeviceInfoKeys>();
                            if (keysToUpdate.Count > 0)
                            {
                                // Update
                                lst2Update.Add(deviceInfo);
                            }
                            else
                            {
                                // Delete
                                if (PermissionManager.IsPermitted(authUser, deviceInfo, default(DeviceInfo.DeviceInfoKeys),
                                    permissionType.TransmutatePermissionToDelete(), permissionCtx))
                                {
                                    // The delete is keyed by userInfo.UserInfoBase.Guid, so this
                                    // path reads the request's base part, and Guid.Value throws if
                                    // it is absent.
                                    await Store.Store.GetInstance().DeleteDeviceAsync(userInfo.UserInfoBase.Guid.Value, deviceInfo.Guid.Value,
                                        deviceInfo.Application, transactionName, auditMessageCtx);
                                    updateUserLastUpdate = true;
                                }
                                else
                                {
                                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                        "User hasn't rights to delete deviceInfo");
                                }
                            }
                        }

                        // Inserts
                        if (lst2Insert.Count > 0)
                        {
                            // Devices that come without an owner get the request's user and
                            // domain, so a new device is always stored under some owner.
                            foreach (DeviceInfo info in lst2Insert)
                            {
                                // Insert device info
                                if (info.OwnerContext_User == Guid.Empty)
                                    info.OwnerContext_User = userInfo.OwnerContext_User;

                                // Domain
                                if (info.OwnerContext_Domain == Guid.Empty)
                                    info.OwnerContext_Domain = userInfo.OwnerContext_Domain;

                                // Each device is inserted with its own call; there is no batch
                                // insert here.
                                await Store.Store.GetInstance().InsertDeviceAsync(info, transactionName, auditMessageCtx);
                            }

                            // One mark covers all inserted devices.
                            updateUserLastUpdate = true;
                        }

                        // Update
                        if (lst2Update.Count > 0)
                        {
                            // The same empty-owner defaulting is applied before updates, so the
                            // stored owner is never replaced with Guid.Empty.
                            foreach (DeviceInfo info in lst2Update)
                            {
                                // Insert device info
                                if (info.OwnerContext_User == Guid.Empty)
                                    info.OwnerContext_User = userInfo.OwnerContext_User;

                                // Domain
                                if (info.OwnerContext_Domain == Guid.Empty)
                                    info.OwnerContext_Domain = userInfo.OwnerContext_Domain;

                                // The whole DeviceInfo object is passed; there is no key list like
                                // the metadata update has.
                                await Store.Store.GetInstance().UpdateDeviceInfoAsync(info, transactionName, auditMessageCtx);
                            }

                            // Any device update counts as a user change.
                            updateUserLastUpdate = true;
                        }
                    }
                }

               
                // Update time of user change
                if (updateUserLastUpdate)
                {
                    // The stamp records the acting user's Guid and the target user, and runs
                    // before the change-after-first-login check.
                    await this.UpdateUserLastUpdateAsync((Guid)authUser.Guid, userInfo.OwnerContext_User);
                }

                // Set by the base, group, metadata and device sections, and by auth creation,
                // whenever the caller is flagged. The throw happens inside the try, so a
                // transaction opened here is rolled back and none of these changes persist. A
                // caller who only changes their own authentication through the password branch
                // does not set it.
                if (throwChangeAfter1stLoginExc)
                {
                    // Uses UNKNOWN_ERROR with this message; callers that need to spot this case
                    // have only the message to go on.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "User must change his authentication");
                }

                // Commit transaction
                if (startNewTransaction)
                {
                    // Only a transaction started here is committed; a joined transaction is left
                    // for its owner to finish.
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }

            }
            catch
            {
                // Rollback transaction
                if (startNewTransaction)
                {
                    // Rollback is limited to a transaction opened here. When joining a caller's
                    // transaction, the exception is rethrown and the caller decides whether to
                    // roll back.
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                }

                // Rethrow exception
                throw;
            }
        }
        #endregion
    }
}
