using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using Microsoft.Extensions.Logging;
using PermissionDataKeys = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

// ReSharper disable UnusedVariable

namespace RALROVO.Domain2.Engine;

/// <summary>
///     Class implementing all functions of DomainEngine regarding users, roles and permission
/// </summary>
public partial class Domain2ApiImpl : IDisposable
{
    #region API Methods

    /// <summary>
    ///     Changes the users permission.
    /// </summary>
    /// <param name="changeUsersPermissionRequest">The change users permission request.</param>
    /// <param name="debugDiagnostic">information about debug behavior of request</param>
    /// <returns></returns>
    /// <exception cref="DomainException">If invalid input</exception>
    public async Task<ChangeUsersPermissionResponse> ChangeUsersPermissionAsync(ChangeUsersPermissionRequest changeUsersPermissionRequest,
        DebugDiagnostic debugDiagnostic)
    {
        PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.ChangeUsersPermission;

        return await EngineExtensions.BaseResponseCreator(changeUsersPermissionRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
        {
            // The request is rejected when both lists are missing or empty, or when either list
            // holds a null entry or an unknown permission.
            EngineExtensions.CheckInputValue(req.PermissionsToEnable, "PermissionsEnable/Disable", x =>
                ((req.PermissionsToEnable == null || req.PermissionsToEnable.Length == 0) &&
                 (req.PermissionsToDisable == null || req.PermissionsToDisable.Length == 0)) ||
                (req.PermissionsToEnable != null && req.PermissionsToEnable.Any(y => y == null || AllPermissionDataBase.GetPermission(y.Permission) == null)) ||
                (req.PermissionsToDisable != null && req.PermissionsToDisable.Any(y => y == null || AllPermissionDataBase.GetPermission(y.Permission) == null)));
            // An entry may leave its domain out only for a permission in the NoGroup group. Such
            // entries fall back to the caller's OwnerContext_Domain further down.
            EngineExtensions.CheckInputValue(req.PermissionsToEnable, "PermissionsEnable domain or permission missing",
                x => x != null && x.Any(y => (y.Domain == null || y.Domain == Guid.Empty) && AllPermissionDataBase.GetPermission(y.Permission).PermGroup.Key != default(PermissionDataKeys.PermissionGroupKeys)));
            EngineExtensions.CheckInputValue(req.PermissionsToDisable, "PermissionsDisable domain or permission missing",
                x => x != null && x.Any(y => (y.Domain == null || y.Domain == Guid.Empty) && AllPermissionDataBase.GetPermission(y.Permission).PermGroup.Key != default(PermissionDataKeys.PermissionGroupKeys)));
            EngineExtensions.CheckInputValue(req.Users, "Users", x => x == null || x.Where(y => y != Guid.Empty).Count() == 0);
            // A fresh Guid in the name gives each call its own transaction, so concurrent requests
            // never commit or roll back each other's work.
            string transactionName = $"ChangeUsersPermissionAsync_{Guid.NewGuid()}";
            Store.Store.GetInstance().StartTransaction(transactionName, false);
            try
            {
                // Empty Guids are skipped here. The check above only requires at least one
                // non-empty user, so a list like [Empty, X] still processes X.
                foreach (Guid user in req.Users.Where(y => y != Guid.Empty))
                {
                    // For each user, enabling runs before disabling. If the same permission
                    // appears in both lists, the disable is applied last and wins.
                    if (req.PermissionsToEnable != null && req.PermissionsToEnable.Length != 0)
                    {
                        // Entries are grouped by domain so each domain gets a single
                        // ChangeUserPermissionAsync call with all its permissions. For example,
                        // three entries over two domains make two calls per user.
                        foreach (var g in req.PermissionsToEnable.GroupBy(p => p.Domain))
                        {
                            // A null or empty domain key means the entries in this group had no domain.
                            // They are applied in the caller's own owner domain.
                            Guid owner = (g.Key == null || g.Key == Guid.Empty) ? authUser.OwnerContext_Domain : g.Key.Value;
                            await ChangeUserPermissionAsync(authUser, permissionCtx, user, owner, g.Select(p => p.Permission).ToArray(), PermissionInfo.PermissionInfoKeys_State.ENABLE, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                        }
                    }

                    if (req.PermissionsToDisable != null && req.PermissionsToDisable.Length != 0)
                    {
                        foreach (var g in req.PermissionsToDisable.GroupBy(p => p.Domain))
                        {
                            Guid owner = (g.Key == null || g.Key == Guid.Empty) ? authUser.OwnerContext_Domain : g.Key.Value;
                            await ChangeUserPermissionAsync(authUser, permissionCtx, user, owner, g.Select(p => p.Permission).ToArray(), PermissionInfo.PermissionInfoKeys_State.DISABLE, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                        }
                    }
                }

                Store.Store.GetInstance().CommitTransaction(transactionName);
            }
            catch
            {
                // Any failure for any user undoes the changes for every user in the batch. The
                // exception is then rethrown to the caller unchanged.
                Store.Store.GetInstance().RollbackTransaction(transactionName);
                throw;
            }

            return new ChangeUsersPermissionResponse();
        });
    }


    /// <summary>
    /// Hands the request, as the sibling operations do, to the handler written on 261's request model
    /// (Domain2ApiImplAccount_user_domain_mgmt.cs: the users of req.Users, each with its role).
    /// </summary>
    public async Task<AddUserToDomainResponse> AddUserToDomainAsync(AddUserToDomainRequest addUserToDomainRequest,
        DebugDiagnostic debugDiagnostic)
    {
        PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.AddUserToDomain;

        return await EngineExtensions.BaseResponseCreator(addUserToDomainRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            await AddUserToDomainAsync(req, authUser, auditMessageCtx));
    }

    /// <summary>
    /// Hands the request, as the sibling operations do, to the handler written on 261's request model
    /// (Domain2ApiImplAccount_user_mgmt.cs: the users of req.Users, each with its role).
    /// </summary>
    public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRoleAsync(ChangeUserDomainRoleRequest ChangeUserDomainRoleRequest,
        DebugDiagnostic debugDiagnostic)
    {
        PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.ChangeUserDomainRole;

        return await EngineExtensions.BaseResponseCreator(ChangeUserDomainRoleRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            await ChangeUserDomainRoleAsync(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx));
    }


    /// <summary>
    ///     Deletes the user.
    /// </summary>
    /// <param name="deleteUserRequest">The delete user request.</param>
    /// <returns></returns>
    /// <exception cref="DomainException">If user hasn't right for deleting user</exception>
    public async Task<DeleteUserResponse> DeleteUserAsync(DeleteUserRequest deleteUserRequest,
        DebugDiagnostic debugDiagnostic)
    {
        PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.DeleteUser;

        return await EngineExtensions.BaseResponseCreator(deleteUserRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
        {
            // The permission type is decided from the target user and domain in the request. It is
            // stored on the audit context so the store calls below log it.
            PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.Guid, req.Domain);
            auditMessageCtx.PermType = permissionType;

            // The permission check runs against the stored user record rather than against request
            // data. The first result is the one that gets checked and deleted.
            UserInfoBase deletedUser = (await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, req.Guid, null, null, null, null, true, true, true, true, null, auditMessageCtx))[0];
            if (!PermissionManager.IsPermitted(authUser, deletedUser, UserInfoBase.UserInfoBaseKeys.Guid, permissionType, permissionCtx))
            {
                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                    "User hasn't right for deleting user");
            }

            // Deletion happens only after the permission check has passed.
            await Store.Store.GetInstance().DeleteUserAsync(deletedUser, transactionName: null, auditMessageCtx: auditMessageCtx);

            return new DeleteUserResponse();
        });
    }

    /// <summary>
    ///     Deletes the user metadata.
    /// </summary>
    /// <param name="deleteMetadataRequest">
    ///     The delete user metadata request. If not set guid then there have to be set key of metadata for
    ///     finding.
    /// </param>
    /// <returns></returns>
    /// <exception cref="DomainException">If wasn't set guid or key of metadata; if user hasn't right for deleting user metadata</exception>
    public async Task<DeleteMetadataResponse> DeleteMetadataAsync(DeleteMetadataRequest deleteMetadataRequest,
        DebugDiagnostic debugDiagnostic)
    {
        PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.DeleteMetadata;

        return await EngineExtensions.BaseResponseCreator(deleteMetadataRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
        {
            // Either a non-empty guid or a metadata key must be given. When both are set, the guid
            // is used and the key is ignored.
            EngineExtensions.CheckInputValue(req.Guid, "guid or key", x => (x == null || x == Guid.Empty) && string.IsNullOrEmpty(req.Key));
            EngineExtensions.CheckInputValue(req.User, "user", x => x == Guid.Empty);
            // At least one of App and AppId must be set, which is what makes AppId.Value below
            // safe to read.
            EngineExtensions.CheckInputValue(req.App, "app or appId", x => x == null && req.AppId == null);

            // App takes precedence over AppId when both are present.
            uint app = req.App ?? req.AppId.Value;

            PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.User, req.Domain);
            auditMessageCtx.PermType = permissionType;

            // When no guid is given, the key is resolved for this user and app into a metadata
            // guid.
            var metadataGuid = req.Guid ?? await StoreRules.GetCheckMetadataByKey(req.User, app, req.Key, transactionName: null, auditMessageCtx: auditMessageCtx);
            // This object exists only for the permission check. Its owner domain and owner user
            // come from the request.
            var userMetadataInfoData = new UserMetadataInfoData { Guid = metadataGuid, OwnerContext_Domain = req.Domain, OwnerContext_User = req.User };
            if (!PermissionManager.IsPermitted(authUser, userMetadataInfoData, UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, permissionType, permissionCtx))
            {
                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for deleting metadata of this user");
            }

            // The metadata is deleted only once the permission check has passed.
            await Store.Store.GetInstance().DeleteUserMetadataAsync(metadataGuid, req.User, transactionName: null, auditMessageCtx: auditMessageCtx);

            // Changing user's LastUpdate
            await this.UpdateUserLastUpdateAsync(authUser.Guid.Value, req.User);

            // The user's last-update stamp is refreshed after the delete, with the caller recorded
            // as the one who made the change.
            return new DeleteMetadataResponse();
        });
    }

    #endregion
}
