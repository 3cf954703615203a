using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Permissions;

namespace RALROVO.Domain2.Engine
{
	public partial class Domain2ApiImpl: IDisposable
	{
		public async Task<GetDomainUsedPermissionListResponse> GetDomainUsedPermissionListAsync(GetDomainUsedPermissionListRequest req, UserInfoBase authUser, AuditMessageCtx auditMessageCtx)
		{
			// The predicate is true when the domain is missing or equals Guid.Empty;
			// req.Domain.Value is read below, so this check must stay first.
			req.Domain.CheckInputValue("domain", x => x.HasValue ? x == Guid.Empty : true);

			var permissionCtx = PermissionDataKeys.PermissionContext.GetDomainUsedPermissionList; // The operation this method implements
			PermissionDataKeys.PermissionTypes permType = authUser.DeterminePermissionType(permissionCtx, null, req.Domain);
			auditMessageCtx.PermType = permType;

			//strategy: get all relevant permission info that pertains to Domain, App, and user/groups
			var finalListOfPermissions = new Dictionary<Guid, PermissionInfo>();

			Action<IEnumerable<PermissionInfo>> addPermissionsActionToDict = (ps) =>
			{
				// Null entries and permissions of other domains are skipped. A null or empty
				// AppNames means every application is kept.
				foreach(var i in ps.Where(x => x != null &&
					 x.Domain == req.Domain &&
					(req.AppNames == null || req.AppNames.Length == 0 || req.AppNames.Contains(x.AppName))))
					{
						// Keyed by permission Guid, so a permission reached through several users
						// or groups is listed once. The first one seen is kept.
						if(!finalListOfPermissions.ContainsKey(i.Guid.Value)) finalListOfPermissions.Add(i.Guid.Value, i);
					}
			};

			// A fresh id per call keeps concurrent calls from sharing one transaction.
			var tranId = "GetDomainUsedPermissionList_" + Guid.NewGuid().ToString();
			//NOTE: This is a "shared" transaction.
			Store.Store.GetInstance().StartTransaction(tranId);
			try
			{
				//1. Internal Users who do have **explicit/"DEFINED"** permissions -> permissions
				// The store's read, with permissions (includes_PermissionInfos); the cache/attribute switches have no counterpart
				var users = await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, null, null, null, null, null,
						false, false, false, true, tranId, auditMessageCtx);
				addPermissionsActionToDict(users.SelectMany(u => u.PermissionInfo_Effective));


				//2. "Internal"/"Externl" (**and also currently not in a domain**) relationship --> permissions
				var extRU = await GetDomainExternalUsersAsync_InternalMerged(req.Domain.Value, tranId, auditMessageCtx);

				// Each key is expected to yield at least one user; only the first is kept.
				var lstUsers = new List<UserInfoBase>();
				//3rd param is false, to mitigate mem explosions (which is the status quo for GetUserInfoWithAttributes)
				foreach(var eru in extRU.Keys)
					lstUsers.Add((await Store.Store.GetInstance().GetUserInfoBaseAsync(null, eru, null, null, null, null,
						false, false, false, true, tranId, auditMessageCtx))[0]);

				addPermissionsActionToDict(lstUsers.SelectMany(u => u.PermissionInfo_Effective));

				//4. Internal groups --> permissions
				var lstGroups = await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain, null, null, null, null, null,
					true, false, false, false, tranId, auditMessageCtx);
				addPermissionsActionToDict(lstGroups.SelectMany(u => u.PermissionInfo_Effective));

				//5 group relationship
				var extRG = await GetDomainExternalGroupsAsync_InternalMerged(req.Domain.Value, tranId, auditMessageCtx);

				var lstGroups2 = new List<GroupInfo>();
				foreach(var eru in extRG.Keys)
					lstGroups2.Add((await Store.Store.GetInstance().GetGroupInfoAsync(null, eru, null, null, null, null,
						true, false, false, false, tranId, auditMessageCtx))[0]);

				addPermissionsActionToDict(lstGroups2.SelectMany(u => u.PermissionInfo_Effective));

				// --- at this point, we have the FULL list of relevant permissions ---
				var response = new GetDomainUsedPermissionListResponse();
				var hasNonDisplayableAttributes = false;
				// Sets hasNonDisplayableAttributes when some attributes are withheld from
				// authUser.
				response.SetPermissionInfo_CheckPermission(finalListOfPermissions.Values.ToArray(), authUser, permType, out hasNonDisplayableAttributes, permissionCtx);

				// The permissions are still returned; the result code only marks that some
				// attributes were hidden.
				if(hasNonDisplayableAttributes)
					response.GlobalResult = new GlobalResult() { Result = 9 };
				return response;
			}
			finally
			{
				// Runs on success and on exceptions, so the shared transaction never stays open.
				Store.Store.GetInstance().CommitTransaction(tranId); //close the transaction, because we're using "shared" transaction
			}
		}
	}
}
