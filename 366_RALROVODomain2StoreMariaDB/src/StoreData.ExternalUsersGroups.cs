using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Store.MariaDB
{
    // This came in 267's Store.cs with GetDomainExternalGroupsAsync beside Store's own pass-through copy (Store.UserRemovalAndExternalReads.cs).
    // Both repeat StoreData.ApiReads.cs's two methods, on helpers no part declares
    // (GetDomainExternalUserGuidsFromUserTableAsync...): kept here, left out of the build.
    internal partial class StoreData
    {
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // External users = users from different domains
            Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> externalUsersWithoutTechnicalAccounts = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();

            // A null result from either table is treated as an empty list.
            IEnumerable<Guid> allDomainUserGuids = (await this.GetDomainExternalUserGuidsFromUserTableAsync(domainGuid, transactionName, auditMessageCtx)) ?? new List<Guid>();
            IEnumerable<Guid> allDomainUserGuids2 = (await this.GetDomainExternalUserGuidsFromUserPrivilegeTableAsync(domainGuid, transactionName, auditMessageCtx)) ?? new List<Guid>();
            // The privilege-table guids are appended to the user-table guids. Duplicates are not
            // removed here.
            foreach (var i in allDomainUserGuids2)
            {
                List<Guid> g = allDomainUserGuids.ToList();
                g.Add(i);
                allDomainUserGuids = g;
            }

            foreach (var item in allDomainUserGuids)
            {
                var userDomainInfo = await this.GetDomainInfoDetailsFromUserGuidFilteredAsync(item);
                // Rejected and marked to delete domains are also valid because user can have more rejected domains and only one valid primaryDomain
                if ((userDomainInfo[0].PrimaryDomain == domainGuid))
                {
                    externalUsersWithoutTechnicalAccounts.Add(item, userDomainInfo[0].DomainRole);
                }
            }

            // The second dictionary of the result is always empty.
            Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> ret = new Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>(
                externalUsersWithoutTechnicalAccounts,
                new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>()
            );

            return ret;
        }

    
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // External groups = groups from different domains

            Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> externalGroupsWithDomainRoleUser = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();
            Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> externalGroupsWithoutDomainRoleUser = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();

            // Get External groups that group-roles has specified on this domain
            var externalUserGuidsGroupRoles = await this.GetDomainExternalUserGuidsFromGroupRoleTableAsync(domainGuid, transactionName, auditMessageCtx);

            // Get External groups that group-privilege has specified on this domain
            var externalUserGuidsGroupPrivileges = await this.GetDomainExternalUserGuidsFromGroupPrivilegeTableAsync(domainGuid, transactionName, auditMessageCtx);
            // Union merges the role and privilege results and drops guids that appear in both.
            externalUserGuidsGroupRoles = externalUserGuidsGroupRoles.Union(externalUserGuidsGroupPrivileges);

            foreach (var item in externalUserGuidsGroupRoles)
            {
                // The group record is read to find its owner, whose primary domain decides where
                // the group belongs.
                var groupDomainInfoRole = await this.GetDomainInfoDetailFromGroupGuidDataAsync(item);
                // group's primaryDomain is given by groupOwner
                var groupOwnerDomainInfo = await this.GetDomainInfoDetailsFromUserGuidFilteredAsync(groupDomainInfoRole.GroupOwner);

                // Rejected and marked to delete domains are valid because user can have more rejected domains and only one primaryDomain valid
                if ((groupOwnerDomainInfo[0].PrimaryDomain == domainGuid))
                {
                    // Groups owned by a DomainAdmin go in the first dictionary; all other roles go
                    // in the second.
                    if (groupOwnerDomainInfo[0].DomainRole == DomainInfoRole.DomainInfoRoleKeys_Role.DomainAdmin)
                        externalGroupsWithDomainRoleUser.Add(item, groupOwnerDomainInfo[0].DomainRole);
                    else
                        externalGroupsWithoutDomainRoleUser.Add(item, groupOwnerDomainInfo[0].DomainRole);
                }
                else if (groupOwnerDomainInfo == null || groupOwnerDomainInfo.Count == 0)
                {
                    externalGroupsWithoutDomainRoleUser.Add(item, groupOwnerDomainInfo[0].DomainRole);  // group owner = user is also marked to delete
                }
            }

            return new Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>(
                externalGroupsWithDomainRoleUser,
                externalGroupsWithoutDomainRoleUser
            );
        }
}
}
