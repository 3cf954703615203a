/*
 * Reads user accounts, authentication records, group links, external-domain roles and
 * per-application metadata from a MariaDB store, and replaces the permission limits of a role.
 * Each method checks whether a transaction is registered under transactionName: if so it runs on
 * that transaction's connection and leaves it open, otherwise it closes and disposes the
 * connection it got. The write method instead opens, commits or rolls back its own uniquely named
 * transaction when none is given. Queries are built as text plus bound parameters, and rows are
 * mapped to models through a column-name-to-ordinal dictionary. MySqlException is rethrown as
 * DomainException with store_UnknownError.
 */
using RALROVO.DbAccess.DbConnectionPool;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Filters;
using RALROVO.Domain2.Shared.Exception;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel.Filters.DBExpressions;
using RALROVO.Domain2.Shared.ESBase;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.StatServer;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Logger;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Replaces the permission limits of one role: it deletes all existing rows for the role,
        /// then inserts one row per permission, so the stored set ends up equal to the given list.
        /// A null domainGuid targets the table shared by all domains, and a value targets only that
        /// domain's table. An empty list leaves the role with no limit rows.
        /// </summary>
        public async Task UpdateRoleLimitPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, 
            List<PermissionInfo> permissions, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            #region transaction check
            // Records whether this call owns the transaction, so that only an owned transaction is
            // committed or rolled back here and a caller's transaction is left for the caller to
            // finish.
            var transactioAlone = false;
            if (!IsTransactionSet(transactionName))
            {
                transactioAlone = true;
                // The method name plus a fresh Guid keeps this private transaction name from
                // colliding with any other registered transaction.
                transactionName = $"{nameof(UpdateRoleLimitPermissionsAsync)}_{Guid.NewGuid().ToString()}";
                StartTransaction(transactionName, false);
            }
            #endregion
            // The using block disposes the statistics operator on every exit path, including the
            // rethrows below.
            using (var sop = new StoreStatisticsOperator(transactionName, "UpdateRoleLimitPermissions"))
            {
                try
                {
                    // Returns the connection and transaction tied to transactionName; both go into
                    // every command so the delete and the inserts commit or roll back together.
                    var connTran = GetConn(transactionName);
                    var conn = connTran.Item1;
                    var tran = connTran.Item2;

                    // No domain means the limits stored in the table shared by all domains, keyed
                    // by role only.
                    if (!domainGuid.HasValue)   //all domains
                    {
                        // The delete runs before any insert; in the reverse order the new rows
                        // would be removed as well.
                        using (var cmd = new MySqlCommand(
                            "delete from t_role_permissions_limit where Role = @Role"
                            , conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Role", (uint)role);
                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }

                        // One insert statement per permission, all on the same transaction; a
                        // failure part-way leaves the earlier inserts to be undone by the rollback
                        // when this call owns the transaction.
                        foreach (var p in permissions)
                        {
                            using (var cmd = new MySqlCommand(
                            @"insert into t_role_permissions_limit(Role, Permission) values(@Role, @Permission)"
                            , conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Role", (uint)role);
                                // Each permission needs a Guid value, otherwise .Value throws
                                // InvalidOperationException. A transaction opened by this method
                                // is rolled back on that path before the exception is rethrown.
                                cmd.Parameters.AddWithValue("@Permission", p.Guid.Value.ToByteArray());
                                cmd.ExecuteNonQuery();
                            }
                        }

                    }
                    else   //one domain
                    {
                        // Same replace pattern as above, but both the delete and the inserts are
                        // restricted to the given domain, so other domains' limits for the role
                        // stay untouched.
                        using (var cmd = new MySqlCommand(
                            "delete from t_domain_role_permissions_limit where Role = @Role and Domain = @Domain"
                            , conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Role", (uint)role);
                            cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }
                        // Each row carries the domain, the role as its unsigned integer value, and
                        // the permission Guid as bytes, matching the delete's key.
                        foreach (var p in permissions)
                        {
                            using (var cmd = new MySqlCommand(
                                @"insert into t_domain_role_permissions_limit(Domain, Role, Permission) values(@Domain, @Role, @Permission)"
                                , conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Role", (uint)role);
                                cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Permission", p.Guid.Value.ToByteArray());
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // Commit happens only after every insert succeeded; a joined transaction is
                    // committed by its owner.
                    if (transactioAlone) CommitTransaction(transactionName);
                }
                catch (DomainException e)
                {
                    // Domain errors roll back an owned transaction and pass through unchanged.
                    if (transactioAlone) RollbackTransaction(transactionName);
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Driver errors roll back an owned transaction and are rethrown as
                    // store_UnknownError with the original as inner exception.
                    if (transactioAlone) RollbackTransaction(transactionName);
                    throw new DomainException(DomainExceptionType.store_UnknownError, e);
                }
                catch (Exception)
                {
                    // Any other exception, such as the InvalidOperationException from a permission
                    // without a Guid, also rolls back an owned transaction before propagating.
                    if (transactioAlone) RollbackTransaction(transactionName);
                    throw;
                }
            }
        }
        /// <summary>
        /// Loads users of one domain, optionally one user, with filter, ordering and paging, and
        /// returns one UserInfoBase per result row. The select always includes additional info,
        /// groups and parents, while base data, details and permissions are added only when their
        /// flags are set. includingDomainInfoDetail is not read here.
        /// </summary>
        public async Task<List<UserInfoBase>> GetUserInfoBaseAsync(Guid? domainGuid, Guid? userGuid,
                Dictionary<string, string> filter, Dictionary<string, string> orderBy,
                uint? pageFrom, uint? pageTo,
                bool includingDomainInfoDetail, bool includingUserInfoBaseData, bool includingUserInfoDetail, bool includingPermissions,
                string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<UserInfoBase> ret = new List<UserInfoBase>();
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (var sop = new StoreStatisticsOperator(transactionName, "GetUserInfoBase"))
            {
                try
                {
                    // The column list and the from clause grow together: each optional join adds
                    // its view to fromTable and its columns to columnList.
                    var columnList = new List<string>();
                    var alias = "u";
                    var fromTable = $"t_user {alias}";
                    // The user Id is aliased as UserId so it keeps its own name next to columns
                    // from the joined views.
                    columnList.Add($"{alias}.Id as UserId");
                    if (includingUserInfoBaseData)
                    {
                        // Column names come from the keys of the base-data map and are prefixed
                        // with the user alias.
                        foreach (var d in UserInfoBaseData.UserInfoBaseDataKeys_Map)
                        {
                            columnList.Add($"{alias}.{d.Key}");
                        }
                    }

                    #region include detail info

                    if (includingUserInfoDetail)
                    {
                        // Left joins keep users that have no row in the joined view; their view
                        // columns are then NULL.
                        fromTable = $"{fromTable} left join v_user_details u_d on u_d.User = {alias}.Guid";
                        foreach (var d in UserInfoDetails.UserInfoDetailsKeys_Map)
                        {
                            columnList.Add($"u_d.{d.Key}");
                        }
                    }

                    #endregion

                    #region include detail info - additional INFO

                    // Additional info is always joined and selected under a fixed alias, which the
                    // collection parsing below uses to find it.
                    fromTable = $"{fromTable} left join v_user_additional_info u_ai on u_ai.User = {alias}.Guid";
                    var additionalInfoCAlias = $"_u_aidata";
                    columnList.Add($"u_ai.{AdditionalInfo.AdditionalInfoKeys.ToString()} as {additionalInfoCAlias}");

                    #endregion  

                    #region include detail info - GROUP info

                    // Groups are joined unconditionally as well, read as a single column under the
                    // _u_ginfo alias.
                    fromTable = $"{fromTable} left join v_user_groups u_g on u_g.User = {alias}.Guid";
                    var groupCAlias = $"_u_ginfo";
                    columnList.Add($"u_g.{GroupInfoWithAddedDate.GroupInfoWithAddedDateKeys.ToString()} as {groupCAlias}");

                    #endregion

                    #region permission info

                    // The alias is declared outside the if so that the collection list below can
                    // always name it, even when the permission view was not joined.
                    var permissionCAlias = $"_u_perm";
                    if (includingPermissions)
                    {
                        fromTable = $"{fromTable} left join v_user_permission u_p on u_p.User = {alias}.Guid";
                        columnList.Add($"u_p.{PermissionInfo.PermissionInfoKeys.ToString()} as {permissionCAlias}");
                    }

                    #endregion

                    #region parents

                    // Parents are always joined; their column is aliased _u_parent for the parsing
                    // step.
                    var parentCAlias = $"_u_parent";
                    columnList.Add($"u_par.{GroupParentSimple.GroupParentSimpleKeys.ToString()} as {parentCAlias}");

                    fromTable = $"{fromTable} left join v_user_parents u_par on u_par.User = {alias}.Guid";

                    #endregion

                    // Selecting the bound domain parameter as a column hands the domain Guid to
                    // the row parser together with each user.
                    columnList.Add($"@domain as DomainGuid");

                    Dictionary<string, int> columnMapping;
                    // columnMapping receives the ordinal of each selected column or alias. The
                    // returned builder is then extended with " and ..." conditions: the domain
                    // match, and u.Guid = @userGuid when a user is given.
                    var commandText = MariaDBHelpers.GetSelectBaseString(fromTable, columnList, out columnMapping);

                    //domain filter
                    commandText.Append(" and @domain = u.Domain");
                    //user filter
                    if (userGuid.HasValue) commandText.Append(" and u.Guid = @userGuid");

                    // The filter dictionary is converted to an expression node and rendered into a
                    // WHERE fragment using userInfoEvaluateMap and additionalFilters; a null,
                    // empty or blank result adds no condition, and a non-empty one is wrapped in
                    // parentheses so its own or-terms cannot escape the earlier and-conditions.
                    var strFilter = ((DbExpressionNode) filter)?.Enumerate().Evaluate2WhereString(userInfoEvaluateMap, additionalFilters);
                    if (!String.IsNullOrWhiteSpace(strFilter)) //filters
                    {
                        commandText.Append(" and (" + strFilter + ") ");
                    }

                    //group by
                    commandText.Append(" group by u.Id");

                    //order by
                    var strOrderBy = orderBy.ToStringEnumerateArray().Evaluate2OrderByString(userInfoEvaluateMap);
                    // The group by u.Id ahead of this line keeps one row per user even when joined
                    // views match several rows. An order clause is added only when orderBy renders
                    // to non-blank text. Paging follows: pageFrom 20 with pageTo 29 gives "limit
                    // 20, 10", pageFrom 0 without pageTo gives "limit 0, 1000", and pageTo alone
                    // adds no limit.
                    if (!String.IsNullOrWhiteSpace(strOrderBy)) commandText.Append($" order by {strOrderBy}");

                    //paging
                    if (pageFrom.HasValue) commandText.Append($" limit {pageFrom.Value}, {(pageTo.HasValue ? (pageTo - pageFrom + 1) : 1000)}");

                    // The flag is read before the connection is fetched so the finally block knows
                    // whether the connection belongs to a caller's transaction.
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(
                        commandText.ToString(), conn, tran))
                    {
                        // domainGuid must have a value here; a null one makes .Value throw
                        // InvalidOperationException, which neither catch handles, so it propagates
                        // after the finally block closes an unshared connection.
                        cmd.Parameters.AddWithValue("@domain", domainGuid.Value.ToByteArray());
                        if (userGuid.HasValue)
                        {
                            cmd.Parameters.AddWithValue("@userGuid", userGuid.Value.ToByteArray());
                        }

                        // Rows are read one at a time, and each produces exactly one UserInfoBase
                        // in the result.
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                var ub = new UserInfoBase();
                                // Scalar columns are copied into the model by name through
                                // columnMapping and userInfoEvaluateMap.
                                await ub.ParseReaderRowToModel(reader, columnMapping, userInfoEvaluateMap);
                                // Each tuple names an aggregated column alias and a setter that
                                // stores the parsed list on the user; the true flag is passed for
                                // every entry.
                                await reader.ParseArrayAsModelList(columnMapping, new List<(string alias, bool addOwnerContext_User, Action<UserInfoBase, object> assignCollectiton)> {
                                    (additionalInfoCAlias, true, (u, c) => u.AdditionalInfo = (List<AdditionalInfo>) c),
                                    (groupCAlias, true, (u, c) => u.Groups = (List<GroupInfoWithAddedDate>) c),
                                    (parentCAlias, true, (u, c) => u.Parents = (List<GroupParentSimple>) c),
                                    (permissionCAlias, true, (u, c) => u.Permissions = (List<PermissionInfo>) c)
                                }).ConfigureAwait(false);

                                ret.Add(ub);
                            }
                        }
                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.store_UnknownError, e);
                }
                finally
                {
                    // Only a connection that is not owned by a registered transaction is closed
                    // and disposed; otherwise it stays open for the transaction's later commands.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns authentication records, optionally narrowed by user, by type and by domain; with
        /// all three absent it reads every row the base select yields from t_user_auth. Each record
        /// gets its owner context and, when it has an end date, its remaining lifetime.
        /// </summary>
        public async Task<List<AuthInfo>> GetUserAuthInfoAsync(UserInfoBase user, AuthInfo.AuthInfoKeys_Type? type, Guid? domainGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<AuthInfo> ret = new List<AuthInfo>();
            #region guard

            // A null user is allowed and means any user, but a given user must carry a Guid
            // because it is bound as the @user value.
            if (user != null)
                if (!user.Guid.HasValue)
                    throw new DomainException(DomainExceptionType.store_UnknownError, $"{nameof(UserInfoBase)}.{nameof(UserInfoBase.Guid)} can't be null");
            #endregion

            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (var sop = new StoreStatisticsOperator(transactionName, "GetUserAuthInfo"))
            {
                try
                {
                    Dictionary<string, int> columnMapping;
                    // Same base select helper as the history query, reading the current table with
                    // the flag set to false.
                    var commandText = GetSelectBaseStringUserAuth("t_user_auth", false, out columnMapping);

                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    // Each optional filter appends one and-condition and its parameter together,
                    // so the text and the parameter list stay in step.
                    if (user != null)
                    {
                        commandText.Append($" and user = @user");
                        parameters.Add(new MySqlParameter("@user", user.Guid.Value.ToByteArray()));
                    }

                    if (type.HasValue)
                    {
                        commandText.Append($" and type = @type");
                        parameters.Add(new MySqlParameter("@type", (uint)type.Value));
                    }

                    // Domain narrowing goes through t_user, keeping only records whose userId
                    // belongs to a user of that domain.
                    if (domainGuid.HasValue)
                    {
                        commandText.Append($" and userId in (select id from t_user where domain = @domain)");
                        parameters.Add(new MySqlParameter("@domain", domainGuid.Value.ToByteArray()));
                    }

                    // As in the other readers, the transaction flag decides in finally whether the
                    // connection is closed here.
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(
                        commandText.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                var ai = new AuthInfo();
                                await ai.ParseReaderRowToModel(reader, columnMapping);

                                // With a known user the owner context is copied from it and no
                                // column is read; without one the user comes from the row's User
                                // column.
                                if (user != null)
                                {
                                    ai.OwnerContext_User = user.Guid.Value;
                                    ai.OwnerContext_Domain = user.OwnerContext_Domain;
                                }
                                else
                                {
                                    // columnMapping["User"] throws KeyNotFoundException if the
                                    // base select does not return a User column.
                                    ai.OwnerContext_User = reader.GetGuid(columnMapping["User"]);
                                }

                                // The requested domain fills in the owner domain only when it is
                                // still Guid.Empty, so a domain copied from the user is kept.
                                if (domainGuid.HasValue && ai.OwnerContext_Domain == Guid.Empty)
                                {
                                    ai.OwnerContext_Domain = domainGuid.Value;
                                }

                                // ExpireIn is ValidTo minus the current UTC time: ValidTo 10:00
                                // with now 09:30 gives 30 minutes, and an already passed ValidTo
                                // gives a negative span.
                                if (ai.ValidTo.HasValue) ai.ExpireIn = ai.ValidTo.Value.Subtract(DateTime.UtcNow);

                                ret.Add(ai);
                            }
                        }
                    }

                    // Returning inside the try still runs the finally block, so an unshared
                    // connection is closed before the caller gets the list.
                    return ret;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.store_UnknownError, e);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Returns the history records of one user from t_user_auth_history, each stamped with that
        /// user's Guid and owner domain.
        /// </summary>
        public async Task<List<AuthInfo>> GetUserAuthHistoryInfoAsync(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<AuthInfo> ret = new List<AuthInfo>();
            #region guard
            // user itself must not be null; its Guid is dereferenced here, before any query.
            if (!user.Guid.HasValue)
                throw new DomainException(DomainExceptionType.store_UnknownError, $"{nameof(UserInfoBase)}.{nameof(UserInfoBase.Guid)} can't be null");
            #endregion

            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (var sop = new StoreStatisticsOperator(transactionName, "GetUserAuthHistoryInfo"))
            {
                try
                {
                    Dictionary<string, int> columnMapping;
                    // Same base select as the current auth records, reading the history table with
                    // the flag set to true.
                    var commandText = GetSelectBaseStringUserAuth("t_user_auth_history", true, out columnMapping);

                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    commandText.Append($" and user = @user");
                    parameters.Add(new MySqlParameter("@user", user.Guid.Value.ToByteArray()));

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(
                        commandText.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                var ai = new AuthInfo();
                                await ai.ParseReaderRowToModel(reader, columnMapping);

                                // The owner context always comes from the passed user, since every
                                // row was selected for that user.
                                ai.OwnerContext_User = user.Guid.Value;
                                ai.OwnerContext_Domain = user.OwnerContext_Domain;

                                ret.Add(ai);
                            }
                        }
                    }

                    return ret;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.store_UnknownError, e);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Returns each group linked to the user together with the time the link was created, null
        /// when none is stored.
        /// </summary>
        public async Task<List<Tuple<Guid, DateTime?>>> GetUserParentGroupsAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var sop = new StoreStatisticsOperator(transactionName, "GetUserParentGroups"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;

                try
                {
                    List<Tuple<Guid, DateTime?>> result = new List<Tuple<Guid, DateTime?>>(); 
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(
                        "select ug.Group, ug.RelationCreated from t_user_group ug where ug.User = @User"
                        , conn, tran))
                    {
                        // The Guid is bound as its byte array form, as in every other Guid
                        // parameter in these queries.
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                        using (System.Data.Common.DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                DateTime? relationCreated = null;
                                // Column 1 may be NULL; reading it without this check would throw,
                                // so the date is left null instead.
                                if(!reader.IsDBNull(1))
                                {
                                    relationCreated = reader.GetDateTime(1);
                                }

                                result.Add(
                                    new Tuple<Guid, DateTime?>(reader.GetGuid(0), relationCreated)
                                    );
                            }
                        }
                    }

                    return result;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.store_UnknownError, e);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();                       
                    }
                }
            }
        }
        /// <summary>
        /// Maps each domain of the user to a role, taking the first non-null of the user's direct
        /// domain role, the role of a group the user is in, and the domain's role permission limit.
        /// The inner comparison in the WHERE clause drops every row without a matching r2 row,
        /// because comparing NULL yields no match.
        /// </summary>
        public async Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetUserExternalDomainsFromRoleAsync(Guid userGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var sop = new StoreStatisticsOperator(transactionName, "GetUserExternalDomainsFromRole"))
            {
                Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> result = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;

                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(
                        @"
                        SELECT distinct u.Domain, coalesce(r1.Role,g.Role,r2.Role) as Role
                        FROM t_user u
                        left join t_domain_user_role r1 on u.id = r1.user
                        left join t_user_group ug on ug.user = u.id
                        left join t_domain_group g on ug.group = g.id
                        left join t_domain_role_permissions_limit r2 on u.Domain = r2.Domain
                        WHERE u.Guid = @Guid and r2.role != 'User'", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Guid", userGuid.ToByteArray());
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                // distinct applies to the domain and role pair, so one domain with
                                // two different roles gives two rows; the second Add of the same
                                // key throws ArgumentException, which no catch here handles.
                                result.Add(
                                    reader.GetGuid(0),
                                    (DomainInfoRole.DomainInfoRoleKeys_Role)reader.GetUInt32(1));
                            }
                        }
                    }
                    return result;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.store_UnknownError, e);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the user's metadata rows from v_metadata, optionally for one application Id, and
        /// groups them per application into UserMetadataInfo items. Each row is parsed twice, once
        /// as application info and once as a metadata entry.
        /// </summary>
        public async Task<List<UserMetadataInfo>> GetUserMetadataInfoAsync(Guid userGuid, uint? appId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var sop = new StoreStatisticsOperator(transactionName, "GetUserMetadataInfo"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;

                try
                {
                    var columns = new List<string>();

                    // One column per metadata key enum value, followed by the application columns
                    // Id, Domain and Name.
                    foreach (UserMetadataInfoData.UserMetadataInfoDataKeys c in DataModelHelpers.EnumGetValues<UserMetadataInfoData.UserMetadataInfoDataKeys>())
                        columns.Add(c.ToString());
                    columns.Add("Id");
                    columns.Add("Domain");
                    columns.Add("Name");

                    Dictionary<string, int> columnMapping;
                    StringBuilder commandText = MariaDBHelpers.GetSelectBaseString("v_metadata", columns, out columnMapping);

                    // The base select is extended with the user condition, plus the application Id
                    // condition when appId is given.
                    commandText.Append(" and  User = @User");
                    if (appId.HasValue)
                    {
                        commandText.Append(" and Id = @Id");
                    }
                    // Rows are grouped by application Id: for example rows (app 3, m1), (app 3,
                    // m2), (app 5, m3) give two entries, app 3 with [m1, m2] and app 5 with [m3].
                    Dictionary<uint, Tuple<ApplicationInfo, List<UserMetadataInfoData>>> metadata = new Dictionary<uint, Tuple<ApplicationInfo, List<UserMetadataInfoData>>>();
                    Guid domain = Guid.Empty;

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(
                        commandText.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                        if (appId.HasValue)
                        {
                            cmd.Parameters.AddWithValue("@Id", appId.Value);
                        }

                        using (System.Data.Common.DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                ApplicationInfo appInfo = new ApplicationInfo();
                                UserMetadataInfoData mid = new UserMetadataInfoData();

                                await appInfo.ParseReaderRowToModel(reader, columnMapping);
                                // The Guid is cleared on the application info after parsing, so
                                // returned items carry no application Guid from this row.
                                appInfo.Guid = null;

                                await mid.ParseReaderRowToModel(reader, columnMapping);

                                // The domain is read from the first row and reused for every item;
                                // with no rows it stays Guid.Empty and no item is created.
                                if (domain == Guid.Empty)
                                {
                                    domain = reader.GetGuid(columnMapping["Domain"]);
                                }
                                // Id must be present on every row; a null Id makes .Value throw
                                // InvalidOperationException.
                                uint appIdKey = appInfo.Id.Value;
                                if (!metadata.ContainsKey(appIdKey))
                                {
                                    metadata.Add(appIdKey, new Tuple<ApplicationInfo, List<UserMetadataInfoData>>(
                                        appInfo, new List<UserMetadataInfoData>()));
                                }
                                metadata[appIdKey].Item2.Add(mid);
                            }
                        }
                    }
                    // The first row seen for an application supplies its ApplicationInfo, and
                    // every row for it contributes one metadata entry.
                    List<UserMetadataInfo> ret = new List<UserMetadataInfo>(metadata.Count);
                    foreach (var appIdKey in metadata)
                    {
                        ret.Add(new UserMetadataInfo()
                        {
                            ApplicationInfo = appIdKey.Value.Item1,
                            OwnerContext_Domain = domain,
                            OwnerContext_User = userGuid,
                            Metadata = appIdKey.Value.Item2
                        });
                    }
                    return ret;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.store_UnknownError, e);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();                        
                    }
                }
            }
        }
    }
}
