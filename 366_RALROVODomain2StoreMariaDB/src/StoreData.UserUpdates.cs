/*
 * Updates user data in a MariaDB store and keeps the in-memory table caches in step with each SQL
 * change. Three operations are covered: the last-login time of one auth row, a batch of user
 * metadata rows, and moving a user from one domain to another along with role, permission-diff and
 * group rows. Each operation follows the same pattern. IsTransactionSet decides whether a
 * caller-owned transaction is in use, GetConn returns the connection and transaction pair for that
 * name, and a statistics scope plus CCA Start/Stop bracket the work. MySqlException is wrapped as
 * a STORE_ERROR DomainException, while DomainException passes through.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using CCA = RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2;

namespace RALROVO.Domain2.Store.MariaDB
{
    partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Sets LastLogin on the t_user_auth row matching the user and auth type, then patches the
        /// cached row the same way. It never starts its own transaction. Without a named
        /// transaction the statement runs on the connection from GetConn, and that connection is
        /// closed here.
        /// </summary>
        public async Task UpdateUserAuthInfoLastLoginAsync(Guid userGuid, AuthInfo.AuthInfoKeys_Type authInfoType, DateTime lastLogin, String transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // These defaults let finally tell whether a connection was obtained. If GetConn
            // throws, conn stays null and nothing is closed.
            Boolean isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            // The statistics scope is disposed only after finally has run, so it spans the whole
            // operation including cleanup.
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, nameof(UpdateUserAuthInfoLastLoginAsync), auditMessageCtx))
            {
                // Paired with Stop in finally, so timing ends on both success and failure. The id
                // is null when auditMessageCtx or its DebugDiagnostic is null.
                CCA.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"StoreMariaDB.{nameof(UpdateUserAuthInfoLastLoginAsync)}");
                try
                {
                    String sql = "update t_user_auth set LastLogin = @LastLogin where Type = @Type and User = @User";
                    // Read before GetConn so the flag records whether the caller's transaction
                    // existed, which decides who closes the connection.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (MySqlConnection c, MySqlTransaction t) = GetConn(transactionName);
                    conn = c;
                    tran = t;
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@LastLogin", lastLogin);
                        // The enum is stored as an unsigned integer, while the cache filter
                        // compares the enum value directly.
                        cmd.Parameters.AddWithValue("@Type", (uint)authInfoType);
                        // Guid keys are sent as the 16 bytes from ToByteArray. Every Guid column
                        // in this file uses the same conversion, so the keys written here line up
                        // with one another.
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                        var count = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        // Exactly one affected row is required. Zero means no auth row for that
                        // user and type, and two or more means duplicate rows. In either case the
                        // exception skips the cache update, so the cache changes only after a
                        // successful single-row update.
                        if (count != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, $"Update operation didn't affect no one row");
                    }
                    // Update cache
                    await m_Table_TUserAuth.UpdatePublicStateData
                    (
                        filter: x => x.Type == authInfoType && x.User == userGuid,
                        updaterInLock: x => x.LastLogin = lastLogin,
                        transaction: transactionName,
                        auditMessageCtx: auditMessageCtx
                    ).ConfigureAwait(false);
                }
                catch (DomainException ex)
                {
                    // Domain errors, including the row-count check above, reach the caller
                    // unwrapped. Exception types other than these two are not caught here.
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    // Driver errors become STORE_ERROR with the original exception kept inside.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    // The connection is closed only when no caller transaction was set. A
                    // connection that belongs to a named transaction is left open for later
                    // statements in that transaction.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    // Runs even after an exception, keeping Start/Stop balanced for this
                    // diagnostic id.
                    CCA.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"StoreMariaDB.{nameof(UpdateUserAuthInfoLastLoginAsync)}");
                }
            }
        }

        /// <summary>
        /// Updates each metadata entry by its Guid and patches both the t_user_metadata cache and
        /// the VMetadata view cache. Everything runs inside one transaction, and the method creates
        /// one if the caller has none. For example, two entries G1 and G2 give two UPDATEs, each of
        /// which must hit exactly one row, then four cache patches, then a commit if the
        /// transaction is owned here.
        /// </summary>
        public async Task UpdateUserMetadataInfoAsync(Guid userGuid, UserMetadataInfo userMetadataInfo, String transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // Entries are matched by Guid and the application id is written to every row, so both
            // must be present before anything is touched.
            if (userMetadataInfo.Metadata == null || userMetadataInfo.ApplicationInfo == null || userMetadataInfo.ApplicationInfo.Id == null)
                throw new DomainException(DomainExceptionType.STORE_ERROR, $"On update metadata must contains Metadata (with Guid), ApplicationInfo, ApplicationInfo.Id");
            // All returns true for an empty Metadata list. An empty list therefore passes, the
            // loop below runs zero times, and an owned transaction commits with no changes.
            if (!userMetadataInfo.Metadata.All(x => x.Guid != null))
                throw new DomainException(DomainExceptionType.STORE_ERROR, $"On update metadata must contains Metadata (with Guid), ApplicationInfo, ApplicationInfo.Id");

            // Check for transaction
            Boolean isTransactionSet = IsTransactionSet(transactionName);
            // With no caller transaction, a private one is started so that all per-entry updates
            // commit or roll back together.
            if (!isTransactionSet)
            {
                // The fresh Guid makes each generated name unique, so concurrent calls never share
                // a transaction.
                transactionName = $"{nameof(UpdateUserMetadataInfoAsync)}_{Guid.NewGuid().ToString()}";
                StartTransaction(transactionName, false);
            }

            // Retrieve user Id as uint
            List<TableData_TUser> users = await m_Table_TUser.GetData_TryGetTransaction(
                transaction: transactionName,
                auditMessageCtx: auditMessageCtx,
                filter: x => x.Guid == userGuid).ConfigureAwait(false);
            // Only the first matching user is used. Its Id and Domain feed the cache rows, which
            // hold more than the SQL UPDATE sets.
            TableData_TUser user = users.FirstOrDefault();
            if (user == null)
                throw new DomainException(DomainExceptionType.STORE_ERROR, $"{nameof(UpdateUserMetadataInfoAsync)}: Inconsistency ERROR, user not found for Id = {userGuid.ToString()}");

            // Retrieve application name
            List<TableData_CApplication> applications = await m_Table_CApplication.GetData_TryGetTransaction(
                transaction: transactionName,
                auditMessageCtx: auditMessageCtx,
                filter: x => x.Id == userMetadataInfo.ApplicationInfo.Id).ConfigureAwait(false);
            // The application name is needed only for the VMetadata cache row, which stores it
            // alongside the application id.
            String appName = applications.Select(x => x.Name).FirstOrDefault();
            if (appName == null)
                throw new DomainException(DomainExceptionType.STORE_ERROR, $"{nameof(UpdateUserMetadataInfoAsync)}: Inconsistency ERROR, app not found for Id = {userMetadataInfo.ApplicationInfo.Id}");

            // Opened after the user and application lookups, so the scope and the timing below
            // measure only the update loop.
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, nameof(UpdateUserMetadataInfoAsync), auditMessageCtx))
            {
                CCA.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"StoreMariaDB.{nameof(UpdateUserMetadataInfoAsync)}");
                // Declared outside try so the MySqlException handler can log the statement and the
                // parameters of the entry that failed.
                String sql = "";
                List<MySqlParameter> parms = new List<MySqlParameter>();
                try
                {
                    sql = "update t_user_metadata set User = @User, Application = @Application, `Key` = @Key, Value = @Value where Guid = @Guid";
                    foreach (var usrmd in userMetadataInfo.Metadata)
                    {
                        // The list is reused per entry. After a failure it still holds the failing
                        // entry's values for logging.
                        parms.Clear();
                        parms.Add(new MySqlParameter("@User", userGuid.ToByteArray()));
                        parms.Add(new MySqlParameter("@Application", userMetadataInfo.ApplicationInfo.Id.Value));
                        parms.Add(new MySqlParameter("@Key", usrmd.Key));
                        parms.Add(new MySqlParameter("@Value", usrmd.Value));
                        // Value cannot throw here because the check above rejected any entry with
                        // a null Guid.
                        parms.Add(new MySqlParameter("@Guid", usrmd.Guid.Value.ToByteArray()));
                        (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                        {
                            // Parameters are copied from the shared list into this command.
                            cmd.Parameters.AddRange(parms.ToArray());

                            var count = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            // Each entry must update exactly one row. A missing Guid aborts the
                            // whole batch before that entry's cache rows are patched.
                            if (count != 1)
                                throw new DomainException(DomainExceptionType.STORE_ERROR, $"Update operation didn't affect no one row");
                        }
                        // Update cache
                        await m_Table_TUserMetadata.UpdatePublicStateData
                        (
                            filter: x => x.Guid == usrmd.Guid.Value,
                            updaterInLock: x =>
                            {
                                // The cache row keeps both the user Guid and the numeric UserId,
                                // which comes from the resolved user row rather than from the SQL
                                // statement.
                                x.User = userGuid;
                                x.UserId = user.Id;
                                x.Application = userMetadataInfo.ApplicationInfo.Id.Value;
                                x.Key = usrmd.Key;
                                x.Value = usrmd.Value;
                            },
                            transaction: transactionName,
                            auditMessageCtx: auditMessageCtx
                        ).ConfigureAwait(false);
                        // Update cache
                        await m_Table_VMetadata.UpdatePublicStateData
                        (
                            filter: x => x.Guid == usrmd.Guid.Value,
                            updaterInLock: x =>
                            {
                                // The view row holds the application id in Id and the application
                                // name in Name, plus the user's domain taken from the cached user.
                                x.User = userGuid;
                                x.Domain = user.Domain;
                                x.Id = userMetadataInfo.ApplicationInfo.Id.Value;
                                x.Name = appName;
                                x.Key = usrmd.Key;
                                x.Value = usrmd.Value;
                            },
                            transaction: transactionName,
                            auditMessageCtx: auditMessageCtx
                        ).ConfigureAwait(false);
                    }

                    // Commit transaction
                    if (!isTransactionSet)
                    {
                        // Only a transaction created here is committed. A caller-owned transaction
                        // is left for the caller to finish.
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException ex)
                {
                    // Only an owned transaction is undone here. The metadata cache table is
                    // unregistered first, then the transaction is rolled back.
                    if (!isTransactionSet)
                    {       // Store is processed according non-transactional date => must cancel/revert all state changes in DS cache layers
                        m_Table_TUserMetadata.UnregisterTransaction(transactionName, auditMessageCtx, null);
                        RollbackTransaction(transactionName, auditMessageCtx, false);
                    }
                    // Rethrown after cleanup so the caller still sees the original domain error.
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    // The extra diagnostics are written only when a logger exists. The rollback
                    // below runs either way.
                    if (m_Logger != null)
                    {
                        m_Logger.LogError($"SQL = {sql}");
                        // Each parameter is logged as name=value, and the pairs are joined with
                        // semicolons.
                        m_Logger.LogError($"PARMS = {String.Join(";", parms.Select(x => ((Object)x).ToString() + "=" + x.Value?.ToString()))}");
                        try
                        {       // Get ACTUAL values for MySQL
                            (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);
                            // The result row has columns Variable_name and Value, and GetInt64(1)
                            // reads Value. This puts the server's packet limit in the log next to
                            // the failing parameter sizes.
                            using (MySqlCommand cmd = new MySqlCommand("SHOW VARIABLES LIKE 'max_allowed_packet'", conn, tran))
                            {
                                using (DbDataReader rdr = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                                {
                                    if (await rdr.ReadAsync())
                                        m_Logger.LogError($"max_allowed_packet = {rdr.GetInt64(1)}");
                                    else
                                        m_Logger.LogError($"SHOW VARIABLES LIKE ... does not return value");
                                }
                            }
                        }
                        catch (Exception eee)
                        {       // never mind => go ahead with useless error!
                            // A failure while gathering diagnostics is logged and swallowed, so
                            // the original driver error is still wrapped and thrown below.
                            m_Logger.LogError(eee, $"SHOW VARIABLES LIKE ... ERROR");
                        }
                    }

                    // Same cleanup as the domain-error path: unregister the metadata cache, then
                    // roll back the owned transaction.
                    if (!isTransactionSet)
                    {       // Store is processed according non-transactional date => must cancel/revert all state changes in DS cache layers
                        m_Table_TUserMetadata.UnregisterTransaction(transactionName, auditMessageCtx, null);
                        RollbackTransaction(transactionName, auditMessageCtx, false);
                    }

                    // The original MySqlException is kept as the inner exception of the
                    // STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    // Runs on every exit path, matching the Start call above.
                    CCA.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"StoreMariaDB.{nameof(UpdateUserMetadataInfoAsync)}");
                }
            }
        }

        /// <summary>
        /// Moves a user from OwnerContext_Domain to newDomainGuid inside one transaction, creating
        /// one if the caller has none. The user row and the old-domain role row are repointed
        /// first. Permission diffs can optionally be copied, after which old-domain diffs are
        /// deleted, and old-domain group memberships can optionally be removed. Each changed cache
        /// table is registered with the transaction.
        /// </summary>
        public async Task MoveUserToAnotherDomainAsync(UserInfoBase userInfoBase, Guid newDomainGuid, bool moveUserPermissions, bool removeUserFromOldDomainGroups, String transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // Check for transaction
            Boolean isTransactionSet = IsTransactionSet(transactionName);
            // Without a caller transaction a private one is started, so a failure at any step
            // rolls back all earlier steps.
            if (!isTransactionSet)
            {
                transactionName = $"{nameof(MoveUserToAnotherDomainAsync)}_{Guid.NewGuid().ToString()}";
                StartTransaction(transactionName, false);
            }

            // The statistics operation name here is a literal string rather than the method name.
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "MoveUserToAnotherDomain", auditMessageCtx))
            {
                CCA.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"StoreMariaDB.{nameof(MoveUserToAnotherDomainAsync)}");
                try
                {
                    (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);

                    // MAIN MAGIC: Change Domain assignment
                    {
                        // userInfoBase.Guid must be non-null, since .Value is read for every
                        // statement below.
                        String sql = $"update t_user set Domain = @Domain where Guid = @Guid";
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@Guid", userInfoBase.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                            var count = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            // Exactly one user row must change. Zero rows means the Guid is
                            // unknown, and the whole move is then rolled back.
                            if (count != 1)
                                throw new DomainException(DomainExceptionType.STORE_ERROR, $"Update operation didn't affect no one row");
                        }
                        // Update cache
                        m_Table_TUser.RegisterTransaction(transactionName, auditMessageCtx, true, null);
                    }
                    {
                        // Only the role row tied to the old domain is repointed. If the user has
                        // zero or several role rows there, the count check aborts the move.
                        String sql = $"update t_domain_user_role set Domain = @Domain where User = @User and Domain = @OldDomain";
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                            cmd.Parameters.AddWithValue("@OldDomain", userInfoBase.OwnerContext_Domain.ToByteArray());
                            var count = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            if (count != 1)
                                throw new DomainException(DomainExceptionType.STORE_ERROR, $"Update operation didn't affect no one row");
                        }
                        // Update cache
                        m_Table_TDomainUserRole.RegisterTransaction(transactionName, auditMessageCtx, true, null);
                    }

                    // Without this flag no diffs are copied, but the delete further down still
                    // removes every old-domain diff.
                    if (moveUserPermissions)
                    {
                        List<Shared.Permissions.PermissionDataModel.Permission> permissionsInNewDomain = new List<Shared.Permissions.PermissionDataModel.Permission>();
                        {
                            // Only the permission keys already present for the user in the new
                            // domain are read, to detect clashes.
                            String sql = $"select Permission from t_user_permissions_diff where User = @User and Domain = @Domain";
                            using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                                MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader;
                                using (reader)
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        // Each stored Guid is mapped to its permission object so
                                        // it can be compared with old-domain entries.
                                        permissionsInNewDomain.Add(Shared.Permissions.AllPermissionDataBase.GetPermission(reader.GetGuid(0)));
                                    }
                                }
                            }
                        }
                        List<System.Tuple<Shared.Permissions.PermissionDataModel.Permission, uint>> permissionsInOldDomain = new List<Tuple<Shared.Permissions.PermissionDataModel.Permission, uint>>();
                        {
                            // Old-domain rows are read with their State so the same state can be
                            // written under the new domain.
                            String sql = $"select Permission, State from t_user_permissions_diff where User = @User and Domain = @Domain";
                            using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@Domain", userInfoBase.OwnerContext_Domain.ToByteArray());
                                MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader;
                                using (reader)
                                {
                                    while (await reader.ReadAsync())
                                    {
                                        permissionsInOldDomain.Add(new Tuple<Shared.Permissions.PermissionDataModel.Permission, uint>(Shared.Permissions.AllPermissionDataBase.GetPermission(reader.GetGuid(0)), reader.GetUInt32(1)));
                                    }
                                }
                            }
                        }
                        // Only permissions absent from the new domain are inserted, so existing
                        // new-domain entries keep their state. For example, old {A:1, B:2} and new
                        // {B:0} inserts A with state 1 and leaves B at 0. Inserts happen only when
                        // old-domain rows existed, and the delete below then removes those rows,
                        // so its count check also registers the cache for these inserts.
                        foreach (var permForInsert in permissionsInOldDomain)
                        {
                            // Presence is tested with Equals on the permission objects, and
                            // FirstOrDefault returns null when none match.
                            if (permissionsInNewDomain.FirstOrDefault(x => x.Equals(permForInsert.Item1)) == null)
                            {
                                String sql = $"insert into t_user_permissions_diff (User, Permission, Domain, State) values (@User, @Permission, @Domain, @State)";
                                using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                                    cmd.Parameters.AddWithValue("@Permission", permForInsert.Item1.Guid.ToByteArray());
                                    cmd.Parameters.AddWithValue("@Domain", newDomainGuid.ToByteArray());
                                    cmd.Parameters.AddWithValue("@State", permForInsert.Item2);
                                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                                }
                            }
                        }
                    }

                    {
                        // Old-domain diffs are removed whether or not they were copied.
                        String sql = $"delete from t_user_permissions_diff where User = @User and Domain = @Domain";
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", userInfoBase.OwnerContext_Domain.ToByteArray());
                            var count = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            // The diff cache is registered only when rows were actually deleted.
                            // An empty old domain leaves it untouched.
                            if (count > 0)
                            {
                                // Update cache
                                m_Table_TUserPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx, true, null);
                            }
                        }
                    }

                    if (removeUserFromOldDomainGroups)
                    {
                        // The subquery limits the delete to memberships in groups owned by the old
                        // domain. Groups in other domains are kept.
                        String sql = $"delete from t_user_group where User = @User and GroupId in (select Id from t_group where Domain = @Domain)";
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                            cmd.Parameters.AddWithValue("@Domain", userInfoBase.OwnerContext_Domain.ToByteArray());
                            var count = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            if (count > 0)
                            {
                                // Update cache
                                m_Table_TUserPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx, true, null);
                            }
                        }
                    }


                    // Commit transaction
                    if (!isTransactionSet)
                    {
                        // Only an owned transaction is committed here. A caller-owned transaction
                        // stays open for further work.
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException ex)
                {
                    // On failure, an owned transaction is rolled back. A caller's transaction is
                    // left for the caller to roll back.
                    if (!isTransactionSet)
                    {       // Store is processed according non-transactional date => must cancel/revert all state changes in DS cache layers
                        RollbackTransaction(transactionName, auditMessageCtx, true);
                    }
                    // The domain error, such as a failed row-count check, is rethrown after
                    // rollback.
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (!isTransactionSet)
                    {       // Store is processed according non-transactional date => must cancel/revert all state changes in DS cache layers
                        RollbackTransaction(transactionName, auditMessageCtx, true);
                    }
                    // Driver errors are wrapped as STORE_ERROR after any rollback, keeping the
                    // original as the inner exception.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    // Stops the timing started above on every exit path.
                    CCA.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, $"StoreMariaDB.{nameof(MoveUserToAnotherDomainAsync)}");
                }
            }
        }
    }
}
