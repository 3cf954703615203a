/*
 * Reads domain records from MariaDB and collects the users and groups from other domains that hold
 * roles in a given domain. GetDomainInfoDetail builds a SELECT on t_domain, either by guid alone
 * or from filter, order and paging dictionaries. It runs the query on the connection from GetConn
 * and maps each row into a DomainInfoDetail. The two external-members methods start their own
 * transaction when the caller's transaction name is not registered, and commit it in finally. They
 * build guid-to-role maps that keep the highest role per guid and skip entries whose domain is the
 * requested one. MySqlException is wrapped in DomainException, while DomainException passes
 * through.
 */
using RALROVO.Core.Logger;
using RALROVO.Core.Tracer;
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Text;
using RALROVO.Domain2.Shared.DataModel;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.DataModel.Job;
using RALROVO.Domain2.Shared.DataModel.HistoryJob;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : Shared.Api.I_DS_API_InternalStore
    {
        /// <summary>
        /// Returns the matching domains, or an empty list when no row matches. A non-null
        /// domainGuid makes the query a single guid lookup, and filter, orderBy, pageFrom and
        /// pageTo are then ignored.
        /// </summary>
        public async Task<List<DomainInfoDetail>> GetDomainInfoDetail(string transactionName, Guid? domainGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo)
        {
            List<DomainInfoDetail> sqlResult = new List<DomainInfoDetail>();
            // Starts false so that, if building the query throws before the transaction check,
            // finally has no connection to close.
            bool isExternalTransaction = false;
            MySqlConnection conn = null;
            MySqlTransaction trans = null;

            // The statistics operator encloses the whole try/catch/finally and is disposed only
            // after the connection cleanup has run.
            using (var opStats = new StoreStatisticsOperator(transactionName, nameof(GetDomainInfoDetail)))
                try
                {
                    //Query
                    StringBuilder sqlCommandText = MariaDBHelpers.GetSelectBaseString(
                        "t_domain",
                        out Dictionary<DomainInfoDetail.DomainInfoDetailKeys, int> selectDataColumns);


                    // Parameters are collected alongside the SQL text, so each appended condition
                    // and its parameter must be added together.
                    List<MySqlParameter> args = new List<MySqlParameter>();
                    if (domainGuid != null)
                    {
                        // The text starts with " and", so it extends a condition already present
                        // in the base query from GetSelectBaseString.
                        sqlCommandText.Append(" and guid = @guid");
                        // Guid.ToByteArray uses .NET's mixed-endian byte layout, so the guid
                        // column must have been written with the same layout or no row will match.
                        args.Add(new MySqlParameter("@guid", domainGuid.Value.ToByteArray()));
                    }
                    else
                    {
                        if (filter != null && filter.Count > 0)
                        {
                            foreach (var keyValuePair in filter)
                            {
                                // An entry with an empty value adds no condition, so
                                // {"DomainInfoDetail.Name": ""} is simply skipped.
                                if (string.IsNullOrEmpty(keyValuePair.Value))
                                    continue;
                                // Keys that the helper cannot map to a DomainInfoDetailKeys
                                // member, given the "DomainInfoDetail." prefix, are ignored
                                // without error.
                                if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy("DomainInfoDetail.", keyValuePair.Key, out DomainInfoDetail.DomainInfoDetailKeys filterKey))
                                {
                                    Tuple<string, MySqlParameter> arg = null;
                                    switch (filterKey)
                                    {
                                        // String filters append their condition here, and continue
                                        // skips the shared append after the switch so the pair is
                                        // not added twice.
                                        case DomainInfoDetail.DomainInfoDetailKeys.Name:
                                        case DomainInfoDetail.DomainInfoDetailKeys.Translations:
                                            arg = MariaDBHelpers.GetFilterStringParam(filterKey.ToString(), keyValuePair.Value);
                                            sqlCommandText.Append(arg.Item1);
                                            args.Add(arg.Item2);
                                            continue;
                                        case DomainInfoDetail.DomainInfoDetailKeys.State:
                                            // The value must name or number a defined state;
                                            // otherwise the filter is dropped. A state whose
                                            // numeric value is 2 is sent to GetFilterNumberParam
                                            // as the text "2".
                                            DomainInfoDetail.DomainInfoDetailKeys_State stateEnumValue = default(DomainInfoDetail.DomainInfoDetailKeys_State);
                                            if (!keyValuePair.Value.TryParseToEnumIfDefined(ref stateEnumValue))
                                                continue;
                                            arg = MariaDBHelpers.GetFilterNumberParam(filterKey.ToString(), ((uint)stateEnumValue).ToString());
                                            sqlCommandText.Append(arg.Item1);
                                            args.Add(arg.Item2);
                                            continue;
                                        // Date filters break out of the switch instead of
                                        // continuing, so they are appended by the shared block
                                        // below.
                                        case DomainInfoDetail.DomainInfoDetailKeys.Created:
                                        case DomainInfoDetail.DomainInfoDetailKeys.LastUpdated:
                                        case DomainInfoDetail.DomainInfoDetailKeys.DeleteRequested:
                                            arg = MariaDBHelpers.GetFilterDateParam(filterKey.ToString(), keyValuePair.Value);
                                            break;
                                        // Any other key, even a valid one, adds no filter
                                        // condition.
                                        default:
                                            continue;
                                    }

                                    // The null check means a date condition is added only when
                                    // GetFilterDateParam returned a pair.
                                    if (arg != null)
                                    {
                                        sqlCommandText.Append(arg.Item1);
                                        args.Add(arg.Item2);
                                    }
                                }
                            }
                        }

                        // Ordering entries with an empty value are skipped. The remaining entries
                        // are joined with commas in the dictionary's enumeration order; for two
                        // valid keys the query gets " order by " followed by both clauses.
                        if (orderBy != null && orderBy.Count > 0)
                        {
                            List<string> orderList = new List<string>();
                            foreach (var keyValuePair in orderBy)
                            {
                                if (string.IsNullOrEmpty(keyValuePair.Value))
                                    continue;
                                if (MariaDBHelpers.TryParseEnumForFilterOrOrderBy("DomainInfoDetail.", keyValuePair.Key, out DomainInfoDetail.DomainInfoDetailKeys orderKey))
                                    orderList.Add(MariaDBHelpers.GetOrderByParam(orderKey.ToString(), keyValuePair.Value));
                            }
                            if (orderList.Count > 0)
                                sqlCommandText.Append(" order by ").Append(string.Join(",", orderList));
                        }
                        // Paging is applied only in the filter branch, after any order by clause,
                        // and the guid lookup never gets paging.
                        MariaDBHelpers.AddPaging(pageFrom, pageTo, ref sqlCommandText);
                    }

                    //Connection and transaction
                    isExternalTransaction = IsTransactionSet(transactionName);
                    // When the transaction name is registered, GetConn returns that transaction's
                    // shared connection, which this method must leave open. Any other connection
                    // is closed in finally.
                    var connTransPair = GetConn(transactionName);
                    conn = connTransPair.Item1;
                    trans = connTransPair.Item2;

                    //Cmd and params
                    var parameters = new MySqlParameter[args.Count];
                    // The list is copied into an array because AddRange takes the whole set at
                    // once.
                    args.CopyTo(parameters, 0);
                    using (var cmd = new MySqlCommand(sqlCommandText.ToString(), conn, trans))
                    {
                        cmd.Parameters.AddRange(parameters);
                        // The result of ExecuteReaderAsync is cast with "as" to the MySQL reader
                        // that ParseReaderRowToModel expects.
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                DomainInfoDetail item = new DomainInfoDetail();
                                // selectDataColumns maps each key to its column ordinal as
                                // produced by GetSelectBaseString, so parsing stays in step with
                                // the selected column order.
                                await item.ParseReaderRowToModel(reader, selectDataColumns);
                                // Guid.Value throws InvalidOperationException if the row parsing
                                // left Guid null. Each domain is recorded as its own owner
                                // context.
                                item.OwnerContext_Domain = item.Guid.Value;
                                sqlResult.Add(item);
                            }
                        }
                    }
                }
                catch (DomainException de)
                {
                    // A DomainException is rethrown as is, so it is not wrapped a second time by
                    // the handler below.
                    throw de;
                }
                catch (MySqlException mex)
                {
                    // Only MySqlException is converted, to a DomainException of type ERROR. Other
                    // exception types propagate unchanged.
                    throw new DomainException(DomainExceptionType.ERROR, mex);
                }
                finally
                {
                    // The connection is closed only when it was not borrowed from a registered
                    // transaction and was actually obtained.
                    if (!isExternalTransaction && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }

            return sqlResult;
        }

        /// <summary>
        /// Item1 of the result holds users with a direct row in t_domain_user_role for the domain.
        /// Item2 holds users reached through GroupMembersHelper's group data. Users whose own
        /// domain equals domainGuid are left out of both.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(string transactionName, Guid domainGuid)
        {
            //return all users where user domain != this.domain from user groups, assigned in this domain

            bool isExternalTransaction = IsTransactionSet(transactionName);
            // Without a registered transaction, the method starts one under a name built from a
            // new Guid, so concurrent calls do not collide. The finally block commits it.
            if (!isExternalTransaction)
            {
                transactionName = "GetDomainExternalUsersAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, true);
            }

            using (var opStats = new StoreStatisticsOperator(transactionName, nameof(GetUserExternalDomains)))
                try
                {
                    //conn and trans info
                    var connTransPair = GetConn(transactionName);
                    MySqlConnection conn = connTransPair.Item1;
                    MySqlTransaction trans = connTransPair.Item2;

                    //structures for return purposes
                    // User Guid, Role
                    var usersDictionary = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();
                    // Kept apart from the direct-role map, so callers can tell a direct assignment
                    // from one gained through groups.
                    var usersWithProcessedGroups = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();

                    //Initialize method to pass to my structure and choose the way to add a no-matter what user guid into the passed structure
                    Action<Guid, Guid, DomainInfoRole.DomainInfoRoleKeys_Role, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> addOrUpdateRole =
                        (Guid userId, Guid userDomain, DomainInfoRole.DomainInfoRoleKeys_Role role, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> sourceDictionary) =>
                        {
                            //no self-adding
                            if (domainGuid != userDomain)
                            {
                                // Roles are compared by their enum numeric values, and the highest
                                // one wins. A user seen with 1, then 3, then 2 ends with 3.
                                if (sourceDictionary.ContainsKey(userId))
                                {
                                    //if the group exists than check for greater permission then stored in dictionary
                                    if (sourceDictionary[userId] < role)
                                        sourceDictionary[userId] = role;
                                }
                                else
                                    sourceDictionary.Add(userId, role);
                            }
                        };

                    //At first, query users, based on their group
                    string sqlQueryUsersBasedOnGroup =
                        "select u.Guid, u.Domain, ur.Role " +
                        "from t_user u " +
                        "inner join t_domain_user_role ur on u.Id = ur.UserId " +
                        "where ur.Domain = @Domain";

                    // The join matches the user's internal Id to the role row, and the filter uses
                    // the role row's Domain column rather than the user's own domain.
                    using (var cmd = new MySqlCommand(sqlQueryUsersBasedOnGroup.ToString(), conn, trans))
                    {
                        // The domain guid is passed as ToByteArray bytes, matching how the guid
                        // lookup in GetDomainInfoDetail compares guids.
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());

                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                //Get user guid, user domain and role
                                var userId = reader.GetGuid(0);
                                var userDomain = reader.GetGuid(1);
                                // The role column is read as an unsigned integer and cast straight
                                // to the enum. A number with no defined member is kept as is.
                                var role = (DomainInfoRole.DomainInfoRoleKeys_Role)reader.GetUInt32(2);

                                //method to check and decide, if passed values should be added to dictionary
                                addOrUpdateRole(userId, userDomain, role, usersDictionary);
                            }
                        }
                    }

                    //Process groups
                    var groupMemberHelper = await GroupMembersHelper.Create(connTransPair, true, true);

                    //2. Query user, based on their group, and it's sub-groups
                    var usersBasedOnGroups = groupMemberHelper.GetDomainAllUsersBasedOnGroupsAsRawList(domainGuid);

                    // Each entry holds the user guid, that user's domain and the role. The same
                    // merge rule applies, so a user reached through several groups keeps the
                    // highest role.
                    foreach (var userGroupSet in usersBasedOnGroups)
                    {
                        //method to check and decide, if passed values should be added to dictionary
                        addOrUpdateRole(userGroupSet.Item1, userGroupSet.Item2, userGroupSet.Item3, usersWithProcessedGroups);
                    }

                    // When the method started its own transaction, the finally block commits it
                    // before the caller receives this tuple.
                    return new Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>(usersDictionary, usersWithProcessedGroups);
                }
                catch (DomainException de)
                {
                    // A DomainException is rethrown without being wrapped again.
                    throw de;
                }
                catch (MySqlException mex)
                {
                    // Only MySqlException is converted to a DomainException of type ERROR.
                    throw new DomainException(DomainExceptionType.ERROR, mex);
                }
                finally
                {
                    // Runs on success and on error alike, and commits only the transaction this
                    // method started itself.
                    if (!isExternalTransaction)
                        CommitTransaction(transactionName);
                }
        }

        /// <summary>
        /// Item1 maps each group assigned to the domain, excluding groups that belong to domainGuid
        /// itself, to its highest role.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(string transactionName, Guid domainGuid)
        {
            //return all groups where group domain != this.domain from user-groups, assigned in this domain
            bool isExternalTransaction = IsTransactionSet(transactionName);
            if (!isExternalTransaction)
            {
                // A unique transaction name is used when the caller has none registered, and the
                // finally block commits that transaction.
                transactionName = "GetDomainExternalGroupsAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, true);
            }

            using (var opStats = new StoreStatisticsOperator(transactionName, nameof(GetUserExternalDomains)))
                try
                {
                    //conn and trans info
                    var connTransPair = GetConn(transactionName);

                    //structures for return purposes
                    // Group Guid, Role
                    var groupsDictionary = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();
                    //All groups and its sub-groups, with highest role
                    var groupsWithProcessedGroups = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();

                    //Initialize method to pass to my structure and choose the way to add a no-matter what user guid into the passed structure
                    Action<Guid, Guid, DomainInfoRole.DomainInfoRoleKeys_Role, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> addOrUpdateRole =
                       (Guid groupId, Guid groupDomain, DomainInfoRole.DomainInfoRoleKeys_Role role, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> sourceDictionary) =>
                       {
                            // Groups owned by the requested domain are skipped. For repeated group
                            // guids the numerically highest role is kept.
                            if (domainGuid != groupDomain)
                            {
                                if (sourceDictionary.ContainsKey(groupId))
                                {
                                    //if the group exists than check for greater permission then stored in dictionary
                                    if (sourceDictionary[groupId] < role)
                                        sourceDictionary[groupId] = role;
                                }
                                else
                                    sourceDictionary.Add(groupId, role);
                            }
                        };

                    //Process groups
                    var groupMemberHelper = await GroupMembersHelper.Create(connTransPair, false, true);

                    //2. Query group ids, assigned to this domain
                    var groupsAssignedToThisDomain = groupMemberHelper.GetDomainAllGroupAsRawList(domainGuid);

                    // Each entry holds the group guid, that group's domain and the role assigned
                    // in this domain.
                    foreach (var group in groupsAssignedToThisDomain)
                    {
                        //method to check and decide, if passed values should be added to dictionary
                        addOrUpdateRole(group.Item1, group.Item2, group.Item3, groupsDictionary);
                    }

                    // When the method started its own transaction, it is committed in finally
                    // after this tuple is built.
                    return new Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>(groupsDictionary, groupsWithProcessedGroups);
                }
                catch (DomainException de)
                {
                    // A DomainException is rethrown without being wrapped again.
                    throw de;
                }
                catch (MySqlException mex)
                {
                    // Only MySqlException is converted, to a DomainException of type ERROR.
                    throw new DomainException(DomainExceptionType.ERROR, mex);
                }
                finally
                {
                    // Commits on success and on error alike, and only when this method started the
                    // transaction.
                    if (!isExternalTransaction)
                        CommitTransaction(transactionName);
                }
        }
    }
}
