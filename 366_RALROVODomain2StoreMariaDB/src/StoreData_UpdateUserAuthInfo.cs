/*
 * Writes a user's authentication settings to t_user_auth with one parameterized UPDATE built by
 * GetUpdateBaseString, then notifies the cached TUserAuth table. The connection and transaction
 * come from GetConn for the given transaction name. When no transaction is set under that name,
 * the method closes and disposes the connection itself.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using MySql.Data.MySqlClient;

namespace RALROVO.Domain2.Store.MariaDB
{
  internal partial class StoreData
  {
    public async Task UpdateUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, List<AuthInfo.AuthInfoKeys> keysToUpdate, bool updateAuthData, string transactionName, AuditMessageCtx auditMessageCtx)
    {
	    using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateUserAuthInfo", auditMessageCtx))
	    {
	      TimePerformanceVer2.GetInstance.Start(
		      parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
		      key: "StoreMariaDB.UpdateUserAuthInfo");
	      bool isTransactionSet = false;
      	MySqlConnection conn = null;
		MySqlTransaction tran = null;
      try
      {

      	// A null key list is treated as empty so that the next step can fill it.
      	if (keysToUpdate == null)
      	{
      		keysToUpdate = new List<AuthInfo.AuthInfoKeys>();
      	}

		// With no explicit keys, each non-null field of authInfo becomes a key. For example, if
		// only ValidTo and Type are set, just those two columns are updated. An empty list passed
		// by the caller is filled in place.
		if (keysToUpdate.Count == 0)
        {
        	// Build list
        	if (authInfo.ValidTo != null)
        	{
        		keysToUpdate.Add(AuthInfo.AuthInfoKeys.ValidTo);
        	}
        	if (authInfo.Type != null)
        	{
        		keysToUpdate.Add(AuthInfo.AuthInfoKeys.Type);
        	}
        	if (authInfo.ChangeAfter1stLogin != null)
        	{
        		keysToUpdate.Add(AuthInfo.AuthInfoKeys.ChangeAfter1stLogin);
        	}
        	if (authInfo.ChangeDataDisabled != null)
	        {
		        keysToUpdate.Add(AuthInfo.AuthInfoKeys.ChangeDataDisabled);
	        }
        }
		
        List<string> additionalColumnsDescs = new List<string>();
        // The four AuthData columns are passed as extra columns only when updateAuthData is true.
        if (updateAuthData)
        {
          additionalColumnsDescs.Add("AuthData1");
          additionalColumnsDescs.Add("AuthData2");
          additionalColumnsDescs.Add("AuthData3");
          additionalColumnsDescs.Add("AuthData4");
        }

        Tuple<string, List<MySqlParameter>> cmdDesc = authInfo.GetUpdateBaseString<AuthInfo.AuthInfoKeys>("t_user_auth", keysToUpdate, default(AuthInfo.AuthInfoKeys), additionalColumnsDescs);

        // This is read before GetConn so that finally knows whether the connection belongs to a
        // named transaction.
        isTransactionSet = IsTransactionSet(transactionName);
		    
	    // Get conn
	    Tuple<MySqlConnection, MySqlTransaction> connTran = GetConn(transactionName);
	    conn = connTran.Item1;
	    tran = connTran.Item2;
		using (MySqlCommand cmd = new MySqlCommand(cmdDesc.Item1, conn, tran))
        {
          cmd.Parameters.AddRange(cmdDesc.Item2.ToArray());
          // Exactly one row must change; zero rows (no such user) or more than one raises
          // DomainException.
          if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
          {
            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Update operation didn't affect no one row");
          }
	      }
	      // Reached only after the update changed one row.
	      m_Table_TUserAuth.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, passToViewsOfTable: true);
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
		// A connection tied to a named transaction is left open for later calls in that
		// transaction; otherwise it served this call alone and is released here. conn is still
		// null if an exception came before GetConn.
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
		    key: "StoreMariaDB.UpdateUserAuthInfo");
      }
	    }
    }
  }
}
