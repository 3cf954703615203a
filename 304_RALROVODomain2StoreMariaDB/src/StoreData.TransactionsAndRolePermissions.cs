/*
 * Keeps a directory of named MariaDB transactions and implements store operations on top of it.
 * Each entry holds the transaction, its connection and a read-only flag, and a reader/writer lock
 * guards the directory. StartTransaction registers a name, and OpenTransaction begins a database
 * transaction on a writable entry. CommitTransaction or RollbackTransaction finishes the work,
 * closes and disposes the connection, and drops the name. Each store method either joins a
 * caller's named transaction or creates its own with a GUID-suffixed name, and it commits, rolls
 * back or releases only a transaction it created itself. The role permission methods read or
 * rewrite default and limit permissions, using domain-specific tables when a domain is given and
 * the common tables otherwise or as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Api;
using RALROVO.StatServer.Shared.DataModel;

using MySql.Data.MySqlClient;

using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Store.MariaDB
{
    /// <summary>
    /// On MariaDB based storage for DB ver.1
    /// </summary>
    internal partial class StoreData : I_DS_API_InternalStore
    {
        #region I_DS_API_InternalStore

        /// <summary>
        /// Removes group from domain.
        /// </summary>
        /// <param name="grouInfo">Identifies the group in database.</param>
        /// <param name="domain">Domain uid.</param>
        /// <param name="transactionName">Use this named DB transaction. If NULL or EMPTY then one new will be created.</param>
        /// <param name="auditMessageCtx">Parameters for logging to audit subsystem</param>
        /// <exception cref="DomainException">If an error occurs</exception>
        public async Task RemoveGroupFromDomainAsync(GroupInfo grouInfo, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Only a name already present in the transaction directory counts as set. An unknown,
            // null or empty name makes this call create, own and finish its own transaction.
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                // The GUID suffix keeps the generated name unique, because StartTransaction throws
                // when a name is already registered.
                transactionName = "RemoveGroupFromDomainAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, isReadOnlyTransaction: false);
            }
            // GetConn supplies the connection as Item1 and the transaction as Item2. Both commands
            // below run on them, so their deletes succeed or fail together.
            var dbconnTran = GetConn(transactionName);
            var conn = dbconnTran.Item1;
            var tran = dbconnTran.Item2;
            // The statistics scope named RemoveGroupFromDomain spans both deletes and the commit
            // or rollback of an own transaction.
            using (var storeStat = new StoreStatisticsOperator(transactionName, "RemoveGroupFromDomain"))
            {
                try
                {
                    // The check runs inside the try, after the transaction has been started, so a
                    // missing group GUID still rolls back and releases a transaction this call
                    // created.
                    if (!grouInfo.Guid.HasValue) { throw new DomainException(DomainExceptionType.SQLException, "Input data in groupInfo can't be null"); }

                    #region Remove group from domain permissions diff.

                    // The group's permission differences in the domain are deleted first. Zero
                    // matching rows is accepted, so a group with no differences passes this step.
                    using (MySqlCommand cmd = new MySqlCommand("delete from t_group_permissions_diff where `Group` = @Group and Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Group", grouInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                    #endregion

                    #region Remove Group from domain/role links

                    using (MySqlCommand cmd = new MySqlCommand("delete from t_domain_group_role where Domain = @Domain and `Group` = @Group", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());
                        cmd.Parameters.AddWithValue("@Group", grouInfo.Guid.Value.ToByteArray());

                        int rednum = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        // Exactly one link row must be removed. Zero rows (the group is not linked
                        // in the domain) or two or more rows both throw, and an own transaction
                        // then rolls back the earlier diff delete with it.
                        if (rednum != 1)
                        {
                            throw new DomainException(DomainExceptionType.SQLException, "Update operation didn't affect no one row");
                        }
                    }
                    #endregion

                    // A caller-supplied transaction is left open, and committing it stays the
                    // caller's job.
                    if (!isTransactionSet) { CommitTransaction(transactionName); }

                    return;
                }
                catch (DomainException ex)
                {
                    // Rollback happens only for a transaction created here. With a caller's
                    // transaction the exception propagates and the caller decides whether to roll
                    // back.
                    if (!isTransactionSet) { RollbackTransaction(transactionName); }
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    // Driver errors are rolled back the same way and rethrown wrapped in a
                    // DomainException of type SQLException, so callers see one exception type.
                    if (!isTransactionSet) { RollbackTransaction(transactionName); }
                    throw new DomainException(DomainExceptionType.SQLException, exception: ex);
                }
            }
        }

        /// <summary>
        /// Starts the transaction.
        /// </summary>
        /// <param name="transactionName">Name is used to save/restore connection object and manage possible Transactions. .</param>
        /// <param name="isReadOnlyTransaction">Is transaction in read only mode?</param>
        public void StartTransaction(String transactionName, bool isReadOnlyTransaction)
        {
            // Names must be unique in the directory. A second StartTransaction with the same name
            // throws instead of replacing the entry.
            if (ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.SQLException, String.Format("DB transaction '{0}' already exists", transactionName));
            }

            // PrepareConn supplies the connection and transaction for the entry before the write
            // lock is taken, so the lock is held only for the insert.
            var dbconnTran = PrepareConn(transactionName);
            var conn = dbconnTran.Item1;
            var tran = dbconnTran.Item2;

            m_transactionDirectoryLock.EnterWriteLock();
            try
            {
                // The tuple order is transaction, connection, read-only flag. GetConnTransaction
                // hands back the first two swapped, as connection then transaction.
                m_transactionDirectory.Add(transactionName, new Tuple<MySqlTransaction, MySqlConnection, bool>(tran, conn, isReadOnlyTransaction));
            }
            finally
            {
                m_transactionDirectoryLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        /// <param name="transactionName">Name of transaction to commit changes in DB.</param>
        public void CommitTransaction(string transactionName)
        {
            // An unknown name throws before the write lock is taken. The existence check and the
            // removal below use separate lock acquisitions.
            if (!ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.SQLException, String.Format("DB transaction '{0}' not found", transactionName));
            }

            m_transactionDirectoryLock.EnterWriteLock();
            try
            {
                var tran = m_transactionDirectory[transactionName].Item1;

                // Work on the connection happens only while it is still open. A closed connection
                // skips the commit and the close, but is still disposed and removed below.
                if (m_transactionDirectory[transactionName].Item2.State == System.Data.ConnectionState.Open)
                {
                    //If in read-only mode transaction not causes all formed connections transaction not Null
                    if (!m_transactionDirectory[transactionName].Item3
                        && tran != null)
                    {
                        // The commit runs inside a statistics scope named CommitTransaction.
                        // Read-only entries never reach it, so finishing a read-only transaction
                        // only releases its connection.
                        using (var storeStat = new StoreStatisticsOperator(transactionName, "CommitTransaction"))
                        { tran.Commit(); }
                    }
                    // The connection is closed only after the commit has returned, so the
                    // transaction is finished on a live connection.
                    m_transactionDirectory[transactionName].Item2.Close();
                }
                // The transaction can be null, so it is disposed only when present. The connection
                // is disposed in every case.
                if (tran != null)
                {
                    tran.Dispose();
                }
                m_transactionDirectory[transactionName].Item2.Dispose();

                // Removing the entry frees the name, so StartTransaction can register it again
                // afterwards.
                m_transactionDirectory.Remove(transactionName);
            }
            finally
            {
                m_transactionDirectoryLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Rollbacks the transaction.
        /// </summary>
        /// <param name="transactionName">Name of transaction to rollback changes in DB.</param>
        public void RollbackTransaction(string transactionName)
        {
            // Mirrors CommitTransaction except that writable transactions are rolled back. An
            // unknown name throws.
            if (!ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.SQLException, String.Format("DB transaction '{0}' not found", transactionName));
            }

            m_transactionDirectoryLock.EnterWriteLock();
            try
            {
                var tran = m_transactionDirectory[transactionName].Item1;

                if (m_transactionDirectory[transactionName].Item2.State == System.Data.ConnectionState.Open)
                {
                    //If in read-only mode transaction not causes all formed connections transaction not Null
                    if (!m_transactionDirectory[transactionName].Item3
                        && tran != null)
                    {
                        // As on commit, read-only or null transactions are not rolled back, and
                        // the connection is only closed.
                        using (var storeStat = new StoreStatisticsOperator(transactionName, "RollbackTransaction"))
                        { tran.Rollback(); }
                    }
                    m_transactionDirectory[transactionName].Item2.Close();
                }
                if (tran != null)
                {
                    tran.Dispose();
                }
                m_transactionDirectory[transactionName].Item2.Dispose();

                // After removal the name is free again, and a later GetConnTransaction,
                // CommitTransaction or RollbackTransaction with it throws not found.
                m_transactionDirectory.Remove(transactionName);
            }
            finally
            {
                m_transactionDirectoryLock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Begins a database transaction on a registered entry whose connection is already open and
        /// stores it in the entry. Read-only entries keep their stored transaction unchanged.
        /// </summary>
        internal void OpenTransaction(string transactionName)
        {
            if (!ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.SQLException, String.Format("DB transaction '{0}' not found", transactionName));
            }

            m_transactionDirectoryLock.EnterWriteLock();
            try
            {
                var ct = m_transactionDirectory[transactionName];

                // The connection must already be open. This method never opens it and throws
                // instead.
                if (ct.Item2.State != System.Data.ConnectionState.Open)
                {
                    throw new DomainException(DomainExceptionType.SQLException, String.Format("DB transaction '{0}' is not opened, open transaction failed", transactionName));
                }

                // Read-only entries get no database transaction here, and commit and rollback
                // likewise never commit or roll back a read-only entry.
                if (!ct.Item3) // If transaction not in read only mode
                {
                    using (var storeStat = new StoreStatisticsOperator(transactionName, "OpenTransaction"))
                    {
                        var tran = ct.Item2.BeginTransaction();
                        // The tuple cannot be changed in place, so the entry is replaced by a new
                        // one holding the begun transaction with the same connection and flag.
                        m_transactionDirectory[transactionName] = new Tuple<MySqlTransaction, MySqlConnection, bool>(tran, ct.Item2, ct.Item3);
                    }
                }
            }
            finally
            {
                m_transactionDirectoryLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the conn transaction.
        /// </summary>
        /// <param name="transactionName">Name of the transaction.</param>
        /// <returns></returns>
        /// <exception cref="DomainException">Exception in DB connection handlers.</exception>
        internal Tuple<MySqlConnection, MySqlTransaction> GetConnTransaction(string transactionName)
        {
            // Unknown names throw a DomainException rather than returning null.
            if (!ContainsTransaction(transactionName))
            {
                throw new DomainException(DomainExceptionType.SQLException, String.Format("DB transaction '{0}' not found", transactionName));
            }

            m_transactionDirectoryLock.EnterReadLock();
            try
            {
                var ct = m_transactionDirectory[transactionName];
                // Returned in connection, transaction order. The transaction element can be null,
                // as the null checks in commit and rollback allow.
                return new Tuple<MySqlConnection, MySqlTransaction>(ct.Item2, ct.Item1);
            }
            finally
            {
                m_transactionDirectoryLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Determines whether DB transaction with requested name exists.
        /// </summary>
        /// <param name="transactionName">Name of the transaction.</param>
        /// <returns></returns>
        public bool IsTransactionSet(string transactionName)
        {
            // Null or empty names are answered here without touching the directory, so they always
            // count as not set.
            if (String.IsNullOrEmpty(transactionName)) { return false; }

            if (!ContainsTransaction(transactionName)) { return false; }

            return true;
        }

        /// <summary>
        /// Tests to see if the directory of DB transactions contains the specified name.
        /// </summary>
        /// <param name="transactionName">Name of the transaction.</param>
        /// <returns></returns>
        private bool ContainsTransaction(string transactionName)
        {
            // A read lock is enough for a lookup, and it lets several lookups run at once while
            // excluding writers.
            m_transactionDirectoryLock.EnterReadLock();
            try
            {
                return m_transactionDirectory.ContainsKey(transactionName);
            }
            finally
            {
                m_transactionDirectoryLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Reports whether a named transaction is read-only. Unknown, null or empty names count as
        /// read-only, so only a registered writable entry yields false.
        /// </summary>
        public bool IsReadOnlyTransaction(string transactionName)
        {
            if (String.IsNullOrEmpty(transactionName)) { return true; }

            m_transactionDirectoryLock.EnterReadLock();
            try
            {
                if (m_transactionDirectory.ContainsKey(transactionName))
                {
                    return m_transactionDirectory[transactionName].Item3;
                }
                else
                {
                    return true;
                }
            }
            finally
            {
                m_transactionDirectoryLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets the default permissions for requested role.
        /// If domain specified (not NULL) then Domain Specific DB(do not merge with common part) will be checked first.
        /// And if none permissions found then Common DB permissions will be returned.
        /// If domain not set (NULL) then return common DB permissions for requested role, no Domain Specific DB checks are performed.
        /// </summary>
        /// <param name="domainGuid">UUID of domain or NULL</param>
        /// <param name="role">Target role</param>
        /// <param name="transactionName">If specified DB transaction will be involved else new one will be created.</param>
        /// <param name="auditMessageCtx">Parameters for logging to audit subsystem</param>
        /// <returns>Returns resulting instance</returns>
        /// <exception cref="DomainException">SQLException</exception>
        public async Task<List<PermissionInfo>> GetRoleDefaultPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, String transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Stays empty when neither table has rows for the role, and an empty list is returned
            // rather than null.
            List<PermissionInfo> result = new List<PermissionInfo>();

            bool isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "GetRoleDefaultPermissionsAsync_" + Guid.NewGuid().ToString();
                // A transaction created for this read is marked read-only, so finishing it in the
                // finally block only closes and disposes its connection.
                StartTransaction(transactionName, isReadOnlyTransaction: true);
            }

            using (var storeStat = new StoreStatisticsOperator(transactionName, "GetRoleDefaultPermissions"))
            {
                try
                {
                    // GetConn sits inside the try, so its driver errors are wrapped and the
                    // finally block still releases a transaction created here.
                    var dbconnTran = GetConn(transactionName);
                    var conn = dbconnTran.Item1;
                    var tran = dbconnTran.Item2;

                    // With a domain, the domain-specific defaults are read first. When any exist,
                    // they replace the common defaults entirely instead of being merged with them.
                    if (domainGuid != null)
                    {
                        using (var cmd = new MySqlCommand("select Permission, State from t_domain_role_permissions_default where Domain = @Domain and Role = @Role", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Role", (uint)role);

                            using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                            {
                                while (await reader.ReadAsync())
                                {
                                    var permissionInfo = new PermissionInfo();
                                    permissionInfo.Guid = reader.GetGuid(0);
                                    permissionInfo.Flag = PermissionInfo.PermissionInfoKeys_Flag.NONE;
                                    // State is read as text and converted by
                                    // MariaDBHelpers.TryParseEnum, with "State" passed as the
                                    // field name.
                                    permissionInfo.State = MariaDBHelpers.TryParseEnum<PermissionInfo.PermissionInfoKeys_State>("State", reader.GetString(1));
                                    // SourceId records the number of the role the permission came
                                    // from.
                                    permissionInfo.SourceId = (uint)role;
                                    // This test always passes inside the domain branch. The
                                    // permission is tagged with the domain both as Domain and as
                                    // owner context.
                                    if (domainGuid.HasValue)
                                    {
                                        permissionInfo.Domain = domainGuid;
                                        permissionInfo.OwnerContext_Domain = domainGuid.Value;
                                    }

                                    result.Add(permissionInfo);
                                }
                            }
                        }
                    }

                    // Runs when no domain was given or the domain has no rows of its own. Example:
                    // domain D has 0 rows in t_domain_role_permissions_default and the common
                    // table holds 3 rows for the role, so 3 common permissions are returned.
                    if (result.Count == 0)
                    {
                        using (var cmd = new MySqlCommand("select Permission, State from t_role_permissions_default where Role = @Role", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Role", (uint)role);

                            using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                            {
                                while (await reader.ReadAsync())
                                {
                                    var permissionInfo = new PermissionInfo();
                                    permissionInfo.Guid = reader.GetGuid(0);
                                    permissionInfo.Flag = PermissionInfo.PermissionInfoKeys_Flag.NONE;
                                    permissionInfo.State = MariaDBHelpers.TryParseEnum<PermissionInfo.PermissionInfoKeys_State>("State", reader.GetString(1));
                                    permissionInfo.SourceId = (uint)role;
                                    // Common rows are still tagged with the requested domain when
                                    // one was given, so in the example above all 3 permissions
                                    // carry Domain D.
                                    if (domainGuid.HasValue)
                                    {
                                        permissionInfo.Domain = domainGuid;
                                        permissionInfo.OwnerContext_Domain = domainGuid.Value;
                                    }

                                    result.Add(permissionInfo);
                                }
                            }
                        }
                    }

                    return result;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.SQLException, exception: ex);
                }
                finally
                {
                    // The finally block finishes an own transaction on success and on error alike.
                    // Because that transaction is read-only, this closes the connection without
                    // committing anything.
                    if (!isTransactionSet) { CommitTransaction(transactionName); }
                }
            }
        }

        /// <summary>
        /// Updates the default permissions for requested role.
        /// If domain is not NULL then Domain Specific DB(do not merge with common part) will be updated else Common part will be updated.
        /// </summary>
        /// <param name="domainGuid">UUID of domain or NULL</param>
        /// <param name="role">Target role</param>
        /// <param name="permissions">List of permissions</param>
        /// <param name="transactionName">If specified DB transaction will be involved else new one will be created.</param>
        /// <param name="auditMessageCtx">Parameters for logging to audit subsystem</param>
        /// <exception cref="DomainException">SQLException</exception>
        public async Task UpdateRoleDefaultPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, List<PermissionInfo> permissions, String transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Writes need a writable transaction, so an own one is started with
            // isReadOnlyTransaction false.
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "UpdateRoleDefaultPermissionsAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, isReadOnlyTransaction: false);
            }

            using (var storeStat = new StoreStatisticsOperator(transactionName, "UpdateRoleDefaultPermissions"))
            {
                try
                {
                    var dbconnTran = GetConn(transactionName);
                    var conn = dbconnTran.Item1;
                    var tran = dbconnTran.Item2;

                    // A null domain rewrites the common defaults, while a domain rewrites only
                    // that domain's own table.
                    if (!domainGuid.HasValue)
                    {
                        // Replacement is a delete followed by inserts. Every existing default of
                        // the role is removed first, so the table ends up holding exactly the
                        // given permissions.
                        using (var cmd = new MySqlCommand("delete from t_role_permissions_default where Role = @Role", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Role", (uint)role);

                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }

                        foreach (var permission in permissions)
                        {
                            // Each permission needs both Guid and State, and one missing value
                            // throws. An own transaction is then rolled back and the deleted rows
                            // come back; under a caller's transaction, the delete and earlier
                            // inserts stay pending until the caller finishes it.
                            if (!permission.Guid.HasValue || !permission.State.HasValue)
                            {
                                throw new DomainException(DomainExceptionType.SQLException, "On permission update can't be Guid or State NULL");
                            }

                            using (var cmd = new MySqlCommand("insert into t_role_permissions_default(Role, Permission, State) values(@Role, @Permission, @State)", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Role", (uint)role);
                                cmd.Parameters.AddWithValue("@Permission", permission.Guid.Value.ToByteArray());
                                // State is stored as its numeric enum value.
                                cmd.Parameters.AddWithValue("@State", (uint)permission.State);

                                // Inserts run synchronously on the same connection and transaction
                                // as the delete.
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                    {
                        // An empty permissions list just clears the domain's defaults. Afterwards,
                        // GetRoleDefaultPermissionsAsync for that domain finds 0 rows and falls
                        // back to the common defaults.
                        using (var cmd = new MySqlCommand("delete from t_domain_role_permissions_default where Role = @Role and Domain = @Domain", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Role", (uint)role);
                            cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());

                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }

                        foreach (var permission in permissions)
                        {
                            if (!permission.Guid.HasValue || !permission.State.HasValue)
                            {
                                throw new DomainException(DomainExceptionType.SQLException, "On permission update can't be Guid or State NULL");
                            }

                            using (var cmd = new MySqlCommand("insert into t_domain_role_permissions_default(Domain, Role, Permission, State) values(@Domain, @Role, @Permission, @State)", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Role", (uint)role);
                                cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Permission", permission.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@State", (uint)permission.State);

                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // Commits only an own transaction. A caller's transaction keeps the changes
                    // pending.
                    if (!isTransactionSet) { CommitTransaction(transactionName); }

                    return;
                }
                catch (DomainException ex)
                {
                    // Rolling back an own transaction undoes the delete and any inserts already
                    // made.
                    if (!isTransactionSet) { RollbackTransaction(transactionName); }
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (!isTransactionSet) { RollbackTransaction(transactionName); }
                    throw new DomainException(DomainExceptionType.SQLException, exception: ex);
                }
            }
        }

        /// <summary>
        /// Gets the limit permissions for requested role.
        /// </summary>
        /// <param name="domainGuid">UUID of domain or NULL</param>
        /// <param name="role">Target role</param>
        /// <param name="transactionName">If specified DB transaction will be involved else new one will be created.</param>
        /// <param name="auditMessageCtx">Parameters for logging to audit subsystem</param>
        /// <returns>Returns resulting instance</returns>
        /// <exception cref="DomainException">SQLException</exception>
        public async Task<List<PermissionInfo>> GetRoleLimitPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, String transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Stays empty when neither limit table has rows for the role.
            List<PermissionInfo> result = new List<PermissionInfo>();

            bool isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "GetRoleLimitPermissionsAsync_" + Guid.NewGuid().ToString();
                // Started read-only, like the default-permission read, so the finally block only
                // releases the connection.
                StartTransaction(transactionName, isReadOnlyTransaction: true);
            }

            using (var storeStat = new StoreStatisticsOperator(transactionName, "GetRoleLimitPermissions"))
            {
                try
                {
                    var dbconnTran = GetConn(transactionName);
                    var conn = dbconnTran.Item1;
                    var tran = dbconnTran.Item2;

                    // Domain-specific limits replace the common limits when any exist. Limit rows
                    // carry no State column, so State is left unset.
                    if (domainGuid != null)
                    {
                        using (var cmd = new MySqlCommand("select Permission from t_domain_role_permissions_limit where Domain = @Domain and Role = @Role", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Role", (uint)role);

                            using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                            {
                                while (await reader.ReadAsync())
                                {
                                    var permissionInfo = new PermissionInfo();
                                    permissionInfo.Guid = reader.GetGuid(0);
                                    permissionInfo.Flag = PermissionInfo.PermissionInfoKeys_Flag.NONE;
                                    permissionInfo.SourceId = (uint)role;
                                    if (domainGuid.HasValue)
                                    {
                                        permissionInfo.Domain = domainGuid;
                                        permissionInfo.OwnerContext_Domain = domainGuid.Value;
                                    }

                                    result.Add(permissionInfo);
                                }
                            }
                        }
                    }

                    // Falls back to the common limits when no domain was given or the domain has
                    // no limits of its own.
                    if (result.Count == 0)
                    {
                        using (var cmd = new MySqlCommand("select Permission from t_role_permissions_limit where Role = @Role", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Role", (uint)role);

                            using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                            {
                                while (await reader.ReadAsync())
                                {
                                    var permissionInfo = new PermissionInfo();
                                    permissionInfo.Guid = reader.GetGuid(0);
                                    permissionInfo.Flag = PermissionInfo.PermissionInfoKeys_Flag.NONE;
                                    // Unlike the default-permission fallback, common limit rows
                                    // are not tagged with the requested domain, so Domain stays
                                    // unset even when a domain was passed.
                                    permissionInfo.SourceId = (uint)role;

                                    result.Add(permissionInfo);
                                }
                            }
                        }
                    }

                    return result;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.SQLException, exception: ex);
                }
                finally
                {
                    // Finishes an own transaction on success or error. For a caller's transaction
                    // nothing is done here.
                    if (!isTransactionSet) { CommitTransaction(transactionName); }
                }
            }
        }

        #endregion

    }
}
