/*
 * Writes group data to a MariaDB store through MySql.Data commands. It creates groups, links
 * groups to domains with a role, nests groups under parent groups, moves a group to another domain
 * along with its permission differences, deletes a group with all its link rows, and clears a
 * group's per-domain permission differences. Each method checks IsTransactionSet for the caller's
 * transaction name, gets the connection and transaction pair from GetConn, runs parameterized
 * commands, and wraps MySqlException in a DomainException of type DatabaseError. InsertGroupAsync,
 * MoveGroupToAnotherDomainAsync and DeleteGroupAsync open a transaction of their own when none is
 * set, and commit or roll back only that one. The other methods close the connection themselves
 * when no caller transaction exists. Every Guid is written as the byte array from
 * Guid.ToByteArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;

using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Creates a group row in t_group, then a t_domain_group_role row linking it to a domain
        /// with a role, and returns the group Guid. The Guid may be generated here.
        /// </summary>
        public async Task<Guid> InsertGroupAsync(GroupInfo groupInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // When the caller's transaction name is not registered, this method starts its own
            // transaction so that both inserts commit or roll back together. existedTransaction
            // later decides who commits.
            var existedTransaction = IsTransactionSet(transactionName);
            if (existedTransaction == false)
            {
                // A fresh Guid is appended to the method name, so two concurrent calls get
                // distinct transaction names.
                transactionName = "InsertGroupAsync" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            // The scope is opened after transactionName may have been replaced, so it uses the
            // generated name when this method owns the transaction.
            using (new Helpers.StoreStatisticsOperator(transactionName, "InsertGroup"))
            {
                try
                {
                    // The t_group insert below is built from GroupDetail. The check sits inside
                    // the try, so a self-started transaction is rolled back before the exception
                    // propagates.
                    if (groupInfo.GroupDetail == null)
                        throw new DomainException(DomainExceptionType.DatabaseError, "GroupDetail can't be null");

                    // A null or empty Guid is replaced in the caller's own groupInfo object, so
                    // the value returned at the end matches what was inserted.
                    if (groupInfo.Guid == null || groupInfo.Guid == Guid.Empty)
                        groupInfo.Guid = Guid.NewGuid();

                    // The domain comes from DomainInfoRole.DomainInfo when present; otherwise the
                    // group is placed in OwnerContext_Domain.
                    Guid? domainGuid = null;
                    if (groupInfo.DomainInfoRole.DomainInfo == null)
                        domainGuid = groupInfo.OwnerContext_Domain; //add to the owner domain
                    else
                        domainGuid = groupInfo.DomainInfoRole.DomainInfo.Guid;


                    // Reached only when neither source gave a domain Guid.
                    if (domainGuid == null)
                        throw new DomainException(DomainExceptionType.DatabaseError, "Domain not found");

                    // Item1 of the result is used as the SQL text and Item2 as the parameter list.
                    // The extra pair supplies the Domain column as the domain Guid's bytes.
                    var keyValues = groupInfo.GroupDetail.GetInsertBaseString("t_group", null, new List<GroupDetail.GroupDetailKeys>() { GroupDetail.GroupDetailKeys.GroupType  }
                    , null
                    , new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Domain", domainGuid.Value.ToByteArray()) }
                    );

                    
                    // GetConn hands back the connection and transaction registered under
                    // transactionName. Both commands must use this pair to take part in the same
                    // transaction.
                    var conn_tran = GetConn(transactionName);
                    var conn = conn_tran.Item1;
                    var tran = conn_tran.Item2;

                    using (var cmd = new MySqlCommand(keyValues.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(keyValues.Item2.ToArray());

                        // Exactly one inserted row is expected. Any other count throws, which
                        // triggers the rollback path when this method owns the transaction.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.DatabaseError, "Update operation didn't affect no one row");
                    }

                    // The second insert ties the new group to its domain. The role enum value is
                    // stored as an unsigned integer.
                    using (var cmd = new MySqlCommand("insert into t_domain_group_role (Domain, `Group`, Role) values (@Domain, @Group, @Role)", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Role", (uint)groupInfo.DomainInfoRole.Role.Value);

                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.DatabaseError, "Update operation didn't affect no one row");
                    }

                    // Commits only a transaction this method started; a caller-supplied
                    // transaction is left for the caller to commit.
                    if (existedTransaction == false)
                        CommitTransaction(transactionName);

                    return groupInfo.Guid.Value;
                }
                catch (DomainException ex)
                {
                    // Rolls back only a self-started transaction. With a caller transaction the
                    // exception is rethrown and the caller decides.
                    if (existedTransaction == false)
                        RollbackTransaction(transactionName);

                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (existedTransaction == false)
                        RollbackTransaction(transactionName);

                    // Database errors reach callers as the same DomainException type used for
                    // validation errors, with the MySqlException kept as the inner cause.
                    throw new DomainException(DomainExceptionType.DatabaseError, ex);
                }
            }
        }

        /// <summary>
        /// Records that group is a child of parentGroup by inserting one t_group_group row stamped
        /// with the current UTC time. It starts no transaction of its own.
        /// </summary>
        public async Task AssignGroupToGroupAsync(Guid group, Guid parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool existedTransaction = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new Helpers.StoreStatisticsOperator(transactionName, "AssignGroupToGroup"))
            {
                try
                {
                    // Checked inside the try so the finally block knows whether the connection
                    // belongs to a caller's transaction.
                    existedTransaction = IsTransactionSet(transactionName);
                    var conn_tran = GetConn(transactionName);
                    conn = conn_tran.Item1;
                    tran = conn_tran.Item2;


                    // Parameter names are bound by name, so the order of the AddWithValue calls
                    // need not match the column order.
                    using (var cmd = new MySqlCommand("insert into t_group_group (GroupChild, GroupParent, RelationCreated) values ( @GroupChild, @GroupParent, @Date)", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@GroupParent", parentGroup.ToByteArray());
                        cmd.Parameters.AddWithValue("@GroupChild", group.ToByteArray());
                        // UTC is stored, so RelationCreated does not depend on the server's local
                        // time zone.
                        cmd.Parameters.AddWithValue("@Date", DateTime.UtcNow );

                        // One row must be inserted, otherwise a DatabaseError is raised.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.DatabaseError, "Update operation didn't affect no one row");
                    }

                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DatabaseError, ex);
                }
                finally
                {
                    // A connection is closed and disposed only when no caller transaction owns it,
                    // so a shared transaction stays usable for later steps. The null check covers
                    // a failure in GetConn before conn was set.
                    if (existedTransaction == false && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Moves a group from OwnerContext_Domain to newDomainGuid by rewriting its t_group row and
        /// its domain-role row. It can optionally carry permission differences across, then drops
        /// the old domain's differences and can detach the group from parent groups.
        /// </summary>
        public async Task MoveGroupToAnotherDomainAsync(GroupInfo groupInfo, Guid newDomainGuid, Boolean moveGroupPermissions, Boolean removeGroupFromOldDomainGroups, string transactionName, AuditMessageCtx auditMessageCtx)
        {


            // Same own-transaction pattern as InsertGroupAsync, so all updates and deletes below
            // succeed or fail together.
            var existedTransaction = IsTransactionSet(transactionName);
            if (existedTransaction == false)
            {
                transactionName = "MoveGroupToAnotherDomainAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            using (new Helpers.StoreStatisticsOperator(transactionName, "MoveGroupToAnotherDomain"))
            {
                try
                {

                    var conn_tran = GetConn(transactionName);
                    var conn = conn_tran.Item1;
                    var tran = conn_tran.Item2;

                    // The group must exist; zero matched rows throw and roll back a self-started
                    // transaction.
                    using (var cmd = new MySqlCommand("update t_group set Domain = @Domain where Guid = @Guid", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Guid", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());

                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.DatabaseError, "Update operation didn't affect no one row");
                    }

                    // Only the role row for the old domain moves. Rows linking the group to other
                    // domains are untouched, and exactly one old-domain row must match.
                    using (var cmd = new MySqlCommand("update t_domain_group_role set Domain = @Domain where `Group` = @Group and Domain = @OldDomain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@OldDomain", groupInfo.OwnerContext_Domain.ToByteArray());

                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.DatabaseError, "Update operation didn't affect no one row");
                    }

                    // Copies the group's permission differences from the old domain into the new
                    // one, skipping permissions the new domain already has.
                    if (moveGroupPermissions == true)
                    {
                        List<Permission> permissionsInNewDomain = new List<Permission>();

                        // Collects permissions already set for this group in the new domain, so
                        // they are not inserted twice.
                        using (var cmd = new MySqlCommand("select Permission from t_group_permissions_diff where `Group` = @Group and Domain = @Domain", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());

                            using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                            {
                                while (await reader.ReadAsync())
                                    permissionsInNewDomain.Add(PermissionDataBase.GetPermission(reader.GetGuid(0)));
                            }
                        }

                        // Reads the old domain's entries with their State, so each copied entry
                        // keeps its state value.
                        List<Tuple<Permission,UInt32>> permissionsInOldDomain = new List<Tuple<Permission, uint>>();
                        using (var cmd = new MySqlCommand("select Permission, State from t_group_permissions_diff where `Group` = @Group and Domain = @Domain", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", groupInfo.OwnerContext_Domain.ToByteArray());

                            using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                            {
                                while (await reader.ReadAsync())
                                    permissionsInOldDomain.Add(new Tuple<Permission, uint>(PermissionDataBase.GetPermission(reader.GetGuid(0)), reader.GetUInt32(1)));
                            }
                        }

                        // Example: old domain holds A with State 1 and B with State 2, and the new
                        // domain already holds B. Only A is inserted, with State 1, and B keeps
                        // its existing new-domain State.
                        foreach (var permForInsert in permissionsInOldDomain)
                        {
                            // Matching uses Permission.Equals against each entry of the new-domain
                            // list.
                            if (permissionsInNewDomain.FirstOrDefault(x => x.Equals(permForInsert.Item1)) == null)
                            {
                                using (var cmd = new MySqlCommand("insert into t_group_permissions_diff (`Group`, Permission, Domain, State) values (@Group, @Permission, @Domain, @State)", conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                                    cmd.Parameters.AddWithValue("@Permission", permForInsert.Item1.Guid.ToByteArray());
                                    cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                                    cmd.Parameters.AddWithValue("@State", permForInsert.Item2);

                                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                                    {
                                        while (await reader.ReadAsync())
                                            permissionsInNewDomain.Add(PermissionDataBase.GetPermission(reader.GetGuid(0)));
                                    }
                                }
                            }
                        }

                    }

                    // The old domain's differences are removed whether or not they were copied.
                    // This runs after the copy step, which must read them first. The affected row
                    // count is not checked, so having none is fine.
                    using (var cmd = new MySqlCommand("delete from t_group_permissions_diff where `Group` = @Group and Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", groupInfo.OwnerContext_Domain.ToByteArray());

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                    //remove group from other domain groups
                    if (removeGroupFromOldDomainGroups == true)
                        using (var cmd = new MySqlCommand("delete from t_group_group where GroupChild = @Group and GroupParentId in (select Id from t_group where Domain = @Domain)", conn, tran))
                        {
                            // Only parent links whose parent group is in the old domain are
                            // targeted; links to parents in other domains are kept.
                            cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", groupInfo.OwnerContext_Domain.ToByteArray());

                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }



                    // Commits only a self-started transaction; otherwise the caller's transaction
                    // stays open.
                    if (existedTransaction == false)
                        CommitTransaction(transactionName);

                }
                catch (DomainException ex)
                {
                    // A self-started transaction is rolled back on any domain or database error,
                    // undoing every update and delete above.
                    if (existedTransaction == false)
                        RollbackTransaction(transactionName);

                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (existedTransaction == false)
                        RollbackTransaction(transactionName);

                    throw new DomainException(DomainExceptionType.DatabaseError, ex);
                }
            }
        }

        /// <summary>
        /// Adds one more t_domain_group_role row giving an existing group a role in the given
        /// domain. It starts no transaction of its own.
        /// </summary>
        public async Task AddGroupToDomainAsync(GroupInfo groupInfo, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool existedTransaction = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new Helpers.StoreStatisticsOperator(transactionName, "AddGroupToDomain"))
            {
                try
                {
                    // Determined before validation, so the finally block closes a connection
                    // opened here even when validation fails.
                    existedTransaction = IsTransactionSet(transactionName);
                    var conn_tran = GetConn(transactionName);
                    conn = conn_tran.Item1;
                    tran = conn_tran.Item2;

                    // Every value needed by the insert is checked up front and reported as one
                    // DomainException.
                    if (domainInfoRole.DomainInfo == null || domainInfoRole.DomainInfo.Guid == null || groupInfo.Guid == null || domainInfoRole.Role == null)
                        throw new DomainException(DomainExceptionType.DatabaseError, "Input data in domainInfoRole and groupInfo can't be null");

                    using (var cmd = new MySqlCommand("insert into t_domain_group_role (Domain, `Group`, Role) values (@Domain, @Group, @Role)", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainInfoRole.DomainInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Role", (uint)domainInfoRole.Role.Value);

                        // Exactly one row must be inserted.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.DatabaseError, "Update operation didn't affect no one row");
                    }

                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DatabaseError, ex);
                }
                finally
                {
                    // As in the other methods without their own transaction, only a connection not
                    // tied to a caller transaction is closed.
                    if (existedTransaction == false && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Removes a group and every row that refers to it, inside one transaction that is
        /// self-started when none is given.
        /// </summary>
        public async Task DeleteGroupAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            // Own-transaction pattern, so a partial delete across the six tables is rolled back on
            // error.
            var existedTransaction = IsTransactionSet(transactionName);
            if (existedTransaction == false)
            {
                transactionName = "DeleteGroupAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            using (new Helpers.StoreStatisticsOperator(transactionName, "DeleteGroup"))
            {
                try
                {
                    // Each entry holds SQL text and one parameter for the group Guid. Referring
                    // rows come first and the t_group row itself last.
                    var commands = new Tuple<string, MySqlParameter>[6];
                    //delete from t_group_permissions_diff where `Group` = @Group
                    commands[0] = MariaDBHelpers.GetDeleteBaseString("t_group_permissions_diff", "`Group`", groupGuid);
                    //delete from t_domain_group_role where `Group` = @Group
                    commands[1] = MariaDBHelpers.GetDeleteBaseString("t_domain_group_role", "`Group`", groupGuid);
                    //delete from t_user_group where `Group` = @Group
                    commands[2] = MariaDBHelpers.GetDeleteBaseString("t_user_group", "`Group`", groupGuid);
                    //delete from t_group_group where GroupParent = @Group
                    commands[3] = MariaDBHelpers.GetDeleteBaseString("t_group_group", "GroupParent", groupGuid);
                    //delete from t_group_group where GroupChild = @Group
                    commands[4] = MariaDBHelpers.GetDeleteBaseString("t_group_group", "GroupChild", groupGuid);
                    //delete from t_group where Guid = @Group
                    commands[5] = MariaDBHelpers.GetDeleteBaseString("t_group", "Guid", groupGuid);


                    var conn_tran = GetConn(transactionName);
                    var conn = conn_tran.Item1;
                    var tran = conn_tran.Item2;

                    // No row counts are checked, so tables without matching rows are skipped
                    // silently, and deleting an unknown Guid completes without error.
                    for (int i = 0; i < commands.Length; i++)
                        using (var cmd = new MySqlCommand(commands[i].Item1, conn, tran))
                        {
                            // Each command gets only the single parameter built for it.
                            cmd.Parameters.Add(commands[i].Item2);
                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }

                    // Commits only a self-started transaction.
                    if (existedTransaction == false)
                        CommitTransaction(transactionName);
                }
                catch (DomainException ex)
                {
                    if (existedTransaction == false)
                        RollbackTransaction(transactionName);

                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (existedTransaction == false)
                        RollbackTransaction(transactionName);

                    throw new DomainException(DomainExceptionType.DatabaseError, ex);
                }
            }
        }


        /// <summary>
        /// Deletes the single t_group_group link between group and parentGroup. It starts no
        /// transaction of its own.
        /// </summary>
        public async Task RemoveGroupFromGroupAsync(Guid group, Guid parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool existedTransaction = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new Helpers.StoreStatisticsOperator(transactionName, "RemoveGroupFromGroup"))
            {
                try
                {
                    existedTransaction = IsTransactionSet(transactionName);
                    var conn_tran = GetConn(transactionName);
                    conn = conn_tran.Item1;
                    tran = conn_tran.Item2;


                    using (var cmd = new MySqlCommand("delete from t_group_group where GroupParent = @GroupParent and GroupChild = @GroupChild", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@GroupParent", parentGroup.ToByteArray());
                        cmd.Parameters.AddWithValue("@GroupChild", group.ToByteArray());

                        // Exactly one link must be deleted, so removing a link that does not exist
                        // raises a DatabaseError.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.DatabaseError, "Update operation didn't affect no one row");
                    }

                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DatabaseError, ex);
                }
                finally
                {
                    // Closes the connection only when it is not part of a caller's transaction.
                    if (existedTransaction == false && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }


        /// <summary>
        /// Deletes all permission-difference rows for one group in one domain. It starts no
        /// transaction of its own.
        /// </summary>
        public async Task ClearGroupDiffPermissionsAsync(Guid groupGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool existedTransaction = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new Helpers.StoreStatisticsOperator(transactionName, "ClearGroupDiffPermissions"))
            {
                try
                {
                    existedTransaction = IsTransactionSet(transactionName);
                    var conn_tran = GetConn(transactionName);
                    conn = conn_tran.Item1;
                    tran = conn_tran.Item2;


                    using (var cmd = new MySqlCommand("delete from t_group_permissions_diff where `Group` = @Group and Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());

                        // The row count is ignored, so clearing a group with no differences in
                        // that domain succeeds.
                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DatabaseError, ex);
                }
                finally
                {
                    // Closes the connection only when it is not part of a caller's transaction.
                    if (existedTransaction == false && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }
    }
}
