/*
 * Builds the select statement for user auth rows and collects the roles users hold in a domain.
 * The select builder turns the AuthInfoKeys values into column names and passes them to
 * MariaDBHelpers, which returns the statement and a column-name-to-position mapping. The role
 * reader loads the domain's user-role rows, looks up the user for each row, and keeps one role per
 * user guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
using static RALROVO.Domain2.Shared.DataModel.GroupDetail;
using static RALROVO.Domain2.Shared.DataModel.UserInfoBaseData;
using static RALROVO.Domain2.Shared.DataModel.UserInfoDetail;
using RALROVO.Domain2.Store.MariaDB;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Helpers;

using RALROVO.Domain2.Shared.Audit;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Store.MariaDB.Helpers;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Columns come from the AuthInfoKeys values in enum order, then the fixed tail AuthData1
        /// to AuthData4 and User, so readers must locate values through columnMapping rather than
        /// fixed positions.
        /// </summary>
        private StringBuilder GetSelectBaseStringUserAuth(string table, bool isHistoryTable, out Dictionary<string, int> columnMapping)
        {
            var columns = new List<string>();
            foreach (AuthInfoKeys key in DataModelHelpers.EnumGetValues<AuthInfoKeys>())
            {
                switch (key)
                {
                    case AuthInfoKeys.ModObjectType:
                    case AuthInfoKeys.ModObjectGuid:
                    case AuthInfoKeys.ModAction:
                        // With isHistoryTable true, the three modification columns are left out;
                        // otherwise they are selected like any other key.
                        if (isHistoryTable)
                        {
                            continue;
                        }

                        columns.Add(key.ToString());
                        break;
                    case AuthInfoKeys.AuthData1:
                    case AuthInfoKeys.AuthData2:
                    case AuthInfoKeys.AuthData3:
                    case AuthInfoKeys.AuthData4:
                        // The AuthData keys are skipped here because they are appended explicitly
                        // below, which keeps them out of their enum position and avoids adding
                        // them twice.
                        break;
                    default:
                        columns.Add(key.ToString());
                        break;
                }
            }

            columns.Add("AuthData1");
            columns.Add("AuthData2");
            columns.Add("AuthData3");
            columns.Add("AuthData4");
            // User is added by its literal name, not through an AuthInfoKeys value.
            columns.Add("User");
            return MariaDBHelpers.GetSelectBaseString(table, columns, out columnMapping);
        }
        /// <summary>
        /// Item1 maps user guid to directly assigned role, Item2 maps user guid to inherited role.
        /// </summary>
        private async Task<Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>>
                Get_DomainInfo_Role_DirectlyAndInherited_Assigned(
                    Guid domainGuid,
                    string transactionName,
                    AuditMessageCtx auditMessageCtx)
        {
            var userDbUserRoles = await S_TDomainUserRole.Instance.SelectData(
                                        (rDbUserRole) => rDbUserRole.Domain == domainGuid,
                                        transactionName,
                                        auditMessageCtx);

            var StatOperator = new StoreStatisticsOperator_MariaDbCacheLayerCall();

            Dictionary<Guid, DomainInfoRoleKeys_Role> directlyDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();
            Dictionary<Guid, DomainInfoRoleKeys_Role> inheritedDictionary = new Dictionary<Guid, DomainInfoRoleKeys_Role>();

            // Rows from another domain are ignored. For a user already present, the larger role
            // value wins: a stored 1 with an incoming 2 becomes 2, while an incoming 1 leaves a
            // stored 2 unchanged.
            void addOrUpdateDictionary(Guid userId, Guid userDomain, DomainInfoRoleKeys_Role role, Dictionary<Guid, DomainInfoRoleKeys_Role> sourceDictionary)
            {
                if (domainGuid == userDomain)
                {
                    if (sourceDictionary.ContainsKey(userId))
                    {
                        if (sourceDictionary[userId] < role)
                        {
                            sourceDictionary[userId] = role;
                        }
                    }
                    else
                    {
                        sourceDictionary.Add(userId, role);
                    }
                }
            }

            foreach (var rDbUserRole in userDbUserRoles)
            {
                // Each role row triggers its own user lookup by the row's UserId.
                var userDbUsers = await S_TUser.Instance.SelectData(
                    (rUser) => rUser.Id == rDbUserRole.UserId,
                    transactionName,
                    auditMessageCtx);
                // First throws InvalidOperationException when no user matches, so every role row
                // needs an existing user.
                var rDbUser = userDbUsers.First();

                // Guid.Value and Domain.Value throw InvalidOperationException if the stored value
                // is null.
                addOrUpdateDictionary(rDbUser.Guid.Value, rDbUserRole.Domain.Value, rDbUserRole.Role, directlyDictionary);
            }

            var GroupCached = await StatOperator.S_TUserGroupSelectDataCached_For_DomainInfoRole_Assigned();

            return new Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>>(directlyDictionary, inheritedDictionary);
        }
    }
}
