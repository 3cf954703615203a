/*
 * Builds a domain's used-permission list. It fetches a map from Guid to role for the domain, then
 * loads the users and the groups with those Guids (public data only). It files the matches under
 * each key's role in the response. Users are fetched and assigned before groups, and both lookups
 * share the audit context.
 */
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
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine
{
    // Moved out of Domain2ApiImpl.DomainDefaultSettingReads.cs and left out of the build: a GetDomainUsedPermissionList written against another
    // model (store GetDomainPermissionRolesAsync, HelperFunctions.ConstructDKeys, response Set_Participant) that nothing calls;
    // Domain2ApiImpl.DomainUsedPermissionList.cs holds the one built
    public partial class Domain2ApiImpl
    {
		public async Task<GetDomainUsedPermissionListResponse> GetDomainUsedPermissionList(GetDomainUsedPermissionListRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
		{
			var permissionCtx = PermissionDataKeys.PermissionContext.GetDomainUsedPermissionList; // The operation this method implements
			// The permission type is worked out from the caller, the context and the domain, and
			// is written into the audit context before any store read.
			auditMessageCtx.PermType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, (System.Guid?)null, req.Domain, null);

			GetDomainUsedPermissionListResponse res = new GetDomainUsedPermissionListResponse();
			// The keys of this map are used as user and group Guids below, so a key matches a user
			// or group only when its Guid equals the key.
			Dictionary<System.Guid, DomainInfoRole.DomainInfoRoleKeys_Role> rolesForPermissions = await Store.Store.GetInstance().GetDomainPermissionRolesAsync(req.Domain, auditMessageCtx);
			// Loads all users in one call for the whole key set, so the loop below matches in
			// memory instead of querying once per key.
			List<UserInfoBase> roleUsers = await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, rolesForPermissions.Keys, userInfoDKeys: HelperFunctions.ConstructDKeys<UserInfoBase.UserInfoBaseDKeys>(UserInfoBase.UserInfoBaseDKeys.PublicData), auditMessageCtx: auditMessageCtx);
			foreach (System.Guid perm in rolesForPermissions.Keys)
			{
				DomainInfoRole.DomainInfoRoleKeys_Role permGroup = rolesForPermissions[perm];
				// Collects the users whose Guid equals this key. If none match, an empty array is
				// stored for the role.
				List<UserInfoBase> u = roleUsers.FindAll(x => x.Guid == perm) ?? new List<UserInfoBase>();
				res.Set_Participant(permGroup, u.ToArray());
			}

			// Loads groups by the same key set, again in one call, for the second pass.
			List<GroupInfo> roleGroups = await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain, rolesForPermissions.Keys, groupInfoDKeys: HelperFunctions.ConstructDKeys<GroupInfo.GroupInfoDKeys>(GroupInfo.GroupInfoDKeys.PublicData), auditMessageCtx: auditMessageCtx);
			foreach (System.Guid perm in rolesForPermissions.Keys)
			{
				DomainInfoRole.DomainInfoRoleKeys_Role permGroup = rolesForPermissions[perm];
				// Does the same Guid match as for users. A key that only names a user gives an
				// empty group array.
				List<GroupInfo> g = roleGroups.FindAll(x => x.Guid == perm) ?? new List<GroupInfo>();
				res.Set_ParticipantGroup(permGroup, g.ToArray());
			}

			return res;
		}
    }
}
