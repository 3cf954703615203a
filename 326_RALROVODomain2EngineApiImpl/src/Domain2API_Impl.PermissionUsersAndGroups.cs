/*
 * Lists every local and external user and group that effectively holds one requested permission in
 * one domain, for the permission API. Four sources are read in turn inside a single store
 * transaction: local users, external users, local groups and external groups. Each list is reduced
 * to members holding the permission, and each member's effective permissions are cut down to that
 * one entry. The list is then handed to the response, which applies the caller's permission checks
 * and reports through an out flag whether anything was restricted. Those flags are ORed together
 * to decide the response's global result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Web;
using RALROVO.Core.Cache;
using RALROVO.Core.Cache.Message;
using RALROVO.Core.Logging;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Filter;
using RALROVO.Domain2.Shared.DataModel.UDF;
using RALROVO.Domain2.Shared.DbCompare;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.MsSql;


namespace RALROVO.Domain2.Engine.ApiImpl
{

    public partial class Domain2API_Impl : I_DS_API
    {
#region users + groups
        public async Task<GetDomainPermissionUsersAndGroupsResponse> GetDomainPermissionUsersAndGroups(GetDomainPermissionUsersAndGroupsRequest req,
                UserInfoBase authUser, AuditMessageCtx auditMessageCtx)
        {
            // The predicates are true for a missing value or Guid.Empty, so both identifiers must
            // be real GUIDs before anything else runs; later code relies on this, for example
            // through req.Domain.Value.
            req.Domain.CheckInputValue("domain", (x) => !x.HasValue || x == Guid.Empty);
            req.Permission.CheckInputValue("permission", (x) => !x.HasValue || x == Guid.Empty);


            // The permission type comes from the caller and the requested domain; it is recorded
            // for audit and used to check the two group lists.
            var perm_type = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, domain_guid: req.Domain);

            // The two user lists are checked with ALL, while the group lists use perm_type from
            // above.
            PermissionDataKeys.PermissionTypes perm_type2 = PermissionDataKeys.PermissionTypes.ALL;


            auditMessageCtx.PermType = perm_type;

            // A fresh GUID suffix gives every call its own transaction key, so concurrent requests
            // never share a transaction.
            var trans_key_local = "GetDomainPermissionUsersAndGroups_" + Guid.NewGuid().ToString();
            RALROVO.Domain2.Store.Store.GetInstance().StartTransaction(trans_key_local, false);
            try
            {
                var response = new GetDomainPermissionUsersAndGroupsResponse();


                bool perm_locked_all = false;
                bool perm_locked = false;

                // This loads the domain's users, keeps those with an effective permission matching
                // both the requested GUID and domain, then mutates each kept user so it carries
                // only those matching entries and no diff.
                var users_local = (await RALROVO.Domain2.Store.Store.GetInstance().GetUserInfoBaseAsync(
                        req.Domain, null,
                        null, null,
                        null, null,
                        false, true, false, true,
                        trans_key_local,
                        auditMessageCtx, false)
                    ).Where((u) => (u.PermissionInfo_Effective != null) && u.PermissionInfo_Effective.Exists((p) =>
                        (p.Guid == req.Permission) &&
                        (p.Domain == req.Domain) 
                    )).Select((u) =>
                    {
                        u.PermissionInfo_Diff = null;
                        u.PermissionInfo_Effective = u.PermissionInfo_Effective.Where(p =>
                            (p.Guid == req.Permission) &&
                            (p.Domain == req.Domain)
                            ).ToList();
                        return u;
                    })
                    .ToList().ToArray();

                // Each Set call reports through perm_locked whether restrictions were applied, and
                // the flag is reused for every list.
                response.SetUserInfo_CheckPermission(users_local, authUser, perm_type2, out perm_locked, permissionCtx);

                // The flags are accumulated with OR, so one restricted list is enough: users
                // false, external users true, groups false gives true.
                perm_locked_all |= perm_locked;



                // Only the keys of the merged map are used here, as user ids to look up one by
                // one.
                var external_users_ext_info = await GetDomainExternalUsersAsync_InternalMerged(req.Domain.Value, trans_key_local, auditMessageCtx);
                var ext_users = new List<UserInfoBase>();
                foreach (var uid in external_users_ext_info.Keys)
                {
                    // Lookup is by user id with no domain context; [0] assumes each id yields at
                    // least one record.
                    var u = (await RALROVO.Domain2.Store.Store.GetInstance().GetUserInfoBaseAsync(
                        null, uid,
                        null, null,
                        null, null,
                        true, true, false, true,
                        trans_key_local,
                        auditMessageCtx, false))
                        [0];
                    ext_users.Add(u);
                }

                
                var ext_users_chpe = ext_users.Where((u) => (u.PermissionInfo_Effective != null) && u.PermissionInfo_Effective.Exists((p) =>
                        (p.Guid == req.Permission) &&
                        (p.Domain == req.Domain)
                )).Select((u) =>
                {
                    u.PermissionInfo_Diff = null;
                    u.PermissionInfo_Effective = u.PermissionInfo_Effective.Where(p =>
                        (p.Guid == req.Permission) &&
                        (p.Domain == req.Domain)
                    ).Select(p =>
                    {
                        // External permission entries are tagged with the queried domain as their
                        // owner context.
                        p.OwnerContext_Domain = req.Domain.Value;
                        return p;
                    }).ToList();
                    return u;
                }).ToList().ToArray();

                response.SetExternalUserInfo_CheckPermission(ext_users_chpe, authUser, perm_type2, out perm_locked, permissionCtx);

                perm_locked_all |= perm_locked;


                // Local groups are loaded with child users but without child permissions.
                var groups_local = (await RALROVO.Domain2.Store.Store.GetInstance().GetGroupInfoAsync(
                        ctx_domain_id: req.Domain, 
                        filters_group: null, item_options: null, 
                        page_index: null, page_size: null, 
                        include_child_users: true, include_child_permissions: false,
                        include_udfs: false, trans_key: trans_key_local, 
                        audit_msg_ctx: auditMessageCtx)
                    ).Where((g) => (g.PermissionInfo_Effective != null) && g.PermissionInfo_Effective.Exists((p) =>
                        (p.Guid == req.Permission) &&
                        (p.Domain == req.Domain)
                    )).Select((g) =>
                    {
                        g.PermissionInfo_Diff = null;
                        g.PermissionInfo_Effective = g.PermissionInfo_Effective.Where(p =>
                            (p.Guid == req.Permission) &&
                            (p.Domain == req.Domain)
                        ).ToList();
                        return g;
                    }).ToList().ToArray();

                response.SetGroupInfo_CheckPermission(groups_local, authUser, perm_type, out perm_locked, permissionCtx);

                perm_locked_all |= perm_locked;



                var external_groups_ext_info = await GetDomainExternalGroupsAsync_InternalMerged(req.Domain.Value, trans_key_local, auditMessageCtx);

                var ext_groups = new List<GroupInfo>();
                foreach (var gid in external_groups_ext_info.Keys)
                {
                    // External groups are loaded one at a time by id, here including child
                    // permissions.
                    var g = (await RALROVO.Domain2.Store.Store.GetInstance().GetGroupInfoAsync(
                        ctx_domain_id: null, ctx_group_id: gid, filters_group: null, item_options: null,
                        page_index: null, page_size: null,
                        include_child_users: true, include_child_permissions: true,
                        include_udfs: false, trans_key: trans_key_local, 
                        audit_msg_ctx: auditMessageCtx))
                        [0];
                    ext_groups.Add(g);
                } 
                

                var ext_groups_chpe = ext_groups.Where((g) => (g.PermissionInfo_Effective != null) && g.PermissionInfo_Effective.Exists((p) =>
                    (p.Guid == req.Permission) &&
                    (p.Domain == req.Domain)
                )).Select((g) =>
                {
                    g.PermissionInfo_Diff = null;
                    g.PermissionInfo_Effective = g.PermissionInfo_Effective.Where(p =>
                        (p.Guid == req.Permission) &&
                        (p.Domain == req.Domain)
                    ).Select(p =>
                    {
                        // As with external users, the queried domain becomes the owner context of
                        // each kept permission entry.
                        p.OwnerContext_Domain = req.Domain.Value;
                        return p;
                    }).ToList();
                    return g;
                }).ToList().ToArray();

                response.SetExternalGroupInfo_CheckPermission(ext_groups_chpe, authUser, perm_type, out perm_locked, permissionCtx);

                perm_locked_all |= perm_locked;


                // The global result is set only when some list was restricted; otherwise it keeps
                // the response's default.
                if (perm_locked_all)
                    response.GlobalResult = new GlobalResult() { Result = (uint)RemoteCacheResponse_Codes.PERMISSION_RESTRICTIONS_APPLIED };

                return response;
            }
            finally 
            {
                // The transaction is committed in finally, so it is closed both after a normal
                // return and when any step throws.
                RALROVO.Domain2.Store.Store.GetInstance().CommitTransaction(trans_key_local);
            }
        }
#endregion
    }
}
