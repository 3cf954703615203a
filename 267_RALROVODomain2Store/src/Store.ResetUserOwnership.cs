using System;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Written from its caller (410's ChangeUserDomainRoleAsync, for a user leaving the Guest role): the
        /// user's Owner roles in other domains are removed, so the domains it owned stop being owned by it.
        /// </summary>
        public async Task ResetUserOwnershipAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var user = (await GetUserInfoBaseAsync(null, userGuid, null, null, null, null, true, true, false, false, transactionName, auditMessageCtx))[0];
            foreach (var domainRole in await GetUserExternalDomainsAsync(user, false, transactionName, auditMessageCtx))
            {
                if (domainRole.Role.HasValue && domainRole.Role.Value.HasFlag(DomainInfoRole.DomainInfoRoleKeys_Role.Owner))
                {
                    await RemoveUserFromDomainAsync(user, domainRole.OwnerContext_Domain, transactionName, auditMessageCtx);
                }
            }
        }
    }
}
