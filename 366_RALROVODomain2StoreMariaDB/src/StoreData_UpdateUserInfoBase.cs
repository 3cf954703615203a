/*
 * Applies changes to a user's record in the MariaDB store. UpdateUserInfoBaseAsync runs up to four
 * steps on one connection and transaction: detail columns of t_user, base-data columns of t_user,
 * a per-domain replacement of rows in t_user_permissions_diff, and the role in t_domain_user_role.
 * Each step is followed by a RegisterTransaction call on the matching cached table. If no
 * transaction is set under the given name, the method starts its own, commits it at the end and
 * rolls it back on any exception. UpdateUserInfoBaseLastUpdateAsync sets LastUpdate and
 * LastUpdater in t_user, then mirrors them into the cached TUser table and VUser view.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;

namespace RALROVO.Domain2.Store.MariaDB
{
  internal partial class StoreData
  {
    public async Task UpdateUserInfoBaseAsync(UserInfoBase userInfoBase, List<UserInfoDetail.UserInfoDetailKeys> keysToUpdateDetail, List<UserInfoBaseData.UserInfoBaseDataKeys> keysToUpdateBaseData, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      // The check comes before the statistics scope and timer because transactionName may be
      // replaced below and they must use the final name.
      bool isTransactionSet = IsTransactionSet(transactionName);
      if (!isTransactionSet)
      {
	    // Create transaction
	    transactionName = "UpdateUserInfoBaseAsync_" + Guid.NewGuid().ToString();
	    // The transaction is not read-only because every step below writes.
	    StartTransaction(transactionName, isReadOnlyTransaction: false);
      }
      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateUserInfoBase", auditMessageCtx))
      {
      TimePerformanceVer2.GetInstance.Start(
		    parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
		    key: "StoreMariaDB.UpdateUserInfoBase");
      try
      {
	    // Get conn
	    Tuple<MySqlConnection, MySqlTransaction> connTran = GetConn(transactionName);
	    MySqlConnection conn = connTran.Item1;
	    MySqlTransaction tran = connTran.Item2;
		
	    // Each step runs only when its input is non-empty; null and empty both skip it. If all
	    // four inputs are empty, only the commit of an own transaction happens.
	    if (keysToUpdateDetail != null && keysToUpdateDetail.Count > 0)
	    {
		    // Handle detail
		    if (userInfoBase.UserInfoDetail == null)
		    {
			    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "UserInfoDetail can't be null");
		    }
		    // Detail and base data are two separate UPDATEs on t_user. Each is built only from its
		    // own key list and must change exactly one row.
		    Tuple<string, List<MySqlParameter>> cmdDescDetail = userInfoBase.UserInfoDetail.GetUpdateBaseString< UserInfoDetail.UserInfoDetailKeys>("t_user", keysToUpdateDetail, UserInfoDetail.UserInfoDetailKeys.Guid);
		    using (MySqlCommand cmd = new MySqlCommand(cmdDescDetail.Item1, conn, tran))
		    {
			    cmd.Parameters. AddRange(cmdDescDetail.Item2.ToArray());
			    if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
			    {
				    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Update operation didn't affect no one row");
			    }
		    }
		    // Registered after each successful write so the cached t_user data is tied to this
		    // transaction.
		    m_Table_TUser.RegisterTransaction(transactionName, auditMessageCtx, passToViewsOfTable: true);
	    }
		
	    if (keysToUpdateBaseData != null && keysToUpdateBaseData.Count > 0)
	    {
		    // Handle baseData
		    if (userInfoBase.UserInfoBaseData == null)
		    {
			    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "UserInfoBaseData can't be null");
		    }
		    Tuple<string, List<MySqlParameter>> cmdDescBaseData = userInfoBase.UserInfoBaseData.GetUpdateBaseString<UserInfoBaseData.UserInfoBaseDataKeys>("t_user", keysToUpdateBaseData, UserInfoBaseData.UserInfoBaseDataKeys.Guid);
		    using (MySqlCommand cmd = new MySqlCommand(cmdDescBaseData.Item1, conn, tran))
		    {
			    cmd.Parameters.AddRange(cmdDescBaseData.Item2.ToArray());
			    if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
			    {
				    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Update operation didn't affect no one row");
			    }
		    }
		    m_Table_TUser.RegisterTransaction(transactionName, auditMessageCtx, passToViewsOfTable: true);
	    }
		
	    // Permission diffs are replaced rather than merged: every row of the user in each affected
	    // domain is deleted, then every diff is inserted. For diffs in domains A, A and B, two
	    // deletes and three inserts run, and rows in other domains stay untouched.
	    if (userInfoBase.PermissionInfo_Diff != null && userInfoBase.PermissionInfo_Diff.Count > 0)
	    {
		    // At first we need to gather list of domains from diff information
		    List<Guid> domains = new List<Guid>();
		    foreach (PermissionInfo pi in userInfoBase.PermissionInfo_Diff)
		    {
			    // Guid, Domain and State are checked on every entry before any delete or insert of
			    // this step runs.
			    if (pi.Guid == null || pi.Domain == null || pi.State == null)
			    {
				    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "On permission update can't be Guid, Domain or State NULL");
			    }
			    if (!domains.Contains(pi.Domain.Value))
			    {
				    domains.Add(pi.Domain.Value);
			    }
		    }
		    // Now delete old permission diffs from provided domains
		    foreach (Guid domain in domains)
		    {
			    string deleteCmdStr = "delete from t_user_permissions_diff where User = @User and Domain = @Domain";
			    using (MySqlCommand cmd = new MySqlCommand(deleteCmdStr, conn, tran))
			    {
				    // Guids are bound as their byte arrays, and userInfoBase.Guid must have a
				    // value.
				    cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
				    cmd.Parameters.AddWithValue("@Domain", domain.ToByteArray());
				    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
			    }
		    }
		    // And insert new permission diffs to database
		    foreach (PermissionInfo pi in userInfoBase.PermissionInfo_Diff)
		    {
			    string insertCmdStr = "insert into t_user_permissions_diff(User, Permission, Domain, State) values(@User, @Permission, @Domain, @State)";
			    using (MySqlCommand cmd = new MySqlCommand(insertCmdStr, conn, tran))
			    {
				    cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
				    cmd.Parameters.AddWithValue("@Permission", pi.Guid.Value.ToByteArray());
				    cmd.Parameters.AddWithValue("@Domain", pi.Domain.Value.ToByteArray());
				    // State is bound as its unsigned integer value.
				    cmd.Parameters.AddWithValue("@State", (uint)pi.State.Value );
				    cmd.ExecuteNonQuery();
			    }
		    }
		    // One registration covers all the deletes and inserts above.
		    m_Table_TUserPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx, passToViewsOfTable: true);
	    }

	    if (userInfoBase.DomainInfoRole != null)
	    {
		    // A DomainInfoRole without a Role changes nothing.
		    if (userInfoBase.DomainInfoRole.Role != null)
		    {
			    // Without DomainInfo, the user's OwnerContext_Domain is used; if both are missing,
			    // the step throws.
			    Guid? domain = userInfoBase.DomainInfoRole.DomainInfo == null ? userInfoBase.OwnerContext_Domain : userInfoBase.DomainInfoRole.DomainInfo.Guid;
			    if (domain == null)
			    {
				    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Domain not found");
			    }

			    using (MySqlCommand cmd = new MySqlCommand("update t_domain_user_role set role = @role where user = @user and domain = @domain", conn, tran))
			    {
				    cmd.Parameters.AddWithValue("@role", (uint)userInfoBase.DomainInfoRole.Role.Value);
				    cmd.Parameters.AddWithValue("@user", userInfoBase.Guid.Value.ToByteArray());
				    cmd.Parameters.AddWithValue("@domain", domain.Value.ToByteArray());
				    
				    if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
				    {
					    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Update operation didn't affect no one row");
				    }

			    }

			    m_Table_TDomainUserRole.RegisterTransaction(transactionName, auditMessageCtx, passToViewsOfTable: true);
		    }
	    }

	    // Only a transaction created here is committed; a caller's transaction stays open for the
	    // caller.
	    if (!isTransactionSet)
	    {
		    CommitTransaction(transactionName);
	    }
      }
      catch (DomainException ex)
      {
	    // Every catch block rolls back only a transaction started here and then rethrows, so a
	    // caller's transaction is left for the caller to end.
	    if (!isTransactionSet)
	    {
		    RollbackTransaction(transactionName, auditMessageCtx, true);
	    }
	    throw ex;
      }
      catch (MySqlException ex)
      {
	    if (!isTransactionSet)
	    {
		    RollbackTransaction(transactionName, auditMessageCtx, true);
	    }
	    // MySqlException is wrapped as UNKNOWN_ERROR, while the final catch rethrows any other
	    // exception unchanged.
	    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
      }
      catch (Exception)
      {
	    if (!isTransactionSet)
	    {
		    RollbackTransaction(transactionName, auditMessageCtx, true);
	    }
	    throw;
      }
      finally
      {
	    TimePerformanceVer2.GetInstance.Stop(
	      parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
	      key: "StoreMariaDB.UpdateUserInfoBase");
      }
      }
    }

    public async Task UpdateUserInfoBaseLastUpdateAsync(Guid userId, DateTime lastUpdate, Guid lastUpdater, string transactionName, AuditMessageCtx auditMessageCtx)
    {
	    using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateUserInfoBaseLastUpdateAsync", auditMessageCtx))
	    {
      TimePerformanceVer2.GetInstance.Start(
	    parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
	    key: "StoreMariaDB.UpdateUserInfoBaseLastUpdateAsync");			    
      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction tran = null;
      try
      {
	    // Set inside try so finally still runs on failure; conn stays null until GetConn succeeds.
	    isTransactionSet = IsTransactionSet(transactionName);
		    
	    // Get conn
	    Tuple<MySqlConnection, MySqlTransaction> connTran = GetConn(transactionName);
	    conn = connTran.Item1;
	    tran = connTran.Item2;

	    using (MySqlCommand cmd = new MySqlCommand("update t_user set LastUpdate = @LastUpdate, LastUpdater = @LastUpdater where Guid = @Guid", conn, tran))
	    {
	      cmd.Parameters.AddWithValue("@LastUpdate", lastUpdate);
	      cmd.Parameters.AddWithValue("@LastUpdater", lastUpdater.ToByteArray());
	      cmd.Parameters.AddWithValue("@Guid", userId.ToByteArray());
	      // If no t_user row matched, nothing else happens and no error is raised; the caches are
	      // touched only after the database changed.
	      if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
	      {
			    // Cache -> Table -> TUser
			    List<TableData_TUser> dbData = await m_Table_TUser.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => (x.Guid == lastUpdater));
			    List<TableData_TUser> lastUpdaterDb = dbData;
			    // Exactly one cached row must match lastUpdater; zero or several raise
			    // DomainException.
			    if (lastUpdaterDb.Count == 1)
			    {
				    // Both caches are changed through updaterInLock callbacks filtered on userId,
				    // so the cached TUser row and the VUser view match the UPDATE. The view
				    // receives LastUpdate and LastUpdater but not LastUpdaterId.
				    await m_Table_TUser.UpdatePublicStateData
				    (
					    filter: (x) => { return x.Guid == userId; },
					    updaterInLock: (x) =>
					    {
						    x.LastUpdate = lastUpdate;
						    x.LastUpdater = lastUpdater;
						    x.LastUpdaterId = lastUpdaterDb[0].Id;
					    },
					    transaction: transactionName,
					    auditMessageCtx: auditMessageCtx
				    );
					// Cache -> View -> VUser
					await m_Table_VUser.UpdatePublicStateData
					  (
						filter: (x) => { return x.Guid == userId; },
						updaterInLock: (x) =>
						{
						  x.LastUpdate = lastUpdate;
						  x.LastUpdater = lastUpdater;
						},
						transaction: transactionName,
						auditMessageCtx: auditMessageCtx
					  );
			    }
			    else
			    {
	          throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "UpdateUserInfoBaseLastUpdateAsync: Inconsistency ERROR, user not found for Id = " + userId.ToString());
			    }
	      }
	    }
      }
      catch (DomainException ex)
      {
	      throw ex;
      }
      catch (MySqlException ex)
      {
	      throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
      }
      finally
      {
	      // The same rule as in the auth update applies: the connection is released here only when
	      // it is not part of a named transaction.
	      if (!isTransactionSet)
	      {
		      if (conn != null)
		      {
			      conn.Close();
			      conn.Dispose();
		      }
	      }
	      TimePerformanceVer2.GetInstance.Stop(
		      parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
		      key: "StoreMariaDB.UpdateUserInfoBaseLastUpdateAsync");
      }
	    }
    }
  }
}
