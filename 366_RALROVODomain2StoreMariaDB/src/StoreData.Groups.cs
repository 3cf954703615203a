/*
 * Writes group data to the MariaDB store: moving a group to another domain, adding or removing its
 * role in a domain, deleting it with every row that points to it, unlinking it from a parent
 * group, and clearing its permission diffs. Every method wraps its work in a statistics scope and
 * a timing Start/Stop pair keyed by the same string. It runs SQL on the connection and transaction
 * that GetConn returns for the transaction name, then registers that transaction with the cached
 * table objects it touched. Methods that run several statements open, commit and roll back their
 * own transaction when the caller has none. Single-statement methods instead close the connection
 * in finally when no caller transaction is set. MySqlException is wrapped as a DomainException of
 * type STORE_ERROR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using MySql.Data.MySqlClient;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData
    {
        /// <summary>
        /// Moves a group from groupInfo.OwnerContext_Domain to newDomainGuid in one transaction: it
        /// rewrites t_group.Domain, moves the role row, can copy permission diffs, always drops the
        /// old-domain diffs, and can unlink the group from its old-domain parents. groupInfo.Guid
        /// must have a value, because every statement reads groupInfo.Guid.Value.
        /// </summary>
        public async Task MoveGroupToAnotherDomainAsync(GroupInfo groupInfo, Guid newDomainGuid, bool moveGroupPermissions, bool removeGroupFromOldDomainGroups,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            // When the caller has no transaction, this method makes its own name from the method
            // name plus a fresh Guid, so concurrent calls never share one. From then on it owns
            // the commit and the rollback.
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet) // Transaction not set -> use only this transaction
            {
                transactionName = nameof(MoveGroupToAnotherDomainAsync) + "_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            // The scope is built after the name may have been replaced, so statistics are recorded
            // under the transaction that is really used.
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "MoveGroupToAnotherDomain", auditMessageCtx))
            {
                // The key passed to Start must match the one passed to Stop in finally. Otherwise
                // the timing pair does not close.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.MoveGroupToAnotherDomain");

                try
                {
                    (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);

                    // Exactly one t_group row must match the Guid. Zero rows, meaning an unknown
                    // group, throws and rolls back an owned transaction.
                    string commandText = "update t_group set Domain = @Domain where Guid = @Guid";
                    using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Guid", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                        int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (affected != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Records against the t_group cache that this transaction changed the table.
                    // The same is done for each table after its write succeeds.
                    m_Table_TGroup.RegisterTransaction(transactionName, auditMessageCtx);

                    #region Update Role in domain

                    // The update is filtered on the old domain, so only the role the group held in
                    // its own domain moves. It must hit exactly one row, so a group with no role
                    // row in its old domain cannot be moved and the t_group update above is rolled
                    // back with it.
                    commandText = "update t_domain_group_role set Domain = @Domain where `Group` = @Group and Domain = @OldDomain";
                    using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@OldDomain", groupInfo.OwnerContext_Domain.ToByteArray());
                        int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (affected != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    m_Table_TDomainGroupRole.RegisterTransaction(transactionName, auditMessageCtx);
                    #endregion Update Role in domain

                    // Reads the diffs already in the new domain first, so the copy below skips
                    // permissions the group already has there. Inserting those again would create
                    // duplicate rows.
                    if (moveGroupPermissions)
                    {
                        bool needToRegisterTransaction = false;
                        List<Permission> permissionsInNewDomain = new List<Permission>();

                        // Only the Permission column is read here, because the new-domain state of
                        // an existing permission is kept as it is.
                        commandText = "select Permission from t_group_permissions_diff where `Group` = @Group and Domain = @Domain";
                        using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                            using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                            {
                                while (await reader.ReadAsync())
                                {
                                    // GetGuid(0) reads the Permission column, and
                                    // AllPermissionDataBase maps that Guid to its Permission
                                    // object.
                                    permissionsInNewDomain.Add(AllPermissionDataBase.GetPermission(reader.GetGuid(0)));
                                }
                            }
                        }

                        List<Tuple<Permission, uint>> permissionsInOldDomain = new List<Tuple<Permission, uint>>();
                        // Same query as above but for the old domain. State is also read so each
                        // copied row keeps the state it had.
                        commandText = "select Permission, State from t_group_permissions_diff where `Group` = @Group and Domain = @Domain";
                        using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", groupInfo.OwnerContext_Domain.ToByteArray());
                            using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                            {
                                while (await reader.ReadAsync())
                                {
                                    permissionsInOldDomain.Add(new Tuple<Permission, uint>(AllPermissionDataBase.GetPermission(reader.GetGuid(0)), reader.GetUInt32(1)));
                                }
                            }
                        }

                        // Example: the old domain holds A with state 1 and B with state 2, and the
                        // new domain holds B. Only A is inserted, with state 1, and B keeps
                        // whatever state it already had in the new domain.
                        foreach (Tuple<Permission, uint> permForInsert in permissionsInOldDomain)
                        {
                            // FirstOrDefault returns null when no permission in the new domain
                            // equals this one, which is the only case that inserts.
                            if (permissionsInNewDomain.FirstOrDefault(x => x.Equals(permForInsert.Item1)) == null)
                            {
                                needToRegisterTransaction = true;
                                commandText = "insert into t_group_permissions_diff (`Group`, Permission, Domain, State) values (@Group, @Permission, @Domain, @State)";
                                using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                                    cmd.Parameters.AddWithValue("@Permission", permForInsert.Item1.Guid.ToByteArray());
                                    cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                                    cmd.Parameters.AddWithValue("@State", permForInsert.Item2);
                                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                                }
                            }
                        }

                        // The cache is told about the change only if at least one insert ran.
                        if (needToRegisterTransaction)
                            m_Table_TGroupPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx);
                    }

                    // This runs whether or not moveGroupPermissions is set. When it is false, the
                    // old-domain diffs are discarded rather than moved. It must come after the
                    // copy above, which reads these same rows.
                    commandText = "delete from t_group_permissions_diff where `Group` = @Group and Domain = @Domain";
                    using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", groupInfo.OwnerContext_Domain.ToByteArray());
                        int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // Zero deleted rows is not an error here, because a group may have no
                        // diffs in its old domain.
                        if (affected > 0)
                            m_Table_TGroupPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx);
                    }

                    if (removeGroupFromOldDomainGroups)
                    {
                        // Removes every link where this group is the child of a group whose
                        // t_group.Domain is the old domain. The group's own row already carries
                        // the new domain at this point, so only the parents' domain decides what
                        // is removed.
                        commandText = $"delete from t_group_group where GroupChild = @Group and GroupParentId in (select Id from t_group where Domain = @Domain)";
                        using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", groupInfo.OwnerContext_Domain.ToByteArray());
                            int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                            if (affected > 0)
                                m_Table_TGroupGroup.RegisterTransaction(transactionName, auditMessageCtx);
                        }
                    }

                    // With a caller's transaction, the commit is left to the caller, and so is the
                    // rollback in the catch blocks below.
                    if (!isTransactionSet)
                        CommitTransaction(transactionName);
                }
                catch (DomainException ex)
                {
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName, auditMessageCtx);

                    throw ex;
                }
                catch (MySqlException mySqlEx)
                {
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName, auditMessageCtx);

                    // Database errors reach callers only as DomainException.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mySqlEx);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.MoveGroupToAnotherDomain");
                }
            }
        }

        /// <summary>
        /// Inserts one t_domain_group_role row that gives the group a role in a domain. It does not
        /// start a transaction of its own, so with no caller transaction the insert runs on
        /// whatever connection GetConn returns.
        /// </summary>
        public async Task AddGroupToDomainAsync(GroupInfo groupInfo, DomainInfoRole domainInfoRole,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "AddGroupToDomain", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.AddGroupToDomain");

                try
                {
                    // Set inside try so the finally block sees the real value. It starts as false,
                    // so a connection obtained before a failure is still closed.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = GetConn(transactionName);

                    // Checked after GetConn, so the connection is closed in finally even when this
                    // validation throws.
                    if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue || !groupInfo.Guid.HasValue || !domainInfoRole.Role.HasValue)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Input data in domainInfoRole and groupInfo can't be null");

                    string commandText = $"insert into t_domain_group_role (Domain, `Group`, Role) values (@Domain, @Group, @Role)";
                    using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainInfoRole.DomainInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        // The role is stored as its unsigned integer value.
                        cmd.Parameters.AddWithValue("@Role", (uint)domainInfoRole.Role.Value);
                        int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (affected != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Uses RegisterTransactionOrEnforceDataRefresh rather than
                    // RegisterTransaction, because this method may run without any transaction.
                    m_Table_TDomainGroupRole.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException mySqlEx)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mySqlEx);
                }
                finally
                {
                    // A connection bound to a caller's transaction stays open for the rest of that
                    // transaction. Only a connection used without one is closed here.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.AddGroupToDomain");
                }
            }
        }

        /// <summary>
        /// Deletes a group and every row in the link tables that refers to it, inside an owned
        /// transaction when the caller has none.
        /// </summary>
        public async Task DeleteGroupAsync(Guid groupGuid, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet) // Transaction not set -> use only this transaction
            {
                transactionName = nameof(DeleteGroupAsync) + "_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteGroup", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteGroup");

                try
                {
                    // Each helper returns delete SQL and its single parameter for one table and
                    // column. t_group_group appears twice so links where the group is a parent and
                    // links where it is a child both go. The t_group row is deleted last, after
                    // every row that refers to it.
                    Tuple<string, MySqlParameter>[] commands = new Tuple<string, MySqlParameter>[]
                    {
                        MariaDBHelpers.GetDeleteBaseString("t_group_permissions_diff", "`Group`", groupGuid),
                        MariaDBHelpers.GetDeleteBaseString("t_domain_group_role", "`Group`", groupGuid),
                        MariaDBHelpers.GetDeleteBaseString("t_user_group", "`Group`", groupGuid),
                        MariaDBHelpers.GetDeleteBaseString("t_group_group", "GroupParent", groupGuid),
                        MariaDBHelpers.GetDeleteBaseString("t_group_group", "GroupChild", groupGuid),
                        MariaDBHelpers.GetDeleteBaseString("t_group", "Guid", groupGuid),
                    };

                    (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);

                    // Affected counts are not checked, so missing rows are fine. Deleting a group
                    // that does not exist succeeds without error.
                    for (int i = 0; i < commands.Length; i++)
                    {
                        using (MySqlCommand cmd = new MySqlCommand(commands[i].Item1, conn, tran))
                        {
                            // Each parameter object is used by exactly one command.
                            cmd.Parameters.Add(commands[i].Item2);
                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }
                    }

                    // All five table caches are registered whether or not any row was actually
                    // deleted.
                    m_Table_TGroupPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TDomainGroupRole.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TUserGroup.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TGroupGroup.RegisterTransaction(transactionName, auditMessageCtx);
                    m_Table_TGroup.RegisterTransaction(transactionName, auditMessageCtx);

                    // As in the other transactional methods, only a transaction this method
                    // started is committed here.
                    if (!isTransactionSet)
                        CommitTransaction(transactionName);
                }
                catch (DomainException ex)
                {
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName, auditMessageCtx);

                    throw ex;
                }
                catch (MySqlException mySqlEx)
                {
                    if (!isTransactionSet)
                        RollbackTransaction(transactionName, auditMessageCtx);

                    throw new DomainException(DomainExceptionType.STORE_ERROR, mySqlEx);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteGroup");
                }
            }
        }

        /// <summary>
        /// Deletes the single t_group_group link between a child group and its parent. Exactly one
        /// link row must exist, otherwise a STORE_ERROR is thrown.
        /// </summary>
        public async Task RemoveGroupFromGroupAsync(Guid group, Guid parentGroup, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "RemoveGroupFromGroup", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.RemoveGroupFromGroup");

                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = GetConn(transactionName);

                    // After the delete, the matching entry is removed from the t_group_group cache
                    // directly, rather than by registering a transaction.
                    string commandText = $"delete from t_group_group where GroupParent = @GroupParent and GroupChild = @GroupChild";
                    using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@GroupParent", parentGroup.ToByteArray());
                        cmd.Parameters.AddWithValue("@GroupChild", group.ToByteArray());
                        int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (affected != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    // Manualy remove state from cache in case we are using no transaction for this operation
                    await m_Table_TGroupGroup.DeletePublicStateData(x => x.GroupChild == group && x.GroupParent == parentGroup, transactionName, auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException mySqlEx)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mySqlEx);
                }
                finally
                {
                    // As in AddGroupToDomainAsync, only a connection used without a caller
                    // transaction is closed.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.RemoveGroupFromGroup");
                }
            }
        }

        /// <summary>
        /// Deletes all permission diff rows of one group in one domain. Deleting no rows is not an
        /// error, and the cache is touched only when something was removed.
        /// </summary>
        public async Task ClearGroupDiffPermissionsAsync(Guid groupGuid, Guid domainGuid, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "ClearGroupDiffPermissions", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.ClearGroupDiffPermissions");

                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = GetConn(transactionName);

                    string commandText = $"delete from t_group_permissions_diff where `Group` = @Group and Domain = @Domain";
                    using (MySqlCommand cmd = new MySqlCommand(commandText, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", groupGuid.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());
                        int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (affected > 0)
                            m_Table_TGroupPermissionsDiff.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException mySqlEx)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mySqlEx);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.ClearGroupDiffPermissions");
                }
            }
        }

        /// <summary>
        /// Removes a group from a domain by deleting its permission diffs there and then its role
        /// row. Both happen in one transaction, which the method opens itself when the caller has
        /// none.
        /// </summary>
        public async Task RemoveGroupFromDomainAsync(GroupInfo grouInfo, Guid domain, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet) // Transaction not set -> use only this transaction
            {
                transactionName = nameof(RemoveGroupFromDomainAsync) + "_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);

            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "RemoveGroupFromDomain", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.RemoveGroupFromDomain");

                try
                {
                    // The check runs after any owned transaction has started, so this throw goes
                    // through the catch that rolls it back.
                    if (!grouInfo.Guid.HasValue)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Input data in groupInfo can't be null");

                    using (MySqlCommand cmd = new MySqlCommand("delete from t_group_permissions_diff where `Group` = @Group and Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", grouInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());
                        int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // The diff delete may remove nothing, and registration follows only when
                        // it removed rows.
                        if (affected > 0)
                            m_Table_TGroupPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx);
                    }

                    using (MySqlCommand cmd = new MySqlCommand("delete from t_domain_group_role where Domain = @Domain and `Group` = @Group", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", grouInfo.Guid.Value.ToByteArray());
                        int affected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // The role row must exist exactly once. A group that has no role in this
                        // domain throws, and the diff delete above is undone when the transaction
                        // is owned.
                        if (affected != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                    }

                    m_Table_TDomainGroupRole.RegisterTransaction(transactionName, auditMessageCtx);

                    if (!isTransactionSet)
                        CommitTransaction(transactionName);
                }
                catch (DomainException ex)
                {
                    // Unlike the other methods, this one withdraws the registrations of both table
                    // caches for the owned transaction before rolling it back. It also passes
                    // false as RollbackTransaction's third argument.
                    if (!isTransactionSet)
                    {
                        m_Table_TGroupPermissionsDiff.UnregisterTransaction(transactionName, auditMessageCtx);
                        m_Table_TDomainGroupRole.UnregisterTransaction(transactionName, auditMessageCtx);
                        RollbackTransaction(transactionName, auditMessageCtx, false);
                    }

                    throw ex;
                }
                catch (MySqlException mySqlEx)
                {
                    if (!isTransactionSet)
                    {
                        m_Table_TGroupPermissionsDiff.UnregisterTransaction(transactionName, auditMessageCtx);
                        m_Table_TDomainGroupRole.UnregisterTransaction(transactionName, auditMessageCtx);
                        RollbackTransaction(transactionName, auditMessageCtx, false);
                    }

                    throw new DomainException(DomainExceptionType.STORE_ERROR, mySqlEx);
                }
                finally
                {
                    // Runs on every path, so the timing started above always closes, even when an
                    // error is rethrown.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.RemoveGroupFromDomain");
                }
            }
        }
    }
}
