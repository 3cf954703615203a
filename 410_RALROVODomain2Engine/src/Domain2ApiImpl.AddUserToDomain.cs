/*
 * Adds users to a domain inside one store transaction. After checking the caller's flag and the
 * inputs, it loads the target user and that user's owning domain, checks for a permission
 * collision, and loads the domain named by that domain's DomainHighLevel. It then updates each
 * listed user's role and records one result per user in the response. CheckPermissionCollision,
 * updateUserRole and setAddUserResult are helpers of this class. updateUserRole receives both
 * domain dictionaries by ref.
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
    // Moved out of Domain2ApiImpl.UserPermissionListForDomain.cs and left out of the build: an AddUserToDomainAsync written against another request
    // model (DomainUser, DomainUsers, OverwriteSameIdentityProviderUser, DomainInfoDetail.DomainHighLevel) that nothing calls;
    // Domain2ApiImplAccount_user_domain_mgmt.cs holds the one built
    public partial class Domain2ApiImpl
    {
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
			// This rejection comes before the inputs are checked or a transaction is opened.
			if (authUserChangeAfter1stLogin)
			{
				throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User must change his authentication");
			}
			// The predicates describe the rejected values: an empty Guid here, and a null flag on
			// the next line.
			req.DomainUser.CheckInputValue("DomainUser", x => x == Guid.Empty);
			req.OverwriteSameIdentityProviderUser.CheckInputValue("OverwriteSameIdentityProviderUser", x => x == null);

			// A fresh GUID makes the transaction id unique per call. Every store call below passes
			// it, so they all share one transaction.
			string transId = $"API_AddUserToDomainAsync_{Guid.NewGuid().ToString()}";
			Store.Store.GetInstance().StartTransaction(transId, true);
			try
			{
				// 获取目标User 信息
				List<UserInfoBase> postUser_Tmp;

				// Looks the target user up by req.DomainUser. Only the first returned entry is
				// used below.
				postUser_Tmp = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, req.DomainUser, null, null,
								null, 1, false, false, false, false, transId, auditMessageCtx);
				// An empty result ends the call with NO_DATA_FOUND before any role is touched.
				if (postUser_Tmp.Count <= 0)
				{
					throw new DomainException(DomainExceptionType.NO_DATA_FOUND, $"User {req.DomainUser} is not found in thl domain");
				}
				// 获取Domain详情
				Dictionary<Guid, DomainInfoDetail> postUser_Domain;
				// Keyed by domain id. Indexing it with the owner domain below throws
				// KeyNotFoundException if that domain was not returned.
				postUser_Domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(null, postUser_Tmp[0].OwnerContext_Domain,
					null, null, null, null, false, false, false, false, false, false, false, false, transId, auditMessageCtx)).ToDictionary(x => x.Key);

				// This runs after both lookups, so a missing user is reported before any
				// collision.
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
					// Every entry gets its own updateUserRole call and one result. The same two
					// dictionaries are passed by ref to each call. A null globalResult is reported
					// as "OK"; otherwise its ResultStr is reported, still with success true and
					// code 0.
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
