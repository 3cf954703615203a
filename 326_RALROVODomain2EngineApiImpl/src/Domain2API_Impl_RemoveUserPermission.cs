/*
 * Changes what users may do: it removes permissions from one user, enables or disables permissions
 * for many users, adds a user to a domain, and sets a user's domain role. Every method runs inside
 * EngineExtensions.BaseResponseCreator under its own permission context. The permission methods
 * validate permission names through PermissionDataBase and then funnel into
 * ChangeUserPermissionAsync with either the Enable or the Disable state. The domain methods load
 * the target user through the Store singleton, restricted to the caller's domain, and call
 * extension methods on that record. Only ChangeUsersPermissionAsync opens a named Store
 * transaction. It commits after all users are processed, and on any exception it rolls back and
 * rethrows, so the batch is committed or rolled back as one.
 */
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        #region remove user permission
        public async Task<RemoveUserPermissionResponse> RemoveUserPermissionAsync(RemoveUserPermissionRequest removeUserPermissionRequest)
        {
            var permissionCtx = PermissionContext.User_Remove_Permission;
            return await EngineExtensions.BaseResponseCreator(removeUserPermissionRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // Rejects a null or empty array, and any name for which GetPermission returns
                // null; the domain check below calls GetPermission(y).PermGroup and relies on this
                // check having run first.
                EngineExtensions.CheckInputValue(req.Permissions
                , "Permissions", x => x == null || x.Length == 0 || x.Any(y => PermissionDataBase.GetPermission(y) == null));
                EngineExtensions.CheckInputValue(req.User, "User", x => x == Guid.Empty);
                // A domain is required only when some permission belongs to a group whose key is
                // not 0; if every permission has group key 0, the domain may be left out.
                EngineExtensions.CheckInputValue(req.Domain, "Domain", x => (x == null || x == Guid.Empty) && req.Permissions.Any(y => PermissionDataBase.GetPermission(y).PermGroup.Key != 0));

                // Only a null domain falls back to the caller's own OwnerContext_Domain; a
                // Guid.Empty value passes through unchanged.
                Guid domainId = (req.Domain != null ? req.Domain.GetValueOrDefault() : authUser.OwnerContext_Domain);

                // The Disable state makes this a removal; the shared helper also receives the
                // permission context and the audit context.
                await ChangeUserPermissionAsync(authUser, permissionCtx, req.User, domainId, req.Permissions, Shared.DataModel.PermissionInfo.PermissionInfoKeys_State.Disable, null, auditMessageCtx);

                return new RemoveUserPermissionResponse();
            }
            , true);
        }
        #endregion

        #region change permission of more users
        ///<summary>
        /// description: add or remove users permissions
        ///</summary>
        public async Task<ChangeUsersPermissionResponse> ChangeUsersPermissionAsync(ChangeUsersPermissionRequest changeUsersPermissionRequest)
        {
            // The whole request, both its enable list and its disable list, is authorized under
            // this single context.
            var permissionCtx = PermissionContext.Permission_Add_DomainPermission;
            return await EngineExtensions.BaseResponseCreator(changeUsersPermissionRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {

                #region Input Validation
                // The lambda ignores x and reads the request directly. It fails when both lists
                // are null or empty, or when either list holds a null item or a permission that
                // GetPermission cannot resolve.
                EngineExtensions.CheckInputValue(req.PermissionsToEnable, "PermissionsEnable/Disable",
                                            x => ((req.PermissionsToEnable == null || req.PermissionsToEnable.Length == 0) &&
                                                (req.PermissionsToDisable == null || req.PermissionsToDisable.Length == 0)) ||
                                            (req.PermissionsToEnable != null &&
                                                (req.PermissionsToEnable.Any(y => y == null) || req.PermissionsToEnable.Any(y => PermissionDataBase.GetPermission(y.Permission) == null))) ||
                                            (req.PermissionsToDisable != null &&
                                                (req.PermissionsToDisable.Any(y => y == null) || req.PermissionsToDisable.Any(y => PermissionDataBase.GetPermission(y.Permission) == null)))
                );

                EngineExtensions.CheckInputValue(req.PermissionsToEnable, "PermissionsEnable domain or permission missing",
                                            x => x != null && x.Any(y => (y.Domain == null || y.Domain == Guid.Empty) &&
                                                                    PermissionDataBase.GetPermission(y.Permission).PermGroup.Key != 0));
                EngineExtensions.CheckInputValue(req.PermissionsToDisable, "PermissionsDisable domain or permission missing",
                                            x => x != null && x.Any(y => (y.Domain == null || y.Domain == Guid.Empty) &&
                                                                    PermissionDataBase.GetPermission(y.Permission).PermGroup.Key != 0));
                // The list must contain at least one non-empty guid; empty guids are skipped later
                // by the same Where filter.
                EngineExtensions.CheckInputValue(req.Users, "Users", x => x == null || x.Where(y => y != Guid.Empty).Count() == 0);


                #endregion

                // Adding a fresh guid gives each call its own transaction name, so concurrent
                // calls never refer to the same transaction.
                var transactionName = @"ChangeUsersPermissionAsync_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName, false);

                #region Change permissions of users
                try
                {

                    // For each user, all enables run before all disables.
                    foreach (var user in req.Users.Where(y => y != Guid.Empty))
                    {

                        #region Add permissions

                        if (req.PermissionsToEnable != null &&
                            req.PermissionsToEnable.Length != 0)
                        {
                            // Items are grouped by domain so that each distinct domain costs one
                            // ChangeUserPermissionAsync call. For example, items with domains A, A
                            // and null produce two calls: one for A with two permissions, and one
                            // for the caller's domain with one. A group keyed Guid.Empty would
                            // also map to the caller's domain.
                            foreach (IGrouping<Guid?, Shared.RemoteData.ChangeUsersPermissionRequestItem> g in req.PermissionsToEnable.GroupBy(p => p.Domain))
                            {
                                Guid domainId = (g.Key != null && g.Key != Guid.Empty ? g.Key.GetValueOrDefault() : authUser.OwnerContext_Domain);

                                await ChangeUserPermissionAsync(authUser, permissionCtx, user, domainId, g.Select(p => p.Permission).ToArray(), Shared.DataModel.PermissionInfo.PermissionInfoKeys_State.Enable, null, auditMessageCtx);
                            }
                        }
                        #endregion

                        #region Remove Permissions

                        if (req.PermissionsToDisable != null &&
                            req.PermissionsToDisable.Length != 0)
                        {
                            // Grouped exactly like the enable list, with the same fallback to the
                            // caller's domain for null or empty keys.
                            foreach (IGrouping<Guid?, Shared.RemoteData.ChangeUsersPermissionRequestItem> g in req.PermissionsToDisable.GroupBy(p => p.Domain))
                            {
                                Guid domainId = (g.Key != null && g.Key != Guid.Empty ? g.Key.GetValueOrDefault() : authUser.OwnerContext_Domain);
                            
                                await ChangeUserPermissionAsync(authUser, permissionCtx, user, domainId, g.Select(p => p.Permission).ToArray(), Shared.DataModel.PermissionInfo.PermissionInfoKeys_State.Disable, null, auditMessageCtx);
                            }
                        }
                        #endregion

                    }

                    // The commit is reached only after every user and every group has succeeded.
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                } catch
                {
                    // The transaction is rolled back before the bare throw, which preserves the
                    // original exception for BaseResponseCreator.
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                    throw;
                }
                #endregion

                return new ChangeUsersPermissionResponse();
            }
            , true);
        }

        #endregion

        #region add user to domain
        ///<summary>
        /// description: add user to domain
        ///</summary>
        public async Task<AddUserToDomainResponse> AddUserToDomainAsync(AddUserToDomainRequest addUserToDomainRequest)
        {
            var permissionCtx = PermissionContext.User_Add_To_Domain;

            return await EngineExtensions.BaseResponseCreator(addUserToDomainRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {

                #region input validation

                EngineExtensions.CheckInputValue(req.Domain, "domain", x => Guid.Empty == x);
                EngineExtensions.CheckInputValue(req.User, "User", x => Guid.Empty == x);

                #endregion

                // The lookup is limited to users in the caller's own domain, not in the target
                // domain.
                var userInfoFilter = new UserInfoData()
                {
                    Guid = req.User,
                    OwnerContext_Domain = authUser.OwnerContext_Domain
                };

                #region check permissions on user

                // With no domain given, the permission type is derived from the caller's own guid;
                // otherwise it is derived from the target domain.
                PermissionTypes permissionType =
                    req.Domain == null ?
                    permissionType = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx, authUser.Guid)
                    :
                    permissionType = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx,
                                            null,req.Domain,null);


                auditMessageCtx.PermType = permissionType;

                #endregion

                var userInfo = (await Store.Store.GetInstance().GetUserInfoAsync(null, userInfoFilter, null, null, null, null, false, false, false, false, null, auditMessageCtx))?[0];

                // The target domain is passed as its value, together with fixed role strings.
                await userInfo.AddUserToDomainAsync(Store.Store.GetInstance(), req.Domain.GetValueOrDefault(),  "admin", "user", auditMessageCtx: auditMessageCtx);

                var response = new AddUserToDomainResponse();

                return response;
            }
            , true);
        }

        #endregion

        #region change user domain role
        ///<summary>
        /// description: change role of user in domain
        ///</summary>
        public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRoleAsync(ChangeUserDomainRoleRequest ChangeUserDomainRoleRequest)
        {
            var permissionCtx = PermissionContext.User_Update_Domain_Role;

            return await EngineExtensions.BaseResponseCreator(ChangeUserDomainRoleRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {

                #region input validation

                EngineExtensions.CheckInputValue(req.Domain, "domain", x => Guid.Empty == x);
                EngineExtensions.CheckInputValue(req.User, "User", x => Guid.Empty == x);
                // Zero and null are both rejected, because GetValueOrDefault turns null into 0.
                EngineExtensions.CheckInputValue(req.Role, "Role", x => x.GetValueOrDefault() == 0);

                #endregion

                var userInfoFilter = new UserInfoData()
                {
                    Guid = req.User,
                    OwnerContext_Domain = authUser.OwnerContext_Domain
                };

                #region check permissions on user

                PermissionTypes permissionType =
                    req.Domain == null ?
                    Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx, authUser.Guid)
                    :
                    Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx,
                                            null, req.Domain, null);

                auditMessageCtx.PermType = permissionType;

                #endregion

                var userInfo = (await Store.Store.GetInstance().GetUserInfoAsync(null, userInfoFilter, null, null, null, null, false, false, false, false, null, auditMessageCtx))?[0];

                // The role number is one-based, so subtracting one gives the array index: role 1
                // maps to "member", role 2 to "admin" and role 3 to "data-manager".
                await userInfo.SetDomainRoleAsync(Store.Store.GetInstance(), req.Domain.GetValueOrDefault(), new string[]{"member", "admin", "data-manager"}[ (int) req.Role.GetValueOrDefault() -1 ], auditMessageCtx: auditMessageCtx);

                var response = new ChangeUserDomainRoleResponse();

                return response;
            }
            , true);
        }

        #endregion
    }
}
