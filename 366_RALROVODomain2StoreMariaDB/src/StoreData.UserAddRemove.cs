/*
 * Removes users and their links from the MariaDB store: adding a domain role, deleting a whole
 * user, and deleting single auth, auth-history, group, metadata, permission-diff and domain-role
 * rows. Every method obtains a connection and transaction through GetConn for the given
 * transaction name, runs parameterised SQL with Guid keys stored as byte arrays, then notifies the
 * matching table cache through one of the m_Table_* fields. When no named transaction exists, the
 * single-step methods close the connection themselves. The two multi-step deletes instead start,
 * commit or roll back a private transaction. MySqlException is wrapped as a STORE_ERROR
 * DomainException, and timing is started and stopped around each body under the same key.
 */
namespace RALROVO.Domain2.Store.MariaDB
{
    using RALROVO.Domain2.Shared.Api;
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.Shared.Exception;
    using RALROVO.Domain2.Store.MariaDB.DbTableCache;
    using RALROVO.Domain2.Store.MariaDB.Helpers;
    using Microsoft.Extensions.Logging;
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using RALROVO.Domain2.Shared;
    using RALROVO.Domain2.Shared.DebugDiagnostic;

    
    partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Inserts one (Domain, User, Role) row into t_domain_user_role and then tells the
        /// t_domain_user_role cache about the change, either tying it to the named transaction or
        /// forcing a refresh.
        /// </summary>
        public async Task AddUserToDomainAsync(UserInfoBase userInfoBase, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // These are declared before the try so the finally block can read them even if
            // IsTransactionSet or GetConn throws; with conn still null, nothing is closed.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "AddUserToDomain", auditMessageCtx))
            {
                // The null-conditional chain yields a null id when the audit context or its
                // DebugDiagnostic is missing, and the same id is passed to both Start and Stop.
                string diagnosticId = auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId;
                TimePerformanceVer2.GetInstance.Start(diagnosticId, "StoreMariaDB.AddUserToDomain");
                try
                {
                    // This flag decides who owns the connection: when a named transaction already
                    // exists, the connection belongs to it and must stay open for the caller.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = this.GetConn(transactionName);

                    // checking input data
                    if (domainInfoRole.DomainInfo == null || domainInfoRole.DomainInfo.Guid == null || userInfoBase.Guid == null || domainInfoRole.Role == null)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Input data in domainInfoRole and userInfoBase can't be null");

                    // Insert the User role in the Domain
                    using (var cmd = new MySqlCommand($"insert into t_domain_user_role (Domain, User, Role) values (@Domain, @User, @Role)", conn, tran))
                    {
                        // Guids are written as the 16-byte array from Guid.ToByteArray, so any
                        // lookup of these columns must use the same byte encoding.
                        cmd.Parameters.AddWithValue("@Domain", domainInfoRole.DomainInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        // The role is stored as its unsigned integer value; for example, an enum
                        // member with value 2 is written as 2u.
                        cmd.Parameters.AddWithValue("@Role", (uint)domainInfoRole.Role);
                        // An insert is expected to add exactly one row; any other count is
                        // reported as a STORE_ERROR, and the cache is not notified.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Invalidate the Cache
                    m_Table_TDomainUserRole.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);

                    // Returning from inside the try still runs the finally block, so timing is
                    // stopped and an owned connection is closed.
                    return;
                }
                catch (DomainException ex) { throw ex; }
                catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
                finally
                {
                    // The connection is closed only when this call owned it, that is, when there
                    // is no named transaction; a caller's transaction keeps its connection for
                    // later statements.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    // Stop runs on every path, success or exception, so it always pairs with the
                    // Start above.
                    TimePerformanceVer2.GetInstance.Stop(diagnosticId, "StoreMariaDB.AddUserToDomain");
                }
            }
        }
        /// <summary>
        /// Deletes a user and every row that points at it inside one transaction. Creator
        /// references in t_user and t_group are first moved to another domain admin, then eleven
        /// delete statements run, and the affected caches are registered. When the caller supplies
        /// no transaction, the method creates, commits or rolls back its own.
        /// </summary>
        public async Task DeleteUserAsync(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // deletetion must be transactional to keep referential integrity in DB

            // if is transaction not set create new one
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (isTransactionSet == false)
            {
                // A fresh Guid in the name keeps concurrent internal transactions from sharing a
                // name.
                transactionName = "DeleteUserAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteUser", auditMessageCtx))
            {
                string diagnosticId = auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId;
                TimePerformanceVer2.GetInstance.Start(diagnosticId, "StoreMariaDB.DeleteUser");
                try
                {
                    // This check runs after the internal transaction is started, so its
                    // DomainException reaches the catch block below and rolls that transaction
                    // back.
                    if (user.Guid == null)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "UserInfoBase.Guid can't be null");

                    (MySqlConnection conn, MySqlTransaction tran) = this.GetConn(transactionName);

                    // Update user creator - replace all occurences of deleted Creator with the oldest other Domain admin of creator domain
                    {
                        // The admin list is read under the same transaction name, so it sees this
                        // transaction's state; the interface cast reaches the member through
                        // I_DS_API_InternalStore.
                        List<UserInfoBase> usersQuery = await ((I_DS_API_InternalStore)this).GetDomainAdminInfoAsync(user.OwnerContext_Domain, transactionName, auditMessageCtx);
                        // Sorting by ValidFrom before excluding the deleted user picks the
                        // earliest-valid remaining admin. For example, if the deleted user has the
                        // earliest ValidFrom and admins B and C follow in that order, B becomes
                        // the new creator.
                        UserInfoBase otherDomainAdmin = usersQuery
                            .OrderBy(x => x.UserInfoDetail.ValidFrom)
                            .Where(x => x.Guid != user.Guid)
                            .FirstOrDefault();

                        // With no other admin, the statements below pass null as the new creator,
                        // which is what this warning announces.
                        if (otherDomainAdmin == null)
                            m_Logger.LogWarning("System can not find other domain admin, creator will be set tu NULL, domain={0}, deleted creator={1}", user.OwnerContext_Domain.ToString(), user.Guid.Value.ToString());

                        // Every t_user row created by the deleted user is re-pointed before the
                        // t_user row itself is removed; the cache is registered only if at least
                        // one row changed.
                        using (var cmd = new MySqlCommand($"update t_user set Creator = @NewCreator where Creator = @OldCreator", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@NewCreator", otherDomainAdmin == null ? null : otherDomainAdmin.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@OldCreator", user.Guid.Value.ToByteArray());

                            if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                                m_Table_TUser.RegisterTransaction(transactionName, auditMessageCtx);
                        }

                        // The same re-pointing is applied to t_group creators, again registering
                        // the cache only when rows changed.
                        using (var cmd = new MySqlCommand($"update t_group set Creator = @NewCreator where Creator = @OldCreator", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@NewCreator", otherDomainAdmin == null ? null : otherDomainAdmin.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@OldCreator", user.Guid.Value.ToByteArray());

                            if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                                m_Table_TGroup.RegisterTransaction(transactionName, auditMessageCtx);
                        }
                    }

                    // Each helper call returns a SQL string plus its own parameter for the user's
                    // Guid. The child tables come first and t_user, keyed by its Guid column
                    // rather than User, comes last, so rows referencing the user are gone before
                    // the user row.
                    Tuple<string, MySqlParameter>[] commands = new Tuple<string, MySqlParameter>[]{
                        MariaDBHelpers.GetDeleteBaseString("t_user_permissions_diff", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_token", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_reset_link", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_registration_link", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_user_auth", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_user_auth_history", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_domain_user_role", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_user_group", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_user_metadata", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_user_device", "User", user.Guid.Value),
                        MariaDBHelpers.GetDeleteBaseString("t_user", "Guid", user.Guid.Value),
                    };
                    // Affected-row counts are ignored here, so a table with no rows for this user
                    // is simply skipped without error.
                    for (int i = 0; i < commands.Length; i++)
                    {
                        using (var cmd = new MySqlCommand(commands[i].Item1, conn, tran))
                        {
                            // Each command gets the parameter instance created for it by the
                            // helper, so no parameter object is shared between commands.
                            cmd.Parameters.Add(commands[i].Item2);
                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }
                    }

                    // Invalidate the Cache
                    m_Table_TUserPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx);
                    // The caches are registered for all deleted tables regardless of how many rows
                    // each delete removed.
                    m_Table_TToken.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TResetLink.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TRegistrationLink.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TUserAuth.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TUserAuthHistory.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TDomainUserRole.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TUserGroup.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TUserMetadata.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TUserDevice.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TUser.RegisterTransaction(transactionName, auditMessageCtx);

                    // commit only if is internal transaction
                    if (isTransactionSet == false)
                        CommitTransaction(transactionName);
                }
                catch (DomainException ex)
                {
                    // Only a transaction this method started is rolled back; an outer transaction
                    // is left to its owner, who receives the rethrown exception.
                    if (isTransactionSet == false)
                        RollbackTransaction(transactionName, auditMessageCtx, true);

                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (isTransactionSet == false)
                        RollbackTransaction(transactionName, auditMessageCtx, true);

                    // Database errors are wrapped as a STORE_ERROR DomainException after the
                    // rollback, so callers see one exception type.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    // No connection is closed here because the connection's life is tied to the
                    // transaction, whether internal or supplied by the caller.
                    TimePerformanceVer2.GetInstance.Stop(diagnosticId, "StoreMariaDB.DeleteUser");
                }
            }
        }
        /// <summary>
        /// Deletes the single t_user_auth row whose Guid matches authInfo.Guid and then updates the
        /// t_user_auth cache; authInfo.Guid must have a value, or .Value throws before any SQL
        /// runs.
        /// </summary>
        public async Task DeleteUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteUserAuthInfo", auditMessageCtx))
            {
                string diagnosticId = auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId;
                TimePerformanceVer2.GetInstance.Start(diagnosticId, "StoreMariaDB.DeleteUserAuthInfo");
                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = this.GetConn(transactionName);

                    // Delete the auth info
                    Tuple<string, MySqlParameter> cmdInfo = MariaDBHelpers.GetDeleteBaseString("t_user_auth", "Guid", authInfo.Guid.Value);
                    using (var cmd = new MySqlCommand(cmdInfo.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(cmdInfo.Item2);
                        // Exactly one row must be removed; zero, meaning the entry does not exist,
                        // raises a STORE_ERROR.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Invalidate the Cache
                    m_Table_TUserAuth.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);

                    return;
                }
                catch (DomainException ex) { throw ex; }
                catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(diagnosticId, "StoreMariaDB.DeleteUserAuthInfo");
                }
            }
        }
        /// <summary>
        /// Works the same way as the auth-info delete, but against t_user_auth_history and its
        /// cache, keyed by authInfo.Guid.
        /// </summary>
        public async Task DeleteUserAuthHistoryInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteUserAuthHistoryInfo", auditMessageCtx))
            {
                string diagnosticId = auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId;
                TimePerformanceVer2.GetInstance.Start(diagnosticId, "StoreMariaDB.DeleteUserAuthHistoryInfo");
                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = this.GetConn(transactionName);

                    // Delete the auth history info
                    Tuple<string, MySqlParameter> cmdInfo = MariaDBHelpers.GetDeleteBaseString("t_user_auth_history", "Guid", authInfo.Guid.Value);
                    using (var cmd = new MySqlCommand(cmdInfo.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(cmdInfo.Item2);
                        // A missing or already-deleted history row gives zero affected rows and
                        // therefore a STORE_ERROR.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Invalidate the Cache
                    m_Table_TUserAuthHistory.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);

                    return;
                }
                catch (DomainException ex) { throw ex; }
                catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(diagnosticId, "StoreMariaDB.DeleteUserAuthHistoryInfo");
                }
            }
        }
        /// <summary>
        /// Removes one user–group membership row and then removes the matching entry from the
        /// t_user_group cache, using a predicate on the same user and group pair.
        /// </summary>
        public async Task RemoveUserFromGroupAsync(Guid userGuid, Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "RemoveUserFromGroup", auditMessageCtx))
            {
                string diagnosticId = auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId;
                TimePerformanceVer2.GetInstance.Start(diagnosticId, "StoreMariaDB.RemoveUserFromGroup");
                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = this.GetConn(transactionName);

                    // Remove the User from the Group
                    using (var cmd = new MySqlCommand($"delete from t_user_group where User = @User and `Group` = @Group", conn, tran))
                    {
                        // The SQL wraps `Group` in backticks because GROUP is a reserved word in
                        // MySQL and MariaDB; without the quoting the statement does not parse.
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        // The membership must match exactly one row. The cache update runs only
                        // after this check passes, so a failed delete leaves the cache untouched.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Invalidate the Cache
                    await m_Table_TUserGroup.DeletePublicStateData(x => x.User == userGuid && x.Group == groupGuid, transactionName, auditMessageCtx);

                    return;
                }
                catch (DomainException ex) { throw ex; }
                catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(diagnosticId, "StoreMariaDB.RemoveUserFromGroup");
                }
            }
        }

        /// <summary>
        /// Deletes one t_user_metadata row selected only by metadataGuid, then updates the
        /// t_user_metadata cache.
        /// </summary>
        public async Task DeleteUserMetadataAsync(Guid metadataGuid, Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteUserMetadata", auditMessageCtx))
            {
                string diagnosticId = auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId;
                TimePerformanceVer2.GetInstance.Start(diagnosticId, "StoreMariaDB.DeleteUserMetadata");
                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = this.GetConn(transactionName);

                    // Delete the User metadata
                    using (var cmd = new MySqlCommand($"delete from t_user_metadata where Guid = @Guid", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Guid", metadataGuid.ToByteArray());
                        // Zero affected rows, for example an unknown metadata Guid, raises a
                        // STORE_ERROR instead of passing silently.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Invalidate the Cache
                    m_Table_TUserMetadata.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);

                    return;
                }
                catch (DomainException ex) { throw ex; }
                catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(diagnosticId, "StoreMariaDB.DeleteUserMetadata");
                }
            }
        }

        /// <summary>
        /// Deletes all permission-diff rows for one user in one domain, running under whatever
        /// connection GetConn returns for the given name.
        /// </summary>
        public async Task ClearUserDiffPermissionsAsync(Guid userGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // This can't be in a transaction as sometimes this method can be called in the scope of complex operation. If this will be deleted and then need to revert
            // the changes, it will be difficult to restore previous state. If this part of operation will fail, the complex operation will also fail because of permissions again
            bool isTransactionSet = IsTransactionSet(transactionName);

            // The flag above is read before the try, and the finally block uses it to close the
            // connection only when no named transaction owns it.
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "ClearUserDiffPermissions", auditMessageCtx))
            {
                string diagnosticId = auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId;
                TimePerformanceVer2.GetInstance.Start(diagnosticId, "StoreMariaDB.ClearUserDiffPermissions");
                try
                {
                    (conn, tran) = this.GetConn(transactionName);

                    // Delete the Diff Permissions of User in given Domain
                    using (var cmd = new MySqlCommand($"delete from t_user_permissions_diff where User = @User and Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());
                        // Having no diff rows is not an error: with zero deleted rows the method
                        // returns normally and leaves the cache alone, and one or more deleted
                        // rows trigger the cache update.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                            m_Table_TUserPermissionsDiff.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);
                    }

                    return;
                }
                catch (DomainException ex) { throw ex; }
                catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
                finally
                {
                    // The close happens only for a connection this method owned, as in the other
                    // single-step methods.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(diagnosticId, "StoreMariaDB.ClearUserDiffPermissions");
                }
            }
        }
        /// <summary>
        /// Detaches a user from one domain in a single transaction: it deletes the user's
        /// permission-diff rows for that domain, then the user's one role row there. An internal
        /// transaction is created when the caller supplies none.
        /// </summary>
        public async Task RemoveUserFromDomainAsync(UserInfoBase userInfoBase, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // removing must be transactional to keep referential integrity in DB

            // if is transaction not set create new one
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (isTransactionSet == false)
            {
                // A Guid suffix makes each internal transaction name unique.
                transactionName = "RemoveUserFromDomainAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            (MySqlConnection conn, MySqlTransaction tran) = this.GetConn(transactionName);

            // The connection is fetched before this scope, so it is fixed for the whole operation
            // and not closed here; it stays with the transaction.
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "RemoveUserFromDomain", auditMessageCtx))
            {
                string diagnosticId = auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId;
                TimePerformanceVer2.GetInstance.Start(diagnosticId, "StoreMariaDB.RemoveUserFromDomain");
                try
                {
                    // checking input data
                    if (userInfoBase.Guid == null)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Input data in userInfoBase can't be null");

                    // Delete the Diff Permissions of User in given Domain
                    using (var cmd = new MySqlCommand($"delete from t_user_permissions_diff where User = @User and Domain = @Domain", conn, tran))
                    {
                        // Diff rows are deleted first, and any number of them, including zero, is
                        // accepted.
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());
                        // The diff-table cache is registered only when rows were actually removed.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                            // Invalidate the Cache
                            m_Table_TUserPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx);
                    }

                    // Delete the User role in given Domain
                    using (var cmd = new MySqlCommand($"delete from t_domain_user_role where Domain = @Domain and User = @User", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        // Exactly one role row must go. For example, if the user has no role in
                        // the domain, zero rows are deleted, and the resulting exception rolls
                        // back an internal transaction, including the diff deletes above.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Invalidate the Cache
                    m_Table_TDomainUserRole.RegisterTransaction(transactionName, auditMessageCtx);

                    // commit only if is internal transaction
                    if (isTransactionSet == false)
                        CommitTransaction(transactionName);
                }
                catch (DomainException ex)
                {
                    // Before rolling back its own transaction, the method drops the cache
                    // registrations made under that transaction name for both tables, so the
                    // caches are not tied to work that is being undone.
                    if (isTransactionSet == false)
                    {
                        // This runs even when the diff delete removed nothing and so never
                        // registered this table.
                        m_Table_TUserPermissionsDiff.UnregisterTransaction(transactionName, auditMessageCtx);
                        m_Table_TDomainUserRole.UnregisterTransaction(transactionName, auditMessageCtx);
                        RollbackTransaction(transactionName, auditMessageCtx, false);
                    }

                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (isTransactionSet == false)
                    {
                        m_Table_TUserPermissionsDiff.UnregisterTransaction(transactionName, auditMessageCtx);
                        m_Table_TDomainUserRole.UnregisterTransaction(transactionName, auditMessageCtx);
                        RollbackTransaction(transactionName, auditMessageCtx, false);
                    }

                    // A database error gets the same cleanup as a DomainException and is then
                    // rethrown wrapped as STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    // Timing stops on every path; commit or rollback has already run inside the
                    // try or catch blocks.
                    TimePerformanceVer2.GetInstance.Stop(diagnosticId, "StoreMariaDB.RemoveUserFromDomain");
                }
            }
        }
    }
}
