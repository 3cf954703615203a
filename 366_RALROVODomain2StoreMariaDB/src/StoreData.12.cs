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
        /// Returns two maps of user id to role for the given domain: the first from direct
        /// domain-user role rows, the second from roles reached through group membership. Users
        /// whose home domain is the requested domain are left out of both.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserExternalDomains", auditMessageCtx);
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserExternalDomains"); //performance
            try
            {
                Dictionary<Guid, DomainInfoRoleKeys_Role> resultDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();
                Dictionary<Guid, DomainInfoRoleKeys_Role> resultIndirectDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();

                // Keeps only entries whose owning domain differs from the requested one, and for a
                // duplicate id keeps the highest role by the enum's ordering. For example, a user
                // first seen as Viewer and later as Admin ends up as Admin if Admin compares
                // greater.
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

                List<TableData_TDomainUserRole> dbDUR = await m_Table_TDomainUserRole.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) => x.Domain == domainGuid);

                foreach (var rDbUserRole in dbDUR)
                {                    
                    List<TableData_TUser> users = await m_Table_TUser.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) => x.Guid == rDbUserRole.UserId);
                    // The lookup is by primary guid, so exactly one row is expected; zero or
                    // several rows are treated as a data inconsistency and abort the whole call.
                    if (users.Count == 1)
                    {
                        Guid userGuid = users[0].Guid;
                        Guid domain = users[0].Domain;
                        DomainInfoRoleKeys_Role role = rDbUserRole.Role;
                        
                        addToDictionary(userGuid, domain, role, resultDictionary);
                    }
                    else
                    {
                        //Should never happen, as no user for the given ID equals an inconsistency in the DB:
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "GetDomainExternalUsersAsync: Inconsistency ERROR, user not found for Id = " + rDbUserRole.UserId);
                    }
                }

                //INDIRECT roles:
                GroupMembersHelper helper = await GroupMembersHelper.Create(m_Table_TDomainGroupRole, m_Table_TGroup, m_Table_TGroupGroup, m_Table_TUser, m_Table_TUserGroup, transactionName, auditMessageCtx, storeIndirectRoles:true);
               

                // The tuple items are member id, that member's domain and role; the same domain
                // filter and highest-role rule as for direct roles applies.
                foreach (var user in helper.GetDomainAllUsersBasedOnGroupsAsRawList(domainGuid)) //it will give as only users external links
                {
                    addToDictionary(user.Item1, user.Item2, user.Item3, resultIndirectDictionary);
                }

                return new Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>(resultDictionary, resultIndirectDictionary);

            }
            catch (DomainException)
            {
                // Domain exceptions pass through unchanged so their type survives; only database
                // errors are wrapped as store errors below.
                throw;
            }
            catch (MySqlException ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserExternalDomains"); //performance
            }
        }

        /// <summary>
        /// Returns external groups of the domain with their highest role. The second map is
        /// returned empty because nothing in this method adds to it.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            //Start transaction
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "GetDomainExternalGroupsAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName);
            }

            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserExternalDomains", auditMessageCtx);
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserExternalDomains"); //performance
            try
            {
                // Opening the connection for the transaction up front so the helper's reads below
                // run on it.
                _ = GetConn(transactionName);

                Dictionary<Guid, DomainInfoRoleKeys_Role> resultGroupDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();
                Dictionary<Guid, DomainInfoRoleKeys_Role> resultGroupIndirectDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();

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
                GroupMembersHelper helper = await GroupMembersHelper.Create(m_Table_TDomainGroupRole, m_Table_TGroup, m_Table_TGroupGroup, m_Table_TUser, m_Table_TUserGroup, transactionName, auditMessageCtx, storeIndirectRoles: false); //we don't need links in indirect cache, direct link will be enough
                
                foreach (var group in helper.GetDomainAllGroupAsRawList(domainGuid))
                {
                    addToDictionary(group.Item1, group.Item2, group.Item3, resultGroupDictionary);
                }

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
                // Only a transaction started by this method is committed; a caller's transaction
                // is left open for the caller to finish.
                if (!isTransactionSet)
                {
                    CommitTransaction(transactionName);
                }

                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetUserExternalDomains"); //performance
            }
        }

        
        /// <summary>
        /// Builds the permission catalogue, optionally limited to the given application names.
        /// </summary>
        public async Task<Permission[]> GetPermissionListAsync(string[] appNames, string transactionName)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetPermissionList");
            try
            {
                List<Permission> perms = new List<Permission>();

                // A null application name array returns permissions of all applications.
                List<TableData_CPermission> dbPerms = await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => appNames == null || appNames.Contains(x.AppName));
                List<TableData_CPermissionGroup> dbPermGroups = await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName);

                foreach (var rDbPerm in dbPerms)
                {
                    // An empty or null application name means a system permission and is reported
                    // under the reserved Diva application name.
                    string appName = string.IsNullOrEmpty(rDbPerm.AppName) ? AppNameReserved.Diva.ToString() : rDbPerm.AppName;
                    bool isSystemPerm = appName == AppNameReserved.Diva.ToString();

                    // First throws when a permission refers to a group id missing from the group
                    // table, so one dangling row fails the whole list.
                    TableData_CPermissionGroup rDbPermGroup = dbPermGroups.First(x => x.Id == rDbPerm.GroupId);

                    // System permissions are mapped to the permission key enum and carry no custom
                    // name; application permissions get the None key and keep their stored name.
                    perms.Add(new Permission(rDbPerm.Guid, isSystemPerm ? MariaDBHelpers.TryParseEnum<Domain2.Shared.Permissions.PermissionDataKeys.PermissionKeys>(null, rDbPerm.Name) : Domain2.Shared.Permissions.PermissionDataKeys.PermissionKeys.None, new Domain2.Shared.Permissions.PermissionDataModel.Group(rDbPermGroup.Guid, rDbPermGroup.Name), isSystemPerm ? null : rDbPerm.Name, appName)
                    {
                        Description = rDbPerm.Description
                    });

                }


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
        /// Returns, per limitation key, a tuple of limit, current usage and whether the limit is
        /// modifiable, for one domain. The key argument filters only the usage view rows, not the
        /// limit table read.
        /// </summary>
        public async Task<Dictionary<DomainLimitationsKeys_Key, Tuple<int, int, bool>>> GetDomainLimitationsInternalList(string transactionName, Guid domainGuid, DomainLimitationsKeys_Key? key)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDomainLimitationsInternalList");
            try
            {
                Dictionary<DomainLimitationsKeys_Key, Tuple<int, int, bool>> resultDic = new Dictionary<DomainLimitationsKeys_Key, Tuple<int, int, bool>>();

                List<TableData_TDomainLimitation> dbLimits = await m_Table_TDomainLimitation.GetData_TryGetTransaction(transactionName, null,
                        (x) => x.Domain == domainGuid);
                List<TableData_VDomainLimitUsed> dbLimitUsed = await m_Table_VDomainLimitUsed.GetData_TryGetTransaction(transactionName, null,
                                (x) => x.Domain == domainGuid ? (key == null || x.Key == key) : false);

                //Dictionary for keys not found in DB and default values
                Dictionary<DomainLimitationsKeys_Key, int> notFoundKeysDictionary = Enum.GetValues(typeof(DomainLimitationsKeys_Key)).OfType<DomainLimitationsKeys_Key>().ToDictionary(t => t, t => t.DefaultLimit());

                foreach (TableData_VDomainLimitUsed rDbDlInfo in dbLimitUsed)
                {
                    TableData_TDomainLimitation limit = dbLimits.FirstOrDefault(x => x.Key == rDbDlInfo.Key);

                    if (limit != null)
                    {
                        // A negative stored limit hides the key from the result entirely; zero is
                        // kept and reported as a limit of zero.
                        if (limit.DomainLimit >= 0)
                        {
                            resultDic.Add(rDbDlInfo.Key, new Tuple<int, int, bool>(limit.DomainLimit, rDbDlInfo.Usage, limit.IsModifiable));
                        }
                    }
                    else
                    {
                        // A key that has usage but no stored limit row falls back to the enum
                        // default for both the limit and whether it may be modified.
                        resultDic.Add(rDbDlInfo.Key, new Tuple<int, int, bool>(rDbDlInfo.Key.DefaultLimit(), rDbDlInfo.Usage, rDbDlInfo.Key.DefaultLimitModifiable()));
                    }
                    // Every key seen in the usage view is taken off the defaults list here,
                    // including keys whose stored limit is negative and was therefore left out of
                    // the result, so the default pass below cannot add them back.
                    notFoundKeysDictionary.Remove(rDbDlInfo.Key);
                }

                //Adding keys not found in DB with default limits
                foreach (DomainLimitationsKeys_Key keysNotFoundInDB in notFoundKeysDictionary.Keys)
                {
                    // Defaults below zero are omitted, matching the rule for stored limits. This
                    // pass ignores the key filter, so a call filtered to one key still gets
                    // default entries for all other keys not present in the usage view.
                    if (keysNotFoundInDB.DefaultLimit() >= 0)
                    {
                        resultDic.Add(keysNotFoundInDB, new Tuple<int, int, bool>(keysNotFoundInDB.DefaultLimit(), 0, keysNotFoundInDB.DefaultLimitModifiable()));
                    }
                }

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
        /// Returns the limit when the domain's recorded usage for the key has reached it, otherwise
        /// null.
        /// </summary>
        public async Task<int?> CheckDomainLimitationsExceeded(string transactionName, Guid domainGuid, DomainLimitationsKeys_Key key, int limit)
        {
            using var storestatistics = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "CheckDomainLimitationsExceeded");
            try
            {
                List<TableData_VDomainLimitUsed> list = await this.m_Table_VDomainLimitUsed.GetData_TryGetTransaction(transactionName, null,
                     (x) => x.Domain == domainGuid ? (x.Key == key) : false); //key is mandatory

                // No row, or more than one row, for this domain and key is treated as not
                // exceeded.
                if (list.Count==1)
                {
                    // Returns null while usage is strictly below the limit; once usage equals or
                    // exceeds it, the limit itself is returned. For example, usage 5 with limit 5
                    // returns 5, and usage 4 returns null.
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
        /// Unwrapped variant for callers that handle database errors themselves; each child comes
        /// with its permission overrides.
        /// </summary>
        private async Task<List<Domain2.Shared.DataModel.GroupInfo>> GetDirectChildGroups_Internal(string transactionName, Guid groupGuid)
        {
            List<Domain2.Shared.DataModel.GroupInfo> resultList = new List<Domain2.Shared.DataModel.GroupInfo>();

            //First, group query: get all groups we wish to return
            List<TableData_TGroupGroup> dbGroups = await m_Table_TGroupGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.GroupParent == groupGuid); //this is member of groups
            foreach (TableData_TGroupGroup rDbFoundGroup in dbGroups)
            {
                // A child link whose group row is missing is skipped.
                List<TableData_VGroup> dataList = await m_Table_VGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbFoundGroup.GroupChild);

                foreach (TableData_VGroup rDbGroup in dataList)
                {
                    //result group object
                    Domain2.Shared.DataModel.GroupInfo resultGroup = new Domain2.Shared.DataModel.GroupInfo(rDbGroup.Name, rDbGroup.Guid, rDbGroup.Description,
                       rDbGroup.ParentGuid, rDbGroup.ParentName, rDbGroup.Domain, rDbGroup.HomeDomain,
                       (RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType)Enum.Parse(typeof(RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType), rDbGroup.HomeDomainType),
                       rDbGroup.UsersCount, rDbGroup.GroupsCount, rDbGroup.SecurityType, rDbGroup.IsIncluded, rDbGroup.DateCreated, rDbGroup.DateDeleted);

                    //Get permission diffs
                    List<TableData_TGroupPermissionsDiff> dbGroupPermDiffs = await m_Table_TGroupPermissionsDiff.GetData_TryGetTransaction(transactionName,null,
                       (x) => x.Group == resultGroup.Guid.Value);

                    foreach (TableData_TGroupPermissionsDiff rDbGroupPermDiff in dbGroupPermDiffs)
                    {
                        TableData_TDomain rDbPermDomain = (await this.m_Table_TDomain.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Domain)).FirstOrDefault();
                        TableData_CPermission rDbPerm = (await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Permission)).FirstOrDefault();
                        TableData_CPermissionGroup rDbPermGroup = (await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Id == rDbPerm.GroupId)).FirstOrDefault();
                        resultGroup.PermissionDiffList.Add(DataConverter.ConvertDbPermDiffToRestPermDiff(rDbGroupPermDiff, rDbPerm, rDbPermGroup, (rDbPermDomain != null ? rDbPermDomain.HomeDomain : (Guid?)null)));
                    }

                    resultList.Add(resultGroup);
                }
                
            }

            return resultList;
        }


        /// <summary>
        /// Unwrapped variant of the parent lookup; each parent comes with its permission overrides.
        /// </summary>
        private async Task<List<Domain2.Shared.DataModel.GroupInfo>> GetDirectParentGroups_Internal(string transactionName, Guid groupGuid)
        {
            List<Domain2.Shared.DataModel.GroupInfo> resultList = new List<Domain2.Shared.DataModel.GroupInfo>();

            //First, group query: get all groups we wish to return
            List<TableData_TGroupGroup> dbGroups = await m_Table_TGroupGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.GroupChild == groupGuid); //this is member of groups
            foreach (TableData_TGroupGroup rDbFoundGroup in dbGroups)
            {
                List<TableData_VGroup> dataList = await m_Table_VGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbFoundGroup.GroupParent);

                foreach (TableData_VGroup rDbGroup in dataList)
                {
                    //result group object
                    Domain2.Shared.DataModel.GroupInfo resultGroup = new Domain2.Shared.DataModel.GroupInfo(rDbGroup.Name, rDbGroup.Guid, rDbGroup.Description,
                        rDbGroup.ParentGuid, rDbGroup.ParentName, rDbGroup.Domain, rDbGroup.HomeDomain,
                        (RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType)Enum.Parse(typeof(RALROVO.Domain2.Shared.DataModel.DomainInfo.DomainType), rDbGroup.HomeDomainType),
                        rDbGroup.UsersCount, rDbGroup.GroupsCount, rDbGroup.SecurityType, rDbGroup.IsIncluded, rDbGroup.DateCreated, rDbGroup.DateDeleted);

                    //Get permission diffs
                    List<TableData_TGroupPermissionsDiff> dbGroupPermDiffs = await m_Table_TGroupPermissionsDiff.GetData_TryGetTransaction(transactionName, null, (x) => x.Group == resultGroup.Guid.Value);

                    foreach (TableData_TGroupPermissionsDiff rDbGroupPermDiff in dbGroupPermDiffs)
                    {
                        TableData_TDomain rDbPermDomain = (await this.m_Table_TDomain.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Domain)).FirstOrDefault();
                        TableData_CPermission rDbPerm = (await m_Table_CPermission.GetData_TryGetTransaction(transactionName, null, (x) => x.Guid == rDbGroupPermDiff.Permission)).FirstOrDefault();
                        TableData_CPermissionGroup rDbPermGroup = (await m_Table_CPermissionGroup.GetData_TryGetTransaction(transactionName, null, (x) => x.Id == rDbPerm.GroupId)).FirstOrDefault();
                        resultGroup.PermissionDiffList.Add(DataConverter.ConvertDbPermDiffToRestPermDiff(rDbGroupPermDiff, rDbPerm, rDbPermGroup, (rDbPermDomain != null ? rDbPermDomain.HomeDomain : (Guid?)null)));
                    }

                    resultList.Add(resultGroup);
                }
                
            }

            return resultList;
        }



        
    }
}
