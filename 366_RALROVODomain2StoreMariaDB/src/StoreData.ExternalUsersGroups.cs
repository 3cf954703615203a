using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Store.MariaDB
{
    // issue 14: this and GetDomainExternalGroupsAsync (a repeat of StoreData.12.cs, dropped) came in 267's Store.cs beside Store's own pass-through copies (Store.9.cs); its
    // body reads the domain's users from the tables, which is the MariaDB store's part of
    // I_DS_API_InternalStore, so it stands here.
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

    }
}
