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
            // *** 检查输入参数 ***
            var permType = authUser.DeterminePermissionType(this.permissionCtxUser, req.User, req.Domain);
            auditMessageCtx.PermType = permType;
            if (authUserChangeAfter1stLogin)
            {
                throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User must change his authentication");
            }
            req.Domain.CheckInputValue("Domain", x => x == Guid.Empty);
            req.User.CheckInputValue("User", x => x == Guid.Empty);

            string transId = $"API_GetUserPermissionListForDomainAync_{Guid.NewGuid().ToString()}";

            try
            {
                Store.Store.GetInstance().StartTransaction(transId, true);

                // 获取指定用户permission List
                var getUserResult = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, req.User, null,
                                            null, null, null, false, false, false, true, transId, auditMessageCtx);
                var user = getUserResult[0];
                var permList = user.PermissionInfo_Effective;

                // 获取指定Domain内的成员
                var containedDomains = new HashSet<Guid>();
                containedDomains.Add(req.Domain);

                // get Users
                var users = await this.sflService.GetDomainExternalUsersAsync_InternalMerged(req.Domain, transId, auditMessageCtx);
                var internalUsers = users.Keys.Distinct();
                foreach (var i in internalUsers)
                {
                    var getIUserResult = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, i, null, null,
                                    null, null, false, false, false, false, transId, auditMessageCtx);
                    var user1 = getIUserResult[0];
                    containedDomains.Add(user1.OwnerContext_Domain);
                }

                //get groups
                var groups = await this.sflService.GetDomainExternalGroupsAsync_InternalMerged(req.Domain, transId, auditMessageCtx);
                var internalGuids = groups.Keys.Distinct();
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
                                 where x.Permission.PermGroup.Key == PermissionGroupKeys.GlobalDefault
                                        || containedDomains.Contains(x.OwnerContext_Domain)
                                 select x).ToArray();

                // 构造响应
                var response = new GetUserPermissionListForDomainResponse();
                bool notAll = false;
                response.SetPermissionInfo_CheckPermission(permArray, authUser, permType, ref notAll, this.permissionCtxUser);
                if (notAll)
                {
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
                Store.Store.GetInstance().CommitTransaction(transId);
            }
        }

        /// <summary>
		/// 向Domain中加入用户（通过SyncAuth识别）
		/// </summary>
		/// <param name="req"></param>
		/// <param name="authUser"></param>
		/// <param name="authUserChangeAfter1stLogin"></param>
		/// <param name="auditMessageCtx"></param>
		/// <returns></returns>
		public async Task<AddUserToDomainResponse> AddUserToDomainAsync(AddUserToDomainRequest req,
			UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
		{
			// *** 检查输入参数 ***
			auditMessageCtx.PermType = authUser.DeterminePermissionType(this.permissionCtx, req.DomainUser);
			if (authUserChangeAfter1stLogin)
			{
				throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User must change his authentication");
			}
			req.DomainUser.CheckInputValue("DomainUser", x => x == Guid.Empty);
			req.OverwriteSameIdentityProviderUser.CheckInputValue("OverwriteSameIdentityProviderUser", x => x == null);

			string transId = $"API_AddUserToDomainAsync_{Guid.NewGuid().ToString()}";
			Store.Store.GetInstance().StartTransaction(transId, true);
			try
			{
				// 获取目标User 信息
				List<UserInfoBase> postUser_Tmp;

				postUser_Tmp = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, req.DomainUser, null, null,
								null, 1, false, false, false, false, transId, auditMessageCtx);
				if (postUser_Tmp.Count <= 0)
				{
					throw new DomainException(DomainExceptionType.NO_DATA_FOUND, $"User {req.DomainUser} is not found in thl domain");
				}
				// 获取Domain详情
				Dictionary<Guid, DomainInfoDetail> postUser_Domain;
				postUser_Domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(null, postUser_Tmp[0].OwnerContext_Domain,
					null, null, null, null, false, false, false, false, false, false, false, false, transId, auditMessageCtx)).ToDictionary(x => x.Key);

				CheckPermissionCollision(authUser, req.DomainUser);

				// 检查是否是用户操作最上层Domain
				var domainInfoForPrivilege = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(
					null, postUser_Domain[postUser_Tmp[0].OwnerContext_Domain].DomainHighLevel, null, null,
					null, null, false, false, false, false, false, false, false, false, transId, auditMessageCtx)).ToDictionary(x => x.Key);

				// 构造结果
				var resp = new AddUserToDomainResponse();
				var usersDomainRoles = req.DomainUsers;
				foreach (var ur in usersDomainRoles)
				{
					updateUserRole(ur.UserId, ur.RoleId, transId, auditMessageCtx, ref postUser_Domain, ref domainInfoForPrivilege, out GlobalResult globalResult);

					// set response
					// 整个事务成功
					setAddUserResult(ur.UserId, true, 0, globalResult == null ? "OK" : globalResult.ResultStr, ref resp);
				}
		
				return resp;
			}
			finally
			{
				Store.Store.GetInstance().CommitTransaction(transId);
			}
		}
	}
}
