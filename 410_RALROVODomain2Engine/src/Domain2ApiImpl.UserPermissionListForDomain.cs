/*
 * Returns the effective permissions of one user, limited to those that matter for one domain. It
 * works out and records the permission type, refuses callers who must still change their
 * authentication, and checks both Guids. Then, inside one store transaction, it collects the
 * domain plus the owning domains of its external users and groups. It keeps only the user's
 * permissions owned by one of those domains or in the Global group. The response only gets the
 * entries the caller may see, and it is flagged when some were withheld.
 */
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using RALROVO.Domain2.Engine.Extensions;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;

namespace RALROVO.Domain2.Engine
{
	public partial class Domain2ApiImpl:IDisposable
	{
        /// <summary>
		/// 获取用户权限表（指定Domain内）
		/// </summary>
		/// <returns></returns>
		public async Task<GetUserPermissionListForDomainResponse> GetUserPermissionListForDomainAync(GetUserPermissionListForDomainRequest req,
           UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // Also passed to the response filter at the end, so the permission check and the
            // filter use the same operation.
            var permissionCtxUser = PermissionDataKeys.PermissionContext.GetUserPermissionListForDomain; // The operation this method implements
            // *** 检查输入参数 ***
            var permType = authUser.DeterminePermissionType(permissionCtxUser, req.User, req.Domain);
            // Written before the first-login check, so the audit context carries the permission
            // type even when the call throws.
            auditMessageCtx.PermType = permType;
            // These checks run before StartTransaction, so a refused call never opens a
            // transaction.
            if (authUserChangeAfter1stLogin)
            {
                throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User must change his authentication");
            }
            req.Domain.CheckInputValue("Domain", x => x == Guid.Empty);
            req.User.CheckInputValue("User", x => x == Guid.Empty);

            // A fresh Guid makes each call's transaction id unique. Every store call below passes
            // it, so they all run in this one transaction.
            string transId = $"API_GetUserPermissionListForDomainAync_{Guid.NewGuid().ToString()}";

            try
            {
                Store.Store.GetInstance().StartTransaction(transId, true);

                // 获取指定用户permission List
                var getUserResult = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, req.User, null,
                                            null, null, null, false, false, false, true, transId, auditMessageCtx);
                // Only the first entry of the lookup by req.User is used. Its effective permission
                // list is what gets filtered.
                var user = getUserResult[0];
                var permList = user.PermissionInfo_Effective;

                // 获取指定Domain内的成员
                var containedDomains = new HashSet<Guid>();
                // The requested domain is always in the set, even when it has no external users or
                // groups.
                containedDomains.Add(req.Domain);

                // get Users
                var users = await this.GetDomainExternalUsersAsync_InternalMerged(req.Domain, transId, auditMessageCtx);
                var internalUsers = users.Keys.Distinct();
                // Each external user adds its owning domain. For example, if domain D contains a
                // user owned by domain E, then permissions owned by E are kept for a request on D.
                foreach (var i in internalUsers)
                {
                    var getIUserResult = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, i, null, null,
                                    null, null, false, false, false, false, transId, auditMessageCtx);
                    var user1 = getIUserResult[0];
                    containedDomains.Add(user1.OwnerContext_Domain);
                }

                //get groups
                var groups = await this.GetDomainExternalGroupsAsync_InternalMerged(req.Domain, transId, auditMessageCtx);
                var internalGuids = groups.Keys.Distinct();
                // Groups widen the domain set the same way users do, by their owning domain.
                foreach (var i in internalGuids)
                {
                    var getIGroupResult = await Store.Store.GetInstance().GetGroupInfoAsync(null, i, null, null,
                                null, null, false, false, false, false, transId, auditMessageCtx);
                    var group1 = getIGroupResult[0];
                    containedDomains.Add(group1.OwnerContext_Domain);
                }

                // RBAC格式兼容性：授予GlobalDefault领域的Permission，在任何情况下都对用户可见
                //     【注】Global Default的Permission一律是只读权限（暂时是这样）
                var permArray = (from x in permList
                                 where x.Permission.PermGroup.Key == PermissionGroupKeys.Global
                                        || containedDomains.Contains(x.OwnerContext_Domain)
                                 select x).ToArray();

                // 构造响应
                var response = new GetUserPermissionListForDomainResponse();
                bool notAll = false;
                // The filter reports through notAll whether it left out entries the caller is not
                // allowed to see.
                response.SetPermissionInfo_CheckPermission(permArray, authUser, permType, out notAll, permissionCtxUser);
                if (notAll)
                {
                    // The response is still returned in that case. It carries result 9 and this
                    // text, so callers can tell a partial list from a full one.
                    response.GlobalResult = new GlobalResult()
                    {
                        Result = 9,
                        ResultStr = "User has permissions to more domains, but you have not permissions for them"
                    };
                }
                return response;
            }
            finally
            {
                // Runs on both return and exception, so the transaction is committed either way
                // and never stays open.
                Store.Store.GetInstance().CommitTransaction(transId);
            }
        }

	}
}
