/*
 * Lists who holds one given permission in one domain, across four sources: the domain's users, its
 * external users, its groups and its external groups. After the domain and permission ids are
 * checked, all reads share one store transaction. Each source is narrowed to entries whose
 * effective permissions include the requested permission in that domain, and each entry's list is
 * trimmed to that match. A response setter then receives each set and reports through an out flag
 * whether any entry was denied. Any denial marks the response as partial data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Exception;
using Microsoft.Extensions.Logging;

using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Engine.Extensions;
using Newtonsoft.Json.Linq;
using RALROVO.Domain2.Shared.Permissions.Extension;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {
        public async Task<GetDomainPermissionUsersAndGroupsResponse> GetDomainPermissionUsersAndGroups(GetDomainPermissionUsersAndGroupsRequest req, UserInfoBase authUser, AuditMessageCtx auditMessageCtx)
        {
            var permissionCtx = PermissionContext.GetDomainPermissionUsersAndGroups; // The operation this method implements (Domain2Names-joins.md)
            // The predicates return true for the bad case, which here is a missing value or
            // Guid.Empty, for both the domain and the permission.
            EngineExtensions.CheckInputValue(req.Domain, "domain", d => !d.HasValue || d == Guid.Empty);
            EngineExtensions.CheckInputValue(req.Permission, "permission", p => !p.HasValue || p == Guid.Empty);

            // The resulting type is written to the audit context and later drives the group
            // checks, while the user checks use READ.
            var permissionType = authUser.DeterminePermissionType(permissionCtx, null, req.Domain, null);
            var permissionChkType = PermissionTypes.READ;

            auditMessageCtx.PermType = permissionType;

            // A fresh Guid suffix keeps the transaction id unique, so concurrent calls of this
            // method do not share a transaction.
            var _transactionId = string.Concat("GetDomainPermissionUsersAndGroups_", Guid.NewGuid());
            // The transaction is started before the try, so the finally block commits it on every
            // exit path, including an exception from any read.
            Store.Store.GetInstance().StartTransaction(_transactionId);
            try
            {
                // A. Users
                var allUsers = await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, null, null, null, null, null, false, true, false, true, _transactionId, auditMessageCtx);
                // This Where/Select pattern repeats for all four sources, and the Select changes
                // the fetched objects in place. The Select is deferred until ToArray runs. For
                // example, an entry with [P in D, P in E, Q in D] is kept and trimmed to [P in D],
                // while an entry with only [Q in D] is dropped.
                var users = allUsers.Where(x => x.PermissionInfo_Effective != null && x.PermissionInfo_Effective.Exists(p => p.Guid == req.Permission && p.Domain == req.Domain)).ToList().Select(u => {
                    u.PermissionInfo_Diff = null;
                    u.PermissionInfo_Effective = u.PermissionInfo_Effective.Where(p => p.Guid == req.Permission && p.Domain == req.Domain).ToList();
                    return u;
                });

                var response = new GetDomainPermissionUsersAndGroupsResponse();
                // The flag collects results across the four categories, and deniedTmp is reused
                // for each setter's out value.
                var isDenied = false;
                var deniedTmp = false;

                response.SetUserInfo_CheckPermission(users.ToArray(), authUser, permissionChkType, out deniedTmp, permissionCtx);

                // The OR means one denied category is enough to mark the whole response, and later
                // categories cannot clear it.
                isDenied |= deniedTmp;

                // B. External Users
                var externalUsers = await this.GetDomainExternalUsersAsync_InternalMerged(req.Domain.Value, _transactionId, auditMessageCtx);
                List<UserInfoBase> externalUsers_list = new List<UserInfoBase>();
                // Each external user id is looked up on its own, and only the first element of
                // each lookup result is kept.
                foreach(var id in externalUsers.Keys)
                {
                    externalUsers_list.Add((await Store.Store.GetInstance().GetUserInfoBaseAsync(null, id, null, null, null, null, true, true, false, true, _transactionId, auditMessageCtx))[0]);
                }

                var externalUsers_filtered = externalUsers_list.Where(x => x.PermissionInfo_Effective != null && x.PermissionInfo_Effective.Exists(p => p.Guid == req.Permission && p.Domain == req.Domain)).ToList().Select(u => {
                    u.PermissionInfo_Diff = null;
                    u.PermissionInfo_Effective = u.PermissionInfo_Effective.Where(p => p.Guid == req.Permission && p.Domain == req.Domain).ToList();
                    return u;
                });

                response.SetExternalUserInfo_CheckPermission(externalUsers_filtered.ToArray(), authUser, permissionChkType, out deniedTmp, permissionCtx);

                isDenied |= deniedTmp;

                // C. Groups
                var g = await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain, null, null, null, null, null, true, false, false, false, _transactionId, auditMessageCtx);

                var groups = g.Where(x => x.PermissionInfo_Effective != null && x.PermissionInfo_Effective.Exists(p => p.Guid == req.Permission && p.Domain == req.Domain)).ToList().Select(u => {
                    u.PermissionInfo_Diff = null;
                    u.PermissionInfo_Effective = u.PermissionInfo_Effective.Where(p => p.Guid == req.Permission && p.Domain == req.Domain).ToList();
                    return u;
                });

                // Both group categories are checked against the permission type determined for the
                // caller, not against READ.
                response.SetGroupInfo_CheckPermission(groups.ToArray(), authUser, permissionType, out deniedTmp, permissionCtx);

                isDenied |= deniedTmp;

                // D. External Group
                var externalGroups = await this.GetDomainExternalGroupsAsync_InternalMerged(req.Domain.Value, _transactionId, auditMessageCtx);
                List<GroupInfo> externalGroups_list = new List<GroupInfo>();
                // External groups are resolved the same way as external users, one lookup per key
                // with the first element taken.
                foreach(var id in externalGroups.Keys)
                {
                    externalGroups_list.Add((await Store.Store.GetInstance().GetGroupInfoAsync(null, id, null, null, null, null, true, true, false, false, _transactionId, auditMessageCtx))[0]);
                }

                var externalGroups_filtered = externalGroups_list.Where(x => x.PermissionInfo_Effective != null && x.PermissionInfo_Effective.Exists(p => p.Guid == req.Permission && p.Domain == req.Domain)).ToList().Select(u => {
                    u.PermissionInfo_Diff = null;
                    u.PermissionInfo_Effective = u.PermissionInfo_Effective.Where(p => p.Guid == req.Permission && p.Domain == req.Domain).ToList();
                    return u;
                });

                response.SetExternalGroupInfo_CheckPermission(externalGroups_filtered.ToArray(), authUser, permissionType, out deniedTmp, permissionCtx);

                isDenied |= deniedTmp;

                if (isDenied)
                {
                    // The response is still returned with whatever the setters kept, and this
                    // result code marks it as partial because of access rights.
                    response.GlobalResult = new GlobalResult { Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT };
                }
                return response;
            }
            finally
            {
                Store.Store.GetInstance().CommitTransaction(_transactionId);
            }
        }
    }
}
