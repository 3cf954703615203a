/*
 * Builds the list of domains, other than the user's own, in which a user holds a role, each paired
 * with that domain's details. When the flag is set and the user is a system administrator, every
 * other domain is returned with role Owner. Otherwise roles come from direct assignments in the
 * data store and from every group the user belongs to, walked up through its parent groups,
 * keeping the highest role per domain. Each call is counted by a StoreStatisticsOperator and timed
 * between matching Start and Stop calls, and any non-domain exception is rethrown as an
 * UNKNOWN_ERROR DomainException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;

namespace RALROVO.Domain2.Store
{
    public partial class Store 
    {
        public async Task<List<DomainInfoRole>> GetUserExternalDomainsAsync(UserInfoBase user, bool returnAllDomainsWhenSysAdminPermission, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null)
        {
            // Disposing the operator when the using block ends sends the call statistics, if they
            // are enabled; it runs on every exit path, including exceptions.
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "GetUserExternalDomains", auditMessageCtx))
            {
                Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserExternalDomains", null, false);
                try
                {
                        List<DomainInfoRole> rs = new List<DomainInfoRole>();
                        // Stays true unless the system-administrator branch has filled the result,
                        // and decides whether the role-based lookup below runs.
                        bool returnUserDomains = true;

                        if (returnAllDomainsWhenSysAdminPermission)
                        {
                            // IsSystemAdmin cannot be judged without effective permissions, so the
                            // user is reloaded by Guid with permission info requested. The
                            // reloaded object replaces the argument for the rest of the method,
                            // including the own-domain filters. First() throws if no user comes
                            // back, and that ends as UNKNOWN_ERROR.
                            if (user.PermissionInfo_Effective == null)
                            {
                                //Obtener informacion efectiva de permisos
                                user = (await GetUserInfoBaseAsync(null, user.Guid.Value, null, null, null, null, false, false, false, true, transactionName, auditMessageCtx)).First();
                            }
                            if (user.IsSystemAdmin())
                            {
                                returnUserDomains = false;
                                // Passing null for the domain asks for all domains; the admin's
                                // own domain is filtered out and every remaining one is reported
                                // with role Owner and its details attached.
                                rs.AddRange(((await GetDomainInfoDetailAsync(null, null, transactionName: transactionName, auditMessageCtx: auditMessageCtx)))
                                   .Where(x => x.OwnerContext_Domain != user.OwnerContext_Domain)
                                   .Select(x => new DomainInfoRole()
                                   {
                                       Role = DomainInfoRole.DomainInfoRoleKeys_Role.Owner,
                                       Guid = x.Guid,
                                       OwnerContext_Domain = x.OwnerContext_Domain,
                                       DomainInfo = x
                                   }));
                            }
                        }

                        if (returnUserDomains == true)
                        {
                            // Starts from the roles assigned to the user directly, keyed by domain
                            // Guid; group roles are merged into this same dictionary.
                            Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> domainGuidRole = await StoreProvider.GetProvider().GetStore().GetUserExternalDomainsFromRoleAsync(user.Guid.Value, transactionName, auditMessageCtx);
                            List<Tuple<Guid, DateTime?>> groupsWhereUserIsMember = await GetUserParentGroupsAsync(user.Guid.Value, transactionName, auditMessageCtx);
                            foreach (var groupIdAndDate in groupsWhereUserIsMember)
                            {
                                // Each membership is expanded to the group plus all of its
                                // ancestors, so a role granted by a parent group in another domain
                                // also counts.
                                var parentGroups = (await GetGroupInfoAsync(null, groupIdAndDate.Item1, null, null, null, null, false, false, true, false, transactionName, auditMessageCtx)).First().GetAllParentGroupsAndSelf();
                                foreach (GroupInfo pg in parentGroups)
                                {
                                    if (pg.OwnerContext_Domain != user.OwnerContext_Domain)
                                    {
                                        DomainInfoRole.DomainInfoRoleKeys_Role roleInGroup = pg.DomainInfoRole.Role.Value;
                                        // Keeps the greatest role per domain by enum order. If the
                                        // dictionary holds role value 1 for domain D and a group
                                        // in D gives 3, D ends with 3, and a later group giving 2
                                        // changes nothing.
                                        if (domainGuidRole.ContainsKey(pg.OwnerContext_Domain) == false)
                                            domainGuidRole.Add(pg.OwnerContext_Domain, roleInGroup);
                                        else if (roleInGroup > domainGuidRole[pg.OwnerContext_Domain])
                                            domainGuidRole[pg.OwnerContext_Domain] = roleInGroup;
                                    }
                                }
                            }

                            foreach (var itemRole in domainGuidRole)
                            {
                                var newDomain = new DomainInfoRole()
                                {
                                    Role = itemRole.Value,
                                    Guid = itemRole.Key,
                                    OwnerContext_Domain = itemRole.Key
                                };

                                //Obtener info del dominio.
                                //Util para multiservicio para indicar otros servicios donde tiene acceso el usuario.
                                var di = await GetDomainInfoDetailAsync(itemRole.Key, null, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                                // Each domain's details are fetched separately; if a domain Guid
                                // has no details, First() throws and the whole call fails as
                                // UNKNOWN_ERROR.
                                newDomain.DomainInfo = di.First();
                                rs.Add(newDomain);
                            }
                        }

                        return rs;
                }
                catch (Shared.Exception.DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new Shared.Exception.DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserExternalDomains", null, false);
                }
            }
        }
    }
}
