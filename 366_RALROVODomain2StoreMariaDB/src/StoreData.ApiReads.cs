/*
 * Read-only queries that the API layer runs against the MariaDB table caches. They cover users and
 * groups from other domains holding roles in a domain, the permission catalogue,
 * authentication-type policies, domain limits and usage, and group details with members, parents
 * and children. Each public method reads rows from the m_Table_* caches, mostly through
 * GetData_TryGetTransaction with the caller's transaction name and a row predicate, and builds
 * shared data-model objects from them. Each public method runs inside a
 * StoreStatisticsOperator_MariaDbCacheLayerCall scope, rethrows DomainException unchanged and
 * wraps MySqlException as STORE_ERROR. Every GroupInfo is built the same way: one group view row,
 * then its permission diffs, each resolved against its domain, permission and permission-group
 * rows. Only GetDomainExternalGroupsAsync opens and commits a transaction of its own, and only
 * when the given name has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using static RALROVO.Domain2.Shared.DataModel.DomainLimitation;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using static RALROVO.Domain2.Shared.Exception.DomainException;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Store.MariaDB.Helpers;


using MySql.Data.MySqlClient;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;

namespace RALROVO.Domain2.Store.MariaDB
{

    internal partial class StoreData :
        /// Implements functions used by API layer only
        I_DS_API_InternalStore
    {

        /// <summary>
        /// Collects users of other domains that hold a role in domainGuid and returns them as a
        /// (direct, indirect) pair of dictionaries keyed by user Guid. Direct entries come from
        /// this domain's TDomainUserRole rows, each resolved to its user by numeric Id. Indirect
        /// entries come from GroupMembersHelper, which is filled with both users and groups. Users
        /// whose own domain equals domainGuid are left out of both dictionaries.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Disposed when the method returns, so the statistics scope covers every awaited read.
            // The operation label is the same one the group variant below uses.
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserExternalDomains", auditMessageCtx);
            // Paired with the Stop in finally, so timing ends on success, on a rethrown
            // DomainException and on a wrapped MySqlException alike.
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserExternalDomains"); //performance
            try
            {
                // Kept apart from the indirect dictionary so a direct role and a role gained
                // through groups never overwrite each other.
                Dictionary<Guid, DomainInfoRoleKeys_Role> resultDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();
                Dictionary<Guid, DomainInfoRoleKeys_Role> resultIndirectDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();

                // Merges one (id, home domain, role) triple into the given dictionary. Entries
                // whose domain equals domainGuid are ignored, and for a repeated id the role with
                // the larger enum value wins. Example: one user seen first with role value 1 and
                // then value 3 ends with 3; in the opposite order the later 1 is ignored.
                Action<Guid, Guid, DomainInfoRoleKeys_Role, Dictionary<Guid, DomainInfoRoleKeys_Role>> addToDictionary = (groupId, groupDomain, role, sourceDictionary) =>
                  {
                      if (domainGuid != groupDomain)
                      {
                          if (sourceDictionary.ContainsKey(groupId))
                          {
                              // Enum comparison uses the underlying values of
                              // DomainInfoRoleKeys_Role, so the role with the higher number is
                              // kept.
                              if (sourceDictionary[groupId] < role)
                              {
                                  sourceDictionary[groupId] = role;
                              }
                          }
                          else
                          {
                              sourceDictionary.Add(groupId, role);
                          }
                      }
                  };

                // All role rows of the domain. Each row names its user by numeric Id, not by Guid,
                // so the user row is looked up separately per role row.
                List<TableData_TDomainUserRole> dbDUR = await m_Table_TDomainUserRole.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) => x.Domain == domainGuid);

                foreach (var rDbUserRole in dbDUR)
                {                    
                    // One cache query per role row, so n role rows mean n further reads in the
                    // same transaction.
                    List<TableData_TUser> users = await m_Table_TUser.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) => x.Id == rDbUserRole.UserId);
                    // Exactly one match is required. Zero rows or several rows for the Id both
                    // reach the STORE_ERROR below, which the DomainException catch passes on
                    // unchanged.
                    if (users.Count == 1)
                    {
                        Guid userGuid = users[0].Guid;
                        // The user's own domain. addToDictionary compares it with domainGuid to
                        // keep only users from other domains.
                        Guid domain = users[0].Domain;
                        DomainInfoRoleKeys_Role role = rDbUserRole.Role;
                        
                        // Role rows for the same user merge into a single entry holding the
                        // highest role.
                        addToDictionary(userGuid, domain, role, resultDictionary);
                    }
                    else
                    {
                        //Should never happen, as no user for the given ID equals an inconsistency in the DB:
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "GetDomainExternalUsersAsync: Inconsistency ERROR, user not found for Id = " + rDbUserRole.UserId);
                    }
                }

                //INDIRECT roles:
                GroupMembersHelper helper = await GroupMembersHelper.Create(m_Table_TDomainGroupRole, m_Table_TGroup, m_Table_TGroupGroup, m_Table_TUser, m_Table_TUserGroup, transactionName, auditMessageCtx, fillUsers: true, fillGroups: true);
               

                // Each item is a (user Guid, user domain, role) triple. The same merge rule
                // applies, but results go into the indirect dictionary.
                foreach (var user in helper.GetDomainAllUsersBasedOnGroupsAsRawList(domainGuid)) //it will give as only users external links
                {
                    addToDictionary(user.Item1, user.Item2, user.Item3, resultIndirectDictionary);
                }

                // Item1 holds direct roles and Item2 indirect ones. Either can be empty when
                // nothing qualifies.
                return new Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>(resultDictionary, resultIndirectDictionary);

            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                // Driver errors become STORE_ERROR with the original exception passed along. Other
                // exception types leave the method unwrapped.
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserExternalDomains"); //performance
            }
        }

        /// <summary>
        /// Collects groups of other domains that hold a role in domainGuid, keyed by group Guid
        /// with the highest role per group. Unlike the user variant, it ensures a transaction is
        /// open. When transactionName has none, it starts one under a generated unique name and
        /// commits it in finally.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            //Start transaction
            bool isTransactionSet = IsTransactionSet(transactionName);
            // isTransactionSet records whether the caller owned the transaction, which later
            // decides whether finally commits.
            if (!isTransactionSet)
            {
                // A fresh Guid in the name keeps concurrent calls from sharing one transaction.
                transactionName = "GetDomainExternalGroupsAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }

            // Created after the name may have been replaced, so when no transaction was set,
            // statistics are recorded under the generated name.
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserExternalDomains", auditMessageCtx);
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserExternalDomains"); //performance
            try
            {
                _ = GetConn(transactionName);

                // The first dictionary receives every group the helper reports.
                Dictionary<Guid, DomainInfoRoleKeys_Role> resultGroupDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();
                Dictionary<Guid, DomainInfoRoleKeys_Role> resultGroupIndirectDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();

                // Same merge rule as in GetDomainExternalUsersAsync: same-domain entries are
                // skipped, and a repeated id keeps the larger role value.
                Action<Guid, Guid, DomainInfoRoleKeys_Role, Dictionary<Guid, DomainInfoRoleKeys_Role>> addToDictionary = (groupId, groupDomain, role, sourceDictionary) =>
                {
                    if (domainGuid != groupDomain)
                    {
                        if (sourceDictionary.ContainsKey(groupId))
                        {
                            if (sourceDictionary[groupId] < role)
                            {
                                sourceDictionary[groupId] = role;
                            }
                        }
                        else
                        {
                            sourceDictionary.Add(groupId, role);
                        }
                    }
                };

                //INDIRECT roles
                GroupMembersHelper helper = await GroupMembersHelper.Create(m_Table_TDomainGroupRole, m_Table_TGroup, m_Table_TGroupGroup, m_Table_TUser, m_Table_TUserGroup, transactionName, auditMessageCtx, fillUsers: false, fillGroups: true); //we don't need links in indirect cache, direct link will be enough
                
                // Triples are (group Guid, group domain, role). fillUsers was false above because
                // only group data is read from the helper here.
                foreach (var group in helper.GetDomainAllGroupAsRawList(domainGuid))
                {
                    addToDictionary(group.Item1, group.Item2, group.Item3, resultGroupDictionary);
                }

                // Item1 carries the merged group roles.
                return new Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>(resultGroupDictionary, resultGroupIndirectDictionary);
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
            finally
            {
                // Commits only a transaction this call started. A caller-supplied transaction
                // stays open for the caller. Because it sits in finally, the commit also runs
                // after an exception.
                if (!isTransactionSet)
                {
                    CommitTransaction(transactionName);
                }

                // Stopped after the commit, so the measured time includes it.
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserExternalDomains"); //performance
            }
        }

        
        /// <summary>
        /// Returns permission catalogue entries for the given app names, or for every app when
        /// appNames is null. Each permission is matched in memory to its permission group by
        /// numeric GroupId.
        /// </summary>
        public async Task<Permission[]> GetPermissionListAsync(string[] appNames, string transactionName)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetPermissionList");
            try
            {
                List<Permission> perms = new List<Permission>();

                // A null appNames matches every row, while an empty array matches none and yields
                // an empty result.
                List<TableData_CPermission> dbPerms = await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => appNames == null || appNames.Contains(x.AppName));
                // All permission groups are read once and searched per permission, instead of one
                // query per permission.
                List<TableData_CPermissionGroup> dbPermGroups = await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName);

                foreach (var rDbPerm in dbPerms)
                {
                    // A null or empty app name is treated as the reserved DS2 app.
                    string appName = string.IsNullOrEmpty(rDbPerm.AppName) ? AppNameReserved.DS2.ToString() : rDbPerm.AppName;
                    // Only DS2 permissions count as system permissions, and this flag decides both
                    // the key and the name below.
                    bool isSystemPerm = appName == AppNameReserved.DS2.ToString();

                    // First throws InvalidOperationException when no group has this GroupId. That
                    // exception is neither a DomainException nor a MySqlException, so it leaves
                    // the method unwrapped.
                    TableData_CPermissionGroup rDbPermGroup = dbPermGroups.First(x => x.Id == rDbPerm.GroupId);

                    // A system permission carries its name parsed into the PermissionKeys enum and
                    // a null free-text name. An external one gets the EXTERNAL_AppPermission key
                    // and keeps its database name as text.
                    perms.Add(new Permission(rDbPerm.Guid, isSystemPerm ? MariaDBHelpers.TryParseEnum<Domain2.Shared.Permissions.PermissionDataKeys.PermissionKeys>(null, rDbPerm.Name) : Domain2.Shared.Permissions.PermissionDataKeys.PermissionKeys.EXTERNAL_AppPermission, new Domain2.Shared.Permissions.PermissionDataModel.Group(rDbPermGroup.Guid, rDbPermGroup.Name), isSystemPerm ? null : rDbPerm.Name, appName)
                    {
                        Description = rDbPerm.Description
                    });

                }


                // Order follows the permission rows returned by the cache.
                return perms.ToArray();
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }


        /// <summary>
        /// Reads the default status of each authentication type, or of one type when authType is
        /// given. A null authType matches every row.
        /// </summary>
        public async Task<Dictionary<AuthInfoKeys_Type, AuthInfoKeys_Status>> GetAuthTypePoliciesDefaults(string transactionName, AuthInfoKeys_Type? authType)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetAuthTypePoliciesDefaults");
            try
            {
                Dictionary<AuthInfoKeys_Type, AuthInfoKeys_Status> result = new Dictionary<AuthInfoKeys_Type, AuthInfoKeys_Status>();

                

                //from default table:
                foreach (TableData_CAuthTypePolicyDefault rDbPolicy in await m_Table_CAuthTypePolicyDefault.GetData_TryGetTransaction(transactionName, null, (x) => authType == null || x.AuthType == authType))
                {
                    // Add requires unique types, so two default rows with the same AuthType would
                    // throw ArgumentException.
                    result.Add(rDbPolicy.AuthType, rDbPolicy.AuthStatus);
                }

                return result;
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Returns authentication-type policies for a domain in one of two modes. With internalData
        /// set, only the domain's own rows are returned and domainGuid is required. Otherwise
        /// defaults are read first, and the domain's rows, when domainGuid is given, override them
        /// type by type.
        /// </summary>
        public async Task<Dictionary<AuthInfoKeys_Type, AuthInfoKeys_Status>> GetDomainAuthTypePolicies(string transactionName, Guid? domainGuid, AuthInfoKeys_Type? authType, bool internalData)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDomainAuthTypePolicies");
            try
            {
                Dictionary<AuthInfoKeys_Type, AuthInfoKeys_Status> result = new Dictionary<AuthInfoKeys_Type, AuthInfoKeys_Status>();

                if (internalData)
                {
                    // Checked before the query because the predicate reads domainGuid.Value.
                    if (domainGuid == null)
                    {
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "result.ErrorText: domainGuid == null");
                    }

                    // A row from another domain yields false without its type being checked.
                    foreach (TableData_TDomainAuthTypePolicy rDbPolicy in await m_Table_TDomainAuthTypePolicy.GetData_TryGetTransaction(transactionName, null, (x) => x.Domain == domainGuid.Value ? (authType == null || x.AuthType == authType) : false))
                    {
                        // Types with no domain row are missing from this result. No defaults are
                        // mixed in for internal data.
                        result.Add(rDbPolicy.AuthType, rDbPolicy.AuthStatus);
                    }

                    // An empty dictionary means the domain has no matching policy rows.
                    return result;
                }
                else
                {
                    //from default table:
                    foreach (TableData_CAuthTypePolicyDefault rDbPolicy in await m_Table_CAuthTypePolicyDefault.GetData_TryGetTransaction(transactionName, null, (x) => authType == null || x.AuthType == authType))
                    {
                        // The defaults form the base layer that domain rows may replace.
                        result.Add(rDbPolicy.AuthType, rDbPolicy.AuthStatus);
                    }

                    //from domain specific table:
                    if (domainGuid != null)
                    {
                        // Assigning through the indexer lets a domain row replace the default for
                        // its type and add types that have no default. Example: type A has default
                        // S1 and a domain row S2, so the result is S2; type B with only a default
                        // keeps its default.
                        foreach (TableData_TDomainAuthTypePolicy rDbPolicy in await m_Table_TDomainAuthTypePolicy.GetData_TryGetTransaction(transactionName, null, (x) => x.Domain == domainGuid.Value ? (authType == null || x.AuthType == authType) : false))
                        {
                            result[rDbPolicy.AuthType] = rDbPolicy.AuthStatus;
                        }
                    }

                    // With a null domainGuid this holds only the defaults.
                    return result;
                }
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Builds limit data for a domain: for each limitation key, a tuple of (limit, current
        /// usage, modifiable flag). Stored limits come from TDomainLimitation and usage from the
        /// VDomainLimitUsed view. Keys the view does not return fall back to the enum's
        /// DefaultLimit with usage 0.
        /// </summary>
        public async Task<Dictionary<DomainLimitationsKeys_Key, Tuple<int, int, bool>>> GetDomainLimitationsInternalList(string transactionName, Guid domainGuid, DomainLimitationsKeys_Key? key)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDomainLimitationsInternalList");
            try
            {
                // Keyed by limitation key. Each key is added at most once, either from the view
                // loop or from the default loop.
                Dictionary<DomainLimitationsKeys_Key, Tuple<int, int, bool>> resultDic = new Dictionary<DomainLimitationsKeys_Key, Tuple<int, int, bool>>();

                List<TableData_TDomainLimitation> dbLimits = await m_Table_TDomainLimitation.GetData_TryGetTransaction(transactionName, null,
                        (x) => x.Domain == domainGuid);
                // Only usage rows of this domain, further narrowed to one key when key is given. A
                // null key keeps every row.
                List<TableData_VDomainLimitUsed> dbLimitUsed = await m_Table_VDomainLimitUsed.GetData_TryGetTransaction(transactionName, null,
                                (x) => x.Domain == domainGuid ? (key == null || x.Key == key) : false);

                //Dictionary for keys not found in DB and default values
                Dictionary<DomainLimitationsKeys_Key, int> notFoundKeysDictionary = Enum.GetValues(typeof(DomainLimitationsKeys_Key)).OfType<DomainLimitationsKeys_Key>().ToDictionary(t => t, t => t.DefaultLimit());

                // Every view row decides its key's entry, whether from a stored limit or from the
                // defaults.
                foreach (TableData_VDomainLimitUsed rDbDlInfo in dbLimitUsed)
                {
                    // The domain's stored limit for this key, or null when the domain has none.
                    TableData_TDomainLimitation limit = dbLimits.FirstOrDefault(x => x.Key == rDbDlInfo.Key);

                    if (limit != null)
                    {
                        // A negative stored limit drops the key from the result. It is not added
                        // here, yet it is still removed from the not-found set below. Example:
                        // stored -1 with usage 4 gives no entry; stored 10 with usage 4 gives (10,
                        // 4, IsModifiable).
                        if (limit.DomainLimit >= 0)
                        {
                            resultDic.Add(rDbDlInfo.Key, new Tuple<int, int, bool>(limit.DomainLimit, rDbDlInfo.Usage, limit.IsModifiable));
                        }
                    }
                    else
                    {
                        // With no stored limit, the enum's default limit and default modifiability
                        // are paired with the real usage from the view.
                        resultDic.Add(rDbDlInfo.Key, new Tuple<int, int, bool>(rDbDlInfo.Key.DefaultLimit(), rDbDlInfo.Usage, rDbDlInfo.Key.DefaultLimitModifiable()));
                    }
                    // Runs for every view row, including those with negative stored limits, so
                    // such keys are not added back with defaults.
                    notFoundKeysDictionary.Remove(rDbDlInfo.Key);
                }

                //Adding keys not found in DB with default limits
                foreach (DomainLimitationsKeys_Key keysNotFoundInDB in notFoundKeysDictionary.Keys)
                {
                    // Keys with a negative default are left out.
                    if (keysNotFoundInDB.DefaultLimit() >= 0)
                    {
                        // Usage is 0 because the view gave no row for this key.
                        resultDic.Add(keysNotFoundInDB, new Tuple<int, int, bool>(keysNotFoundInDB.DefaultLimit(), 0, keysNotFoundInDB.DefaultLimitModifiable()));
                    }
                }

                // Keys can be missing from the dictionary, so callers must not expect every enum
                // key.
                return resultDic;
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }

        }

        /// <summary>
        /// Checks one key's usage against the given limit. Returns null when usage is below the
        /// limit or when the view does not give exactly one row for the domain and key. Otherwise
        /// it returns the limit itself. Example: with limit 5, usage 4 gives null, and usage 5 or 7
        /// gives 5.
        /// </summary>
        public async Task<int?> CheckDomainLimitationsExceeded(string transactionName, Guid domainGuid, DomainLimitationsKeys_Key key, int limit)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "CheckDomainLimitationsExceeded");
            try
            {
                List<TableData_VDomainLimitUsed> list = await this.m_Table_VDomainLimitUsed.GetData_TryGetTransaction(transactionName, null,
                     (x) => x.Domain == domainGuid ? (x.Key == key) : false); //key is mandatory

                // Zero rows, meaning no recorded usage, and several rows are both reported as not
                // exceeded.
                if (list.Count==1)
                {
                    // Reaching the limit already counts as exceeded: usage equal to the limit
                    // returns the limit.
                    return list[0].Usage < limit ? (int?)null : limit;
                }

                return null;
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }


        /// <summary>
        /// Lists groups of a domain that pass every filter predicate, plus the group groupGuid when
        /// given, each with its permission diffs. When roleUsersStored is true, it also returns the
        /// direct role members of each group, indexed role → group Guid → list of (user Guid,
        /// role).
        /// </summary>
        public async Task<Tuple<List<Domain2.Shared.DataModel.GroupInfo>, Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>>> GetDomainGroupList(string transactionName, Guid domainGuid, Guid? groupGuid, List<Func<TableData_VGroup, bool>> filterPredicate, bool roleUsersStored)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetGroupList");
            try
            {
                List<Domain2.Shared.DataModel.GroupInfo> result = new List<Domain2.Shared.DataModel.GroupInfo>();
                // Stays null when roleUsersStored is false or when no group matched, because it is
                // created inside the loop.
                Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>> roleUsers = null; //inner role -> directMainUser -> directRoleUser

                //First, group query: get all groups we wish to return
                List<TableData_VGroup> dbGroupList = await m_Table_VGroup.GetData_TryGetTransaction(transactionName, null,
                    (x) => ((x.Domain == domainGuid) && (filterPredicate == null || filterPredicate.Count == 0 ? true : filterPredicate.TrueForAll(y => y(x)))) //filtering
                            || (groupGuid != null ? (x.Guid == groupGuid.Value) : false)); //when quering special group (but must belongs domain)

               // Rows were selected when they belong to domainGuid and pass all predicates (a null
               // or empty list passes everything), or when their Guid equals groupGuid regardless
               // of the predicates. If HomeDomainType holds a name that DomainType does not
               // define, Enum.Parse throws ArgumentException, which none of the catches handle.
               foreach (TableData_VGroup rDbGroup in dbGroupList)
                {
                    //result group object
                    Domain2.Shared.DataModel.GroupInfo resultGroup = new Domain2.Shared.DataModel.GroupInfo(rDbGroup.Name, rDbGroup.Guid, rDbGroup.Description,
                        rDbGroup.ParentGuid, rDbGroup.ParentName, rDbGroup.Domain, rDbGroup.HomeDomain,
                        (RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType)Enum.Parse(typeof(RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType), rDbGroup.HomeDomainType),
                        rDbGroup.ChildUsersCount, rDbGroup.ChildGroupsCount, rDbGroup.SecurityType, rDbGroup.IsIncluded, rDbGroup.Created, rDbGroup.DeleteAfter);

                    //Get permission diffs
                    List<TableData_TGroupPermissionsDiff> dbGroupPermDiffs = await m_Table_TGroupPermissionsDiff.GetData_TryGetTransaction(transactionName, auditMessageCtx: null,
                    (x) => x.Group == resultGroup.Guid.Value);

                    // Each diff needs three more cache reads: its domain row by Guid, its
                    // permission row by Guid, and that permission's group by numeric Id.
                    foreach (TableData_TGroupPermissionsDiff rDbGroupPermDiff in dbGroupPermDiffs)
                    {
                        // Null when the diff's domain has no TDomain row. The converter then
                        // receives a null domain Guid.
                        TableData_TDomain rDbPermDomain = (await this.m_Table_TDomain.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Domain)).FirstOrDefault();
                        TableData_CPermission rDbPerm = (await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Permission)).FirstOrDefault();
                        // Looked up through the permission row's numeric GroupId, not through the
                        // diff itself.
                        TableData_CPermissionGroup rDbPermGroup = (await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Id == rDbPerm.GroupId)).FirstOrDefault();
                        resultGroup.PermissionInfo_Diff.Add(DataConverter.ConvertDbPermDiffToRestPermDiff(rDbGroupPermDiff, rDbPerm, rDbPermGroup, (rDbPermDomain != null ? rDbPermDomain.Guid : (Guid?)null)));
                    }

                    //Get group users (direct)
                    if (roleUsersStored)
                    {
                        // Created once, on the first group. It gets one bucket for each of the
                        // five roles, and the lookups below find a bucket only for these roles.
                        if (roleUsers == null)
                        {
                            roleUsers = new Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>();
                            roleUsers.Add(DomainInfoRoleKeys_Role.Owner, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                            roleUsers.Add(DomainInfoRoleKeys_Role.Admin, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                            roleUsers.Add(DomainInfoRoleKeys_Role.Editor, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                            roleUsers.Add(DomainInfoRoleKeys_Role.Viewer, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                            roleUsers.Add(DomainInfoRoleKeys_Role.ShareOnly, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                        }

                        // Direct role rows pointing at this group. Their Group value becomes the
                        // second-level key.
                        List<TableData_TDomainUserRole> dbUsers = await m_Table_TDomainUserRole.GetData_TryGetTransaction(transactionName, null, (x) => x.Group == rDbGroup.Guid); //this is external role for the user

                        foreach (var rDbGroupUser in dbUsers)
                        {                           
                            // Finds or creates the per-group list before appending, so several
                            // rows for one group and role collect in one list.
                            var groupMembers = roleUsers[rDbGroupUser.Role].ContainsKey(rDbGroupUser.Group) ? roleUsers[rDbGroupUser.Role][rDbGroupUser.Group] : null;
                            if (groupMembers == null)
                            {
                                roleUsers[rDbGroupUser.Role].Add(rDbGroupUser.Group, new List<Tuple<Guid, DomainInfoRoleKeys_Role>>());
                            }
                            // The role is stored again in each tuple even though the outer key
                            // already holds it.
                            roleUsers[rDbGroupUser.Role][rDbGroupUser.Group].Add(new Tuple<Guid, DomainInfoRoleKeys_Role>(rDbGroupUser.User, rDbGroupUser.Role));
                        }
                    }

                    // Every matched group is added, with or without role members.
                    result.Add(resultGroup);
                }


                // Item2 can be null, as noted where roleUsers is declared.
                Tuple<List<Domain2.Shared.DataModel.GroupInfo>, Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>> tuple =
                    new Tuple<List<Domain2.Shared.DataModel.GroupInfo>, Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>>(result, roleUsers);

                return tuple;
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }


        /// <summary>
        /// Returns every group the user directly belongs to through TUserGroup, from any domain,
        /// each with its permission diffs. No role members are gathered here.
        /// </summary>
        public async Task<List<Domain2.Shared.DataModel.GroupInfo>> GetUserGroupsDetailed(string transactionName, Guid userGuid)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserGroupsDetailed");
            try
            {
                List<Domain2.Shared.DataModel.GroupInfo> result = new List<Domain2.Shared.DataModel.GroupInfo>();

               
                //First, group query: get all groups we wish to return
                List<TableData_TUserGroup> dbGroupIdList = await m_Table_TUserGroup.GetData_TryGetTransaction(transactionName, null,
                   (x) => (x.User == userGuid));
                              

                // One view query per membership row. A group Guid missing from the view yields no
                // row and no entry.
                foreach (var dbGroupId in dbGroupIdList)
                {
                    List<TableData_VGroup> dbGroupList = await m_Table_VGroup.GetData_TryGetTransaction(transactionName, null,
                    (x) => x.Guid == dbGroupId.Group);

                    foreach (TableData_VGroup rDbGroup in dbGroupList)
                    {
                        //result group object
                        Domain2.Shared.DataModel.GroupInfo resultGroup = new Domain2.Shared.DataModel.GroupInfo(rDbGroup.Name, rDbGroup.Guid, rDbGroup.Description,
                            rDbGroup.ParentGuid, rDbGroup.ParentName, rDbGroup.Domain, rDbGroup.HomeDomain,
                            (RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType)Enum.Parse(typeof(RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType), rDbGroup.HomeDomainType),
                            rDbGroup.ChildUsersCount, rDbGroup.ChildGroupsCount, rDbGroup.SecurityType, rDbGroup.IsIncluded, rDbGroup.Created, rDbGroup.DeleteAfter);

                        //Get permission diffs
                        List<TableData_TGroupPermissionsDiff> dbGroupPermDiffs = await m_Table_TGroupPermissionsDiff.GetData_TryGetTransaction(transactionName, auditMessageCtx: null,
                        (x) => x.Group == resultGroup.Guid.Value);

                        // Same three-read resolution per permission diff as in GetDomainGroupList.
                        foreach (TableData_TGroupPermissionsDiff rDbGroupPermDiff in dbGroupPermDiffs)
                        {
                            TableData_TDomain rDbPermDomain = (await this.m_Table_TDomain.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Domain)).FirstOrDefault();
                            TableData_CPermission rDbPerm = (await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Permission)).FirstOrDefault();
                            TableData_CPermissionGroup rDbPermGroup = (await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Id == rDbPerm.GroupId)).FirstOrDefault();
                            resultGroup.PermissionInfo_Diff.Add(DataConverter.ConvertDbPermDiffToRestPermDiff(rDbGroupPermDiff, rDbPerm, rDbPermGroup, (rDbPermDomain != null ? rDbPermDomain.Guid : (Guid?)null)));
                        }
                     
                        result.Add(resultGroup);                      
                    }
                }

                // Empty when the user has no membership rows.
                return result;
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Returns one group by Guid, or null when none matches. It reuses GetDomainGroupList with
        /// Guid.Empty as the domain, no filters and no role members.
        /// </summary>
        public async Task<Domain2.Shared.DataModel.GroupInfo> GetGroupDetails(string transactionName, Guid groupGuid)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetGroupDetails");
            try
            {
                // ExecuteSynchronously runs the small projection on the thread that completes the
                // task. Item1 is the group list.
                List<Domain2.Shared.DataModel.GroupInfo> result = await GetDomainGroupList(transactionName, Guid.Empty, groupGuid, null, roleUsersStored: false).ContinueWith((t) => { return t.Result.Item1; }, TaskContinuationOptions.ExecuteSynchronously);
                // Several rows can match when any group has Guid.Empty as its domain. Only the
                // first is returned.
                return result.FirstOrDefault();
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Direct members of one group holding exactly the given role, as a dictionary from group
        /// Guid to (user Guid, role) pairs. All rows share the same group, so the dictionary has at
        /// most one key, and it is empty when nothing matches.
        /// </summary>
        public async Task<Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>> GetDirectGroupRoleMembers(string transactionName, Guid groupGuid, DomainInfoRoleKeys_Role role)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDirectGroupRoleMembers");
            Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>> result = new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>();

            try
            {
                //Get group users (direct)
                List<TableData_TDomainUserRole> dbUsers = await m_Table_TDomainUserRole.GetData_TryGetTransaction(transactionName, null, (x) => x.Group == groupGuid && x.Role == role); //this is external role for the user
                foreach (var dbGroupUser in dbUsers)
                {
                    // Finds or creates the list for this group before the append below.
                    var groupMembers = result.ContainsKey(dbGroupUser.Group) ? result[dbGroupUser.Group] : null;
                    if (groupMembers == null)
                    {
                        result.Add(dbGroupUser.Group, new List<Tuple<Guid, DomainInfoRoleKeys_Role>>());
                    }
                    result[dbGroupUser.Group].Add(new Tuple<Guid, DomainInfoRoleKeys_Role>(dbGroupUser.User, dbGroupUser.Role));
                }

                return result;
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Direct members of a group as (user Guid, role) pairs. Users holding a role come first
        /// from TDomainUserRole with their role, then plain members from TUserGroup tagged
        /// Indirect. A user found in both tables appears twice, once per source.
        /// </summary>
        public async Task<Tuple<Guid, DomainInfoRoleKeys_Role>[]> GetDirectGroupMembers(string transactionName, Guid groupGuid)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDirectGroupMembers");
            List<Tuple<Guid, DomainInfoRoleKeys_Role>> resultList = new List<Tuple<Guid, DomainInfoRoleKeys_Role>>();

            try
            {
                //Get group users (direct)
                List<TableData_TDomainUserRole> dbUsers = await m_Table_TDomainUserRole.GetData_TryGetTransaction(transactionName, null, (x) => x.Group == groupGuid); //this is external role for the user
                foreach (var dbGroupUser in dbUsers)
                {
                    resultList.Add(new Tuple<Guid, DomainInfoRoleKeys_Role>(dbGroupUser.User, dbGroupUser.Role));
                }

                // Membership rows carry no role, so each gets the fixed Indirect marker.
                List<TableData_TUserGroup> dbGroups = await m_Table_TUserGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Group == groupGuid); //this is member of groups
                foreach (var dbGroup in dbGroups)
                {
                    resultList.Add(new Tuple<Guid, DomainInfoRoleKeys_Role>(dbGroup.User, DomainInfoRoleKeys_Role.Indirect));
                }

                // No deduplication or sorting is applied. Order is role rows first, then
                // membership rows.
                return resultList.ToArray();
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Public entry point that adds statistics and exception mapping around
        /// GetDirectChildGroups_Internal.
        /// </summary>
        public async Task<List<Domain2.Shared.DataModel.GroupInfo>> GetDirectChildGroups(string transactionName, Guid groupGuid)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDirectChildGroups");

            try
            {
                return await GetDirectChildGroups_Internal(transactionName, groupGuid);
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Follows TGroupGroup links from the parent groupGuid to each child, loads the child from
        /// the group view and attaches its permission diffs. It has no statistics scope or
        /// exception mapping of its own and relies on the public wrapper for both.
        /// </summary>
        private async Task<List<Domain2.Shared.DataModel.GroupInfo>> GetDirectChildGroups_Internal(string transactionName, Guid groupGuid)
        {
            List<Domain2.Shared.DataModel.GroupInfo> resultList = new List<Domain2.Shared.DataModel.GroupInfo>();

            //First, group query: get all groups we wish to return
            List<TableData_TGroupGroup> dbGroups = await m_Table_TGroupGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.GroupParent == groupGuid); //this is member of groups
            foreach (TableData_TGroupGroup rDbFoundGroup in dbGroups)
            {
                // A child Guid missing from the view yields no row and is skipped.
                List<TableData_VGroup> dataList = await m_Table_VGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbFoundGroup.GroupChild);

                foreach (TableData_VGroup rDbGroup in dataList)
                {
                    //result group object
                    Domain2.Shared.DataModel.GroupInfo resultGroup = new Domain2.Shared.DataModel.GroupInfo(rDbGroup.Name, rDbGroup.Guid, rDbGroup.Description,
                       rDbGroup.ParentGuid, rDbGroup.ParentName, rDbGroup.Domain, rDbGroup.HomeDomain,
                       (RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType)Enum.Parse(typeof(RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType), rDbGroup.HomeDomainType),
                       rDbGroup.ChildUsersCount, rDbGroup.ChildGroupsCount, rDbGroup.SecurityType, rDbGroup.IsIncluded, rDbGroup.Created, rDbGroup.DeleteAfter);

                    //Get permission diffs
                    List<TableData_TGroupPermissionsDiff> dbGroupPermDiffs = await m_Table_TGroupPermissionsDiff.GetData_TryGetTransaction(transactionName,null,
                       (x) => x.Group == resultGroup.Guid.Value);

                    // Same three-read resolution per permission diff as in GetDomainGroupList.
                    foreach (TableData_TGroupPermissionsDiff rDbGroupPermDiff in dbGroupPermDiffs)
                    {
                        TableData_TDomain rDbPermDomain = (await this.m_Table_TDomain.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Domain)).FirstOrDefault();
                        TableData_CPermission rDbPerm = (await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Permission)).FirstOrDefault();
                        TableData_CPermissionGroup rDbPermGroup = (await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Id == rDbPerm.GroupId)).FirstOrDefault();
                        resultGroup.PermissionInfo_Diff.Add(DataConverter.ConvertDbPermDiffToRestPermDiff(rDbGroupPermDiff, rDbPerm, rDbPermGroup, (rDbPermDomain != null ? rDbPermDomain.Guid : (Guid?)null)));
                    }

                    resultList.Add(resultGroup);
                }
                
            }

            // Order follows the link rows, and an empty list means no children.
            return resultList;
        }

        /// <summary>
        /// Public entry point that adds statistics and exception mapping around
        /// GetDirectParentGroups_Internal.
        /// </summary>
        public async Task<List<Domain2.Shared.DataModel.GroupInfo>> GetDirectParentGroups(string transactionName, Guid groupGuid)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDirectChildGroups");
            try
            {
                return await GetDirectParentGroups_Internal(transactionName, groupGuid);
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Mirrors GetDirectChildGroups_Internal: links are matched on GroupChild, and the group on
        /// the GroupParent side is loaded and returned with its permission diffs.
        /// </summary>
        private async Task<List<Domain2.Shared.DataModel.GroupInfo>> GetDirectParentGroups_Internal(string transactionName, Guid groupGuid)
        {
            List<Domain2.Shared.DataModel.GroupInfo> resultList = new List<Domain2.Shared.DataModel.GroupInfo>();

            //First, group query: get all groups we wish to return
            List<TableData_TGroupGroup> dbGroups = await m_Table_TGroupGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.GroupChild == groupGuid); //this is member of groups
            foreach (TableData_TGroupGroup rDbFoundGroup in dbGroups)
            {
                // A parent Guid missing from the view yields no row and is skipped.
                List<TableData_VGroup> dataList = await m_Table_VGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbFoundGroup.GroupParent);

                foreach (TableData_VGroup rDbGroup in dataList)
                {
                    //result group object
                    Domain2.Shared.DataModel.GroupInfo resultGroup = new Domain2.Shared.DataModel.GroupInfo(rDbGroup.Name, rDbGroup.Guid, rDbGroup.Description,
                        rDbGroup.ParentGuid, rDbGroup.ParentName, rDbGroup.Domain, rDbGroup.HomeDomain,
                        (RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType)Enum.Parse(typeof(RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType), rDbGroup.HomeDomainType),
                        rDbGroup.ChildUsersCount, rDbGroup.ChildGroupsCount, rDbGroup.SecurityType, rDbGroup.IsIncluded, rDbGroup.Created, rDbGroup.DeleteAfter);

                    //Get permission diffs
                    List<TableData_TGroupPermissionsDiff> dbGroupPermDiffs = await m_Table_TGroupPermissionsDiff.GetData_TryGetTransaction(transactionName, null, (x) => x.Group == resultGroup.Guid.Value);

                    foreach (TableData_TGroupPermissionsDiff rDbGroupPermDiff in dbGroupPermDiffs)
                    {
                        TableData_TDomain rDbPermDomain = (await this.m_Table_TDomain.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Domain)).FirstOrDefault();
                        TableData_CPermission rDbPerm = (await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Permission)).FirstOrDefault();
                        TableData_CPermissionGroup rDbPermGroup = (await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Id == rDbPerm.GroupId)).FirstOrDefault();
                        resultGroup.PermissionInfo_Diff.Add(DataConverter.ConvertDbPermDiffToRestPermDiff(rDbGroupPermDiff, rDbPerm, rDbPermGroup, (rDbPermDomain != null ? rDbPermDomain.Guid : (Guid?)null)));
                    }

                    resultList.Add(resultGroup);
                }
                
            }

            return resultList;
        }


        /// <summary>
        /// Lists groups in domainGuid that userGuid directly belongs to, with permission diffs.
        /// When roleUsersStored is true, it adds the same role → group → members index as
        /// GetDomainGroupList. A null userGuid matches no membership row, so the list comes back
        /// empty and the index null.
        /// </summary>
        public async Task<Tuple<List<Domain2.Shared.DataModel.GroupInfo>, Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>>> GetUserGroupsList(string transactionName, Guid domainGuid, Guid? userGuid, Guid? groupGuid, List<Predicate<TableData_VGroup>> filterPredicate, bool roleUsersStored)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserGroupsList");
            try
            {
                List<Domain2.Shared.DataModel.GroupInfo> result = new List<Domain2.Shared.DataModel.GroupInfo>();
                // Null unless roleUsersStored is true and at least one group is found.
                Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>> roleUsers = null; //inner role -> directMainUser -> directRoleUser

                //First, group query: get all groups we wish to return
                List<TableData_TUserGroup> dbGroupIdList = await m_Table_TUserGroup.GetData_TryGetTransaction(transactionName, null,
                   (x) => (x.User == userGuid));


                foreach (var dbGroupId in dbGroupIdList)
                {
                    // Membership rows for groups outside domainGuid produce no view row and are
                    // dropped.
                    List<TableData_VGroup> dbGroupList = await m_Table_VGroup.GetData_TryGetTransaction(transactionName, null,
                    (x) => x.Guid == dbGroupId.Group && x.Domain == domainGuid); //when quering special group (but must belongs domain)

                    foreach (TableData_VGroup rDbGroup in dbGroupList)
                    {
                        //result group object
                        Domain2.Shared.DataModel.GroupInfo resultGroup = new Domain2.Shared.DataModel.GroupInfo(rDbGroup.Name, rDbGroup.Guid, rDbGroup.Description,
                            rDbGroup.ParentGuid, rDbGroup.ParentName, rDbGroup.Domain, rDbGroup.HomeDomain,
                            (RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType)Enum.Parse(typeof(RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType), rDbGroup.HomeDomainType),
                            rDbGroup.ChildUsersCount, rDbGroup.ChildGroupsCount, rDbGroup.SecurityType, rDbGroup.IsIncluded, rDbGroup.Created, rDbGroup.DeleteAfter);

                        //Get permission diffs
                        List<TableData_TGroupPermissionsDiff> dbGroupPermDiffs = await m_Table_TGroupPermissionsDiff.GetData_TryGetTransaction(transactionName, auditMessageCtx: null,
                        (x) => x.Group == resultGroup.Guid.Value);

                        // Same three-read resolution per permission diff as in GetDomainGroupList.
                        foreach (TableData_TGroupPermissionsDiff rDbGroupPermDiff in dbGroupPermDiffs)
                        {
                            TableData_TDomain rDbPermDomain = (await this.m_Table_TDomain.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Domain)).FirstOrDefault();
                            TableData_CPermission rDbPerm = (await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Permission)).FirstOrDefault();
                            TableData_CPermissionGroup rDbPermGroup = (await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Id == rDbPerm.GroupId)).FirstOrDefault();
                            resultGroup.PermissionInfo_Diff.Add(DataConverter.ConvertDbPermDiffToRestPermDiff(rDbGroupPermDiff, rDbPerm, rDbPermGroup, (rDbPermDomain != null ? rDbPermDomain.Guid : (Guid?)null)));
                        }

                        //Get group users (direct)
                        if (roleUsersStored)
                        {
                            // Created once and given buckets for the five roles, as in
                            // GetDomainGroupList. Rows with any other role find no bucket.
                            if (roleUsers == null)
                            {
                                roleUsers = new Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>();
                                roleUsers.Add(DomainInfoRoleKeys_Role.Owner, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                                roleUsers.Add(DomainInfoRoleKeys_Role.Admin, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                                roleUsers.Add(DomainInfoRoleKeys_Role.Editor, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                                roleUsers.Add(DomainInfoRoleKeys_Role.Viewer, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                                roleUsers.Add(DomainInfoRoleKeys_Role.ShareOnly, new Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>());
                            }

                            // Direct role rows of this group, which are added to the shared index
                            // across all groups of the user.
                            List<TableData_TDomainUserRole> dbUsers = await m_Table_TDomainUserRole.GetData_TryGetTransaction(transactionName, null, (x) => x.Group == rDbGroup.Guid); //this is external role for the user

                            foreach (var rDbGroupUser in dbUsers)
                            {
                                // Finds or creates the per-group list so that repeated rows of one
                                // group share it.
                                var list = roleUsers[rDbGroupUser.Role].ContainsKey(rDbGroupUser.Group) ? roleUsers[rDbGroupUser.Role][rDbGroupUser.Group] : null;
                                if (list == null)
                                {
                                    roleUsers[rDbGroupUser.Role].Add(rDbGroupUser.Group, new List<Tuple<Guid, DomainInfoRoleKeys_Role>>());
                                }
                                roleUsers[rDbGroupUser.Role][rDbGroupUser.Group].Add(new Tuple<Guid, DomainInfoRoleKeys_Role>(rDbGroupUser.User, rDbGroupUser.Role));
                            }
                        }

                        result.Add(resultGroup);

                    }
                }


                Tuple<List<Domain2.Shared.DataModel.GroupInfo>, Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>> tuple =
                    new Tuple<List<Domain2.Shared.DataModel.GroupInfo>, Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>>(result, roleUsers);

                return tuple;
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Returns users who are direct members of groupGuid through TUserGroup, each built from
        /// its TUser row. The second tuple item is always null here.
        /// </summary>
        public async Task<Tuple<List<Domain2.Shared.DataModel.UserInfo>, Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>>> GetGroupUsers(string transactionName, Guid domainGuid, Guid groupGuid, string filterText, uint? limitItemCount, uint? pageItemCount, bool roleUsersStored)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetGroupUsers");
            try
            {
                List<Domain2.Shared.DataModel.UserInfo> result = new List<Domain2.Shared.DataModel.UserInfo>();

                //First, group query: get all groups we wish to return
                List<TableData_TUserGroup> dbUserIds = await m_Table_TUserGroup.GetData_TryGetTransaction(transactionName, null,
                     (x) => x.Group == groupGuid); 


                foreach (var dbUserId in dbUserIds)
                {
                    // Users are matched by Guid here, while role rows elsewhere refer to users by
                    // numeric Id.
                    List<TableData_TUser> dbUserList = await m_Table_TUser.GetData_TryGetTransaction(transactionName, null,
                     (x) => x.Guid == dbUserId.User);

                    // An unknown HomeDomainType name makes Enum.Parse throw ArgumentException,
                    // which none of the catches handle.
                    foreach (TableData_TUser rDbUser in dbUserList)
                    {
                        //result group object
                        Domain2.Shared.DataModel.UserInfo resultUser = new Domain2.Shared.DataModel.UserInfo(
                            rDbUser.Login, rDbUser.Id, rDbUser.Disabled,
                            rDbUser.Name, rDbUser.Surname, rDbUser.Mail,
                            rDbUser.Description, rDbUser.Phone, rDbUser.LastLoginGroup,
                            rDbUser.Guid, rDbUser.Domain, rDbUser.HomeDomain,
                            (RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType)Enum.Parse(typeof(RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType), rDbUser.HomeDomainType),
                            rDbUser.Flag
                            );                     
                        result.Add(resultUser);
                    }
                }
                // Order follows the membership rows. An empty list means the group has no direct
                // member users.
                return new Tuple<List<Domain2.Shared.DataModel.UserInfo>, Dictionary<DomainInfoRoleKeys_Role, Dictionary<Guid, List<Tuple<Guid, DomainInfoRoleKeys_Role>>>>>(result, null);
            }
            catch (DomainException)
            {
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }
        
    }
}
