/*
 * Reads groups from the MariaDB store's cached tables and turns the rows into GroupInfo data-model
 * objects. GetGroupInfoAsync filters the group view and can attach domain detail and per-group
 * permission diffs. When asked, it recurses up through parent links or down through child links,
 * which the three relation readers below take from the group-group and user-group tables. Two
 * dictionaries keyed by group Guid are passed through the recursive calls, so each group is built
 * once and shared, and a cycle in the group graph ends instead of recursing forever.
 * GetGroupExternalDomainsAsync builds on the parent tree to find which domains, other than a
 * group's own, it is tied to. Every method runs inside a statistics tracer and a timer stopped in
 * finally, passes DomainException through and wraps MySqlException as UNKNOWN_ERROR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;

namespace RALROVO.Domain2.Store.MariaDB
{
    partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Returns the groups that match every given condition, mapped to GroupInfo, with optional
        /// extras chosen by the including flags. pageFrom and pageTo go straight to the table
        /// layer; recursive calls pass null for both. Top-level callers leave the two dictionary
        /// parameters null. Recursive calls fill them and pass them on so that all levels share one
        /// set of already-built groups.
        /// </summary>
        public async System.Threading.Tasks.Task<List<GroupInfo>> GetGroupInfoAsync(Guid? domainGuid, Guid? groupGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, bool includingPermissions, bool includingDomainInfoDetail, bool includingParentTree, bool includingChildTree, string transactionName, AuditMessageCtx auditMessageCtx, Dictionary<Guid, GroupInfo> computedParentsFlatListForRecursion = null, Dictionary<Guid, GroupInfo> computedChildrenFlatListForRecursion = null)
        {
            using (var tracer = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetGroupInfo", auditMessageCtx))
            {
                // A random suffix gives each call, recursive ones included, its own timer key, so
                // nested Start/Stop pairs don't share one name; the other methods use fixed keys.
                string callingDiagKey = CallIdentifier.GetInstance.GetRandomString();
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"StoreMariaDB.GetGroupInfo_{callingDiagKey}", null);
                try
                {
                    List<TableData_VGroup> dbResult = null;

                    // Predicates are combined with AND through TrueForAll at the query; an empty
                    // list accepts every row.
                    List<Predicate<TableData_VGroup>> filterPredicate = new List<Predicate<TableData_VGroup>>();

                    Func<IEnumerable<TableData_VGroup>, IEnumerable<TableData_VGroup>> orderByPredicate = null;
                    if (domainGuid != null) filterPredicate.Add((v) => v.Domain == domainGuid.Value);
                    // With a group Guid given, filter and orderBy are ignored and only the domain
                    // and Guid conditions apply.
                    if (groupGuid != null) filterPredicate.Add((v) => v.Guid == groupGuid.Value);
                    else
                    {
                        // A key names the view's field after its last dot ("GroupDetail.Name" → Name);
                        // with no mapping no filter matched any row
                        if (filter != null && filter.Count > 0) filterPredicate.Add(DbTableBaseHelper.CreatePredicateFromFilter<TableData_VGroup>(filter,
                            DbTableBaseHelper.FieldOfFilterKey<TableData_VGroup>, m_Logger));
                        // Only the key "name" maps to a sortable column; every other key maps to
                        // null, and CreateOrderBy decides what that means.
                        if (orderBy != null && orderBy.Count > 0) orderByPredicate = DbTableBaseHelper.CreateOrderBy<TableData_VGroup>(orderBy, key =>
                        {
                            switch (key)
                            {
                                case "name":
                                    return nameof(TableData_VGroup.Name);
                                default:
                                    return null;
                            }
                        }, m_Logger);
                    }

                    // The lambda captures filterPredicate, so any predicate added above takes
                    // part; orderByPredicate stays null when no ordering was built.
                    dbResult = await m_Table_VGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx, (v) => filterPredicate.TrueForAll(p => p(v)), orderByPredicate, pageFrom, pageTo);
                    List<GroupInfo> ret = new List<GroupInfo>();

                    foreach (TableData_VGroup dbGroup in dbResult)
                    {
                        // Copies each view row flat into GroupInfo, its GroupDetail and its
                        // DomainInfoRole; the view already carries the child counts and the
                        // group's role in its own domain.
                        GroupInfo group = new GroupInfo()
                        {
                            Guid = dbGroup.Guid,
                            ChildUsersCount = dbGroup.ChildUsersCount,
                            ChildGroupsCount = dbGroup.ChildGroupsCount,
                            GroupDetail = new GroupDetail()
                            {
                                Guid = dbGroup.Guid,
                                Name = dbGroup.Name,
                                Description = dbGroup.Description,
                                FullyQualifiedName = dbGroup.FullyQualifiedName,
                                IsGeneric = dbGroup.IsGeneric,
                                State = dbGroup.State,
                                ValidTo = dbGroup.ValidTo,
                                Creator = dbGroup.Creator,
                                Created = dbGroup.Created,
                                LastUpdater = dbGroup.LastUpdater,
                                LastUpdate = dbGroup.LastUpdate,
                                DeleteAfter = dbGroup.DeleteAfter,
                                IsNameUnique = dbGroup.IsNameUnique
                            },
                            DomainInfoRole = new DomainInfoRole()
                            {
                                Role = dbGroup.Role,
                                Guid = dbGroup.Domain,
                            }
                        };
                        // The owner domain is copied later onto each permission and compared in
                        // GetGroupExternalDomainsAsync to spot groups in other domains.
                        group.OwnerContext_Domain = dbGroup.Domain;
                        if (includingDomainInfoDetail)
                        {
                            // One extra detail lookup per row; the first element of the returned
                            // list is taken.
                            group.DomainInfoRole.DomainInfo = (await GetDomainInfoDetailAsync(dbGroup.Domain, null, null, null, null, transactionName, auditMessageCtx))[0];
                        }
                        ret.Add(group);
                    }

                    if (includingPermissions)
                    {
                        foreach (var resultGroup in ret)
                        {
                            // The list is created before the query, so a group with no diff rows
                            // gets an empty list, not null, when permissions are requested.
                            resultGroup.PermissionInfo_Diff = new List<PermissionInfo>();
                            var dbGroupPermDiff = await m_Table_TGroupPermissionsDiff.GetData_TryGetTransaction(transactionName, auditMessageCtx, (t) => t.Group == resultGroup.Guid);

                            // The cache is local to one group; for example, five diff rows spread
                            // over two domains cost two domain queries, not five.
                            Dictionary<Guid, string> domainNames = new Dictionary<Guid, string>();
                            foreach (var rDbGroupPermDiff in dbGroupPermDiff)
                            {
                                string domainName = String.Empty;
                                if (!domainNames.ContainsKey(rDbGroupPermDiff.Domain)) 
                                {
                                    List<TableData_TDomain> dbDomain = await m_Table_TDomain.GetData_TryGetTransaction(transactionName, auditMessageCtx, (d) => d.Guid == rDbGroupPermDiff.Domain);
                                    // Exactly one domain row is expected; zero or several rows end
                                    // the whole call with a DomainException.
                                    if (dbDomain.Count == 1)
                                    {
                                        domainNames.Add(rDbGroupPermDiff.Domain, dbDomain[0].DomainName);
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"{nameof(GetGroupInfoAsync)} (includingPermissions): Inconsistency ERROR, domain not found for Id = {resultGroup.OwnerContext_Domain.ToString()}");
                                    }
                                }
                                domainName = domainNames[rDbGroupPermDiff.Domain];
                                PermissionInfo permInfo = new PermissionInfo()
                                {
                                    Guid = rDbGroupPermDiff.Permission,
                                    Domain = rDbGroupPermDiff.Domain,
                                    DomainName = domainName,
                                    Flag = PermissionInfo.PermissionInfoKeys_Flag.DIFF,
                                    State = rDbGroupPermDiff.State,
                                    SourceId = resultGroup.Guid
                                };
                                // The permission takes the owner domain of the group, not the
                                // Domain of its own diff row, which is kept in Domain above.
                                permInfo.OwnerContext_Domain = resultGroup.OwnerContext_Domain;
                                resultGroup.PermissionInfo_Diff.Add(permInfo);
                            }
                        }

                    }
                    if (includingParentTree)
                    {
                        foreach (var resultGroup in ret)
                        {
                            // Created on first use and then passed to every recursive call, so all
                            // levels of the parent walk fill one shared map.
                            if (computedParentsFlatListForRecursion == null) computedParentsFlatListForRecursion = new Dictionary<Guid, GroupInfo>();
                            // The group is registered before its parents are fetched. For example,
                            // if A is a parent of B and B a parent of A, asking for A registers A
                            // and recurses for B. B then finds A already in the map, adds that A
                            // object and returns. The result is A.ParentGroups = [B] and
                            // B.ParentGroups = [A].
                            if (!computedParentsFlatListForRecursion.ContainsKey(resultGroup.Guid.Value))
                            {
                                computedParentsFlatListForRecursion.Add(resultGroup.Guid.Value, resultGroup);
                            }

                            resultGroup.ParentGroups = new List<GroupInfo>();
                            
                            // Each tuple is a parent Guid and the time the link was created.
                            List<Tuple<Guid, DateTime?>> parentGroups = await GetGroupParentGroupsAsync(resultGroup.Guid.Value, transactionName, auditMessageCtx);
                            foreach (var group in parentGroups)
                            {
                                // A group already built anywhere in this walk is reused as the
                                // same object instead of being fetched again.
                                if (computedParentsFlatListForRecursion.ContainsKey(group.Item1))
                                {
                                    resultGroup.ParentGroups.Add(computedParentsFlatListForRecursion[group.Item1]);
                                }
                                else
                                {
                                    // The recursion asks for the parent tree only, so the walk
                                    // upward never turns into a child walk. The permission and
                                    // domain-detail flags carry on to every level.
                                    List<GroupInfo> dataModelGroupInfo = await GetGroupInfoAsync(null, group.Item1, null, null, null, null, includingPermissions, includingDomainInfoDetail, true, false, transactionName, auditMessageCtx, computedParentsFlatListForRecursion, computedChildrenFlatListForRecursion);
                                    // A parent Guid that yields no row, or more than one, is
                                    // skipped without error.
                                    if (dataModelGroupInfo != null && dataModelGroupInfo.Count == 1)
                                    {
                                        // The link's creation time is stored on the freshly built
                                        // parent object.
                                        dataModelGroupInfo[0].ContextRelationCreated = group.Item2;
                                        resultGroup.ParentGroups.Add(dataModelGroupInfo[0]);
                                    }
                                }
                            }
                        }
                    }

                    // Mirrors the parent walk above, using a separate map, so a group can be
                    // present in both without conflict.
                    if (includingChildTree)
                    {
                        foreach (var resultGroup in ret)
                        {
                            // Created on first use and shared with all recursive child calls in
                            // the same way as the parent map.
                            if (computedChildrenFlatListForRecursion == null) computedChildrenFlatListForRecursion = new Dictionary<Guid, GroupInfo>();
                            if (!computedChildrenFlatListForRecursion.ContainsKey(resultGroup.Guid.Value))
                            {
                                computedChildrenFlatListForRecursion.Add(resultGroup.Guid.Value, resultGroup);
                            }

                            resultGroup.ChildGroups = new List<GroupInfo>();

                            // Holds the child links from GetGroupGroupsAsync, each a child Guid
                            // with its link creation time.
                            List<Tuple<Guid, DateTime?>> parentGroups = await GetGroupGroupsAsync(resultGroup.Guid.Value, transactionName, auditMessageCtx);
                            foreach (var group in parentGroups)
                            {
                                if (computedChildrenFlatListForRecursion.ContainsKey(group.Item1))
                                {
                                    resultGroup.ChildGroups.Add(computedChildrenFlatListForRecursion[group.Item1]);
                                }
                                else
                                {
                                    // Recursion asks for the child tree only, so the downward walk
                                    // never climbs back through parents.
                                    List<GroupInfo> dataModelGroupInfo = await GetGroupInfoAsync(null, group.Item1, null, null, null, null, includingPermissions, includingDomainInfoDetail, false, true, transactionName, auditMessageCtx, computedParentsFlatListForRecursion, computedChildrenFlatListForRecursion);
                                    // Child Guids that don't resolve to exactly one group are left
                                    // out silently.
                                    if (dataModelGroupInfo != null && dataModelGroupInfo.Count == 1)
                                    {
                                        dataModelGroupInfo[0].ContextRelationCreated = group.Item2;
                                        resultGroup.ChildGroups.Add(dataModelGroupInfo[0]);
                                    }
                                }
                            }
                        }
                    }
                    // ParentGroups or ChildGroups stay null on each group when the matching flag
                    // was false.
                    return ret;
                }
                catch (DomainException domEx) { throw domEx; }
                catch (MySqlException sqlEx) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, sqlEx); }
                finally
                {
                    // Runs whether the method returns or throws, so every Start above has its
                    // Stop.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"StoreMariaDB.GetGroupInfo_{callingDiagKey}", null);
                }
            }
        }

        /// <summary>
        /// Lists the members of a group as pairs of user Guid and membership creation time, one per
        /// user-group row; a group with no members gives an empty list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Tuple<Guid, DateTime?>>> GetGroupUsersAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var tracer = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetGroupUsers", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetGroupUsers", null);
                try
                {
                    List<Tuple<Guid, DateTime?>> result = new List<Tuple<Guid, DateTime?>>();
                    // Filtering is by group only; the group's existence is not checked, so an
                    // unknown Guid also gives an empty list.
                    List<TableData_TUserGroup> dbResult = await m_Table_TUserGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx, ug => ug.Group == groupGuid);
                    foreach (var dbUserGroup in dbResult) result.Add(new Tuple<Guid, DateTime?>(dbUserGroup.User, dbUserGroup.RelationCreated));
                    return result;
                }
                catch (DomainException domEx) { throw domEx; }
                catch (MySqlException sqlEx) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, sqlEx); }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetGroupUsers", null);
                }
            }
        }

        /// <summary>
        /// Lists the direct children of a group: the rows where it is the parent, each returned as
        /// child Guid and link creation time.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Tuple<Guid, DateTime?>>> GetGroupGroupsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var tracer = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetGroupGroups", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetGroupGroups", null);
                try
                {
                    List<Tuple<Guid, DateTime?>> result = new List<Tuple<Guid, DateTime?>>();
                    // Only one level is read; deeper descendants come from GetGroupInfoAsync
                    // recursing over this method.
                    List<TableData_TGroupGroup> dbResult = await m_Table_TGroupGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx, gg => gg.GroupParent == groupGuid);
                    foreach (var dbGroupGroup in dbResult) result.Add(new Tuple<Guid, DateTime?>(dbGroupGroup.GroupChild, dbGroupGroup.RelationCreated));

                    return result;
                }
                catch (DomainException domEx) { throw domEx; }
                catch (MySqlException sqlEx) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, sqlEx); }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetGroupGroups", null);
                }
            }
        }

        /// <summary>
        /// The inverse of GetGroupGroupsAsync: the rows where the group is the child, each returned
        /// as parent Guid and link creation time.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Tuple<Guid, DateTime?>>> GetGroupParentGroupsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var tracer = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetGroupParentGroups", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetGroupParentGroups", null);
                try
                {
                    List<Tuple<Guid, DateTime?>> result = new List<Tuple<Guid, DateTime?>>();
                    // One level only; GetGroupInfoAsync calls this per group to climb the
                    // hierarchy.
                    List<TableData_TGroupGroup> dbResult = await m_Table_TGroupGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx, gg => gg.GroupChild == groupGuid);
                    foreach (var dbGroupGroup in dbResult) result.Add(new Tuple<Guid, DateTime?>(dbGroupGroup.GroupParent, dbGroupGroup.RelationCreated));
                    return result;
                }
                catch (DomainException domEx) { throw domEx; }
                catch (MySqlException sqlEx) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, sqlEx); }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetGroupParentGroups", null);
                }
            }
        }

        /// <summary>
        /// Collects the domains, other than the group's own, that the group is tied to, each with
        /// its role and full domain detail. Sources are the group's domain-group-role rows and the
        /// domains of groups in its parent chain.
        /// </summary>
        public async System.Threading.Tasks.Task<List<DomainInfoRole>> GetGroupExternalDomainsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var tracer = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetGroupExternalDomains", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetGroupExternalDomains", null);
                try
                {
                    // Loads the group with its parent tree only, without permissions or domain
                    // detail; indexing [0] needs the group to exist.
                    List<GroupInfo> resultGroup = await GetGroupInfoAsync(null, groupGuid, null, null, null, null, false, false, true, false, transactionName, auditMessageCtx);
                    GroupInfo group = resultGroup[0];
                    List<DomainInfoRole> result = new List<DomainInfoRole>();
                    // Tuple compares by value, so the set keeps each domain-role pair once; the
                    // same domain with two roles gives two entries.
                    HashSet<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> externalDomainsGuid = new HashSet<Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>();

                    List<TableData_TDomainGroupRole> resultDbDomainGroupRole = await m_Table_TDomainGroupRole.GetData_TryGetTransaction(transactionName, auditMessageCtx, u => u.Group == groupGuid);

                    List<TableData_TGroup> resultDbGroup = await m_Table_TGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx, u => u.Guid == groupGuid);
                    // The group's own row is needed for its numeric DomainId; zero or several rows
                    // throw an inconsistency DomainException.
                    if (resultDbGroup.Count == 1)
                    {
                        uint groupDomainId = resultDbGroup[0].DomainId;
                        // Role rows whose domain is the group's own are left out; the rest go in
                        // as domain Guid and role.
                        foreach (var row in resultDbDomainGroupRole.Where(x => x.DomainId != groupDomainId))
                        {
                            externalDomainsGuid.Add(new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(row.Domain, row.Role));
                        }
                    }
                    else
                    {
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"{nameof(GetGroupExternalDomainsAsync)}: Inconsistency ERROR, group not found for Id = {groupGuid.ToString()}");
                    }

                    // Add external domains to DataModel
                    foreach (var groupParentGroup in group.GetAllParentGroupsAndSelf())
                    {
                        // For example, if the group sits in domain A and a parent sits in domain B
                        // with role R, the pair (B, R) is added; a second parent in B with the
                        // same role adds nothing new.
                        if (groupParentGroup.OwnerContext_Domain != group.OwnerContext_Domain)
                        {
                            // The parent's role comes from its DomainInfoRole, filled from the
                            // group view in GetGroupInfoAsync.
                            Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> itemToAdd = new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(groupParentGroup.OwnerContext_Domain, groupParentGroup.DomainInfoRole.Role.Value);
                            if (!externalDomainsGuid.Contains(itemToAdd))
                            {
                                externalDomainsGuid.Add(itemToAdd);
                            }
                        }
                    }

                    // The result follows the set's enumeration order, not the order in which pairs
                    // were found.
                    foreach (var externalDomainGuid in externalDomainsGuid)
                    {
                        DomainInfoRole domainInfo = new DomainInfoRole()
                        {
                            Role = externalDomainGuid.Item2,
                            Guid = externalDomainGuid.Item1,
                        };
                        domainInfo.OwnerContext_Domain = externalDomainGuid.Item1;
                        // Detail is fetched once per pair, so a domain present with two roles is
                        // looked up twice; the first element of each list is taken.
                        domainInfo.DomainInfo = (await GetDomainInfoDetailAsync(externalDomainGuid.Item1, null, null, null, null, transactionName, auditMessageCtx))[0];
                        result.Add(domainInfo);
                    }

                    return result;
                }
                catch (DomainException domEx) { throw domEx; }
                catch (MySqlException sqlEx) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, sqlEx); }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetGroupExternalDomains", null);
                }
            }
        }
    }
}
