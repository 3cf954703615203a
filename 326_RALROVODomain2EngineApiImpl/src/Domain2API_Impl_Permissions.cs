/*
 * Implements domain permission queries for the Domain2 API as async methods on a partial class.
 * GetDomainUsedPermissionListAsync reads the domain's users, external users, groups and external
 * groups inside one named Store transaction. It merges their effective permissions into one
 * deduplicated set and filters that set against the caller's permission type before returning it.
 * GetDomainPermissionUsersAndGroupsAsync loads the domain's external users and groups with their
 * permissions, outside any transaction, and returns a new response object. Both methods rely on
 * the shared permissionCtx field for auditing and on the Store singleton for data.
 */
namespace RALROVO.Domain2.Engine.ApiImpl
{
    using RALROVO.Core;
    using RALROVO.Core.Common;
    using RALROVO.Core.Utils;
    using RALROVO.Domain2.Engine.API_Impl.Domain2API_Impl.Interface;
    using RALROVO.Domain2.Engine.BLL;
    using RALROVO.Domain2.Engine.Extensions;
    using RALROVO.Domain2.Engine.Implementation;
    using RALROVO.Domain2.Engine.Impl.Server_Session;
    using RALROVO.Domain2.Engine.StatServer_Connector.Impl;
    using RALROVO.Domain2.LoadTest;
    using RALROVO.Domain2.Shared;
    using RALROVO.Domain2.Shared.Alerts;
    using RALROVO.Domain2.Shared.Api;
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.BLL;
    using RALROVO.Domain2.Shared.BLL.DMS;
    using RALROVO.Domain2.Shared.BLL.DomainRestoreProvider;
    using RALROVO.Domain2.Shared.BLL.SettingsRestoreProvider;
    using RALROVO.Domain2.Shared.BLL.SmtpRestoreProvider;
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.Shared.Indexer;
    using RALROVO.Domain2.Shared.Monitoring;
    using RALROVO.Domain2.Shared.Permissions.Extension;
    using RALROVO.Domain2.Shared.RemoteData;
    using RALROVO.Domain2.Shared.StatServer_Connector;
    using RALROVO.Domain2.Shared.StatServer_Connector.Impl;
    using RALROVO.Domain2.Shared.StatServer_Connector.Impl.DataModel;
    using RALROVO.Domain2.Shared.Storage;
    using RALROVO.Domain2.Shared.Storage.DataModel;
    using RALROVO.Domain2.Shared.Storage.DMS;
    using RALROVO.Domain2.Shared.Transformation;
    using RALROVO.Domain2.Shared.Transformation.Utils;
    using RALROVO.Domain2.Shared.Utils;
    using RALROVO.Domain2.Store;
    using RALROVO.Language.Service;
    using RALROVO.StatServer.Shared.Impl.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using PermissionContext = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext;
    using PermissionTypes = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes;

    /// <summary>
    /// Domain2 Routing Webservice Service Implementation
    /// </summary>
    public partial class Domain2API_Impl : I_DS_API
    {
        #region Domains

