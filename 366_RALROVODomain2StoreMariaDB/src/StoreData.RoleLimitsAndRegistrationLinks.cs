/*
 * Reads and writes role permission limits and registration links in a MariaDB store. Reads go
 * through cached table objects, filtered with lambdas by GetData_TryGetTransaction. Writes run raw
 * MySqlCommand statements on the connection and transaction that GetConn returns for a transaction
 * name. After a write, the cached table is told to reload. Every public method runs inside a
 * statistics scope, and all but PingAsync pair a TimePerformanceVer2 Start with a Stop in finally
 * under the same label. MySqlException is wrapped into a STORE_ERROR DomainException, and
 * DomainException is rethrown. Role limits are stored either globally (null domain) or per domain,
 * each in its own table.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DebugDiagnostic;

namespace RALROVO.Domain2.Store.MariaDB
{
    using DataModel = RALROVO.Domain2.Shared.DataModel;
    // shared interface
    internal partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Returns the limit permissions of a role. With a non-null domainGuid it reads the
        /// domain-role table, and with a null one the role-only table. When app names are given,
        /// the result is narrowed to permissions of those apps. The store is never modified here.
        /// </summary>
        public async Task<List<PermissionInfo>> GetRoleLimitPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, string[] appNames, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Starts empty, so a role with no limit rows yields an empty list rather than null.
            var ret = new List<PermissionInfo>();
            // The statistics scope is disposed when the using block ends, which covers the normal
            // return and every throw path.
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, 
                "GetRoleLimitPermissions",
                auditMessageCtx))
            {
                // Matched by the Stop in finally with the same id and label, so the timing is
                // closed even when an exception escapes.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetRoleLimitPermissions", null, false);
                try
                {
                    if (domainGuid != null)
                    {
                        // The limit rows are filtered by both domain and role. The domain row read
                        // next is used only to check that the domain exists and to copy its name
                        // into each result.
                        var resultDbPerm = await m_Table_TDomainRolePermissionsLimit.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => x.Domain == domainGuid && x.Role == role);
                        var resultDbDomain = await m_Table_TDomain.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => x.Guid == domainGuid);
                        // Exactly one domain row is required. Zero rows fall to the else branch
                        // and throw STORE_ERROR, even when limit rows were found for that domain.
                        if (resultDbDomain.Count == 1)
                        {
                            // A null or empty appNames array means no app filter: all of the
                            // role's limits in this domain are kept.
                            if (appNames != null && appNames.Length > 0)
                            {
                                // Maps app names to permission Ids through c_permission, then
                                // keeps limit rows whose PermissionId is among them. For example,
                                // appNames {"X"} with c_permission Ids 3 and 7 for X keeps rows
                                // with PermissionId 3 or 7 and drops one with 9. An unknown app
                                // name gives an empty Id list and so an empty result.
                                var appPermissionRows = await m_Table_CPermission.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => appNames.Contains(x.AppName));
                                var appPermissionIds = appPermissionRows.Select(x => x.Id).ToList();
                                resultDbPerm = resultDbPerm.Where(x => appPermissionIds.Contains(x.PermissionId)).ToList();
                            }

                            foreach (TableData_TDomainRolePermissionsLimit elem in resultDbPerm)
                            {
                                // Domain-scoped entries also carry Domain, DomainName and
                                // OwnerContext_Domain. Flag is always 0, and SourceId holds the
                                // numeric value of the role enum.
                                PermissionInfo permissionInfo = new PermissionInfo();
                                permissionInfo.Guid = elem.Permission;
                                permissionInfo.Flag = 0;
                                permissionInfo.SourceId = (uint)role;
                                permissionInfo.Domain = domainGuid;
                                permissionInfo.DomainName = resultDbDomain[0].DomainName;
                                // Value cannot throw here because this branch runs only when
                                // domainGuid is non-null.
                                permissionInfo.OwnerContext_Domain = domainGuid.Value;
                                ret.Add(permissionInfo);
                            }
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, $"GetRoleDefaultPermissionsAsync: Inconsistency ERROR, domain not found for Id = {domainGuid.Value.ToString()}");
                        }
                    }
                    else
                    {
                        // In the global branch the limits come from the role-only table, with the
                        // same optional app filter as the domain branch.
                        var resultDbPerm = await m_Table_TRolePermissionsLimit.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => x.Role == role);
                        if (appNames != null && appNames.Length > 0)
                        {
                            var appPermissionRows = await m_Table_CPermission.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => appNames.Contains(x.AppName));
                            var appPermissionIds = appPermissionRows.Select(x => x.Id).ToList();
                            resultDbPerm = resultDbPerm.Where(x => appPermissionIds.Contains(x.PermissionId)).ToList();
                        }

                        foreach (TableData_TRolePermissionsLimit elem in resultDbPerm)
                        {
                            // Global entries set only Guid, Flag and SourceId, and leave the
                            // domain fields at their defaults.
                            PermissionInfo permissionInfo = new PermissionInfo();
                            permissionInfo.Guid = elem.Permission;
                            permissionInfo.Flag = 0;
                            permissionInfo.SourceId = (uint) role;
                            ret.Add(permissionInfo);
                            
                        }
                    }
                    return ret;
                }
                catch (DomainException de)
                {
                    // throw exception up
                    throw de;
                }
                catch (MySqlException mre)
                {
                    // throw wrapped mysql exception
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mre);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetRoleLimitPermissions", null, false);
                }
            }
            
        }

        /// <summary>
        /// Replaces a role's limit permissions one app at a time. For each app name it deletes the
        /// role's existing limit rows whose permission belongs to that app, then inserts the listed
        /// permissions whose AppName equals that app. For example, with appNames {"A"} and
        /// permissions P1 (app A) and P2 (app B), A's old rows are deleted and P1 inserted, while
        /// P2 is skipped and B's rows stay.
        /// </summary>
        public async Task UpdateRoleLimitPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, List<PermissionInfo> permissions, string[] appNames, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // If a transaction with this name already exists, the work joins it and commit or
            // rollback is left to the caller. Otherwise a private transaction is started under a
            // name built from the method name plus a new Guid, so concurrent calls cannot share
            // it.
            bool isTransactionSet = IsTransactionSet(transactionName);
            if (isTransactionSet == false)
            {
                transactionName = nameof(UpdateRoleLimitPermissionsAsync) + "_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }

            // transactionName is already the generated name here when the caller had none, so
            // statistics, connection and cache registration all refer to the same transaction.
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
                "UpdateRoleLimitPermissions",
                auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateRoleLimitPermissions", null, false);
                try
                {
                    // All deletes and inserts use this one connection and transaction, so they
                    // take effect or are undone together.
                    var connTran = GetConn(transactionName);
                    var conn = connTran.Item1;
                    var tran = connTran.Item2;
                    // An empty appNames array runs no SQL. A transaction opened here is then
                    // committed with no changes.
                    foreach (string appName in appNames)
                    {
                        if (domainGuid == null)
                        {
                            // The subquery on c_permission limits the delete to the given app's
                            // permissions, so other apps' limits for the role survive.
                            using (MySqlCommand cmd = new MySqlCommand("delete from t_role_permissions_limit where Role = @Role and PermissionId in (select Id from c_permission where AppName = @AppName) ", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Role", (uint)role);
                                cmd.Parameters.AddWithValue("@AppName", appName);

                                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            }

                            // The delete for an app runs before its inserts, so a permission kept
                            // across the update is written once rather than duplicated.
                            foreach (PermissionInfo elem in permissions.Where(x => x.AppName == appName))
                            {
                                using (MySqlCommand cmd = new MySqlCommand("insert into t_role_permissions_limit(Role, Permission) values(@Role, @Permission)", conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@Role", (uint)role);
                                    // Guids are written as Guid.ToByteArray bytes, the same
                                    // encoding used for Domain in the domain branch.
                                    cmd.Parameters.AddWithValue("@Permission", elem.Guid.Value.ToByteArray());
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // ENFORCE RELOAD OF DATA
                            m_Table_TRolePermissionsLimit.RegisterTransaction(transactionName, auditMessageCtx, true);
                        }
                        else
                        {
                            // Same as the global branch but also restricted to the Domain bytes,
                            // so other domains' limits and the global limits are untouched.
                            using (MySqlCommand cmd = new MySqlCommand("delete from t_domain_role_permissions_limit where Role = @Role and Domain = @Domain and PermissionId in (select Id from c_permission where AppName = @AppName) ", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@Role", (uint)role);
                                cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                                cmd.Parameters.AddWithValue("@AppName", appName);

                                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            }

                            foreach (PermissionInfo elem in permissions.Where(x => x.AppName == appName))
                            {
                                using (MySqlCommand cmd = new MySqlCommand("insert into t_domain_role_permissions_limit(Domain, Role, Permission) values(@Domain, @Role, @Permission)", conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@Role", (uint)role);
                                    cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());    
                                    cmd.Parameters.AddWithValue("@Permission", elem.Guid.Value.ToByteArray());
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // ENFORCE RELOAD OF DATA
                            m_Table_TDomainRolePermissionsLimit.RegisterTransaction(transactionName, auditMessageCtx, true);
                        }
                    }

                    // Commits only a transaction opened by this call; a joined transaction stays
                    // open for its owner.
                    if (isTransactionSet == false)
                    {
                        // commit transaction
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException de)
                {
                    // For a transaction opened here, unregisters the cached table of the branch
                    // that ran before rolling back, picked by the same null check on domainGuid.
                    // With a caller's transaction nothing is undone here, so the caller must roll
                    // back.
                    if (isTransactionSet == false)
                    {
                        // unregister transaction
                        if (domainGuid == null)
                        {
                            m_Table_TRolePermissionsLimit.UnregisterTransaction(transactionName, auditMessageCtx);
                        }
                        else
                        {
                            m_Table_TDomainRolePermissionsLimit.UnregisterTransaction(transactionName, auditMessageCtx);
                        }
                        RollbackTransaction(transactionName, auditMessageCtx, false);
                    }

                    // if some error occured, roll back and throw exception up
                    throw de;
                }
                catch (MySqlException mre)
                {
                    // Same cleanup as for DomainException, after which the MySqlException is
                    // wrapped into STORE_ERROR.
                    if (isTransactionSet == false)
                    {
                        // unregister transaction
                        if (domainGuid == null)
                        {
                            m_Table_TRolePermissionsLimit.UnregisterTransaction(transactionName, auditMessageCtx);
                        }
                        else
                        {
                            m_Table_TDomainRolePermissionsLimit.UnregisterTransaction(transactionName, auditMessageCtx);
                        }
                        RollbackTransaction(transactionName, auditMessageCtx, false);
                    }

                    // if some error occured, roll back and throw wrapped mysql exception
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mre);
                }
                catch (Exception)
                {
                    // Any other failure, e.g. a permission without a Guid, also undoes a
                    // transaction opened here; rollback unregisters it from the cached tables.
                    if (isTransactionSet == false)
                    {
                        RollbackTransaction(transactionName, auditMessageCtx, true);
                    }
                    throw;
                }
                finally
                {
                    // Runs after the commit or rollback above, so the timing includes them.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateRoleLimitPermissions", null, false);
                }
            }
        }


        /// <summary>
        /// Checks that the database is reachable. It gets a connection with no transaction name,
        /// pings it, then closes and disposes it, and returns the Ping result. No timing is
        /// recorded, and the statistics scope has no transaction or audit context.
        /// </summary>
        public async Task<bool> PingAsync()
        {
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(null,
                "Ping",
                null))
            {
                bool ret = false;

                try
                {
                    Tuple<MySqlConnection, MySqlTransaction> connTran = GetConn(null);
                    ret = connTran.Item1.Ping();
                    // The connection belongs to no transaction, so it is closed and disposed here
                    // once the ping is done.
                    await connTran.Item1.CloseAsync();
                    connTran.Item1.Dispose();
                }
                catch (DomainException de)
                {
                    // throw exception up
                    throw de;
                }
                catch (MySqlException mre)
                {
                    // throw wrapped mysql exception
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mre);
                }

                return ret;
            }
        }

        /// <summary>
        /// Looks up one registration link by code in the cached table. It returns null when no row
        /// matches, copies a single row into a new RegistrationLink, and throws STORE_ERROR when
        /// more than one row shares the code.
        /// </summary>
        public async Task<RegistrationLink> GetRegistrationLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            RegistrationLink ret = null;
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName,
                "GetRegistrationLink",
                auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetRegistrationLink", null, false);
                try
                {
                    List<TableData_TRegistrationLink> result = await m_Table_TRegistrationLink.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => x.Code == code);

                    // Checked before the single-row case, so a duplicated code fails instead of
                    // returning an arbitrary first row.
                    if (result.Count > 1)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, $"{nameof(GetRegistrationLinkAsync)}: Inconsistency ERROR, too much records found for Code = {code}");
                    }

                    if (result.Count == 1)
                    {
                        TableData_TRegistrationLink elem = result[0];
                        // Only Code, Domain, Type, User and ValidTo are copied from the row.
                        ret = new RegistrationLink() { Code = elem.Code, Domain = elem.Domain, Type = elem.Type, User = elem.User, ValidTo = elem.ValidTo };
                    }

                    return ret;
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException mre)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mre);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetRegistrationLink", null, false);
                }
            }
        }

        /// <summary>
        /// Inserts one registration link into t_registration_link, using SQL and parameters built
        /// from the RegistrationLinkKeys fields. No transaction is opened here: the statement joins
        /// the caller's transaction when one exists under the name, and otherwise runs on the
        /// connection GetConn returns.
        /// </summary>
        public async Task InsertRegistrationLinkAsync(RegistrationLink registrationLink, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Declared outside try so finally can see them. If anything fails before GetConn, conn
            // stays null and finally closes nothing.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
                "InsertRegistrationLink",
                auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertRegistrationLink", null, false);
                try
                {
                    // The SQL is built before a connection is taken, so a failure here leaves no
                    // connection to clean up.
                    Tuple<string, List<MySqlParameter>> sqlComms = registrationLink.GetInsertBaseString<RegistrationLink.RegistrationLinkKeys>("t_registration_link");

                    isTransactionSet = IsTransactionSet(transactionName);
                    Tuple<MySqlConnection, MySqlTransaction> connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(sqlComms.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(sqlComms.Item2.ToArray());

                        // Exactly one affected row is required; any other count throws
                        // STORE_ERROR.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, $"Insert operation didn't affect no one row");
                        }
                    }

                    // ENFORCE RELOAD OF DATA
                    m_Table_TRegistrationLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException mre)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mre);
                }
                finally
                {
                    // The connection is closed and disposed only when it is not the caller's
                    // transaction connection. A transaction connection stays open for later calls
                    // under the same name.
                    if (isTransactionSet == false)
                    {
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertRegistrationLink", null, false);
                }
            }
        }

        /// <summary>
        /// Deletes the single link with the given code. Exactly one row must be deleted, so an
        /// unknown code throws STORE_ERROR instead of succeeding silently.
        /// </summary>
        public async Task DeleteRegistrationLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
                "DeleteRegistrationLink",
                auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteRegistrationLink", null, false);

                try
                {
                    // The helper returns the code as a separate parameter next to the SQL text,
                    // and that parameter is bound to the command below.
                    Tuple<string, MySqlParameter> sqlComm = MariaDBHelpers.GetDeleteBaseString("t_registration_link", RegistrationLink.RegistrationLinkKeys.Code.ToString(), code);

                    isTransactionSet = IsTransactionSet(transactionName);
                    Tuple<MySqlConnection, MySqlTransaction> connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(sqlComm.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(sqlComm.Item2);

                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.STORE_ERROR, $"Delete operation didn't affect no one row");
                        }
                    }

                    // ENFORCE RELOAD OF DATA
                    m_Table_TRegistrationLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException mre)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mre);
                }
                finally
                {
                    if (isTransactionSet == false)
                    {
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteRegistrationLink", null, false);
                }
            }
        }

        /// <summary>
        /// Deletes every link whose ValidTo is at or before the current UTC time, so a link
        /// expiring exactly now is removed. For example, with now at 10:00 UTC, a ValidTo of 10:00
        /// is deleted and a ValidTo of 10:01 is kept. Deleting zero rows is not an error.
        /// </summary>
        public async Task DeleteAllInvalidRegistrationLinksAsync(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
                "DeleteAllInvalidRegistrationLinks",
                auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteAllInvalidRegistrationLinks", null, false);

                try
                {
                    string sql = "delete from t_registration_link where ValidTo <= @utcDate";

                    isTransactionSet = IsTransactionSet(transactionName);
                    Tuple<MySqlConnection, MySqlTransaction> connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                    {
                        // The current UTC time is read once when the parameter is bound and
                        // compared with ValidTo as stored.
                        cmd.Parameters.AddWithValue("@utcDate", DateTime.UtcNow);
                        // A cache refresh is requested only when at least one row was removed.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // ENFORCE RELOAD OF DATA
                            m_Table_TRegistrationLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                        }
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException mre)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mre);
                }
                finally
                {
                    if (isTransactionSet == false)
                    {
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteAllInvalidRegistrationLinks", null, false);
                }
            }
        }

        /// <summary>
        /// Deletes every link of one user, matched by the user Guid's ToByteArray bytes. Deleting
        /// zero rows is not an error, and the cache refresh is requested only when something was
        /// deleted.
        /// </summary>
        public async Task DeleteUsersRegistrationLinksAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
                "DeleteUsersRegistrationLinks",
                auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteUsersRegistrationLinks", null, false);

                try
                {
                    // Only the User column is matched, so the user's links are deleted whatever
                    // their domain, type or ValidTo.
                    string sql = "delete from t_registration_link where User = @User";

                    isTransactionSet = IsTransactionSet(transactionName);
                    Tuple<MySqlConnection, MySqlTransaction> connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // ENFORCE RELOAD OF DATA
                            m_Table_TRegistrationLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                        }
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (MySqlException mre)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, mre);
                }
                finally
                {
                    if (isTransactionSet == false)
                    {
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteUsersRegistrationLinks", null, false);
                }
            }
        }
    }
}
