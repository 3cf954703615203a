/*
 * Writes group records into the MariaDB tables t_group, t_group_permissions_diff,
 * t_domain_group_role and t_group_group, and keeps the in-memory table models for those tables in
 * step with each write. Each method first asks IsTransactionSet whether the caller's transaction
 * name is already open. UpdateGroupInfoAsync and InsertGroupAsync start their own uniquely named
 * write transaction when it is not, and then commit it or roll it back themselves. The other three
 * methods run on whatever connection and transaction GetConn returns, and close that connection in
 * finally when no transaction was set. Every method runs inside a statistics scope and a
 * start/stop timer keyed by the diagnostic id, and wraps any MySqlException in a STORE_ERROR
 * DomainException.
 */
namespace RALROVO.Domain2.Store.MariaDB
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using RALROVO.Domain2.Shared.Api;
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.Shared.Exception;
    using RALROVO.Domain2.Shared.Audit;
    using static RALROVO.Domain2.Shared.DataModel.GroupDetail;
    using RALROVO.Domain2.Store.MariaDB.DbTableCache;
    using System.Collections.Generic;
    using MySql.Data.MySqlClient;
    using RALROVO.Domain2.Store.MariaDB.Extensions;

    internal partial class StoreData: I_DS_API_InternalStore
    {
        /// <summary>
        /// Applies up to three independent parts of a group change in one transaction: selected
        /// t_group columns, per-domain permission diffs, and the group's role in a domain. Each
        /// part runs only when its input is present, so a GroupInfo with nothing set commits an
        /// empty transaction. When the caller passed an open transaction, this method neither
        /// commits nor rolls back, so the caller owns the outcome.
        /// </summary>
        public async Task UpdateGroupInfoAsync(
            GroupInfo groupInfo,
            List<GroupDetailKeys> keysToUpdate,
            string transactionName,
            AuditMessageCtx auditMessageCtx
        )
        {
            // The result is kept because the later commit and rollback branches must know whether
            // this method owns the transaction it is about to use.
            var isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                // A fresh Guid suffix keeps concurrent calls from sharing a transaction name. The
                // replaced name is what every later GetConn, RegisterTransaction and commit call
                // uses.
                transactionName = "UpdateGroupInfoAsync_" + Guid.NewGuid().ToString();
                StartTransaction(
                    transactionName,
                    isReadOnlyTransaction: false);
            }

            // The statistics scope is disposed at the end of the using block, after the finally
            // block below has stopped the timer.
            using (new StoreStatisticsOperator_BothCallTogether(transaction: transactionName, methodName: "UpdateGroupInfo", auditMessageCtx: auditMessageCtx))
            {
                // The timer key is null when the audit context or its diagnostic is missing. The
                // matching Stop in finally uses the same key and label, so the pair always
                // brackets the method.
                Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateGroupInfo");

                try
                {
                    // GetConn returns the connection paired with the named transaction as Item1
                    // and the transaction itself as Item2. Every command below must use both so
                    // that its work commits or rolls back together.
                    var conn_WithTransaction = GetConn(transactionName: transactionName);
                    var conn = conn_WithTransaction.Item1;
                    var tran = conn_WithTransaction.Item2;

                    // Update Table_TGroup
                    if (keysToUpdate != null && keysToUpdate.Count > 0)
                    {
                        // A non-empty key list requires the detail object, because it is the
                        // detail object that builds the SQL. A null detail with an empty key list
                        // is allowed.
                        if (groupInfo.GroupDetail == null)
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "GroupDetail can't be null"); ;
                        }

                        // Item1 of the result is the UPDATE text for t_group and Item2 its
                        // parameter list. Only the columns in keysToUpdate are written, and the
                        // Guid key identifies the row.
                        var updateStringWithParams = groupInfo.GroupDetail.GetUpdateBaseString(
                            tableName: "t_group",
                            keysToUpdate: keysToUpdate,
                            primaryKey: GroupDetailKeys.Guid
                        );

                        using (var cmd = new MySqlCommand(updateStringWithParams.Item1, conn, tran))
                        {
                            cmd.Parameters.AddRange(updateStringWithParams.Item2.ToArray());

                            // Exactly one row must change. Zero means the group Guid matched
                            // nothing, and the exception that follows rolls back the whole method.
                            if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            {
                                throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                            }
                        }

                        // Registers this transaction with the cached t_group model only after the
                        // SQL succeeded. The model registrations made here are the ones the
                        // rollback below asks RollbackTransaction to undo.
                        m_Table_TGroup.RegisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                    }

                    // Update Table_TGroupPermissionDiff - delete all for group signle permission domain, and insert new
                    if (groupInfo.PermissionInfo_Diff != null && groupInfo.PermissionInfo_Diff.Count > 0)
                    {
                        // Distinct domains named by the diff entries. For entries (P1, D1), (P2,
                        // D1) and (P3, D2), the list becomes [D1, D2].
                        var deleteDomains = new List<Guid>();
                        foreach (var item in groupInfo.PermissionInfo_Diff)
                        {
                            // All three values are checked before any SQL runs. A bad entry
                            // anywhere therefore aborts the step before earlier domains have been
                            // deleted.
                            if (item.Guid == null || item.Domain == null || item.State == null)
                            {
                                throw new DomainException(DomainExceptionType.STORE_ERROR, "On permission update can't be Guid, Domain or State NULL");
                            }

                            if (!deleteDomains.Contains(item.Domain.Value))
                            {
                                deleteDomains.Add(item.Domain.Value);
                            }
                        }

                        // Each distinct domain gets one delete of this group's existing diffs in
                        // it. In the example above, two deletes run: one for D1 and one for D2.
                        foreach (var item in deleteDomains)
                        {
                            using (var cmd = new MySqlCommand(@"delete from t_group_permissions_diff where `Group` = @Group and Domain = @Domain", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Domain", item.ToByteArray());

                                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            }
                        }

                        // After the deletes, every entry is reinserted, so the stored diffs for a
                        // touched domain are replaced by exactly the given entries. In the example
                        // above, three rows are inserted. Domains not named in the list keep their
                        // rows.
                        foreach (var item in groupInfo.PermissionInfo_Diff)
                        {
                            using (var cmd = new MySqlCommand(@"insert into t_group_permissions_diff(`Group`, Permission, Domain, State) values(@Group, @Permission, @Domain, @State)", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Permission", item.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Domain", item.Domain.Value.ToByteArray());
                                // State is stored as its unsigned numeric value.
                                cmd.Parameters.AddWithValue("@State", (UInt32)item.State.Value);

                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Registered once for the whole step, after all deletes and inserts have
                        // run.
                        m_Table_TGroupPermissionsDiff.RegisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                    }

                    // Update Table_TDomainGroupRole
                    if (groupInfo.DomainInfoRole != null)
                    {
                        // A DomainInfoRole without a Role skips this step entirely. Without a
                        // DomainInfo, the group's owner-context domain is used as the target
                        // domain instead.
                        if (groupInfo.DomainInfoRole.Role != null)
                        {
                            // Validate Domain Guid
                            var domainGuid = groupInfo.DomainInfoRole.DomainInfo != null ? groupInfo.DomainInfoRole.DomainInfo.Guid : groupInfo.OwnerContext_Domain;

                            // Neither source gave a domain, so there is no t_domain_group_role row
                            // to address.
                            if (domainGuid == null)
                            {
                                throw new DomainException(DomainExceptionType.STORE_ERROR, "Domain not found");
                            }

                            // Only an existing row is updated, never created. A group with no role
                            // row for that domain fails the single-row check below.
                            using (var cmd = new MySqlCommand(@"update t_domain_group_role set role = @role where `group` = @group and domain = @domain", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@role", (UInt32)groupInfo.DomainInfoRole.Role.Value);
                                cmd.Parameters.AddWithValue("@group", groupInfo.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@domain", domainGuid.Value.ToByteArray());

                                if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                {
                                    throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                                }
                            }

                            m_Table_TDomainGroupRole.RegisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                        }
                    }

                    // Commits only a transaction this method started. A transaction passed in by
                    // the caller is left open for the caller to finish.
                    if (!isTransactionSet)
                    {
                        CommitTransaction(transactionName: transactionName);
                    }
                }
                catch (DomainException ex)
                {
                    // rollback transaction
                    if (!isTransactionSet)
                    {
                        // Rolls back only an owned transaction, and asks RollbackTransaction to
                        // unregister it from the table models that were registered above.
                        RollbackTransaction(transactionName: transactionName, auditMessageCtx: auditMessageCtx, unregisterTransactionFromTableModels: true);
                    }

                    // The DomainException is passed on unchanged after the rollback.
                    throw ex;
                }
                catch (MySqlException ex) // other base exception
                {
                    // rollback transaction
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName: transactionName, auditMessageCtx: auditMessageCtx, unregisterTransactionFromTableModels: true);
                    }

                    // Database errors reach callers as STORE_ERROR, with the MySqlException kept
                    // as the inner exception.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, innerExc: ex);
                }
                finally
                {
                    // Runs on success and on both failure paths, so the timer started above is
                    // always stopped.
                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateGroupInfo");
                }
            }
        }

        /// <summary>
        /// Updates group last update timestamp
        /// </summary>
        public async Task UpdateGroupInfoLastUpdateAsync(
            Guid groupId,
            DateTime lastUpdate,
            Guid lastUpdater,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            // Set before the try so that finally can read it even when IsTransactionSet or GetConn
            // throws. In that case conn is still null, and nothing is closed.
            var isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator_BothCallTogether(transaction: transactionName, methodName: "UpdateGroupInfoLastUpdateAsync", auditMessageCtx: auditMessageCtx))
            {
                Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateGroupInfoLastUpdateAsync");

                try
                {
                    // No transaction is started here. Without a caller transaction, the update
                    // runs on the connection GetConn provides, with whatever transaction it
                    // returns.
                    isTransactionSet = IsTransactionSet(transactionName: transactionName);
                    var conn_WithTransaction = GetConn(transactionName: transactionName);
                    conn = conn_WithTransaction.Item1;
                    tran = conn_WithTransaction.Item2;

                    // The new time and updater are written to the database before the cache is
                    // touched.
                    using (var cmd = new MySqlCommand(@"update t_group set LastUpdate = @LastUpdate, LastUpdater = @LastUpdater where Guid = @Guid", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@LastUpdate", lastUpdate);
                        cmd.Parameters.AddWithValue("@LastUpdater", lastUpdater.ToByteArray());
                        cmd.Parameters.AddWithValue("@Guid", groupId.ToByteArray());

                        // When no row matches the group Guid, nothing else happens and no error is
                        // raised. The cached models are updated only after the database row
                        // changed.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // lastUpdater Id for internal TPersonInfos refereced to TUser Id field property
                            var lastUpdaterDb = await m_Table_TUser.GetData_TryGetTransaction(
                                transaction: transactionName,
                                auditMessageCtx: auditMessageCtx,
                                filter: x => x.Guid == lastUpdater
                            ).ConfigureAwait(false);

                            // The updater Guid must resolve to exactly one cached user row. Its
                            // numeric Id is needed for the t_group cache entry.
                            if (lastUpdaterDb.Count == 1)
                            {
                                // Update cached version state
                                await m_Table_TGroup.UpdatePublicStateData(
                                    filter: x => x.Guid == groupId,
                                    updaterInLock: (x) =>
                                    {
                                        // Sets the same values that were just written to the
                                        // database, plus the updater's numeric user Id found
                                        // above.
                                        x.LastUpdate = lastUpdate;
                                        x.LastUpdater = lastUpdater;
                                        x.LastUpdaterId = lastUpdaterDb[0].Id;
                                    },
                                    transaction: transactionName,
                                    auditMessageCtx: auditMessageCtx);

                                await m_Table_VGroup.UpdatePublicStateData(
                                    filter: x => x.Guid == groupId,
                                    updaterInLock: (x) =>
                                    {
                                        // The other group model gets only the time and the updater
                                        // Guid; it has no numeric updater Id to set.
                                        x.LastUpdate = lastUpdate;
                                        x.LastUpdater = lastUpdater;
                                    },
                                    transaction: transactionName,
                                    auditMessageCtx: auditMessageCtx);
                            } 
                            else
                            {
                                // Reached when the updater lookup returned zero or several rows,
                                // after the database row had already been changed.
                                throw new DomainException(DomainExceptionType.STORE_ERROR, "UpdateGroupInfoLastUpdateAsync: Inconsistency ERROR, group not found for Id = " + groupId.ToString());
                            }
                        }
                    }
                }
                catch (DomainException ex)
                {
                    // rethrow
                    throw ex;
                }
                catch (MySqlException ex) // other base exception
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, innerExc: ex);
                }
                finally
                {
                    // Closes the connection only when it is not part of a caller's transaction.
                    // Closing a shared connection would break the caller's later commands.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateGroupInfoLastUpdateAsync");
                }
            }
        }

        /// <summary>
        /// Sets the role of a group in one domain, on an existing t_domain_group_role row only. It
        /// opens no transaction of its own.
        /// </summary>
        public async Task ChangeGroupDomainRoleAsync(
            GroupInfo groupInfo,
            DomainInfoRole domainInfoRole,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator_BothCallTogether(transaction: transactionName, methodName: "ChangeGroupDomainRole", auditMessageCtx: auditMessageCtx))
            {
                Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.ChangeGroupDomainRole");

                try
                {
                    // The lookups happen inside the try, so a failure there is still wrapped, and
                    // finally still stops the timer.
                    isTransactionSet = IsTransactionSet(transactionName: transactionName);
                    var conn_WithTransaction = GetConn(transactionName: transactionName);
                    conn = conn_WithTransaction.Item1;
                    tran = conn_WithTransaction.Item2;

                    // Validation runs after GetConn, so on failure the finally block still closes
                    // the connection that was obtained.
                    if (domainInfoRole.DomainInfo == null || domainInfoRole.DomainInfo.Guid == null || groupInfo.Guid == null || domainInfoRole.Role == null)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Input data in domainInfoRole and groupInfo can't be null"); ;
                    }

                    using (var cmd = new MySqlCommand(@"update t_domain_group_role set Role = @Role where `Group` = @Group and Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainInfoRole.DomainInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Role", (UInt32)domainInfoRole.Role.Value);

                        // Exactly one row must match the given group and domain. If no such row
                        // exists, this method reports an error instead of inserting one.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                        }

                        // RegisterTransactionOrEnforceDataRefresh is used here because this method
                        // may run without a transaction that could be registered.
                        m_Table_TDomainGroupRole.RegisterTransactionOrEnforceDataRefresh(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                    }
                }
                catch (DomainException ex)
                {
                    // rethrow
                    throw ex;
                }
                catch (MySqlException ex) // other base exception
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, innerExc: ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.ChangeGroupDomainRole");
                }
            }
        }

        /// <summary>
        /// Inserts group and its domain role
        /// </summary>
        public async Task<Guid> InsertGroupAsync(
            GroupInfo groupInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            var isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                // A unique name is created only when the caller gave no open transaction. It then
                // owns the commit and rollback below.
                transactionName = "InsertGroupAsync" + Guid.NewGuid().ToString();
                StartTransaction(
                    transactionName,
                    isReadOnlyTransaction: false);
            }

            using (new StoreStatisticsOperator_BothCallTogether(transaction: transactionName, methodName: "InsertGroup", auditMessageCtx: auditMessageCtx))
            {
                Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertGroup");

                try
                {
                    // The detail object builds the INSERT statement, so it must be present.
                    if (groupInfo.GroupDetail == null)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "GroupDetail can't be null");;
                    }

                    // Validate Guid
                    if (groupInfo.Guid == null || groupInfo.Guid == Guid.Empty)
                    {
                        groupInfo.Guid = Guid.NewGuid();
                    }

                    // Validate Domain Guid
                    var domainGuid = groupInfo.DomainInfoRole.DomainInfo != null ? groupInfo.DomainInfoRole.DomainInfo.Guid : groupInfo.OwnerContext_Domain;

                    // The domain comes from DomainInfoRole.DomainInfo when present, otherwise from
                    // the owner-context domain. It is stored both in the group row and in the role
                    // row.
                    if (domainGuid == null)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Domain not found");
                    }

                    // Item1 of the result is the INSERT text and Item2 its parameters. The Domain
                    // column is added as a custom value beside the detail's own columns.
                    var insertStringWithParams = groupInfo.GroupDetail.GetInsertBaseString(
                        tableName: "t_group",
                        keysToInsert: null,
                        customValues: new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>("Domain", domainGuid.Value.ToByteArray()) }
                    );

                    // create connection and transaction object
                    var conn_WithTransaction = GetConn(transactionName: transactionName);
                    // Fetched after all validation, so input errors throw before any connection
                    // work is done.
                    var conn = conn_WithTransaction.Item1;
                    var tran = conn_WithTransaction.Item2;

                    // insert into Table_TGroup
                    using (var cmd = new MySqlCommand(insertStringWithParams.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(insertStringWithParams.Item2.ToArray());

                        // An insert that adds no row is treated as a failure, which rolls back an
                        // owned transaction.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                        }
                    }

                    // Registered right after the group insert. If the role insert then fails, the
                    // catch below unregisters this model again.
                    m_Table_TGroup.RegisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);

                    // insert into t_domain_group_role
                    using (var cmd = new MySqlCommand(@"insert into t_domain_group_role (Domain, `Group`, Role) values (@Domain, @Group, @Role)", conn, tran))
                    {
                        // Same domain and Guid as the group row, so the role row refers to the
                        // group that was just inserted.
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", groupInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Role", (UInt32)groupInfo.DomainInfoRole.Role.Value);

                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                        }
                    }

                    // Both table models are now registered with the transaction.
                    m_Table_TDomainGroupRole.RegisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);

                    // commit transaction
                    if (!isTransactionSet)
                    {
                        // Commits only an owned transaction. With a caller transaction, both
                        // inserts stay pending until the caller finishes it.
                        CommitTransaction(transactionName: transactionName);
                    }

                    // Returns the Guid that was stored, which may be the one generated above.
                    return groupInfo.Guid.Value;
                }
                catch (DomainException ex)
                {
                    // rollback transaction
                    if (!isTransactionSet)
                    {
                        // Unregisters the two models explicitly, then rolls back with model
                        // unregistration turned off. Each model is therefore unregistered once, by
                        // this code.
                        m_Table_TGroup.UnregisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                        m_Table_TDomainGroupRole.UnregisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                        RollbackTransaction(transactionName: transactionName, auditMessageCtx: auditMessageCtx, unregisterTransactionFromTableModels: false);
                    }

                    throw ex;
                }
                catch (MySqlException ex) // other base exception
                {
                    // rollback transaction
                    if (!isTransactionSet)
                    {
                        m_Table_TGroup.UnregisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                        m_Table_TDomainGroupRole.UnregisterTransaction(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                        RollbackTransaction(transactionName: transactionName, auditMessageCtx: auditMessageCtx, unregisterTransactionFromTableModels: false);
                    }

                    // The same cleanup as the DomainException branch, after which the database
                    // error is wrapped as STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, innerExc: ex);
                }
                finally
                {
                    // Stops the timer on every exit path.
                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertGroup");
                }
            }
        }

        /// <summary>
        /// Records that one group is a child of another in t_group_group, then mirrors the new link
        /// into the cached model. It opens no transaction of its own.
        /// </summary>
        public async Task AssignGroupToGroupAsync(
            Guid group,
            Guid parentGroup,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            var isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator_BothCallTogether(transaction: transactionName, methodName: "AssignGroupToGroup", auditMessageCtx: auditMessageCtx))
            {
                Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.AssignGroupToGroup");

                try
                {
                    isTransactionSet = IsTransactionSet(transactionName: transactionName);
                    var conn_WithTransaction = GetConn(transactionName: transactionName);
                    conn = conn_WithTransaction.Item1;
                    tran = conn_WithTransaction.Item2;

                    // Date default timezone = UTC
                    var utcNow = DateTime.UtcNow;

                    // RelationCreated is set from the same UTC timestamp that the cached record
                    // receives below, so the database and the cache hold the same value.
                    using (var cmdInsert = new MySqlCommand(@"insert into t_group_group (GroupChild, GroupParent, RelationCreated) values ( @GroupChild, @GroupParent, @Date)", conn, tran))
                    {
                        cmdInsert.Parameters.AddWithValue("@GroupParent", parentGroup.ToByteArray());
                        cmdInsert.Parameters.AddWithValue("@GroupChild", group.ToByteArray());
                        cmdInsert.Parameters.AddWithValue("@Date", utcNow);

                        // Exactly one row is expected for the new child/parent pair.
                        if (await cmdInsert.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                        }
                    }

                    // The child group is looked up through the transaction-aware cache to get its
                    // numeric Id. FirstOrDefault yields null when the group is not there.
                    var childGroupDbObj = (await m_Table_TGroup.GetData_TryGetTransaction(
                                transaction: transactionName,
                                auditMessageCtx: auditMessageCtx,
                                filter: x => x.Guid == group)).FirstOrDefault();

                    // The parent group is looked up the same way. Both Ids are needed to build the
                    // cached link record.
                    var parentGroupDbObj = (await m_Table_TGroup.GetData_TryGetTransaction(
                                transaction: transactionName,
                                auditMessageCtx: auditMessageCtx,
                                filter: x => x.Guid == parentGroup)).FirstOrDefault();

                    // If either group is missing from the cache, no partial record is inserted.
                    // The t_group_group model is instead registered with the transaction, or
                    // refreshed.
                    if (childGroupDbObj == null || parentGroupDbObj == null)
                    {
                        m_Table_TGroupGroup.RegisterTransactionOrEnforceDataRefresh(transaction: transactionName, auditMessageCtx: auditMessageCtx);
                    }
                    else
                    {
                        // The cached record carries both the Guids and the numeric Ids of child
                        // and parent, along with the shared timestamp.
                        await m_Table_TGroupGroup.InsertPublicStateData(
                            recordToInsert: new TableData_TGroupGroup()
                            {
                                GroupChild = childGroupDbObj.Guid,
                                GroupChildId = childGroupDbObj.Id,

                                GroupParent = parentGroupDbObj.Guid,
                                GroupParentId = parentGroupDbObj.Id,

                                RelationCreated = utcNow,
                            },
                            transaction: transactionName,
                            auditMessageCtx: auditMessageCtx);
                    }
                }
                catch (DomainException ex)
                {
                    // rethrow
                    throw ex;
                }
                catch (MySqlException ex) // other base exception
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, innerExc: ex);
                }
                finally
                {
                    // Closes the connection only when no caller transaction is using it. It is
                    // also skipped when GetConn never returned one.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.AssignGroupToGroup");
                }
            }
        }
    }
}
