namespace RALROVO.Domain2.Engine.ApiImpl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using RALROVO.Domain2.Engine.Extensions;
    using RALROVO.Domain2.Shared.Api;
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.Shared.DataModel.Extensions;
    using RALROVO.Domain2.Shared.Exception;
    using RALROVO.Domain2.Shared.Permissions;
    using RALROVO.Domain2.Shared.Permissions.Base;
    using RALROVO.Domain2.Shared.Permissions.Extension;
    using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
    using RALROVO.Domain2.Shared.RemoteData;

    public partial class Domain2API_Impl : I_DS_API
    {
        public async System.Threading.Tasks.Task<GetRoleLimitSettingResponse> GetRoleLimitSettingAsync(GetRoleLimitSettingRequest req, UserInfoBase authUser,
                bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            DomainInfoRole.DomainInfoRoleKeys_Role role;
            // The role is parsed through its string name, so only names present in the target enum
            // are accepted. Anything else fails as an incorrect Role parameter.
            if (!DataModelHelpers.TryParseEnum(req.Role.ToString(), out role))
            {
                throw new DomainException(DomainExceptionType.APIInputParameterIncorrect, "Role");
            }

            PermissionTypes permType = authUser.DeterminePermissionType(this.permissionCtx, domain: req.Domain);
            // The permission type is recorded on the audit context before any check can throw, so
            // failures are audited with it.
            auditMessageCtx.PermType = permType;

            if (permType == PermissionTypes.NotSelfInDomain)
            {
                // When no domain is given, a new random Guid stands in, so the check runs against
                // a domain object that matches no stored domain.
                var domainGuid = req.Domain ?? Guid.NewGuid();
                var dInfo = new DomainInfoDetail()
               {
                   Guid = domainGuid,
                   OwnerContext_Domain = domainGuid
               };

                // The permission is checked on the owner-context key of a stub detail object built
                // only from the Guid, not on a loaded domain.
                if (!PermissionManager.IsPermitted(authUser, dInfo, DomainInfoDetail.DomainInfoDetailKeys.Sys_OwnerContext_Domain, PermissionTypes.NotSelfInDomain, this.permissionCtx))
                {
                    throw new DomainException(DomainExceptionType.AuthUserHasNoPermissionsForTheAction, "User hasn't right for reading limit permissions of other domains");
                }
            }

            // Get current limit settings
            var limits = await Store.Store.GetInstance().GetRoleLimitPermissionsAsync((Guid?)req.Domain, role, null, auditMessageCtx);
            var resp = new GetRoleLimitSettingResponse();
            bool forbiddenOperationDetected = false;
            // The permission filter reports forbidden items through the ref flag rather than an
            // exception, so the flag must start false.
            resp.SetPermissionInfo_CheckPermission(limits.ToArray(), authUser, permType, ref forbiddenOperationDetected, this.permissionCtx);

            // Forbidden entries do not throw. The response is still returned, with the global
            // result set to 9 and whatever entries the permission filter kept.
            if (forbiddenOperationDetected)
            {
                // Client tried to get settings he doesn't has rights to read!
                resp.GlobalResult = new GlobalResult { Result = 9 };
            }

            return resp;
        }

        public async System.Threading.Tasks.Task<SetRoleLimitSettingResponse> SetRoleLimitSettingAsync(SetRoleLimitSettingRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // A null or zero-length permission array is rejected before any role parsing or
            // permission work.
            req.GetPermissionInfoRaw().CheckInputValue("permissionInfo", x => (x == null || x.Length == 0));

            DomainInfoRole.DomainInfoRoleKeys_Role role;
            // The same string-based parse as the read path, so values outside the target enum are
            // rejected.
            if (!DataModelHelpers.TryParseEnum(req.Role.ToString(), out role))
            {
                throw new DomainException(DomainExceptionType.APIInputParameterIncorrect, "Role");
            }

            // The system admin role may only be set globally, which means a null domain. Any
            // domain value for it is rejected before permissions are evaluated.
            if (role == DomainInfoRole.DomainInfoRoleKeys_Role.Sys_admin && req.Domain.HasValue)
            {
                throw new DomainException(DomainExceptionType.APIInputParameterIncorrect, "System admin has only global rights");
            }

            PermissionTypes permType = authUser.DeterminePermissionType(this.permissionCtx, domain:req.Domain);
            // This is set before the permission-checked parse so a rejection is still audited with
            // the permission type.
            auditMessageCtx.PermType = permType;

            // First parse new limit settings to check if they are applicable (user has right to set them)
            var permissionInfoRes = req.GetPermissionInfo_CheckPermission(authUser, permType, this.permissionCtx, req.Domain).ToList();

            // Update limit settings
            await Store.Store.GetInstance().UpdateRoleLimitPermissionsAsync((Guid?)req.Domain, role, permissionInfoRes, string.Empty, auditMessageCtx);

            // An empty response signals success. Failures surface only as exceptions.
            return new SetRoleLimitSettingResponse();
        }

        /// <summary>
        /// Determines the highest permission rank which the users has within a domain.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="domain">The domain with respect to which we want to know assigned rank.</param>
        /// <returns>The role of the user within the domain. Throws <see cref="DomainException"/> when user doesn't belong to the domain.</returns>
        internal static async System.Threading.Tasks.Task<DomainInfoRole.DomainInfoRoleKeys_Role> GetDomainBasedRankOfUser(Guid domain, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            #region Parameters checking

            // The direct role is the default. It is replaced only when the domain differs from the
            // owning domain and the user is not a system admin. Role.Value throws if the role is
            // unset.
            var userDomainRole = user.DomainInfoRole.Role.Value;

            // We need to distinguish between domain based admin and sys admin role, which are assigned to user.
            if (user.OwnerContext_Domain != domain && !user.IsSystemAdmin())
            {
                // Check if user is also in group that are assigned to domain and has there higher or equal rank than user
                bool groupWithHigherRoleFound = false;
                var rolesFromGroups = await Store.Store.GetInstance().GetUserExternalDomainsAsync(user.Guid.Value, transactionName, auditMessageCtx);
                if (rolesFromGroups != null && rolesFromGroups.Count > 0)
                {
                    // Only the first entry for the domain is used. If several group entries target
                    // the same domain, later ones are ignored even if their role is higher.
                    var foundRank = rolesFromGroups.FirstOrDefault(x => x.DomainInfo.Guid.Value == domain);
                    if (foundRank != null)
                    {
                        groupWithHigherRoleFound = true;
                        userDomainRole = foundRank.Role.Value;
                    }
                }

                if (!groupWithHigherRoleFound)
                {
                    // This is reached only for a foreign domain with no matching group entry,
                    // including when the store returns null or an empty list.
                    throw new DomainException(DomainExceptionType.GroupHasNoRightForDomain, $"User {user.Guid.ToString()} hasn't rights for domain {domain.ToString()}");
                }
            }

            #endregion

            return userDomainRole;
        }

        /// <summary>
        /// Determines the highest permission rank which the group has within a domain.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="domain">The domain with respect to which we want to know assigned rank.</param>
        /// <returns>The role of the group within the domain. Throws <see cref="DomainException"/> when group doesn't belong to the domain.</returns>
        internal static async System.Threading.Tasks.Task<DomainInfoRole.DomainInfoRoleKeys_Role> GetDomainBasedRankOfGroup(Guid domain, GroupInfo group, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            #region Parameters checking

            // The group's own role is used unless the domain is foreign and the group is not a
            // system admin. Role.Value throws if the role is unset.
            var groupDomainRole = group.DomainInfoRole.Role.Value;

            // We need to distinguish between domain based admin and sys admin role, which are assigned to group.
            if (group.OwnerContext_Domain != domain && !group.IsSystemAdmin())
            {
                // Check if group has there (higher or equal rank than group) or via it's users
                bool groupWithHigherRoleOrGroupUserWithHigherRoleFound = false;
                var rolesForDomain = await Store.Store.GetInstance().GetGroupExternalDomainsAsync(group.Guid.Value, transactionName, auditMessageCtx);
                if (rolesForDomain != null && rolesForDomain.Count > 0)
                {
                    // Only the first entry for the domain is used. Later entries for the same
                    // domain do not raise the result.
                    var foundRank = rolesForDomain.FirstOrDefault(x => x.DomainInfo.Guid.Value == domain);
                    if (foundRank != null)
                    {
                        groupWithHigherRoleOrGroupUserWithHigherRoleFound = true;
                        groupDomainRole = foundRank.Role.Value;
                    }
                }

                if (!groupWithHigherRoleOrGroupUserWithHigherRoleFound)
                {
                    // This is reached only for a foreign domain with no matching entry, including
                    // when the store returns null or an empty list.
                    throw new DomainException(DomainExceptionType.GroupHasNoRightForDomain, $"Group {group.Guid.ToString()} hasn't rights for domain {domain.ToString()}");
                }
            }

            #endregion

            return groupDomainRole;
        }

        /// <summary>
        /// Gets the domain users.
        /// </summary>
        /// <param name="domainId">The domain identifier.</param>
        internal static async System.Threading.Tasks.Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetDomainUsers(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var domainUsers = await Store.Store.GetInstance().GetDomainExternalUsersAsync(domainId, transactionName, auditMessageCtx);
            // The users dictionary returned by the store is changed in place and returned, so
            // callers get that same instance with the group entries merged in.
            var users = domainUsers.Item1;
            var groups = domainUsers.Item2;

            // Now add group who are assigned as group to domain. Rank of group has to be higher or equal to the rank of user
            // assigned to the domain. Users from given groups (belonging to the domain) are to be added.
            // Here it is guaranteed that users selected from groups, has rank lower then the group. So every user selected via group is legal.
            foreach (var item in groups)
            {
                // Enum values are compared numerically, so the larger underlying value wins. For
                // example, a direct value of 1 and a group value of 3 leave 3 in the map, while a
                // direct 3 and a group 1 keep 3.
                if (users.ContainsKey(item.Key))
                {
                    // Overwrite user from groups rank only when he has higher.
                    if (users[item.Key] < item.Value)
                    {
                        users[item.Key] = item.Value;
                    }
                }
                else
                {
                    // Users reached only through a group are added with the group-derived role.
                    users.Add(item.Key, item.Value);
                }
            }

            return users;
  
        }
    }
}
