/*
 * Writes and prunes rows of the log table, and reads and replaces role default permissions, either
 * system-wide or for one domain. Each method wraps its work in a statistics operator and a timing
 * start/stop pair, gets a connection and transaction by name through GetConn, runs parameterized
 * MySQL commands, and turns a MySqlException into a STORE_ERROR DomainException. When the caller
 * supplied no open transaction, the insert and delete methods close the connection themselves, and
 * the update method opens, commits or rolls back its own named transaction. Reads go through the
 * cache-layer table objects, and writes register their transaction with those objects.
 */
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB {
  partial class StoreData : I_DS_API_InternalStore {

    /// <summary>
    /// Assigns a new Guid to logInfo, builds the insert into t_log with GetInsertBaseString, and
    /// requires exactly one affected row. On a driver error it logs the SQL, the parameters and the
    /// server's max_allowed_packet, then rethrows the error wrapped as STORE_ERROR.
    /// </summary>
    public async Task InsertLogInfoAsync(LogInfo logInfo, String transactionName, AuditMessageCtx auditMessageCtx) {

      // isTransactionSet decides who owns the connection: when it is true, the connection belongs
      // to the caller's named transaction and must stay open after this method.
      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction tran = null;


      // The statistics operator is disposed when the using block ends, which is after the finally
      // block below has run.
      using (StoreStatisticsOperator_BothCallTogether storeStatisticsOperator_BothCallTogether = new StoreStatisticsOperator_BothCallTogether(transactionName, "InsertLogInfo", auditMessageCtx))
      {

        // This Start is paired with the Stop in the finally block, under the same key and the same
        // diagnostic id, which is null when no context is given.
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertLogInfo");

        Tuple<string, List<MySqlParameter>> cmdPrepare = null;

        try {
          isTransactionSet = this.IsTransactionSet(transactionName);

          Tuple<MySqlConnection, MySqlTransaction> c = this.GetConn(transactionName);
          conn = c.Item1;
          tran = c.Item2;

          // Any Guid the caller set is overwritten, and after the call the caller's object holds
          // the new value.
          logInfo.Guid = Guid.NewGuid();

          // INSERT
          cmdPrepare = logInfo.GetInsertBaseString<LogInfo.LogInfoKeys>("t_log");
          using (MySqlCommand cmd = new MySqlCommand(cmdPrepare.Item1, conn, tran)) {
            cmd.Parameters.AddRange(cmdPrepare.Item2.ToArray());
            // Any count other than 1, including 0, counts as failure. The DomainException passes
            // through the first catch unchanged.
            if ((await cmd.ExecuteNonQueryAsync().ConfigureAwait(false)) != 1) {
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Insert operation didn't affect no one row");
            }
          }
        }
        catch (DomainException) {
          // Rethrowing here keeps a DomainException from being wrapped again by the MySqlException
          // handler.
          throw;
        }
        catch (MySqlException ex) {
          if (m_Logger != null) {
            // cmdPrepare is still null when the exception was raised before the insert text was
            // built, for example while getting the connection.
            if (cmdPrepare != null) {
              m_Logger.LogError($"SQL = {cmdPrepare.Item1}");
              // Each parameter is printed as name=value, and the pairs are joined with semicolons.
              m_Logger.LogError($"PARMS = {string.Join(";", cmdPrepare.Item2.Select(x => $"{x.ToString()}={x.Value.ToString()}"))}");
            }
            else {
              m_Logger.LogError("SQL is EMTY");
            }

            // DEBUG: Additional query.
            try {
              // Runs on the same connection and transaction. SHOW VARIABLES returns the columns
              // Variable_name and Value, so column 1 holds the numeric setting.
              using (MySqlCommand cmd = new MySqlCommand("SHOW VARIABLES LIKE 'max_allowed_packet'", conn, tran)) {

                using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false)) {
                  if (await reader.ReadAsync()) {
                    m_Logger.LogError($"max_allowed_packet = {reader.GetInt64(1)}");
                  }
                  else {
                    m_Logger.LogError("SHOW VARIABLES LIKE ... does not return value");
                  }
                }
              }
            }
            catch (Exception ex2) {
              m_Logger.LogError(ex2, "SHOW VARIABLES LIKE ... ERROR");
            }
          }

          throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
        }
        finally {
          // Only a connection opened for this call is closed. If GetConn threw, conn is still null
          // and nothing is closed.
          if (!isTransactionSet && conn != null) {
            conn.Close();
            conn.Dispose();
          }

          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertLogInfo");
        }
      }
    }

    public async Task<int> ClearOldLogRecordsAsync(DateTime dateHorizonUtc, List<LogInfo.LogInfoKeys_OperationType> filterType, List<LogInfo.LogInfoKeys_OperationScope> filterScope, String transactionName, AuditMessageCtx auditMessageCtx) {
      
      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction tran = null;

      using (StoreStatisticsOperator_BothCallTogether storeStatisticsOperator_BothCallTogether = new StoreStatisticsOperator_BothCallTogether(transactionName, "ClearOldLogRecords", auditMessageCtx))
      {

        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.ClearOldLogRecords");

        try {
          isTransactionSet = this.IsTransactionSet(transactionName);

          Tuple<MySqlConnection, MySqlTransaction> c = this.GetConn(transactionName);
          conn = c.Item1;
          tran = c.Item2;

          List<MySqlParameter> parameters = new List<MySqlParameter>();
          StringBuilder cmd = new StringBuilder();
          
          // Base condition.
          cmd.Append("delete from t_log where LogTime < @LogTime");
          // The comparison is strict, so a row whose LogTime equals the horizon exactly is kept.
          parameters.Add(new MySqlParameter("@LogTime", dateHorizonUtc));

          // Optional operation type filter.
          if (filterType != null && filterType.Count > 0) {
            cmd.Append(" and OperationType in (");

            for (int i = 0; i < filterType.Count; i++) {
              if (i > 0) {
                cmd.Append(",");
              }

              string paramName = "@filterType" + i;
              cmd.Append(paramName);
              // Each value gets its own indexed parameter name, so no value is pasted into the SQL
              // text. The enum is sent as its uint number.
              parameters.Add(new MySqlParameter(paramName, (uint)filterType[i]));
            }
          
            cmd.Append(")");
          }

          // Optional operation scope filter.
          if (filterScope != null && filterScope.Count > 0) {
            cmd.Append(" and OperationScope in (");

            for (int i = 0; i < filterScope.Count; i++) {
              if (i > 0) {
                cmd.Append(",");
              }

              string paramName = "@filterScope" + i;
              cmd.Append(paramName);
              parameters.Add(new MySqlParameter(paramName, (uint)filterScope[i]));
            }

            cmd.Append(")");
          }

          // Final execution
          int affectedRows = 0;

          using (MySqlCommand mySqlCommand = new MySqlCommand(cmd.ToString(), conn, tran)) {
            mySqlCommand.Parameters.AddRange(parameters.ToArray());
            
            // Zero affected rows means nothing matched and is returned as is; unlike the insert,
            // it is not treated as an error.
            affectedRows = await mySqlCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
          }

          return affectedRows;
        }
        catch (DomainException ex) {
          throw ex;
        }
        catch (MySqlException ex) {
          throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
        }
        finally {
          if (!isTransactionSet && conn != null) {
            conn.Close();
            conn.Dispose();
          }

          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.ClearOldLogRecords");
        }
      }
    }

    /// <summary>
    /// Reads only through the cache-layer tables, so this method opens and closes no connection.
    /// With domainGuid it returns that domain's defaults for the role, tagged with the domain name.
    /// Without it, it returns the system defaults. Every entry gets the ROLE flag and the role
    /// number as SourceId. If no rows match, the list is empty.
    /// </summary>
    public async Task<List<PermissionInfo>> GetRoleDefaultPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, String transactionName, AuditMessageCtx auditMessageCtx) {
      List<PermissionInfo> result = new List<PermissionInfo>();

      // This method uses the cache-layer statistics operator, not the one the writing methods use.
      using (StoreStatisticsOperator_MariaDbCacheLayerCall storeStatisticsOperator_MariaDbCacheLayerCall = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetRoleDefaultPermissions", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetRoleDefaultPermissions");

        try {

          // The permissions are fetched before the domain check, so a missing domain throws even
          // when there are no permission rows.
          if (domainGuid.HasValue) {
            // Domain default permissions.
            List<TableData_TDomainRolePermissionsDefault> resultDbPerm = await m_Table_TDomainRolePermissionsDefault.GetData_TryGetTransaction(transactionName, auditMessageCtx, filterRolePermissions => (filterRolePermissions.Domain == domainGuid.Value && filterRolePermissions.Role == role)).ConfigureAwait(false);

            List<TableData_TDomain> resultDbDomain = await m_Table_TDomain.GetData_TryGetTransaction(transactionName, auditMessageCtx, filterDomain => (filterDomain.Guid == domainGuid.Value)).ConfigureAwait(false);

            // It should be exacty just one.
            if (resultDbDomain.Count == 1) {
              foreach (TableData_TDomainRolePermissionsDefault permItem in resultDbPerm) {
                PermissionInfo entityPermission = new PermissionInfo();

                // Permission (role specific default)
                entityPermission.Guid                         = permItem.Permission;
                entityPermission.Flag                         = PermissionInfo.PermissionInfoKeys_Flag.ROLE;
                entityPermission.State                        = permItem.State;
                // SourceId holds the role enum cast to uint.
                entityPermission.SourceId                     = (uint)role;

                // Where permission come from
                entityPermission.Domain                       = domainGuid.Value;
                entityPermission.DomainName                   = resultDbDomain[0].DomainName;

                entityPermission.OwnerContext_Domain          = domainGuid.Value;

                result.Add(entityPermission);
              }
            }
            else {
              throw new DomainException(DomainExceptionType.STORE_ERROR, "GetRoleDefaultPermissionsAsync: Inconsistency ERROR, domain not found for Id = " + domainGuid.Value.ToString());
            }

          }
          else {
            // System default permissions.
            List<TableData_TRolePermissionsDefault> resultDbPerms = await m_Table_TRolePermissionsDefault.GetData_TryGetTransaction(transactionName, auditMessageCtx, filterRolePermissions => (filterRolePermissions.Role == role)).ConfigureAwait(false);

            // System entries leave Domain, DomainName and OwnerContext_Domain unset.
            foreach (TableData_TRolePermissionsDefault dbPerm in resultDbPerms) {
                PermissionInfo entityPermission = new PermissionInfo();

                // Permission (role specific default)
                entityPermission.Guid                         = dbPerm.Permission;
                entityPermission.Flag                         = PermissionInfo.PermissionInfoKeys_Flag.ROLE;
                entityPermission.State                        = dbPerm.State;
                entityPermission.SourceId                     = (uint)role;

                result.Add(entityPermission);
            }
          }

          return result;
        }
        catch (DomainException ex) {
          throw (ex);
        }
        catch (MySqlException ex) {
          throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
        }
        finally {
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetRoleDefaultPermissions");
        }
      }
    }

    /// <summary>
    /// For each name in appNames, this first deletes the role's existing defaults whose permission
    /// belongs to that app (per domain when domainGuid is given), then inserts every permission
    /// whose AppName matches. Permissions whose AppName is not in appNames are ignored. A listed
    /// app with no matching permissions is left with no defaults. Without an outer transaction, it
    /// runs in its own transaction and commits or rolls it back itself.
    /// </summary>
    public async Task UpdateRoleDefaultPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, List<PermissionInfo> permissions, String[] appNames, String transactionName, AuditMessageCtx auditMessageCtx) {

      bool isTransactionSet = this.IsTransactionSet(transactionName);

      if (!isTransactionSet) {
        // The Guid suffix gives every locally created transaction a name of its own.
        transactionName = "UpdateRoleDefaultPermissionsAsync_" + Guid.NewGuid().ToString();
        this.StartTransaction(transactionName, false);
      }

      using (StoreStatisticsOperator_BothCallTogether storeStatisticsOperator_BothCallTogether = new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateRoleDefaultPermissions", auditMessageCtx))
      {

        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateRoleDefaultPermissions");

        try {

          Tuple<MySqlConnection, MySqlTransaction> c = this.GetConn(transactionName);

          MySqlConnection conn = c.Item1;
          MySqlTransaction tran = c.Item2;

          // With an empty appNames nothing is deleted or inserted, but a local transaction is
          // still committed.
          foreach (string appName in appNames) {

            // The subquery on c_permission limits the delete to this app's permissions, so
            // defaults of other apps stay in place.
            if (!domainGuid.HasValue) {

              // System default permissions.
              using (MySqlCommand cmd = new MySqlCommand("delete from t_role_permissions_default where Role = @Role and PermissionId in (select Id from c_permission where AppName = @AppName) ", conn, tran)) {
                cmd.Parameters.AddWithValue("@Role", (uint)role);
                cmd.Parameters.AddWithValue("@AppName", appName);

                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
              }

              foreach (PermissionInfo permInfo in permissions.Where(x => x.AppName == appName)) {
                // The check comes after the delete has run, so a null Guid or State stops the work
                // midway. With a local transaction, the rollback below undoes the delete.
                if (!permInfo.Guid.HasValue || !permInfo.State.HasValue) {
                  throw new DomainException(DomainExceptionType.STORE_ERROR, "On permission update can't be Guid or State NULL");
                }

                using (MySqlCommand cmd = new MySqlCommand("insert into t_role_permissions_default(Role, Permission, State) values(@Role, @Permission, @State)", conn, tran)) {
                  cmd.Parameters.AddWithValue("@Role", (uint)role);
                  // Guid values are stored as the 16-byte array from Guid.ToByteArray, which uses
                  // the .NET byte order. Readers must decode them in the same order.
                  cmd.Parameters.AddWithValue("@Permission", permInfo.Guid.Value.ToByteArray());
                  cmd.Parameters.AddWithValue("@State", (uint)permInfo.State.Value);

                  // This insert runs synchronously and blocks the thread, unlike the asynchronous
                  // delete above it.
                  cmd.ExecuteNonQuery();
                }
              }

              // Registration.
              this.m_Table_TRolePermissionsDefault.RegisterTransaction(transactionName, auditMessageCtx);
            }
            else {

              // Domain permissions.
              using (MySqlCommand cmd = new MySqlCommand("delete from t_domain_role_permissions_default where Role = @Role and Domain = @Domain and PermissionId in (select Id from c_permission where AppName = @AppName)", conn, tran)) {
                cmd.Parameters.AddWithValue("@Role", (uint)role);
                // The domain Guid uses the same ToByteArray byte layout as the permission Guid.
                cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                cmd.Parameters.AddWithValue("@AppName", appName);

                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
              }

              foreach (PermissionInfo permInfo in permissions.Where(x => x.AppName == appName)) {
                if (!permInfo.Guid.HasValue || !permInfo.State.HasValue) {
                  throw new DomainException(DomainExceptionType.STORE_ERROR, "On permission update can't be Guid or State NULL");
                }

                using (MySqlCommand cmd = new MySqlCommand("insert into t_domain_role_permissions_default(Domain, Role, Permission, State) values(@Domain, @Role, @Permission, @State)", conn, tran)) {
                  cmd.Parameters.AddWithValue("@Role", (uint)role);
                  cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                  cmd.Parameters.AddWithValue("@Permission", permInfo.Guid.Value.ToByteArray());
                  cmd.Parameters.AddWithValue("@State", (uint)permInfo.State.Value);

                  cmd.ExecuteNonQuery();
                }
              }

              // Registration.
              this.m_Table_TDomainRolePermissionsDefault.RegisterTransaction(transactionName, auditMessageCtx);
            }
          }

          // If it's transaction created locally here, we have to comit
          if (!isTransactionSet) {
            // By this point the table object for the branch taken has been registered with the
            // transaction name once for each app.
            this.CommitTransaction(transactionName);
          }

        }
        catch (DomainException ex) {
          // Only the table object for the branch chosen by domainGuid is unregistered, and then
          // the local transaction is rolled back. When the transaction came from the caller, the
          // caller must roll back.
          if (!isTransactionSet) {

            // Unregister cache
            if (!domainGuid.HasValue) {
              this.m_Table_TRolePermissionsDefault.UnregisterTransaction(transactionName, auditMessageCtx);
            }
            else {
              this.m_Table_TDomainRolePermissionsDefault.UnregisterTransaction(transactionName, auditMessageCtx);
            }

            this.RollbackTransaction(transactionName, auditMessageCtx, false);
          }
          throw ex;
        }
        catch (MySqlException ex) {
          // Driver errors take the same unregister-and-rollback path and are then wrapped as
          // STORE_ERROR.
          if (!isTransactionSet) {
            // Unregister cache
            if (!domainGuid.HasValue) {
              this.m_Table_TRolePermissionsDefault.UnregisterTransaction(transactionName, auditMessageCtx);
            }
            else {
              this.m_Table_TDomainRolePermissionsDefault.UnregisterTransaction(transactionName, auditMessageCtx);
            }

            this.RollbackTransaction(transactionName, auditMessageCtx, false);
          }
          throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
        }
        finally {
          // Stop runs in finally, so the timing is closed on success and on every exception path.
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateRoleDefaultPermissions");
        }
      }
    }
  }
}
