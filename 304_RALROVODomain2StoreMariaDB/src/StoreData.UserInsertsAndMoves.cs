/*
 * Writes users and their links to a MariaDB database with MySql.Data commands. It inserts users
 * with their domain role, auth records and history copies of those, and group memberships; it also
 * changes a user's domain role and moves a user, with their permission diffs, to another domain.
 * Each method asks IsTransactionSet about the given transaction name. MoveUserToAnotherDomainAsync
 * and InsertUserAsync otherwise start their own transaction under a generated name and commit or
 * roll it back themselves, while the other methods only close the connection from GetConn in
 * finally. Each single-row write must affect exactly one row or DomainException is thrown, and
 * MySqlException is rewrapped as DomainException of type DataModelIsIncorrect.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB
{
    /// <summary>
    /// Эта часть partial класса StoreData реализует методы управления пользователями
    /// необходимых для реализации I_DS_API_InternalStore
    /// </summary>
    partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Moves a user from the domain in userInfoBase.OwnerContext_Domain to newDomainGuid. It
        /// rewrites t_user and the user's t_domain_user_role row, optionally copies permission
        /// diffs, always deletes the old domain's diffs and optionally drops memberships in the old
        /// domain's groups. All steps share one connection and transaction, so a failure in any of
        /// them rolls back the earlier ones when this method owns the transaction. auditMessageCtx
        /// is not used in the body.
        /// </summary>
        public async Task MoveUserToAnotherDomainAsync(UserInfoBase userInfoBase, Guid newDomainGuid, bool moveUserPermissions, bool removeUserFromOldDomainGroups
            , string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Checked before anything else, because the answer decides both whether a transaction
            // is started here and whether this method commits or rolls back at the end.
            var isTransactionSet = IsTransactionSet(transactionName);

            if (!isTransactionSet)
            {
                // The random suffix makes the generated name unique, so parallel calls never share
                // a transaction, and the same name is then passed to GetConn, CommitTransaction
                // and RollbackTransaction.
                transactionName = "MoveUserToAnotherDomainAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            // Wraps the whole body in a StoreStatisticsOperator labelled with the operation name;
            // the using disposes it when the block ends, including when an exception leaves the
            // block.
            using (new StoreStatisticsOperator(transactionName, "MoveUserToAnotherDomain"))
            {
                try
                {
                    var connAndTran = GetConn(transactionName);
                    var conn = connAndTran.Item1;
                    var tran = connAndTran.Item2;

                    var cmdText = @"update t_user set Domain = @Domain where Guid = @Guid";
                    using (MySqlCommand cmd = new MySqlCommand(cmdText, conn, tran))
                    {
                        // userInfoBase.Guid must have a value here; Guids are bound as ToByteArray
                        // byte arrays, the same form used for every key in this class.
                        cmd.Parameters.AddWithValue("@Guid", userInfoBase.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());

                        // A count other than 1 means the user Guid was not found in t_user, for
                        // example 0 for an unknown user, and the DomainException below triggers
                        // the rollback in the catch.
                        if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1)
                            throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Update operation didn't affect no one row");
                    }

                    // The OldDomain condition limits the change to the role row of the domain the
                    // user is leaving; if the user has no role row there, the count is 0 and the
                    // move fails.
                    cmdText = @"update t_domain_user_role set Domain = @Domain where User = @User and Domain = @OldDomain";
                    using (MySqlCommand cmd = new MySqlCommand(cmdText, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@OldDomain", userInfoBase.OwnerContext_Domain.ToByteArray());

                        if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1)
                            throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Update operation didn't affect no one row");
                    }

                    // When moveUserPermissions is false this block is skipped, but the old
                    // domain's diffs are still deleted below, so the user ends up with no diffs in
                    // either domain unless some already existed in the new one.
                    if (moveUserPermissions)
                    {
                        // Permissions the user already has in the new domain; these are kept as
                        // they are and are not overwritten by the old domain's rows.
                        var permissionsInNewDomain = new List<Permission>();
                        cmdText = @"select Permission from t_user_permissions_diff where User = @User and Domain = @Domain";
                        using (MySqlCommand cmd = new MySqlCommand(cmdText, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());

                            using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                                while (await reader.ReadAsync())
                                    permissionsInNewDomain.Add(PermissionDataBase.GetPermission(reader.GetGuid(0)));
                        }

                        // Each entry pairs a permission with its stored State, so the copied rows
                        // keep the same State they had in the old domain.
                        var permissionsInOldDomain = new List<Tuple<Permission, UInt32>>();
                        cmdText = @"select Permission, State from t_user_permissions_diff where User = @User and Domain = @Domain";
                        using (MySqlCommand cmd = new MySqlCommand(cmdText, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", userInfoBase.OwnerContext_Domain.ToByteArray());

                            using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                                while (await reader.ReadAsync())
                                    permissionsInOldDomain.Add(new Tuple<Permission, UInt32>(PermissionDataBase.GetPermission(reader.GetGuid(0)), reader.GetUInt32(1)));
                        }

                        // Example: the old domain holds A with State 1 and B with State 0, and the
                        // new domain already holds B. A is inserted into the new domain with State
                        // 1; B is skipped, and the new domain's B keeps its own State.
                        foreach (var permForInsert in permissionsInOldDomain)
                        {
                            // Matching uses Permission.Equals on the objects returned by
                            // PermissionDataBase.GetPermission, not a raw Guid comparison.
                            if (permissionsInNewDomain.FirstOrDefault(x => x.Equals(permForInsert.Item1)) == null)
                            {
                                cmdText = @"insert into t_user_permissions_diff (User, Permission, Domain, State) values (@User, @Permission, @Domain, @State)";
                                using (MySqlCommand cmd = new MySqlCommand(cmdText, conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                                    cmd.Parameters.AddWithValue("@Permission", permForInsert.Item1.Guid.ToByteArray());
                                    cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                                    cmd.Parameters.AddWithValue("@State", permForInsert.Item2);

                                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                                        while (await reader.ReadAsync())
                                            permissionsInNewDomain.Add(PermissionDataBase.GetPermission(reader.GetGuid(0)));

                                }
                            }
                        }
                    }

                    // Runs whether or not permissions were copied, so after this step the old
                    // domain holds no diff rows for the user.
                    cmdText = @"delete from t_user_permissions_diff where User = @User and Domain = @Domain";
                    using (MySqlCommand cmd = new MySqlCommand(cmdText, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", userInfoBase.OwnerContext_Domain.ToByteArray());

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                    // Group membership is found through t_group.Domain, so only groups owned by
                    // the old domain are affected; groups in other domains stay.
                    if (removeUserFromOldDomainGroups)
                    {
                        cmdText = @"delete from t_user_group where User = @User and GroupId in (select Id from t_group where Domain = @Domain)";
                        using (MySqlCommand cmd = new MySqlCommand(cmdText, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", userInfoBase.OwnerContext_Domain.ToByteArray());

                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }
                    }

                    // Commits only the transaction this method started; a caller's transaction is
                    // left for the caller to finish.
                    if (!isTransactionSet)
                        CommitTransaction(transactionName);
                }
                catch (DomainException e)
                {
                    // никуда не проходим, все что надо - это отменить транзакцию внутреннюю, если была!
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName);

                    // Rethrown after the rollback so the caller still sees the original
                    // DomainException.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Database errors get the same rollback as domain errors before being
                    // rewrapped.
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName);

                    throw new DomainException(DomainExceptionType.DataModelIsIncorrect, e);
                }
            }
        }

        /// <summary>
        /// Sets the Role of the user's t_domain_user_role row for the domain given in
        /// domainInfoRole. It never starts a transaction: it uses whatever GetConn returns for
        /// transactionName, and it closes that connection itself only when IsTransactionSet was
        /// false.
        /// </summary>
        public async Task ChangeUserDomainRoleAsync(UserInfoBase userInfoBase, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Declared outside try so that finally can still see them when GetConn or the
            // validation throws.
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "ChangeUserDomainRole"))
            {
                try
                {
                    // Set inside try, so if this call throws, the flag stays false and finally
                    // decides on conn alone, which is still null at that point.
                    isTransactionSet = IsTransactionSet(transactionName);

                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;

                    // Validation runs after GetConn, so a failed check still passes through
                    // finally, which closes the new connection when no named transaction exists.
                    if (domainInfoRole.DomainInfo == null ||
                        !domainInfoRole.DomainInfo.Guid.HasValue ||
                        !userInfoBase.Guid.HasValue ||
                        !domainInfoRole.Role.HasValue)
                        throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Input data in domainInfoRole and userInfoBase can't be null");

                    using (MySqlCommand cmd = new MySqlCommand(@"update t_domain_user_role set Role = @Role where User = @User and Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainInfoRole.DomainInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        // The role enum is stored as its unsigned integer value.
                        cmd.Parameters.AddWithValue("@Role", (UInt32)domainInfoRole.Role.Value);

                        // 0 means the user has no role row in that domain; this update does not
                        // create one.
                        if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1)
                            throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Update operation didn't affect no one row");
                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.DataModelIsIncorrect, e);
                }
                finally
                {
                    // A connection tied to a named transaction is left open for later calls in
                    // that transaction; only a connection used by this call alone is closed here.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Creates a user: a t_user row, a t_domain_user_role row and, when details or permission
        /// diffs are present, the follow-up UpdateUserInfoBaseAsync call, all in one transaction.
        /// Returns the user Guid, which may be newly generated and is also written back into
        /// userInfoBase.
        /// </summary>
        public async Task<Guid> InsertUserAsync(UserInfoBase userInfoBase, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var isTransactionSet = IsTransactionSet(transactionName);

            if (!isTransactionSet)
            {
                transactionName = "InsertUserAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            // A missing or Guid.Empty id is replaced by a new Guid. This happens before the try,
            // so the caller's object keeps the new id even if the insert later fails.
            if (!userInfoBase.Guid.HasValue || userInfoBase.Guid == Guid.Empty)
                userInfoBase.Guid = Guid.NewGuid();

            using (new StoreStatisticsOperator(transactionName, "InsertUser"))
            {
                try
                {
                    if (userInfoBase.UserInfoBaseData == null)
                        throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "UserInfoBaseData can't be null");

                    // The data object must carry the same Guid, since the insert string below is
                    // built from UserInfoBaseData.
                    userInfoBase.UserInfoBaseData.Guid = userInfoBase.Guid;

                    // An explicit DomainInfo in DomainInfoRole wins over OwnerContext_Domain; if
                    // DomainInfo exists but its Guid is null, the check below throws "Domain not
                    // found".
                    var domainGuid = (userInfoBase.DomainInfoRole.DomainInfo == null) ? userInfoBase.OwnerContext_Domain : userInfoBase.DomainInfoRole.DomainInfo.Guid;

                    if (!domainGuid.HasValue)
                        throw new DomainException(DomainExceptionType.DataModelIsIncorrect, $"Domain not found");

                    // GetInsertBaseString returns the command text in Item1 and its parameters in
                    // Item2; the extra pair passes the domain Guid bytes under the name Domain.
                    var insertString = userInfoBase.UserInfoBaseData.GetInsertBaseString("t_user", null, new List<UserInfoBaseData.UserInfoBaseDataKeys> { UserInfoBaseData.UserInfoBaseDataKeys.Guid },
                        null, new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>("Domain", domainGuid.Value.ToByteArray()) });
                    var connAndTran = GetConn(transactionName);
                    var conn = connAndTran.Item1;
                    var tran = connAndTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(insertString.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(insertString.Item2.ToArray());

                        if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1)
                            throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Update operation didn't affect no one row");
                    }

                    using (MySqlCommand cmd = new MySqlCommand(@"insert into t_domain_user_role (Domain, User, Role) values (@Domain, @User, @Role)", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        // The role row is written for the same domainGuid as the user row, so the
                        // two stay in the same domain.
                        cmd.Parameters.AddWithValue("@Role", (UInt32)userInfoBase.DomainInfoRole.Role.Value);

                        if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1)
                            throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Update operation didn't affect no one row");
                    }

                    if (userInfoBase.UserInfoDetail != null || userInfoBase.PermissionInfo_Diff != null)
                    {
                        List<UserInfoDetail.UserInfoDetailKeys> userInfoDetailKeysForUpdate = null;

                        if (userInfoBase.UserInfoDetail != null)
                        {
                            // The keys to update are taken before the Guid is set on the detail
                            // object, the same order as in the code.
                            userInfoDetailKeysForUpdate = userInfoBase.UserInfoDetail.GetKeysToUpdateByNullValueNoGuid();
                            userInfoBase.UserInfoDetail.Guid = userInfoBase.Guid;
                        }

                        // The transaction name passed here already names a started transaction, so
                        // the update uses the same transaction as the inserts above and is
                        // committed or rolled back with them.
                        await UpdateUserInfoBaseAsync(userInfoBase, userInfoDetailKeysForUpdate, null, transactionName, auditMessageCtx);
                    }

                    if (!isTransactionSet)
                        CommitTransaction(transactionName);

                    // Returned only after the commit, so a returned Guid means every step above
                    // finished.
                    return userInfoBase.Guid.Value;
                }
                catch (DomainException e)
                {
                    // никуда не проходим, все что надо - это отменить транзакцию внутреннюю, если была!
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName);

                    // The transaction was rolled back, but userInfoBase still holds the Guid
                    // assigned above.
                    throw e;
                }
                catch (MySqlException e)
                {
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName);

                    // Database errors get the same rollback as domain errors before being
                    // rewrapped.
                    throw new DomainException(DomainExceptionType.DataModelIsIncorrect, e);
                }
            }
        }

        /// <summary>
        /// Inserts one t_user_auth row linked to userGuid and returns the new record's Guid. It
        /// always generates a fresh Guid and overwrites any Guid already in authInfo.
        /// </summary>
        public async Task<Guid> InsertUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Set before the insert string is built, so the generated Guid is part of the inserted
            // values and is the value returned on success.
            authInfo.Guid = Guid.NewGuid();
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "InsertUserAuthInfo"))
            {
                try
                {
                    // Builds the insert from authInfo with the listed AuthInfoKeys and the four
                    // AuthData names, and passes the owner's Guid bytes under the name User.
                    var insertString = authInfo.GetInsertBaseString("t_user_auth",
                        new List<AuthInfo.AuthInfoKeys> { AuthInfo.AuthInfoKeys.Guid, AuthInfo.AuthInfoKeys.Type, AuthInfo.AuthInfoKeys.ValidFrom, AuthInfo.AuthInfoKeys.ValidTo, AuthInfo.AuthInfoKeys.Irremovable },
                        null,
                        new List<string> { "AuthData1", "AuthData2", "AuthData3", "AuthData4" },
                        new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>("User", userGuid.ToByteArray()) });

                    // Checked after the insert string is built; if building it throws, the flag
                    // stays false and conn stays null, so finally does nothing.
                    isTransactionSet = IsTransactionSet(transactionName);

                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(insertString.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(insertString.Item2.ToArray());

                        if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1)
                            throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Update operation didn't affect no one row");
                    }

                    return authInfo.Guid.Value;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.DataModelIsIncorrect, e);
                }
                finally
                {
                    // Closes the connection only when this call is not part of a named
                    // transaction, as in the other non-transactional methods here.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Copies one t_user_auth row, found by authInfo.Guid, into t_user_auth_history under a new
        /// Guid with a single insert-select, so the data never passes through the application.
        /// </summary>
        public async Task CopyUserAuthInfoToHistoryAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "CopyUserAuthInfoToHistory"))
            {
                try
                {
                    // The Guid is needed to find the source row; it is checked before any
                    // connection is opened, so finally has nothing to close in that case.
                    if (!authInfo.Guid.HasValue)
                        throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "AuthInfo.Guid can't be null");

                    isTransactionSet = IsTransactionSet(transactionName);

                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;

                    var cmdText = new StringBuilder();
                    cmdText.Append("insert into t_user_auth_history(Guid, User, Type, ValidTo, ValidFrom, AuthData1, AuthData2, AuthData3, AuthData4) ");
                    // The column lists line up one to one between insert and select; only Guid is
                    // replaced, by @NewGuid.
                    cmdText.Append("select @NewGuid, User, Type, ValidTo, ValidFrom, AuthData1, AuthData2, AuthData3, AuthData4 from t_user_auth ");
                    cmdText.Append("where Guid = @Guid");

                    var parameters = new List<MySqlParameter>();
                    // Each copy gets its own history Guid, so copying the same auth record twice
                    // gives two separate history rows.
                    parameters.Add(new MySqlParameter("@NewGuid", Guid.NewGuid().ToByteArray()));
                    parameters.Add(new MySqlParameter("@Guid", authInfo.Guid.Value.ToByteArray()));

                    using (MySqlCommand cmd = new MySqlCommand(cmdText.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        // 0 means no t_user_auth row has that Guid, so nothing was copied.
                        if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1)
                            throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Update operation didn't affect no one row");

                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.DataModelIsIncorrect, e);
                }
                finally
                {
                    // A connection tied to a named transaction is left open; otherwise the
                    // connection used by this call is closed here.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Adds one t_user_group row linking userGuid to groupGuid and records the current UTC time
        /// as RelationCreated. Neither Guid is checked here, so any bad input shows up only as a
        /// database error.
        /// </summary>
        public async Task AssignUserToGroupAsync(Guid userGuid, Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "AssignUserToGroup"))
            {
                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);

                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;

                    // Group is quoted with backticks because GROUP is a reserved word in MySQL and
                    // MariaDB.
                    using (MySqlCommand cmd = new MySqlCommand(@"insert into t_user_group (User, `Group`, RelationCreated) values (@User, @Group, @Date)", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        // UtcNow keeps the stored time independent of the server's local time
                        // zone.
                        cmd.Parameters.AddWithValue("@Date", DateTime.UtcNow);

                        // A database error such as a rejected duplicate arrives as MySqlException
                        // and is rewrapped below, not caught by this count check.
                        if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1)
                            throw new DomainException(DomainExceptionType.DataModelIsIncorrect, "Update operation didn't affect no one row");
                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    throw new DomainException(DomainExceptionType.DataModelIsIncorrect, e);
                }
                finally
                {
                    // Closes the connection only when this call is not part of a named
                    // transaction.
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
