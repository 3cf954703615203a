/*
 * Applies permission changes to a set of groups by enabling and disabling permissions for each
 * group inside one store transaction. The request goes through
 * EngineExtensions.BaseResponseCreator, which passes the authenticated user and audit context to
 * the lambda. The lambda validates the input and then, for each non-empty group Guid, calls
 * ChangeGroupPermissionAsync once per requested domain. All store writes commit together or roll
 * back together.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {
        /// <summary>
        /// Returns an empty response on success; validation failures and errors from any per-group
        /// change surface as exceptions from the awaited call.
        /// </summary>
        public async Task<ChangeGroupsPermissionResponse> ChangeGroupsPermissionAsync(ChangeGroupsPermissionRequest ChangeGroupsPermissionRequest, DebugDiagnostic debugDiagnostic)
        {
            // The same context is used for the base permission check and for every
            // ChangeGroupPermissionAsync call below.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.ChangeGroupsPermission;
            return await EngineExtensions.BaseResponseCreator(
                ChangeGroupsPermissionRequest,
                Logger,
                permissionCtx,
                debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //Validating and checking of input values :
                    EngineExtensions.CheckInputValue(req.PermissionsToEnable, "PermissionsEnable/Disable", x => ((null == req.PermissionsToEnable || req.PermissionsToEnable.Length == 0) && (req.PermissionsToDisable == null || req.PermissionsToDisable.Length == 0)) || (req.PermissionsToEnable != null && req.PermissionsToEnable.Any(y => null == y || AllPermissionDataBase.GetPermission(y.Permission) == null)) || (req.PermissionsToDisable != null && req.PermissionsToDisable.Any(y => null == y || AllPermissionDataBase.GetPermission(y.Permission) == null)));
                    // This check relies on the previous one having passed: GetPermission is
                    // dereferenced here, so an unknown permission would throw if the order were
                    // swapped. An entry may omit its domain only when its permission group key is
                    // the default value.
                    EngineExtensions.CheckInputValue(req.PermissionsToEnable, "PermissionsEnable domain or permission missing", x => x != null && x.Any(y => ((y.Domain == null || y.Domain == Guid.Empty) && (AllPermissionDataBase.GetPermission(y.Permission).PermGroup.Key != default(PermissionDataKeys.PermissionGroupKeys)))));
                    // Same domain rule as above, applied to the permissions to disable.
                    EngineExtensions.CheckInputValue(req.PermissionsToDisable, "PermissionsDisable domain or permission missing", x => x != null && x.Any(y => ((y.Domain == null || y.Domain == Guid.Empty) && (AllPermissionDataBase.GetPermission(y.Permission).PermGroup.Key != default(PermissionDataKeys.PermissionGroupKeys)))));

                    // At least one non-empty Guid is required; empty Guids are skipped in the
                    // loop, and duplicate Guids are processed once per occurrence.
                    EngineExtensions.CheckInputValue(req.Groups, "Groups", x => null == x || x.Where(y => y != Guid.Empty).Count() == 0);

                    //From here - this method - theoritically is used in transacitonal mode.--> All Data for this method is getting from Data Store, Not Cache.--> So Transaction should be used for this method--> which start here
                    string transactionName = "ChangeGroupsPermissionAsync_" + Guid.NewGuid().ToString();
                    // The name is unique per call, so concurrent requests do not share a
                    // transaction; the same name must be passed to commit or rollback.
                    RALROVO.Domain2.Store.Store.GetInstance().StartTransaction(transactionName);

                    // Any exception from the loop rolls back every change made so far for all
                    // groups, then propagates.
                    try
                    {
                        //Business Logic begins here
                        foreach (Guid group in req.Groups.Where(y => y != Guid.Empty))
                        {
                            // Enabling runs before disabling for each group, so a permission
                            // listed in both arrays for the same domain ends up disabled.
                            if (req.PermissionsToEnable != null && req.PermissionsToEnable.Length > 0)
                            {
                                // Permissions are batched by requested domain, so one call is made
                                // per domain; a null or empty domain falls back to the caller's own
                                // owner domain.
                                foreach (var g in req.PermissionsToEnable.GroupBy(p => p.Domain))
                                {
                                    // For example, domains {A, A, null} produce two calls: one for
                                    // A with two permissions, and one for the caller's owner
                                    // domain. Null and Guid.Empty form separate groups, so they
                                    // give two calls even though both resolve to the owner domain.
                                    Guid Domain = g.Key.HasValue && g.Key.Value != Guid.Empty ? g.Key.Value : authUser.OwnerContext_Domain;
                                    await ChangeGroupPermissionAsync(authUser, permissionCtx, group, Domain, g.Select(p => p.Permission).ToArray(), PermissionInfo.PermissionInfoKeys_State.ENABLE, null, auditMessageCtx);
                                }
                            }

                            // A null or empty disable list skips this block; the validation above
                            // ensures that at least one of the two lists is non-empty.
                            if (req.PermissionsToDisable != null && req.PermissionsToDisable.Length > 0)
                            {
                                foreach (var g in req.PermissionsToDisable.GroupBy(p => p.Domain))
                                {
                                    // Same domain fallback as for enabling.
                                    Guid Domain = g.Key.HasValue && g.Key.Value != Guid.Empty ? g.Key.Value : authUser.OwnerContext_Domain;
                                    await ChangeGroupPermissionAsync(authUser, permissionCtx, group, Domain, g.Select(p => p.Permission).ToArray(), PermissionInfo.PermissionInfoKeys_State.DISABLE, null, auditMessageCtx);
                                }
                            }
                        }

                        //Business Logic ends here

                        RALROVO.Domain2.Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch (Exception)
                    {
                        // Undoes all writes made under this transaction name before the original
                        // exception is rethrown.
                        RALROVO.Domain2.Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    return new ChangeGroupsPermissionResponse() { };
                });
        }
    }
}
