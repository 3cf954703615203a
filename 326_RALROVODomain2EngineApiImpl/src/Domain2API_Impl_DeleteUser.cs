/*
 * Deletes either a whole user or one metadata entry of a user. Each public method hands
 * EngineExtensions.BaseResponseCreator its permission context and a lambda, which receives the
 * request, the authenticated caller and an audit context. Inside the lambda, the permission type
 * is worked out and stored on the audit context. PermissionManager.IsPermitted is then checked,
 * and only after it passes does the Store singleton delete anything. A failed check throws a
 * PermissionDenied DomainException before any store write.
 */
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    ///<summary>
    /// description: add remove user, ...
    ///</summary>
    public partial class Domain2API_Impl : I_DS_API
    {

        #region delete user
        public async Task<DeleteUserResponse> DeleteUserAsync(DeleteUserRequest deleteUserRequest)
        {
            // The same context is passed to BaseResponseCreator and again to the explicit
            // IsPermitted check below, so both layers judge the request under User_Delete.
            PermissionContext permissionCtx = PermissionContext.User_Delete;

            return await EngineExtensions.BaseResponseCreator(deleteUserRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // delete user
                PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.Guid, req.Domain) ;

                auditMessageCtx.PermType = permissionType;

                // The user is loaded by domain and guid, and only the first returned record is
                // used, both for the permission check and as the object handed to DeleteUserAsync.
                UserInfoBase userData = (await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, req.Guid, null, null, null, null, false, true, false, false, null, auditMessageCtx))[0];

                // The check runs against the stored record's PERMISSION data rather than the
                // request, so it reflects the target user's current state.
                if (!PermissionManager.IsPermitted(authUser, userData, UserInfoBase.UserInfoBaseKeys.PERMISSION, permissionType,PermissionContext.User_Delete))
                {
                    throw new DomainException(Shared.Exception.DomainExceptionType.PermissionDenied, "User hasn't right for deleting user");
                }
                await Store.Store.GetInstance().DeleteUserAsync(userData, string.Empty, auditMessageCtx: auditMessageCtx);

                return new DeleteUserResponse();
            }
            , true );

        }

        #endregion

        #region delete metadata
        public async Task<DeleteMetadataResponse> DeleteMetadataAsync(DeleteMetadataRequest deleteMetadataRequest)
        {
            var permissionCtx = PermissionContext.Metadata_Delete;

            return await EngineExtensions.BaseResponseCreator(deleteMetadataRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {

                #region Input Validation
                // Fails only when no usable guid is given and Key is also empty, so either one
                // identifies the entry; for example, Guid null with Key "color" passes.
                EngineExtensions.CheckInputValue(req.Guid, "guid or key", x => (x == null || x == Guid.Empty) && string.IsNullOrEmpty(req.Key));
                EngineExtensions.CheckInputValue(req.User, "user", x => x == Guid.Empty);
                EngineExtensions.CheckInputValue(req.App, "app or appId", x => x == null && req.AppId == null);
                #endregion

                // App wins when both are set; otherwise the value of AppId is used.
                var appId = req.App ?? req.AppId.GetValueOrDefault(); 

                #region Determine Permissions
                var permissionType =
                    PermissionExtension.DeterminePermissionType(authUser,
                        permissionCtx,
                        req.User,
                        req.Domain);
                
                auditMessageCtx.PermType = permissionType;
                #endregion

                Guid GuidToDelete;

                // An explicit guid takes priority, and the key is resolved through StoreRules only
                // when no guid was sent, scoped to req.User and the chosen appId.
                if (req.Guid != null)
                {
                    GuidToDelete = req.Guid.Value;
                }
                else
                {
                    GuidToDelete = await Store.Rules.StoreRules.GetCheckMetadataByKey(req.User, appId, req.Key, null, auditMessageCtx);

                }

                // This object exists only so IsPermitted can judge the entry by its guid and its
                // owning domain and user.
                var metadataFilter = new UserMetadataInfoData() { Guid = GuidToDelete, OwnerContext_Domain = req.Domain, OwnerContext_User = req.User };

                #region check permissions
                if (!PermissionManager.IsPermitted(authUser,
                                                            metadataFilter,
                                                            UserMetadataInfoData.UserMetadataInfoDataKeys.Key,
                                                            permissionType,
                                                            PermissionContext.Metadata_Delete))
                {
                    throw new DomainException(Shared.Exception.DomainExceptionType.PermissionDenied, "User hasn't right for deleting metadata of this user");
                }
                #endregion

                await Store.Store.GetInstance().DeleteUserMetadataAsync(GuidToDelete, req.User, "", auditMessageCtx);

                // Runs only after the delete has completed, recording the change on the target
                // user together with the caller's guid.
                await UpdateUserLastUpdateAsync(authUser.Guid.Value, req.User);

                DeleteMetadataResponse response = new DeleteMetadataResponse();

                return response;
            }
            , true);
        }
        #endregion
    }
}
