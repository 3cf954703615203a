/*
 * Implements two API operations on the shared Store singleton. ChangeGroupDomainRole validates the
 * request and opens one Store transaction. For each listed group it resolves the group, checks the
 * caller's right using a probe GroupInfo, writes the new domain role and updates the group's
 * last-update record. It commits once after the loop and rolls back on any exception, so the batch
 * applies as a whole. GetUserBaseInfo works out two permission types for the caller, rejects
 * callers who lack read rights, loads users from the Store, trims permission data and fields the
 * caller may not see, and sets a GlobalResult for pending authentication changes or removed data.
 */
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.AppConfig;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.AutoDiscover;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Cached;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Exception.PermissionException;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.RemoteData.Generic;
using RALROVO.Domain2.Shared.RemoteData.Generic.DataCallExpr;
using RALROVO.Domain2.Shared.RemoteData.Generic.Where;
using RALROVO.Domain2.Shared.RemoteData.SearchGraph;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.UpdateNotification;
using RALROVO.StatServer.Shared.Stat;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        public async Task<ChangeGroupDomainRoleResponse> ChangeGroupDomainRole(ChangeGroupDomainRoleRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            DomainInfoRole.DomainInfoRoleKeys_Role roleForCheckInput = DomainInfoRole.DomainInfoRoleKeys_Role.UNKNOWN;

            // Each predicate is true for a bad request: no groups at all, a null entry, or an
            // entry with neither a Group Guid nor a fully qualified name.
            req.Groups.CheckInputValue<GroupsDomainRoleForRequests[]>("Group/GroupFullyQualifiedName", x => x == null || x.Length == 0 || x.Any(y => y == null || (!y.Group.HasValue && string.IsNullOrEmpty(y.GroupFullyQualifiedName))));
            req.Domain.CheckInputValue<Guid>("Domain", x => x == Guid.Empty);
            // roleForCheckInput only receives TryParseEnum's output and is not read afterwards;
            // the parse result alone decides whether an entry's Role is rejected.
            req.Groups.CheckInputValue<GroupsDomainRoleForRequests[]>("Role", x => x == null || x.Length == 0 || x.Any(y => !(DataModelHelpers.TryParseEnum<DomainInfoRole.DomainInfoRoleKeys_Role>(y.Role.ToString(), out roleForCheckInput))));

            // A fresh Guid makes the transaction id unique per call, so every Store call below
            // joins this call's transaction.
            var transactUID = "ChangeGroupDomainRole_" + Guid.NewGuid().ToString();
            Store.Store.GetInstance().StartTransaction(transactUID);

            try
            {
                // The first entry of the lookup result is taken as the target domain.
                var domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, null, null, null, null, transactUID, auditMessageCtx))[0];
                // The permission type is worked out against the domain's owner context, and the
                // same value is used for every group in the loop.
                var permType = PermissionExtension.DeterminePermissionType(authUser, this.permissionCtx, null, domain.OwnerContext_Domain, null);
                auditMessageCtx.PermType = permType;

                foreach (var groupsToChangeDomainInfo in req.Groups)
                {
                    // Role was checked with TryParseEnum during validation, and this parse
                    // converts it again to the enum value.
                    var role = (DomainInfoRole.DomainInfoRoleKeys_Role)Enum.Parse(typeof(DomainInfoRole.DomainInfoRoleKeys_Role), groupsToChangeDomainInfo.Role.ToString());

                    GroupInfo groupInfo = null;
                    
                    // A Group Guid takes precedence; the fully qualified name is used only when
                    // the Guid is absent.
                    if (groupsToChangeDomainInfo.Group != null) {
                        var tmp = await Store.Store.GetInstance().GetGroupInfoAsync(null, groupsToChangeDomainInfo.Group, null, null, null, null, false, false, false, false, transactUID, auditMessageCtx);
                        groupInfo = tmp[0];
                    } else if (groupsToChangeDomainInfo.Group == null && !string.IsNullOrEmpty(groupsToChangeDomainInfo.GroupFullyQualifiedName)) {
                        groupInfo = await GetGroupByFullyQualifiedName(groupsToChangeDomainInfo.GroupFullyQualifiedName, transactUID, auditMessageCtx);
                    }

                    if (groupInfo == null)
                    {
                        // The message names whichever identifier the entry supplied: the Guid if
                        // present, otherwise the fully qualified name.
                        throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.GroupNotFound, "Group not found in request: " + (groupsToChangeDomainInfo.Group.HasValue ? groupsToChangeDomainInfo.Group.ToString() : groupsToChangeDomainInfo.GroupFullyQualifiedName));
                    }

                    // The new role object copies the domain's OwnerContext_Domain into both
                    // OwnerContext_Domain and Guid.
                    var domainNewRole = new DomainInfoRole() {
                        OwnerContext_Domain = domain.OwnerContext_Domain,
                        Guid = domain.OwnerContext_Domain,
                        Role = role,
                        DomainInfo = domain
                    };

                    // This probe is not the stored group; it carries only the target domain and
                    // new role, so the permission check judges the change itself.
                    var groupToCheck = new GroupInfo() {
                        OwnerContext_Domain = domain.OwnerContext_Domain,
                        DomainInfoRole = domainNewRole
                    };

                    // A refusal for any group throws, and the catch below rolls back the changes
                    // already made to earlier groups.
                    if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>(authUser, groupToCheck, GroupInfo.GroupInfoKeys.DomainInfoRole, permType, permissionCtx)) {
                        throw new DomainException(DomainExceptionType.PermissionError_Right, "User hasn't right for changing role of group in this domain");
                    }

                    await Store.Store.GetInstance().ChangeGroupDomainRoleAsync(groupInfo, domainNewRole, transactUID, auditMessageCtx);

                    // authUser.Guid and groupInfo.Guid are read with .Value, so a null Guid on
                    // either throws InvalidOperationException here.
                    await UpdateGroupLastUpdateAsync(authUser.Guid.Value, groupInfo.Guid.Value);
                    
                }

                // The commit happens once, after every group has been processed.
                Store.Store.GetInstance().CommitTransaction(transactUID);
            }
            catch
            {
                Store.Store.GetInstance().RollbackTransaction(transactUID);
                // A bare throw rethrows the original exception with its stack trace after the
                // rollback.
                throw;
            }
           
            return new ChangeGroupDomainRoleResponse();
        }
        public async Task<GetUserBaseInfoResponse> GetUserBaseInfo(GetUserBaseInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            var ctxUser = PermissionContext.NOTSPECIFIED;
            // permTypeRequester is judged in the user permission context, and permType in the
            // unspecified context; they drive separate checks below.
            var permTypeRequester = PermissionExtension.DeterminePermissionType(authUser, permissionCtxUser, req.Guid, req.Domain, null);
            var permType = PermissionExtension.DeterminePermissionType(authUser, ctxUser, req.Guid, req.Domain, null);

            auditMessageCtx.PermType = permTypeRequester;
            auditMessageCtx.Message = String.Format("DomainPermType:{0}", permType.ToString());

            // A caller who must change authentication after the first login may only read their
            // own data.
            if (authUserChangeAfter1stLogin && !PermissionHelpers.IsPermissionType_SELF(permTypeRequester))
            {
                throw new DomainException(DomainExceptionType.PermissionChangeAuthentication, "User must change his authentication");
            }
            if (permTypeRequester == PermissionDataKeys.PermissionTypes.USER)
            {
                // When req.Domain is null, a newly generated Guid fills the domain of the probe
                // objects built below.
                var req_domain_guid = req.Domain ?? Guid.NewGuid();
                var user_search = new UserInfoBase() { Guid = Guid.NewGuid(), OwnerContext_Domain = req_domain_guid };
                // The probe user has a new random Guid, so the check asks whether the caller may
                // read the Email of a user in that domain in general.
                if (!PermissionManager.IsPermitted<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(authUser, user_search, UserInfoBase.UserInfoBaseKeys.Email, permTypeRequester, permissionCtxUser))
                {
                    throw new DomainException(DomainExceptionType.PermissionError_Right, "User hasn't right for reading other users in domain");
                }
                if (permType == PermissionDataKeys.PermissionTypes.USER)
                {
                    var domain_search = new DomainInfoDetail() { Guid = req_domain_guid, OwnerContext_Domain = req_domain_guid };
                    if (!PermissionManager.IsPermitted<DomainInfoDetail, DomainInfoDetail.DomainInfoDetailKeys>(authUser, domain_search, DomainInfoDetail.DomainInfoDetailKeys.OwnerContext_Domain, permType, ctxUser))
                    {
                        throw new DomainException(DomainExceptionType.PermissionError_Right, "User hasn't right for reading domains");
                    }
                }
            }

            // The three bools after the paging arguments pass true only when the request flag
            // equals true, so null counts as false.
            var users = await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, req.Guid,
                req.Filter.ConvertToDictionary(),
                req.OrderBy.ConvertToDictionary(),
                req.PageFrom, req.PageTo,
                req.IncludingDomainInfo == true, true, true, req.IncludingPermissionInfo == true,
                null, auditMessageCtx);
            // Unless permission info was requested explicitly, both permission fields are cleared
            // on every returned user.
            if (req.IncludingPermissionInfo != true)
            {
                for (var i = 0; i < users.Count; i++)
                {
                    users[i].PermissionInfo_Diff = null;
                    users[i].PermissionInfo_Effective = null;
                }
            }

            var response = new GetUserBaseInfoResponse();

            bool removedSomethingUsersArr = false;
            // The helper stores the users the caller may see and sets removedSomethingUsersArr
            // through ref when it drops data.
            response.SetUserInfo_CheckPermission(users.ToArray(), authUser, permTypeRequester, ref removedSomethingUsersArr, permissionCtxUser);


            // NeedChangeAuthentication takes precedence over NotAllowedToViewSomething; when
            // neither applies, GlobalResult stays unset.
            if (authUserChangeAfter1stLogin)
            {
                response.GlobalResult = new GlobalResult() { Result = (uint)StaticResultMessage.ENUM.NeedChangeAuthentication };
            }
            else if (removedSomethingUsersArr == true)
            {
                response.GlobalResult = new GlobalResult() { Result = (uint)StaticResultMessage.ENUM.NotAllowedToViewSomething };
            }

            return response;
        }
    }
}