        /// <summary>
        /// Returns every permission visible in a domain, including permissions a user only inherits
        /// through domain-level or group membership rather than holding directly.
        /// </summary>
        public async Task<GetDomainUsedPermissionListResponse> GetDomainUsedPermissionListAsync(GetDomainUsedPermissionListRequest req, UserInfoBase authUser)
        {
            // The audit context is tied to permissionCtx and disposed when the method exits, so
            // the permission type recorded below belongs to this call only.
            using (var auditMessageCtx = AuditMessageCtx.OpenNew(permissionCtx))
            {
                // The predicate marks a missing or empty domain Guid as invalid, which the later
                // req.Domain.Value calls depend on.
                req.Domain.CheckInputValue("domain", x => !x.HasValue || x.Value == Guid.Empty);

                PermissionTypes permissionType;

                // The permission type is worked out for this user on the requested domain,
                // recorded for audit, and reused later to filter the result.
                permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, req.Domain);
                auditMessageCtx.PermType = permissionType;

                string storeTransactionGuid;
                Dictionary<Guid, PermissionInfo> finalListOfPermissions;
                Action<IEnumerable<PermissionInfo>> updatePermissionsFn;

                // Keyed by permission Guid, so a permission reached through several users or
                // groups appears only once.
                finalListOfPermissions = new Dictionary<Guid, PermissionInfo>();

                // this method returns all permission user can see. Include the permissions which are not assigned to user, but user has iheridet them on domain level or group in which he belong
                updatePermissionsFn = (ps) =>
                {
                    // Null entries and permissions belonging to other domains are skipped. The
                    // first copy of a Guid wins, and the calls run in this order: domain users,
                    // external users, groups, external groups. A permission held both by a domain
                    // user and by a group therefore keeps the user's copy.
                    foreach (var p in ps.Where(x => x != null && x.Domain == req.Domain))
                    {
                        if (!finalListOfPermissions.ContainsKey(p.Guid.Value))
                        {
                            finalListOfPermissions.Add(p.Guid.Value, p);
                        }
                    }
                };

                // Read Domain Permissions Start Transaction
                storeTransactionGuid = $"GetDomainUsedPermissionList_{Guid.NewGuid()}";
                // A unique transaction name (prefix plus new Guid) keeps concurrent calls apart.
                // Every read below passes this name so that all of them share one transaction.
                Store.GetInstance().StartTransaction(storeTransactionGuid, false);

                // The finally block commits the transaction whether the reads succeed or throw.
                try
                {
                    // Domain Users Permissions
                    updatePermissionsFn((await Store.GetInstance().GetUserInfoBaseAsync(req.Domain, null, includePermissions: true, storeTransactionGuid: storeTransactionGuid, auditMessageCtx: auditMessageCtx)).SelectMany(u => u.PermissionInfo_Effective));

                    // External Users Permissions
                    Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> extUsers = await this.GetDomainExternalUsersAsync_InternalMerged(req.Domain.Value, storeTransactionGuid, auditMessageCtx);

                    List<UserInfoBase> externalUsers = new List<UserInfoBase>();
                    foreach (var u in extUsers.Keys)
                    {
                        // Each lookup is by the single user Guid, and only the first returned
                        // entry is kept.
                        externalUsers.Add((await Store.GetInstance().GetUserInfoBaseAsync(null, u, includePermissions: true, storeTransactionGuid: storeTransactionGuid, auditMessageCtx: auditMessageCtx))[0]);
                    }

                    updatePermissionsFn(externalUsers.SelectMany(u => u.PermissionInfo_Effective));

                    // Groups Permissions
                    updatePermissionsFn((await Store.GetInstance().GetGroupInfoAsync(req.Domain, includeParentGroups: true, includeUsers: false, includePermissions: true, includeChildren: false, storeTransactionGuid: storeTransactionGuid, auditMessageCtx: auditMessageCtx)).SelectMany(u => u.PermissionInfo_Effective));

                    // External Groups Permissions
                    Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> extGroups = await this.GetDomainExternalGroupsAsync_InternalMerged(req.Domain.Value, storeTransactionGuid, auditMessageCtx);

                    List<GroupInfo> externalGroups = new List<GroupInfo>();
                    foreach (var g in extGroups.Keys)
                    {
                        // As with external users, each group is looked up by its Guid and the
                        // first result is kept, with permissions and parent groups included.
                        externalGroups.Add((await Store.GetInstance().GetGroupInfoAsync(null, g, null, null, null, null, true, true, false, false, storeTransactionGuid, auditMessageCtx))[0]);
                    }

                    updatePermissionsFn(externalGroups.SelectMany(u => u.PermissionInfo_Effective));

                    var resp = new GetDomainUsedPermissionListResponse();

                    bool retIsFromRootSystemDomain = false;
                    // The merged permissions are filtered against the caller's permission type
                    // into the response. The ref flag reports whether any came from the root
                    // system domain.
                    resp.SetPermissionInfo_CheckPermission(finalListOfPermissions.Values.ToArray(), authUser, permissionType, ref retIsFromRootSystemDomain, permissionCtx);

                    if (retIsFromRootSystemDomain)
                    {
                        // Result code 9 is set only when that flag was raised. Otherwise
                        // GlobalResult keeps whatever the response constructor gave it.
                        resp.GlobalResult = new GlobalResult { Result = 9u };
                    }

                    // The return value is computed before the finally block commits the
                    // transaction.
                    return resp;
                }
                finally
                {
                    // Store Transaction End
                    Store.GetInstance().CommitTransaction(storeTransactionGuid);
                }
            }
        }


        /// <see cref="I_DS_API.GetDomainPermissionUsersAndGroupsAsync(GetDomainPermissionUsersAndGroupsRequest, UserInfoBase, bool)"/>
        public async Task<GetDomainPermissionUsersAndGroupsResponse> GetDomainPermissionUsersAndGroupsAsync(GetDomainPermissionUsersAndGroupsRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin)
        {
            // Unlike the permission list method, this method performs no input check and opens no
            // Store transaction. A request without a domain value therefore fails at
            // req.Domain.Value.
            using (var auditMessageCtx = AuditMessageCtx.OpenNew(permissionCtx))
            {
                // The merged external-user lookup is called without a transaction name or audit
                // context here.
                Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> extUsers = await this.GetDomainExternalUsersAsync_InternalMerged(req.Domain.Value);

                List<UserInfoBase> externalUsers = new List<UserInfoBase>();
                // One Store call per external user, each returning that user with permissions and
                // keeping the first entry.
                foreach (var u in extUsers.Keys)
                {
                    // List With Permissions
                    externalUsers.Add((await Store.GetInstance().GetUserInfoBaseAsync(null, u, includePermissions: true, auditMessageCtx: auditMessageCtx))[0]);
                }

                Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> extGroups = await this.GetDomainExternalGroupsAsync_InternalMerged(req.Domain.Value);

                List<GroupInfo> externalGroups = new List<GroupInfo>();
                // One Store call per external group Guid, requesting permissions and keeping the
                // first entry.
                foreach (var u in extGroups.Keys)
                {
                    // List With Permissions, Without Children and Users
                    externalGroups.Add((await Store.GetInstance().GetGroupInfoAsync(null, u, includePermissions: true, auditMessageCtx: auditMessageCtx))[0]);
                }

                var resp = new GetDomainPermissionUsersAndGroupsResponse();
                return resp;
            }
        }



        #endregion Domains
    }
}
