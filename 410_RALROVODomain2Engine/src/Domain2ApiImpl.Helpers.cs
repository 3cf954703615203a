/*
 * Private helpers for the domain API, all reading and writing through the shared store singleton.
 * A group can be looked up by its fully qualified name, and the lookup insists on exactly one
 * match. Users and groups can be stamped with a last-update time. Internal access permissions can
 * be filtered out of lists meant for a frontend. Users, groups and domain roles can be copied down
 * to their base data and re-pointed at the calling user's native domain. External users or groups
 * of a domain are merged into one role per id, and an id present in both of a pair of role
 * dictionaries is kept only on the side with the higher role.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {


        /// <summary>
        /// Builds a filter keyed by the navigation path GroupDetail.FullyQualifiedName and passes
        /// the name through MakeEscapedStringForFilter rather than raw. The remaining store
        /// arguments are fixed, so only this one filter narrows the query.
        /// </summary>
        private async Task<GroupInfo> GetGroupByFullyQualifiedName(string fullyQualifiedName, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            Dictionary<string, string> filterNavigationProperties = new Dictionary<string, string>();
            filterNavigationProperties.Add(nameof(GroupInfo.GroupDetail) + "." + nameof(GroupDetail.FullyQualifiedName), DataModelHelpers.MakeEscapedStringForFilter(fullyQualifiedName));

            var groupList = await Domain2.Store.Store.GetInstance().GetGroupInfoAsync(null, null, filterNavigationProperties, null, null, null, false, true, false, false, transactionName, auditMessageCtx);
            // A null list, an empty list and an ambiguous result all raise the same NO_DATA_FOUND
            // type. Callers can tell them apart only by the message text.
            if (groupList == null || groupList.Count == 0) throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Group not found: " + fullyQualifiedName);
            else if (groupList.Count > 1) throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Too many groups found: " + fullyQualifiedName);
            else return groupList[0];
        }

        /// <summary>
        /// Records the current UTC time, not local time, as the user's last update on behalf of
        /// authUserGuid.
        /// </summary>
        private async Task UpdateUserLastUpdateAsync(Guid authUserGuid, Guid userGuid)
        {
            await Domain2.Store.Store.GetInstance().UpdateUserLastUpdateAsync(authUserGuid, userGuid, DateTime.UtcNow, null, null, true);
        }
        /// <summary>
        /// Same as the user variant, but the UTC timestamp is written to the group.
        /// </summary>
        private async Task UpdateGroupLastUpdateAsync(Guid authUserGuid, Guid groupGuid)
        {
            await Domain2.Store.Store.GetInstance().UpdateGroupLastUpdateAsync(authUserGuid, groupGuid, DateTime.UtcNow, null, null, true);
        }

        /// <summary>
        /// Evaluation is deferred, so the predicate runs when the caller enumerates the result.
        /// SpecialRes_HasAdministrativeAccess is checked first and always kept. Any other key
        /// passes unless it is one of the eight listed AUTH, DOMA, PERM or STATSSRV keys.
        /// </summary>
        private IEnumerable<PermissionInfo> FilterPermissionListToFrontend(IEnumerable<PermissionInfo> inputList)
        {
            return inputList.Where(x => x.Permission.Key == PermissionDataKeys.PermissionKeys.SpecialRes_HasAdministrativeAccess ||
                (x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_AUTH_UserAccess &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_AUTH_GroupAccess &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_AUTH_EmployeesAccess &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_AUTH_ExclRes &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_DOMA_ExclRes &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_PERM_ApplicationAccess &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_PERM_ExclRes &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_STATSSRV_ExclRes));
        }

        /// <summary>
        /// Returns a new object and leaves the source unmodified. Guid, login and fully qualified
        /// name are copied. If the source has a DomainInfoRole, its role is replaced by
        /// domainInfoRoleInNativeDomain and its Guid by the native domain. A missing DomainInfo
        /// falls back to a detail holding only the source's OwnerContext_Domain. Effective
        /// permissions are narrowed to entries whose Domain equals the native domain.
        /// OwnerContext_Domain switches to the native domain when one is given and otherwise keeps
        /// the source value.
        /// </summary>
        private UserInfoBase CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(UserInfoBase sourceUserInfo, DomainInfoRole.DomainInfoRoleKeys_Role? domainInfoRoleInNativeDomain, Guid? nativeDomainOfCallingUser)
        {
            UserInfoBase ret = new UserInfoBase()
            {
                Guid = sourceUserInfo.Guid,
                DomainInfoRole = sourceUserInfo.DomainInfoRole == null ? null : new DomainInfoRole()
                {
                    DomainInfo = sourceUserInfo.DomainInfoRole.DomainInfo == null ? new DomainInfoDetail() { Guid = sourceUserInfo.OwnerContext_Domain } : new DomainInfoDetail() { DomainName = sourceUserInfo.DomainInfoRole.DomainInfo.DomainName, Guid = sourceUserInfo.DomainInfoRole.DomainInfo.Guid },
                    Role = domainInfoRoleInNativeDomain,
                    Guid = nativeDomainOfCallingUser
                },
                PermissionInfo_Effective = sourceUserInfo.PermissionInfo_Effective == null ? null : sourceUserInfo.PermissionInfo_Effective.Where(x => x.Domain == nativeDomainOfCallingUser).ToList(),
                UserInfoBaseData = sourceUserInfo.UserInfoBaseData == null ? null : new UserInfoBaseData() { FullyQualifiedName = sourceUserInfo.UserInfoBaseData.FullyQualifiedName, Guid = sourceUserInfo.Guid, Login = sourceUserInfo.UserInfoBaseData.Login },
                OwnerContext_User = sourceUserInfo.OwnerContext_Domain,
                OwnerContext_Domain = nativeDomainOfCallingUser == null ? sourceUserInfo.OwnerContext_Domain : nativeDomainOfCallingUser.Value
            };
            return ret;
        }
        /// <summary>
        /// Mirrors the user builder for groups. GroupDetail keeps only Name and FullyQualifiedName,
        /// and its Guid is taken from the group's own Guid rather than from the source detail.
        /// </summary>
        private GroupInfo CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(GroupInfo sourceGroupInfo, DomainInfoRole.DomainInfoRoleKeys_Role? domainInfoRoleInNativeDomain, Guid? nativeDomainOfCallingUser)
        {
            GroupInfo ret = new GroupInfo()
            {
                Guid = sourceGroupInfo.Guid,
                DomainInfoRole = sourceGroupInfo.DomainInfoRole == null ? null : new DomainInfoRole()
                {
                    DomainInfo = sourceGroupInfo.DomainInfoRole.DomainInfo == null ? new DomainInfoDetail() { Guid = sourceGroupInfo.OwnerContext_Domain } : new DomainInfoDetail() { DomainName = sourceGroupInfo.DomainInfoRole.DomainInfo.DomainName, Guid = sourceGroupInfo.DomainInfoRole.DomainInfo.Guid },
                    Role = domainInfoRoleInNativeDomain,
                    Guid = nativeDomainOfCallingUser
                },
                PermissionInfo_Effective = sourceGroupInfo.PermissionInfo_Effective == null ? null : sourceGroupInfo.PermissionInfo_Effective.Where(x => x.Domain == nativeDomainOfCallingUser).ToList(),
                GroupDetail = sourceGroupInfo.GroupDetail == null ? null : new GroupDetail() { FullyQualifiedName = sourceGroupInfo.GroupDetail.FullyQualifiedName, Guid = sourceGroupInfo.Guid, Name = sourceGroupInfo.GroupDetail.Name },
                OwnerContext_User = sourceGroupInfo.OwnerContext_Domain,
                OwnerContext_Domain = nativeDomainOfCallingUser == null ? sourceGroupInfo.OwnerContext_Domain : nativeDomainOfCallingUser.Value
            };
            return ret;
        }

        /// <summary>
        /// Unlike the user and group builders, the role is kept from the source. OwnerContext_User
        /// becomes the calling user's guid when given. OwnerContext_Domain and Guid follow the
        /// native domain, with the owner falling back to the source when it is null.
        /// </summary>
        private DomainInfoRole CreateNewDomainInfoRoleWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(DomainInfoRole sourceDoaminInfoRole, Guid? nativeDomainOfCallingUser, Guid? guidOfCallingUser)
        {
            DomainInfoRole ret = new DomainInfoRole()
            {
                Role = sourceDoaminInfoRole.Role,
                DomainInfo = sourceDoaminInfoRole.DomainInfo == null ? new DomainInfoDetail() { Guid = sourceDoaminInfoRole.OwnerContext_Domain } : new DomainInfoDetail() { DomainName = sourceDoaminInfoRole.DomainInfo.DomainName, Guid = sourceDoaminInfoRole.DomainInfo.Guid },
                OwnerContext_Domain = nativeDomainOfCallingUser == null ? sourceDoaminInfoRole.OwnerContext_Domain : nativeDomainOfCallingUser.Value,
                OwnerContext_User = guidOfCallingUser == null ? sourceDoaminInfoRole.OwnerContext_User : guidOfCallingUser.Value,
                Guid = nativeDomainOfCallingUser
            };
            return ret;
        }

        private async Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetDomainExternalUsersAsync_InternalMerged(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The store gives the roles held directly and those reached through groups (no part declares the
            // role-list query this read was written for); per user the highest role wins, as before
            var usersRoles = await Domain2.Store.Store.GetInstance().GetDomainExternalUsersAsync(domainId, transactionName, auditMessageCtx);
            // Example: direct roles {A: r1} and group-derived roles {A: r3, B: r2} concatenate to
            // three pairs. Grouping by key and taking Max yields {A: r3, B: r2}, comparing the
            // enum by its underlying value.
            return usersRoles.Item1.Concat(usersRoles.Item2).GroupBy(x => x.Key).ToDictionary(x => x.Key, x => x.Max(y => y.Value));
        }

        private async Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetDomainExternalGroupsAsync_InternalMerged(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The store gives the roles held directly and those reached through groups (no part declares the
            // role-list query this read was written for); per group the highest role wins, as before
            var groupsRoles = await Domain2.Store.Store.GetInstance().GetDomainExternalGroupsAsync(domainId, transactionName, auditMessageCtx);
            // Same merge as for users. A group present in both lists ends with the larger of its
            // two roles.
            return groupsRoles.Item1.Concat(groupsRoles.Item2).GroupBy(x => x.Key).ToDictionary(x => x.Key, x => x.Max(y => y.Value));
        }

        /// <summary>
        /// Mutates both dictionaries in place so that no id remains in both. A shared id stays in
        /// Item2 only if its role there is strictly higher. On a tie or a lower value it stays in
        /// Item1. Example: Item1 {A: r2, B: r3} and Item2 {A: r3, B: r3} end as Item1 {B: r3} and
        /// Item2 {A: r3}.
        /// </summary>
        private void FixDictionatiesWithExternalDomainObjects(Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> inputData)
        {
            // Removals from Item1 are collected first because Item1 is being enumerated by the
            // loop below. Removing during enumeration would throw. Item2 is only looked up by key,
            // so it can shrink inside the loop.
            List<Guid> keysToForeveRemove = new List<Guid>();

            foreach (var item in inputData.Item1.Where(x => inputData.Item2.ContainsKey(x.Key)))
            {
                if (inputData.Item2[item.Key] > item.Value) keysToForeveRemove.Add(item.Key);
                else inputData.Item2.Remove(item.Key);
            }

            foreach (var item in keysToForeveRemove)
            {
                inputData.Item1.Remove(item);
            }
        }

    }
}
