/*
 * Builds the list of domains other than the user's own in which a user holds a role, each paired
 * with that domain's details. It starts from a domain-to-role map read through the shared store
 * provider and looks up the user to learn the home domain. It then walks every parent group of the
 * user and each of that group's ancestors, adding any group owned by another domain and keeping
 * the highest role per domain. Finally it fetches details for each domain in the map, one call per
 * domain, while a StoreStatisticsOperator records the call when it is disposed.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Exsting;
using RALROVO.Domain2.Shared.DataModel.SelectF;
using RALROVO.Domain2.Shared.Audit;
using System;
using System.Collections.Generic;
using RALROVO.Domain2.Shared.Api.JSNotificationSys;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.DataModel.Exsting.ResourceAccess;
using RALROVO.Domain2.Shared.DataModel.Exsting.Subscription;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Get User All Extarnal Domains
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <param name="transactionName">Transaction Name</param>
        /// <param name="auditMessageCtx">Audit message context</param>
        /// <returns>List of DomainInfoRole which user has access to them</returns>
        /// <remarks>
        /// It does not contains User homeDomain
        /// </remarks>
        public async System.Threading.Tasks.Task<List<RALROVO.Domain2.Shared.DataModel.DomainInfoRole>> GetUserExternalDomains(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator stats = new StoreStatisticsOperator(transactionName, "GetUserExternalDomains"))
            {
                try
                {
                    List<RALROVO.Domain2.Shared.DataModel.DomainInfoRole> lstResult = new List<RALROVO.Domain2.Shared.DataModel.DomainInfoRole>();

                    List<Tuple<Guid, DateTime?>> lstParentGroups;

                    // The map is keyed by domain Guid and holds one role per domain; group-derived
                    // roles are merged into it below, so it also serves as the working set.
                    var dicResult = await Domain2.Store.StoreProvider.GetProvider().GetStore().GetUserExternalDomainsFromRoleAsync(userGuid, transactionName, null);

                    // Only the owner domain of the first returned user is used, to skip groups
                    // that live in the user's home domain.
                    var userInfo = (await GetUserInfoBaseAsync(null, userGuid, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx, false))[0];

                    lstParentGroups = await this.GetUserParentGroupsAsync(userGuid, transactionName, auditMessageCtx);

                    foreach (var parentGuid in lstParentGroups)
                    {
                        var lstgNext = await this.GetGroupInfoAsync(null, parentGuid.Item1, null, null, null, null, false, false, true, false, transactionName, auditMessageCtx);
                        // A group reached through several direct parents is visited more than
                        // once, which is harmless because the merge below only ever raises a role.
                        foreach (GroupInfo g in lstgNext[0].GetAllParentGroupsAndSelf())
                        {
                            if (g.OwnerContext_Domain != userInfo.OwnerContext_Domain)
                            {
                                RALROVO.Domain2.Shared.DataModel.DomainInfoRole.DomainInfoRoleKeys_Role roleToAdd = g.DomainInfoRole.Role.Value;
                                // Roles compare by their enum value, so the higher value wins: if
                                // the map holds a role of value 1 for a domain and a group there
                                // carries value 2, the entry becomes 2, while an equal or lower
                                // value leaves it unchanged.
                                if (!dicResult.ContainsKey(g.OwnerContext_Domain))
                                {
                                    dicResult.Add(g.OwnerContext_Domain, roleToAdd);
                                }
                                else if (roleToAdd > dicResult[g.OwnerContext_Domain])
                                {
                                    dicResult[g.OwnerContext_Domain] = roleToAdd;
                                }
                            }
                        }
                    }

                    var itors = dicResult.GetEnumerator();
                    while (itors.MoveNext())
                    {
                        // Guid and OwnerContext_Domain both take the domain key, and the details
                        // call returns a list of which only the first item is kept.
                        var domainEntryToAdd = new RALROVO.Domain2.Shared.DataModel.DomainInfoRole()
                        {
                            Role = itors.Current.Value,
                            Guid = itors.Current.Key,
                        };

                        domainEntryToAdd.OwnerContext_Domain = itors.Current.Key;

                        var lst = await this.GetDomainInfoDetailAsync(itors.Current.Key, null, null, null, null, transactionName, auditMessageCtx);

                        domainEntryToAdd.DomainInfo = lst[0];

                        lstResult.Add(domainEntryToAdd);
                    }

                    return lstResult;
                }
                catch (DomainException domainEx)
                {
                    throw domainEx;
                }
                catch (Exception ex)
                {
                    // Any failure that is not already a DomainException is wrapped as
                    // StoreGeneralError, so callers see a single exception type.
                    throw new DomainException(DomainExceptionType.StoreGeneralError, ex);
                }
            }
        }
    }
}
