/*
 * Looks up the role a user or group holds in a given domain, and builds role maps of a domain's
 * external users and groups, reading from the Store.Store.GetInstance() store. The two private
 * lookups start from the principal's own domain role and query the store's external-domain list
 * only when the requested domain differs, throwing a USR_UNAUTHORIZED_RIGHTS DomainException when
 * no entry matches. The two public methods merge the pair of dictionaries the store returns,
 * keeping the higher role for any id present in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVOAuth = RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.RemoteData;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        async Task<Shared.DataModel.DomainInfoRole.DomainInfoRoleKeys_Role> GetUserDomainRoleAsync(UserInfoBase user, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Starts from the user's home-domain role, which is returned unchanged when the
            // requested domain is the user's owner domain.
            var role = user.DomainInfoRole.Role.Value;
            if (user.OwnerContext_Domain != domain)
            {
                bool found = false;
                List<DomainInfoRole> domainsRoles = await Store.Store.GetInstance().GetUserExternalDomainsAsync(user, true, transactionName, auditMessageCtx).ConfigureAwait(false);
                if (domainsRoles != null && domainsRoles.Count > 0)
                {
                    // When several entries match the domain, only the first one's role is used.
                    var domainRole = domainsRoles.FirstOrDefault(x => x.DomainInfo.Guid.Value == domain);
                    if (domainRole != null)
                    {
                        found = true;
                        role = domainRole.Role.Value;
                    }
                }
                // Found stays false when the store returns null, an empty list or no entry for the
                // domain, so all three cases throw.
                if (!found)
                {
                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, string.Format("User {0} hasn't rights for domain {1}", user.Guid.ToString(), domain.ToString()));
                }
            }
            return role;
        }
        async Task<Shared.DataModel.DomainInfoRole.DomainInfoRoleKeys_Role> GetGroupDomainRoleAsync(GroupInfo group, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Same flow as the user lookup, but with the group's own role as the starting value.
            var role = group.DomainInfoRole.Role.Value;
            // A system admin group skips the external lookup and keeps its own role for any
            // domain.
            if (group.OwnerContext_Domain != domain && !group.IsSystemAdmin())
            {
                bool found = false;
                List<DomainInfoRole> domainsRoles = await Store.Store.GetInstance().GetGroupExternalDomainsAsync(group.Guid.Value, transactionName, auditMessageCtx).ConfigureAwait(false);
                if (domainsRoles != null && domainsRoles.Count > 0)
                {
                    var domainRole = domainsRoles.FirstOrDefault(x => x.DomainInfo.Guid.Value == domain);
                    if (domainRole != null)
                    {
                        found = true;
                        role = domainRole.Role.Value;
                    }
                }
                if (!found)
                {
                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, string.Format("Group {0} hasn't rights for domain {1}", group.Guid.ToString(), domain.ToString()));
                }
            }
            return role;
        }
        public async Task<Dictionary<Guid, DomainInfoRoleKeys_Role>> GetDomainExternalUsersAsync(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var usersRoles = await Store.Store.GetInstance().GetDomainExternalUsersAsync(domainId, transactionName, auditMessageCtx).ConfigureAwait(false);
            // Item1 is changed in place and returned. The < check compares the enum roles by their
            // underlying values. For example, if Item1 maps an id to a role with value 1 and Item2
            // maps the same id to value 2, the result holds 2. If Item2 has the lower value,
            // Item1's role stays.
            var retDict = usersRoles.Item1;
            foreach (var keyVal in usersRoles.Item2)
            {
                if (retDict.ContainsKey(keyVal.Key))
                {
                    if (retDict[keyVal.Key] < keyVal.Value)
                    {
                        retDict[keyVal.Key] = keyVal.Value;
                    }
                }
                else
                {
                    retDict.Add(keyVal.Key, keyVal.Value);
                }
            }
            return retDict;
        }
        public async Task<Dictionary<Guid, DomainInfoRoleKeys_Role>> GetDomainExternalGroupsAsync(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var groupsRoles = await Store.Store.GetInstance().GetDomainExternalGroupsAsync(domainId, transactionName, auditMessageCtx).ConfigureAwait(false);
            // Same merge as the user version: Item1 is changed in place, and the higher-valued
            // role wins for ids found in both dictionaries.
            var retDict = groupsRoles.Item1;
            foreach (var keyVal in groupsRoles.Item2)
            {
                if (retDict.ContainsKey(keyVal.Key))
                {
                    if (retDict[keyVal.Key] < keyVal.Value)
                    {
                        retDict[keyVal.Key] = keyVal.Value;
                    }
                }
                else
                {
                    retDict.Add(keyVal.Key, keyVal.Value);
                }
            }
            return retDict;
        }
    }
}
