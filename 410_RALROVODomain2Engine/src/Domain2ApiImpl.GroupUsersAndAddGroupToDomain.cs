/*
 * Provides two asynchronous operations of the domain API, each run inside a named store
 * transaction. The first reads the member users and member groups of a group. It checks each
 * returned item against the caller's permissions and marks the response when any item reported an
 * error, and it commits in a finally block whatever happens. The second validates a list of
 * group-to-domain role assignments, loads the target domain once, then resolves, permission-checks
 * and stores each assignment in request order. It commits only after every entry succeeds and
 * rolls back on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        #region Group
        public async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroupsAsync(GetGroupUsersAndGroupsRequest req, UserInfoBase authUser, AuditMessageCtx auditMessageCtx)
        {
            // The three contexts hold the same value; users are wrapped with the first, member
            // groups get their permission type from the second, and the third drives the up-front
            // check.
            PermissionContext permissionContext = PermissionContext.GetGroupUsersAndGroups;
            PermissionContext relationPermissionContext = PermissionContext.GetGroupUsersAndGroups;
            PermissionContext permissionCtx = PermissionContext.GetGroupUsersAndGroups; // The operation this method implements

            var permType = authUser.DeterminePermissionType(permissionCtx, ctxDomainGuid: req.Domain);
            // Only the domain is set, so the up-front permission check is judged against the
            // requested domain rather than a loaded group.
            var groupInfo = new GroupInfo() { OwnerContext_Domain = req.Domain };

            // Group must have Access permission and also Read_Content
            if (!PermissionManager.IsPermitted(authUser, groupInfo, GroupInfo.GroupInfoKeys.Guid, permType, permissionCtx) ||
                !PermissionManager.IsPermitted(authUser, groupInfo, GroupInfo.GroupInfoKeys.Guid, permType, permissionCtx))
            {
                // Thrown before the transaction starts, so there is nothing to commit or roll
                // back.
                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for reading members of group");
            }

            // A fresh Guid suffix keeps concurrent calls from sharing a transaction name; the same
            // name must reach CommitTransaction.
            var transactionName = "GetGroupUsersAndGroups_" + Guid.NewGuid().ToString();
            Store.Store.GetInstance().StartTransaction(transactionName, true);

            try
            {
                // An exception here or further down still passes through the finally block, so the
                // transaction is committed rather than rolled back.
                await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain, req.Guid, null, null, null, null, false, false, false, false, null, auditMessageCtx);

                // Item1 holds the member users and Item2 the member groups, both read within this
                // transaction.
                var result = await this.CreateMembersGroupsAndUsersOfGroup(authUser, req.Guid, req.ResultType, false, transactionName, auditMessageCtx);
                var response = new GetGroupUsersAndGroupsResponse();
                bool containsErr = false;

                bool checkUsersContainErr;
                var users = new List<List<KeyValuePair<string, object>>>();
                foreach (var u in result.Item1)
                {
                    // A user's permission type depends on that user's Guid and domain, so it is
                    // computed per item.
                    var userPermType = authUser.DeterminePermissionType(permissionContext, ctxUserGuid: u.Guid, ctxDomainGuid: u.OwnerContext_Domain);
                    users.Add(MessageBaseHelpers.WrapKVData_CheckPermission(u, authUser, userPermType, out checkUsersContainErr, permissionCtx));
                    // The flag is OR-ed, so a single failing item marks the whole response while
                    // the remaining items are still returned.
                    containsErr |= checkUsersContainErr;
                }
                response.SetUsersRaw(users.ToArray());

                bool checkGroupsContainErr;
                var groups = new List<List<KeyValuePair<string, object>>>();
                foreach (var g in result.Item2)
                {
                    // Member groups are judged by their owning domain only.
                    var groupPermType = authUser.DeterminePermissionType(relationPermissionContext, ctxDomainGuid: g.OwnerContext_Domain);
                    groups.Add(MessageBaseHelpers.WrapKVData_CheckPermission(g, authUser, groupPermType, out checkGroupsContainErr, permissionCtx));
                    containsErr |= checkGroupsContainErr;
                }
                response.SetGroupsRaw(groups.ToArray());

                if (containsErr)
                    response.GlobalResult = new GlobalResult() { Result = 9 };

                return response;
            }
            finally
            {
                Store.Store.GetInstance().CommitTransaction(transactionName);
            }
        }
        #endregion

        #region Domain
        public async Task<AddGroupToDomainResponse> AddGroupToDomainAsync(AddGroupToDomainRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            PermissionContext permissionCtx = PermissionContext.AddGroupToDomain; // The operation this method implements
            //!Input check
            {
                // Serves only as the out target of TryParseEnum; the loop below parses each role
                // again.
                DomainInfoRole.DomainInfoRoleKeys_Role roleForCheckInput = DomainInfoRole.DomainInfoRoleKeys_Role.Member;

                // Rejects a null or empty array, null entries, and entries that carry neither a
                // group Guid nor a fully qualified name.
                req.Groups.CheckInputValue("Group/" + nameof(GroupsDomainRoleForRequests.GroupFullyQualifiedName), x => x == null || x.Length == 0 ||
                    x.Any(y => y == null || (y.Group == null && string.IsNullOrEmpty(y.GroupFullyQualifiedName))));

                req.Domain.CheckInputValue(nameof(req.Domain), x => x == Guid.Empty);
                // Every entry's Role text must parse as a DomainInfoRoleKeys_Role value, which
                // lets the later Enum.Parse call succeed.
                req.Groups.CheckInputValue(nameof(GroupsDomainRoleForRequests.Role), x => x == null || x.Length == 0 ||
                    x.Any(y => !DataModelHelpers.TryParseEnum<DomainInfoRole.DomainInfoRoleKeys_Role>(y.Role.ToString(), out roleForCheckInput)));
            }

            var transactionName = "AddGroupToDomain_" + Guid.NewGuid().ToString();
            Store.Store.GetInstance().StartTransaction(transactionName, false);

            try
            {
                // Only the first returned domain detail is used; an empty result throws on the
                // index and ends in the rollback below.
                var domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, null, null, null, null, transactionName, auditMessageCtx, true)).ToList()[0];
                var permType = authUser.DeterminePermissionType(permissionCtx, ctxDomainGuid: domain.OwnerContext_Domain);
                // The permission type is recorded on the audit context before any group is
                // processed.
                auditMessageCtx.PermType = permType;

                // All entries share one transaction, so a failure on the third entry also undoes
                // the first two.
                foreach (var r in req.Groups)
                {
                    DomainInfoRole.DomainInfoRoleKeys_Role roleEnum = (DomainInfoRole.DomainInfoRoleKeys_Role)
                        Enum.Parse(typeof(DomainInfoRole.DomainInfoRoleKeys_Role), r.Role.ToString());

                    GroupInfo gInfo = null;
                    // A Guid takes precedence: an entry carrying both a Guid and a name is looked
                    // up by Guid only.
                    if (r.Group != null)
                    {
                        gInfo = (await Store.Store.GetInstance().GetGroupInfoAsync(null, r.Group, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];
                    }
                    else if (r.Group == null && !string.IsNullOrEmpty(r.GroupFullyQualifiedName))
                    {
                        gInfo = await GetGroupByFullyQualifiedName(r.GroupFullyQualifiedName, transactionName, auditMessageCtx);
                    }

                    // The message names whichever identifier was used for the lookup.
                    if (gInfo == null)
                        throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "Group not found in request: " + (r.Group != null ? (r.Group.ToString()) : r.GroupFullyQualifiedName));

                    var domainRole = new DomainInfoRole()
                    {
                        OwnerContext_Domain = domain.OwnerContext_Domain,
                        Guid = domain.OwnerContext_Domain,

                        Role = roleEnum,

                        DomainInfo = domain
                    };

                    // User has Write permit in domain or Write role in group for changing group's domain role
                    if (!PermissionManager.IsPermitted(authUser, new GroupInfo()
                    {
                        OwnerContext_Domain = domain.OwnerContext_Domain,
                        GroupDetail = gInfo.GroupDetail,
                        DomainInfoRole = domainRole
                    }, GroupInfo.GroupInfoKeys.Guid, permType, permissionCtx))
                    {
                        // Thrown inside the try, so the catch block rolls back anything already
                        // added.
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for changing role of group in this domain");
                    }

                    await Store.Store.GetInstance().AddGroupToDomainAsync(gInfo, domainRole, transactionName, auditMessageCtx);
                    // Uses .Value on both Guids, which throws if either is null and triggers the
                    // rollback.
                    await UpdateGroupLastUpdateAsync(authUser.Guid.Value, gInfo.Guid.Value);
                }

                // Reached only after every entry has been stored.
                Store.Store.GetInstance().CommitTransaction(transactionName);
                return new AddGroupToDomainResponse();
            }
            catch
            {
                Store.Store.GetInstance().RollbackTransaction(transactionName);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }
        #endregion
    }
}
