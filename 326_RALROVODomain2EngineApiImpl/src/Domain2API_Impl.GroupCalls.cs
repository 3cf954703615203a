/*
 * Exposes the group-related service operations of the partial API class: changing a group's
 * permissions, adding a group to another domain, changing or removing its role there, deleting a
 * group and reading basic user info. Each public method hands its request, a fixed permission
 * context and a lambda to EngineExtensions.BaseResponseCreator, which calls the lambda with the
 * request, the authenticated user and an audit context. Inside, the lambdas check input with
 * CheckInputValue first, then open a uniquely named store transaction, loop over the requested
 * groups, and commit only after every item succeeds or roll back and rethrow. DeleteGroupAsync and
 * GetUserBaseInfoAsync open no transaction.
 */
using RALROVO.Domain2.DataManager;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using RemoteData = RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        #region ChangeGroupsPermission

        /// <summary>
        /// Enables and disables permissions for every listed group. Each group gets its enable
        /// batch before its disable batch. Whole request runs in one transaction.
        /// </summary>
        public async System.Threading.Tasks.Task<RemoteData.ChangeGroupsPermissionResponse> ChangeGroupsPermissionAsync(RemoteData.ChangeGroupsPermissionRequest ChangeGroupsPermissionRequest)
        {
            // The same context value is used for the base response creator and for each
            // ChangeGroupPermissionAsync call below, so both apply the same permission rules.
            Shared.Permissions.PermissionDataKeys.PermissionContext permissionCtx = Shared.Permissions.PermissionDataKeys.PermissionContext.APi_ChangeGroupsPermissionAsync;

            // The trailing true is passed through to BaseResponseCreator unchanged; each method in
            // this file passes true in this position.
            return await EngineExtensions.BaseResponseCreator<RemoteData.ChangeGroupsPermissionRequest, RemoteData.ChangeGroupsPermissionResponse>(ChangeGroupsPermissionRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //srv itself
                    EngineExtensions.CheckInputValue(req.PermissionsToEnable, "PermissionsEnable/Disable", (x) => { return ((req.PermissionsToEnable == null || req.PermissionsToEnable.Length == 0) && (req.PermissionsToDisable == null || req.PermissionsToDisable.Length == 0)) || (req.PermissionsToEnable != null && req.PermissionsToEnable.Any(y => { return y == null || Shared.Permissions.PermissionDataBase.GetPermission(y.Permission) == null; })) || (req.PermissionsToDisable != null && req.PermissionsToDisable.Any(y => { return y == null || Shared.Permissions.PermissionDataBase.GetPermission(y.Permission) == null; })); });
                    // This check must run after the previous one, which rejects null entries and
                    // permissions unknown to PermissionDataBase; otherwise
                    // GetPermission(...).PermGroup could be dereferenced on null. A missing domain
                    // is allowed only for permissions whose PermGroup.Key is 0, and those are
                    // later assigned the caller's own domain.
                    EngineExtensions.CheckInputValue(req.PermissionsToEnable, "PermissionsEnable domain or permission missing", (x) => { return x != null && x.Any(y => { return (y.Domain == null || y.Domain == Guid.Empty) && Shared.Permissions.PermissionDataBase.GetPermission(y.Permission).PermGroup.Key != 0; }); });
                    EngineExtensions.CheckInputValue(req.PermissionsToDisable, "PermissionsDisable domain or permission missing", (x) => { return x != null && x.Any(y => { return (y.Domain == null || y.Domain == Guid.Empty) && Shared.Permissions.PermissionDataBase.GetPermission(y.Permission).PermGroup.Key != 0; }); });
                    // Groups must hold at least one non-empty Guid. Empty Guids in the array are
                    // not rejected here; they are skipped by the loop below.
                    EngineExtensions.CheckInputValue(req.Groups, "Groups", (x) => { return x == null || x.Where(y => { return y != Guid.Empty; }).Count() == 0; });

                    //transaction
                    var transactionName = "ChangeGroupsPermissionAsync_" + Guid.NewGuid().ToString();
                    // The random suffix keeps concurrent requests from sharing a transaction name,
                    // so commit and rollback act only on this request's work.
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    try
                    {
                        // Applies the same filter as the validation above, so a request such as
                        // [Guid.Empty, G1] touches only G1.
                        foreach (var group in req.Groups.Where(y => { return y != Guid.Empty; }))
                        {
                            if(req.PermissionsToEnable != null && req.PermissionsToEnable.Length>0)
                            {
                                // Grouping by Domain yields one call per distinct domain value.
                                // For example, entries with domains A, A and null give two calls:
                                // one for A with two permissions and one for the caller's domain
                                // with one. Null and Guid.Empty are separate keys, so a request
                                // using both makes two calls for the same resolved domain.
                                foreach(var g in req.PermissionsToEnable.GroupBy(p => { return p.Domain; }))
                                {
                                    // A null or empty domain falls back to the authenticated
                                    // user's owner domain. Validation only allows this for
                                    // permissions whose PermGroup.Key is 0.
                                    var domain = (g.Key == null || g.Key == Guid.Empty) ? authUser.OwnerContext_Domain : g.Key.Value;

                                    // The trailing null is passed through unchanged, and the
                                    // transaction name is not passed to this call.
                                    await this.ChangeGroupPermissionAsync(authUser, permissionCtx, group, domain, g.Select(p => { return p.Permission; }).ToArray(), Shared.DataModel.PermissionInfo.PermissionInfoKeys_State.Enable, null, auditMessageCtx);
                                }
                            }

                            // For each group this runs after the enable loop, so the disable calls
                            // for a group always follow its enable calls.
                            if (req.PermissionsToDisable != null && req.PermissionsToDisable.Length > 0)
                            {
                                foreach (var g in req.PermissionsToDisable.GroupBy(p => { return p.Domain; }))
                                {
                                    var domain = (g.Key == null || g.Key == Guid.Empty) ? authUser.OwnerContext_Domain : g.Key.Value;

                                    await this.ChangeGroupPermissionAsync(authUser, permissionCtx, group, domain, g.Select(p => { return p.Permission; }).ToArray(), Shared.DataModel.PermissionInfo.PermissionInfoKeys_State.Disable, null, auditMessageCtx);
                                }
                            }
                        }
                        // Reached only if every group and domain batch completed. One failure
                        // anywhere rolls back the changes for all groups.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch
                    {
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        // Rethrowing keeps the original exception, so BaseResponseCreator receives
                        // the failure after the rollback has run.
                        throw;
                    }

                    // Success carries no data; the caller learns of failure only through the
                    // exception path.
                    return new RemoteData.ChangeGroupsPermissionResponse() { };
                }, true);
        }

        #endregion
    }

    public partial class Domain2API_Impl
    {
        #region AddGroupToDomain
        /// <summary>
        /// Adds existing groups to a domain that is not their own, each with a given role. A group
        /// can be found by Guid or by fully qualified name. Items already native to the domain, or
        /// already linked to it, make the whole request fail.
        /// </summary>
        public async System.Threading.Tasks.Task<RemoteData.AddGroupToDomainResponse> AddGroupToDomainAsync(RemoteData.AddGroupToDomainRequest addGroupToDomainRequest)
        {
            // This context is used both for working out the permission type and for the first
            // permission check inside the loop.
            Shared.Permissions.PermissionDataKeys.PermissionContext permissionCtx = Shared.Permissions.PermissionDataKeys.PermissionContext.APi_AddGroupToDomainAsync;

            return await EngineExtensions.BaseResponseCreator<RemoteData.AddGroupToDomainRequest, RemoteData.AddGroupToDomainResponse>(addGroupToDomainRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //srv itself
                    EngineExtensions.CheckInputValue(req.Groups, "Group/GroupFullyQualifiedName and DomainInfoRole", (x) =>
                    {
                        // Each entry must name a group by Guid or by fully qualified name, and
                        // must carry a non-empty DomainInfoRole. A null or empty array is rejected
                        // as a whole.
                        return x == null || x.Length == 0 || x.Any(y => { return y == null || ((y.Group == null || y.Group == Guid.Empty) && string.IsNullOrEmpty(y.GroupFullyQualifiedName)) || (y.DomainInfoRole == null || y.DomainInfoRole == Guid.Empty); });
                    });
                    // A non-empty target domain is required before any store lookup happens.
                    EngineExtensions.CheckInputValue(req.Domain, "Domain", (x) => { return x == Guid.Empty; });

                    //transaction
                    var transactionName = "AddGroupToDomain_" + Guid.NewGuid().ToString();
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    try
                    {
                        // The target domain's details are read inside the transaction, and only
                        // the first result is used.
                        var parentDomains = await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, null, null, null, null, transactionName, auditMessageCtx);
                        var parentDomain = parentDomains[0];
                        // The permission type comes from the owner domain of the target domain,
                        // not from the target itself. It is computed once and reused for every
                        // group in the loop.
                        var permissionType = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentDomain.OwnerContext_Domain);
                        // Set before the loop so that every audit entry written in this
                        // transaction carries the same permission type.
                        auditMessageCtx.PermType = permissionType;  //hint for audit (in transaction)

                        foreach (var groupRole in req.Groups)
                        {
                            Shared.DataModel.GroupInfo group = null;
                            // When both a Guid and a name are given, the Guid wins and the name is
                            // ignored.
                            if (groupRole.Group != null)
                            {
                                // Only the first row of the lookup is used as the group.
                                var groups1 = await Store.Store.GetInstance().GetGroupInfoAsync(null, groupRole.Group, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx);
                                group = groups1[0];
                            }
                            else if (groupRole.Group == null && !string.IsNullOrEmpty(groupRole.GroupFullyQualifiedName))
                            {
                                // Name lookup may return null; the check below turns that into an
                                // UnknowDataKey error naming the key that was searched.
                                group = await this.GetGroupByFullyQualifiedName(groupRole.GroupFullyQualifiedName, transactionName, auditMessageCtx);
                            }

                            if (group == null)
                            {
                                // The message shows whichever key was used for the lookup: the
                                // Guid if present, otherwise the name.
                                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Group not found in request: " + (groupRole.Group != null ? groupRole.Group.ToString() : groupRole.GroupFullyQualifiedName));
                            }

                            //strom uz je v domeny
                            if (group.OwnerContext_Domain == req.Domain)
                            {
                                // A group cannot be added to its own native domain; this applies
                                // even if a valid role was supplied.
                                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Group is already in this domain");
                            }

                            // External memberships are read within the transaction, so a group
                            // already linked to the target domain is rejected. The message is the
                            // same as for the native case.
                            var groups_domainInfo = await Store.Store.GetInstance().GetGroupExternalDomainsAsync(group.Guid.Value, transactionName, auditMessageCtx);
                            if (groups_domainInfo != null && groups_domainInfo.Any(y => { return y.OwnerContext_Domain == req.Domain; }))
                            {
                                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Group is already in this domain");
                            }



                            // Declared inside the loop, so the role is fetched separately for each
                            // group entry that needs the fallback check.
                            List<Shared.DataModel.DomainInfoRole> roles = null;

                            // First check: a stub role owned by the target domain, tested with the
                            // request's permission type and context. If this passes, the specific
                            // role is never loaded. If it fails, the requested role is loaded and
                            // checked under RoleOfServer with the edit-domain-role context.
                            if (!Shared.Permissions.PermissionManager.IsPermitted(authUser, new Shared.DataModel.DomainInfoRole() { OwnerContext_Domain = req.Domain }, Shared.DataModel.DomainInfoRole.DomainInfoRoleKeys.NONE, permissionType, permissionCtx))
                            {
                                if (roles == null)
                                {
                                    
                                    // Loads the requested role by its Guid. No transaction name is
                                    // passed here, unlike the other store reads, and only roles[0]
                                    // is used afterwards.
                                    roles = await Store.Store.GetInstance().GetDomainInfoRoleAsync(Guid.Empty, new List<Guid>() { groupRole.DomainInfoRole }, null, null, null, null, Domain2Reference.Guid_ADMINROLE_IN_SOLITARY_DOMAIN_SRV, false);
                                }

                                // Failing this second check as well raises PermissionDenied, which
                                // rolls back the groups already added in this request.
                                if (!Shared.Permissions.PermissionManager.IsPermitted(authUser, roles[0], Shared.DataModel.DomainInfoRole.DomainInfoRoleKeys.NONE, Shared.Permissions.PermissionDataKeys.PermissionTypes.RoleOfServer, Shared.Permissions.PermissionDataKeys.PermissionContext.AP_CRE_EditDomainRole))
                                {
                                    throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.PermissionDenied, "User hasn't right for setting group role");
                                }
                            }

                            // Records the new membership with the requested role inside the
                            // transaction.
                            await Store.Store.GetInstance().AddGroupToDomainAsync(group, req.Domain, groupRole.DomainInfoRole, transactionName, auditMessageCtx);


                            // Updates the group's last-change stamp with the acting user's Guid;
                            // no transaction name is passed to this call.
                            await this.UpdateGroupLastUpdateAsync(authUser.Guid.Value, group.Guid.Value);

                        }


                        // Commits only after every group entry has passed its checks and been
                        // added.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch
                    {
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    return new RemoteData.AddGroupToDomainResponse() { };
                }, true);
        }


        #endregion
    }

    public partial class Domain2API_Impl : I_DS_API
    {
        #region ChangeGroupDomainRole

        /// <summary>
        /// Replaces a group's role in a domain that is not its native one. It removes the existing
        /// link and adds a new one with the requested role, group by group, in one transaction.
        /// </summary>
        public async System.Threading.Tasks.Task<RemoteData.ChangeGroupDomainRoleResponse> ChangeGroupDomainRoleAsync(RemoteData.ChangeGroupDomainRoleRequest ChangeGroupDomainRoleRequest)
        {
            Shared.Permissions.PermissionDataKeys.PermissionContext permissionCtx = Shared.Permissions.PermissionDataKeys.PermissionContext.APi_ChangeGroupDomainRoleAsync;

            return await EngineExtensions.BaseResponseCreator<RemoteData.ChangeGroupDomainRoleRequest, RemoteData.ChangeGroupDomainRoleResponse>(ChangeGroupDomainRoleRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //srv itself
                    EngineExtensions.CheckInputValue(req.Groups, "Group/GroupFullyQualifiedName and DomainInfoRole", (x) =>
                    {
                        // Same rule as for adding: each entry needs a group key and a non-empty
                        // role, and the array must not be empty.
                        return x == null || x.Length == 0 || x.Any(y => { return y == null || ((y.Group == null || y.Group == Guid.Empty) && string.IsNullOrEmpty(y.GroupFullyQualifiedName)) || (y.DomainInfoRole == null || y.DomainInfoRole == Guid.Empty); });
                    });
                    EngineExtensions.CheckInputValue(req.Domain, "Domain", (x) => { return x == Guid.Empty; });

                    //transaction
                    var transactionName = "ChangeGroupDomainRole" + Guid.NewGuid().ToString();
                    // The name has no underscore before the Guid, unlike the other methods; the
                    // name only has to be unique per request.
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    try
                    {
                        var parentDomains = await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, null, null, null, null, transactionName, auditMessageCtx);
                        // The first returned domain supplies the owner domain used to work out the
                        // permission type for the whole loop.
                        var parentDomain = parentDomains[0];
                        // The permission type is computed once, before the loop, and reused for
                        // every group in the request.
                        var permissionType = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentDomain.OwnerContext_Domain);
                        auditMessageCtx.PermType = permissionType;  //hint for audit (in transaction)

                        foreach (var groupDomainRole in req.Groups)
                        {
                            Shared.DataModel.GroupInfo group = null;

                            // When both keys are present, the Guid lookup is used and the fully
                            // qualified name is ignored.
                            if (groupDomainRole.Group != null)
                            {
                                var groups1 = await Store.Store.GetInstance().GetGroupInfoAsync(null, groupDomainRole.Group, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx);
                                group = groups1[0];
                            }
                            else if (groupDomainRole.Group == null && !string.IsNullOrEmpty(groupDomainRole.GroupFullyQualifiedName))
                            {
                                // A null result here ends in the not-found exception below, which
                                // aborts the whole request.
                                group = await this.GetGroupByFullyQualifiedName(groupDomainRole.GroupFullyQualifiedName, transactionName, auditMessageCtx);
                            }

                            if (group == null)
                            {
                                // The message shows the Guid when one was given, otherwise the
                                // name that was searched.
                                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Group not found in request: " + (groupDomainRole.Group!=null? groupDomainRole.Group.ToString() : groupDomainRole.GroupFullyQualifiedName));
                            }

                            //strom uz je v domeny
                            if (group.OwnerContext_Domain == req.Domain)
                            {
                                // A native group has no external link to change in its own domain,
                                // so the request is refused.
                                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Group is already in this domain");
                            }


                            //neni v domene
                            if (group.DomainInfoRole.OwnerContext_Domain != req.Domain)
                            {
                                // Only runs when the group's own role belongs to another domain.
                                // In that case the group must already have an external membership
                                // in the target domain, otherwise the exception below is thrown.
                                // For example, a group native to D1 being changed in D2 passes
                                // only if D2 is among its external domains.
                                var groups_domainInfo = await Store.Store.GetInstance().GetGroupExternalDomainsAsync(group.Guid.Value, transactionName, auditMessageCtx);
                                if (groups_domainInfo == null || !groups_domainInfo.Any(y => { return y.OwnerContext_Domain == req.Domain; }))
                                {
                                    throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Group is already in this domain");
                                }
                            }

                            List<Shared.DataModel.DomainInfoRole> roles = null;

                            // Same two-step check as when adding: first a stub role in the target
                            // domain under the request's own context, then, if that fails, the
                            // requested role under RoleOfServer and the edit-domain-role context.
                            if (!Shared.Permissions.PermissionManager.IsPermitted(authUser, new Shared.DataModel.DomainInfoRole() { OwnerContext_Domain = req.Domain }, Shared.DataModel.DomainInfoRole.DomainInfoRoleKeys.NONE, permissionType, permissionCtx))
                            {
                                if (roles == null)
                                {
                                    
                                    // The requested role is read without the transaction name, and
                                    // only the first result is used.
                                    roles = await Store.Store.GetInstance().GetDomainInfoRoleAsync(Guid.Empty, new List<Guid>() { groupDomainRole.DomainInfoRole }, null, null, null, null, Domain2Reference.Guid_ADMINROLE_IN_SOLITARY_DOMAIN_SRV, false);
                                }

                                if (!Shared.Permissions.PermissionManager.IsPermitted(authUser, roles[0], Shared.DataModel.DomainInfoRole.DomainInfoRoleKeys.NONE, Shared.Permissions.PermissionDataKeys.PermissionTypes.RoleOfServer, Shared.Permissions.PermissionDataKeys.PermissionContext.AP_CRE_EditDomainRole))
                                {
                                    throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.PermissionDenied, "User hasn't right for setting group role");
                                }
                            }

                            
                            // The old link is removed before the new one is added. If the add
                            // fails, rollback restores the removed link.
                            await Store.Store.GetInstance().RemoveGroupFromDomainAsync(group, req.Domain, transactionName, auditMessageCtx);


                            // Re-adds the group to the same domain with the new role, completing
                            // the replacement.
                            await Store.Store.GetInstance().AddGroupToDomainAsync(group, req.Domain, groupDomainRole.DomainInfoRole, transactionName, auditMessageCtx);

                            // Stamps the group as changed by the acting user after each
                            // replacement.
                            await this.UpdateGroupLastUpdateAsync(authUser.Guid.Value, group.Guid.Value);
                        }


                        // All replacements become visible together; any failure earlier leaves
                        // every group's role unchanged.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch
                    {
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }






                    return new RemoteData.ChangeGroupDomainRoleResponse() { };
                }, true);
        }

        #endregion
    }

    public partial class Domain2API_Impl : I_DS_API
    {
        #region DeleteGroupAsync

        /// <summary>
        /// Deletes one group after checking the caller's right on that group's stored record. The
        /// group is read, checked and deleted directly, without a named transaction.
        /// </summary>
        public async System.Threading.Tasks.Task<RemoteData.DeleteGroupResponse> DeleteGroupAsync(RemoteData.DeleteGroupRequest deleteGroupRequest)
        {
            // Uses the delete-group context for both the base response creator and the permission
            // check.
            Shared.Permissions.PermissionDataKeys.PermissionContext permissionCtx = Shared.Permissions.PermissionDataKeys.PermissionContext.AP_CRE_DeleteGroup;

            return await EngineExtensions.BaseResponseCreator<RemoteData.DeleteGroupRequest, RemoteData.DeleteGroupResponse>(deleteGroupRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //permission
                    var permissionType = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, req.Domain);
                    // Here the permission type comes directly from req.Domain, unlike the other
                    // methods, which derive it from the domain's owner.
                    auditMessageCtx.PermType = permissionType;//nastavim hint pro audit


                    //ziskam si detail skupiny ktere chci provest nejakou operaci
                    var groups_1 = await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain, req.Guid, null, null, null, null, false, true, false, false, null, auditMessageCtx);

                    // The check is made against the first group returned by the lookup, using the
                    // NONE key and the permission type computed above.
                    if (!Shared.Permissions.PermissionManager.IsPermitted<Shared.DataModel.GroupInfo, Shared.DataModel.GroupInfo.GroupInfoKeys>(authUser, groups_1[0], Shared.DataModel.GroupInfo.GroupInfoKeys.NONE, permissionType, permissionCtx))
                    {
                        throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.PermissionDenied, "User hasn't right for deleting group");
                    }


                    // Deletion happens only after the permission check passes; a PermissionDenied
                    // error stops it.
                    await Store.Store.GetInstance().DeleteGroupAsync(req.Guid, string.Empty, auditMessageCtx);
                    return new RemoteData.DeleteGroupResponse();

                }, true);
        }

        #endregion
    }

    public partial class Domain2API_Impl 
    {
        #region RemoveGroupFromDomain

        /// <summary>
        /// Removes groups' memberships in a domain that is not their own. It finds the role each
        /// group holds there and checks the caller's right against that role before removing it.
        /// </summary>
        public async System.Threading.Tasks.Task<RemoteData.RemoveGroupFromDomainResponse> RemoveGroupFromDomainAsync(RemoteData.RemoveGroupFromDomainRequest RemoveGroupFromDomainRequest)
        {
            Shared.Permissions.PermissionDataKeys.PermissionContext permissionCtx = Shared.Permissions.PermissionDataKeys.PermissionContext.APi_RemoveGroupFromDomainAsync;

            return await EngineExtensions.BaseResponseCreator<RemoteData.RemoveGroupFromDomainRequest, RemoteData.RemoveGroupFromDomainResponse>(RemoveGroupFromDomainRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //srv itself
                    EngineExtensions.CheckInputValue(req.Groups, "Group/GroupFullyQualifiedName", (x) =>
                    {
                        // Unlike the add and change methods, this only rejects a null Group
                        // together with an empty name; a Guid.Empty group key passes validation.
                        // No role is required.
                        return x == null || x.Length == 0 || x.Any(y => { return y == null || (y.Group == null && string.IsNullOrEmpty(y.GroupFullyQualifiedName)); });
                    });
                    // A non-empty domain is required before any lookup starts.
                    EngineExtensions.CheckInputValue(req.Domain, "Domain", (x) => { return x == Guid.Empty; });

                    //transaction
                    var transactionName = "RemoveGroupFromDomain_" + Guid.NewGuid().ToString();
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    try
                    {
                        var parentDomains = await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, null, null, null, null, transactionName, auditMessageCtx);
                        // Only the first returned domain is used, and its owner domain feeds both
                        // the permission type and the stub used in the permission check below.
                        var parentDomain = parentDomains[0];
                        var permissionType = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentDomain.OwnerContext_Domain);
                        // Applied once so that all removals in this transaction are audited with
                        // the same permission type.
                        auditMessageCtx.PermType = permissionType;  //hint for audit (in transaction)

                        foreach (var groupDomainRole in req.Groups)
                        {
                            Shared.DataModel.GroupInfo group = null;

                            // The Guid takes priority over the fully qualified name when both are
                            // set.
                            if (groupDomainRole.Group != null)
                            {
                                var groups1 = await Store.Store.GetInstance().GetGroupInfoAsync(null, groupDomainRole.Group, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx);
                                group = groups1[0];
                            }
                            else if (groupDomainRole.Group == null && !string.IsNullOrEmpty(groupDomainRole.GroupFullyQualifiedName))
                            {
                                group = await this.GetGroupByFullyQualifiedName(groupDomainRole.GroupFullyQualifiedName, transactionName, auditMessageCtx);
                            }


                            if (group == null)
                            {
                                // The message shows the Guid when present, otherwise the name.
                                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Group not found in request: " + (groupDomainRole.Group != null ? groupDomainRole.Group.ToString() : groupDomainRole.GroupFullyQualifiedName));
                            }

                            //nekdo si chce odstranit roli sveho domainu
                            if (group.OwnerContext_Domain == req.Domain)
                            {
                                // A group's native domain role cannot be removed through this
                                // call, only external memberships.
                                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Can not remove role from groups native domain");
                            }

                            //ze skupina neni interni tak se pokusim vyhledat detail uz v enxternich skupiun
                            var role = group.DomainInfoRole;
                            // Keeps the group's own role if that role belongs to the target
                            // domain. Otherwise it searches the external memberships for the one
                            // owned by the target domain.
                            if (role.OwnerContext_Domain != req.Domain)
                            {
                                var groups_domainInfoGrp = await Store.Store.GetInstance().GetGroupExternalDomainsAsync(group.Guid.Value, transactionName, auditMessageCtx);
                                // FirstOrDefault returns null when the group has no membership in
                                // the target domain; the next check turns that into an error.
                                role = groups_domainInfoGrp.FirstOrDefault(x => { return x.OwnerContext_Domain == req.Domain; });
                                if (role == null)
                                {
                                    throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UnknowDataKey, "Group hasn't role in this domain");
                                }
                            }

                            // The check uses a stub group owned by the parent domain's owner,
                            // carrying the role found above, so the caller's right is judged
                            // against that role.
                            if (!Shared.Permissions.PermissionManager.IsPermitted(authUser, new Shared.DataModel.GroupInfo() { OwnerContext_Domain = parentDomain.OwnerContext_Domain, DomainInfoRole = role }, Shared.DataModel.GroupInfo.GroupInfoKeys.NONE, permissionType, permissionCtx))
                            {
                                throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.PermissionDenied, "User hasn't right for changing role of group in this domain");
                            }

                            // Removal and the last-change stamp run per group; a later group's
                            // failure rolls back earlier removals.
                            await Store.Store.GetInstance().RemoveGroupFromDomainAsync(group, req.Domain, transactionName, auditMessageCtx);
                            await this.UpdateGroupLastUpdateAsync(authUser.Guid.Value, group.Guid.Value);

                            group = null;
                        }


                        // Reached only after every listed group was found, checked and removed.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch
                    {
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    return new RemoteData.RemoveGroupFromDomainResponse() { }; 

                }, true);

        }
        #endregion
    }

    public partial class Domain2API_Impl : I_DS_API
    {
        #region GetUserBaseInfo

        /// <summary>
        /// Returns the first user found by the internal GetUserBaseInfoAsync overload, or null if
        /// it returns none.
        /// </summary>
        public async System.Threading.Tasks.Task<RemoteData.GetUserBaseInfoResponse> GetUserBaseInfoAsync(RemoteData.GetUserBaseInfoRequest getUserBaseInfo)
        {
            // Only this user-read context is given to the base response creator; this method makes
            // no permission check of its own.
            Shared.Permissions.PermissionDataKeys.PermissionContext permissionCtxUser = Shared.Permissions.PermissionDataKeys.PermissionContext.AP_USR_GetUserBase;

            // Unlike the other methods, this call passes a second true flag through to
            // BaseResponseCreator.
            return await EngineExtensions.BaseResponseCreator<RemoteData.GetUserBaseInfoRequest, RemoteData.GetUserBaseInfoResponse>(getUserBaseInfo, permissionCtxUser,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // The overload receives the same four lambda arguments. FirstOrDefault leaves
                    // User null when no user matches rather than throwing.
                    return new RemoteData.GetUserBaseInfoResponse()
                    {
                        User = (await this.GetUserBaseInfoAsync(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx)).FirstOrDefault(),
                    };
                }, true, true);
        }



        #endregion
    }
}
