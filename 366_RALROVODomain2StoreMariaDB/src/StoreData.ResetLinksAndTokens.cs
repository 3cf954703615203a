/*
 * Implements store operations for registration links, reset links and tokens against MariaDB
 * tables that have in-memory cached copies. Each write runs a parameterized SQL command on a
 * connection from GetConn for the named transaction, then brings the cache in line. For reset
 * links and registration links it calls RegisterTransactionOrEnforceDataRefresh on the cached
 * table; for tokens it edits the cached rows directly. Reads never run SQL here: they filter rows
 * returned by the cached table's GetData_TryGetTransaction. Each method that runs SQL or reads the
 * cache brackets its work with a statistics operator and a matching TimePerformanceVer2 Start/Stop
 * pair, turns MySqlException into a STORE_ERROR DomainException, and closes the connection only
 * when no named transaction is active.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using System.Data.Common;
using RALROVO.Domain2.Shared.Exception;
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Shared.DebugDiagnostic;

namespace RALROVO.Domain2.Store.MariaDB
{
    #region Partial - Table var.

    internal partial class StoreData : I_DS_API_InternalStore
    {
    }

    #endregion

    internal partial class StoreData : I_DS_API_InternalStore
    {
        #region RegistrationLink

        /// <summary>
        /// Deletes every registration link row whose Domain column matches the given domain guid.
        /// Zero matching rows is not an error. The cache is told about the change only when at
        /// least one row was deleted. Timing is recorded under the label
        /// "DeleteUsersRegistrationLinks".
        /// </summary>
        public async Task DeleteDomainsRegistrationLinksAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Starts false and is set before the connection exists, so if anything throws earlier
            // the finally block still sees a consistent pair of flag and null connection.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            // The using block disposes the statistics operator after the finally below has run,
            // including when an exception escapes.
            using (var stats_storeCall = new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteUsersRegistrationLinks", auditMessageCtx))
            {
                // Each Start here has a Stop with the same label in the finally block, so the
                // timing pair stays balanced on every exit path.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteUsersRegistrationLinks");
                try
                {
                    // The column name and the parameter name both come from the same key via
                    // nameof. The text becomes "delete from t_registration_link where Domain =
                    // @Domain", so renaming the key changes both together.
                    string commandText = "delete from t_registration_link where " + nameof(Domain2.Shared.DataModel.RegistrationLink.RegistrationLinkKeys.Domain) + " = " + "@" + nameof(Domain2.Shared.DataModel.RegistrationLink.RegistrationLinkKeys.Domain);

                    // Read before GetConn because the flag decides who owns the connection. When a
                    // named transaction is active, the connection belongs to that transaction and
                    // must stay open after this call.
                    isTransactionSet = this.IsTransactionSet(transactionName);
                    (conn, transaction) = this.GetConn(transactionName);

                    using (MySqlCommand cmd = new MySqlCommand(commandText, conn, transaction))
                    {
                        // The guid is sent as the 16 bytes from Guid.ToByteArray, which uses
                        // .NET's layout (the first three fields are little-endian). The column
                        // must hold bytes in that same order or no row will match.
                        cmd.Parameters.AddWithValue("@" + nameof(Domain2.Shared.DataModel.RegistrationLink.RegistrationLinkKeys.Domain), domainGuid.ToByteArray());
                        // ExecuteNonQueryAsync returns the affected row count. With a count of 0
                        // the cached table is left alone, because it has nothing to refresh.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // Runs only after the SQL has succeeded, so the cache is never told
                            // about a change the database rejected.
                            m_Table_TRegistrationLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, passToViewsOfTable: true);
                        }
                    }
                }
                catch (DomainException e)
                {
                    // DomainExceptions, such as ones raised by GetConn, pass through unchanged so
                    // they are not wrapped a second time.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Only MySqlException is translated into STORE_ERROR. Any other exception type
                    // leaves this method as it is.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    //Close connection in not part of transaction
                    if (!isTransactionSet && conn != null)
                    {
                        // Reached only outside a named transaction. The connection was opened just
                        // for this call, so it is closed and disposed here on both success and
                        // failure.
                        conn.Close();
                        conn.Dispose();
                    }
                    // In the finally block so a failed delete still records its elapsed time.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteUsersRegistrationLinks");
                }
            }
        }

        #endregion RegistrationLink

        #region ResetLink

        /// <summary>
        /// Retrieves the ResetLink model object from the store for row with matching Code value.
        /// Returns null, if row with such Code was not found.
        /// </summary>
        /// <exception cref="DomainException"></exception>
        public async Task<Domain2.Shared.DataModel.ResetLink> GetResetLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Stays null when no row has the requested Code; that null is the documented "not
            // found" result.
            Domain2.Shared.DataModel.ResetLink ret = null;

            // Uses the cache-layer statistics variant because this read is served from the cached
            // table, not from a SQL command.
            using (var stats_storeCall = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetResetLink", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetResetLink");
                try
                {
                    // Filters the cached rows by exact, case-sensitive string equality on Code. A
                    // null code matches only rows whose Code is also null.
                    List<TableData_TResetLink> listResetLink = await this.m_Table_TResetLink.GetData_TryGetTransaction(transactionName, auditMessageCtx, filter: (x) =>
                    {
                        return x.Code == code;
                    });

                    // Code is treated as unique, so two or more matches are reported as a store
                    // inconsistency rather than picking one. For example, two rows with Code "abc"
                    // make this throw, and nothing is returned.
                    if(listResetLink.Count > 1){
                        throw new DomainException(DomainExceptionType.STORE_ERROR, $"{nameof(GetResetLinkAsync)}: Inconsistency ERROR, too much records found for Code = {code}");
                    } else if(listResetLink.Count == 1){
                        TableData_TResetLink tmpResetLink = listResetLink[0];

                        // Copies the four fields into a new model object, so the caller gets no
                        // reference to the cached row.
                        ret = new Domain2.Shared.DataModel.ResetLink()
                        {
                            Code = tmpResetLink.Code,
                            User = tmpResetLink.User,
                            UserAuth = tmpResetLink.UserAuth,
                            ValidTo = tmpResetLink.ValidTo,
                        };
                    }

                    // Returning from inside try still runs the finally block, so the timer is
                    // stopped on the normal path too.
                    return ret;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException e)
                {
                    // A MySqlException can still arise here if the cached table has to load from
                    // the database.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetResetLink");
                }
            }
        }

        /// <summary>
        /// Inserts one reset link row built from the model. After the insert succeeds, the cached
        /// reset link table is refreshed.
        /// </summary>
        public async Task InsertResetLinkAsync(Domain2.Shared.DataModel.ResetLink resetLink, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            // Uses the statistics variant for calls that touch both the database and the cache,
            // matching the insert followed by the cache refresh.
            using (var stats_storeCall = new StoreStatisticsOperator_BothCallTogether(transactionName, "InsertResetLink", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertResetLink");
                try
                {
                    (string strCommand, List<MySqlParameter> MySqlParameters) = resetLink.GetInsertBaseString(DBTables.t_reset_link.ToString(), null);

                    // Same ownership rule as the other writers: inside a named transaction the
                    // connection is reused and left open.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, transaction) = GetConn(transactionName);

                    // GetInsertBaseString supplies both the statement and its parameters, so the
                    // command text and parameter names stay consistent with the model's keys.
                    using (var cmd = new MySqlCommand(cmdText: strCommand, connection: conn, transaction: transaction))
                    {
                        //Setup parametrized query  (query  will  be  prepared  (compiled)  and  values  will be  joined  later)
                        //- good  for  query  performance  and  
                        // escaping  of special  characters (e.g. all kind of quotes)  in  data
                        cmd.Parameters.AddRange(MySqlParameters.ToArray());

                        // There can be exception on duplicate key attempt, which is fine.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            // Attempt to insert new record failed, because there is already a row with such PK value(s)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Insert operation didn't affect no one row");
                        }
                    }

                    // Outside the using block but inside try: it runs only when exactly one row
                    // was inserted, because any other count throws first.
                    m_Table_TResetLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, passToViewsOfTable: true);
                }
                catch (DomainException e)
                {
                    // The "didn't affect no one row" DomainException thrown inside the try is
                    // re-thrown here unchanged.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // A duplicate-key failure from MariaDB arrives as a MySqlException and leaves
                    // the method as STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    //Close connection in not part of transaction
                    if (!isTransactionSet && conn != null)
                    {
                        // The connection is closed before the timer stops, so the recorded time
                        // includes closing it.
                        conn.Close();
                        conn.Dispose();
                    }
                    // Balanced with the Start at the top of the method under the same label.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertResetLink");
                }
            }
        }

        /// <summary>
        /// Deletes a single reset link by Code. Unlike the bulk deletes in this file, it requires
        /// exactly one affected row.
        /// </summary>
        public async Task DeleteResetLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            using (var stats_storeCall = new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteResetLink", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteResetLink");
                try
                {
                    // The helper returns the delete statement for t_reset_link keyed on the Code
                    // column, together with the single parameter holding the code value.
                    var (commandStr, mySqlParameter) = MariaDBHelpers.GetDeleteBaseString(DBTables.t_reset_link.ToString(), nameof(Domain2.Shared.DataModel.ResetLink.ResetLinkKeys.Code), code);

                    // Decides whether the finally block may close the connection that GetConn is
                    // about to hand out.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, transaction) = GetConn(transactionName);

                    // A null transaction from GetConn means the command runs without an explicit
                    // transaction.
                    using (var cmd = new MySqlCommand(cmdText: commandStr, connection: conn, transaction: transaction))
                    {
                        //Setup parametrized query  (query  will  be  prepared  (compiled)  and  values  will be  joined  later)
                        //- good  for  query  performance  and  
                        // escaping  of special  characters (e.g. all kind of quotes)  in  data
                        cmd.Parameters.Add(mySqlParameter);

                        // Any count other than 1 throws. An unknown code gives 0 rows and becomes
                        // a STORE_ERROR, and the cache refresh below is then skipped.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            // Attempt to "delete" one row didn't affect no one row
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Delete operation didn't affect no one row");
                        }
                    }

                    // Reached only after exactly one row was removed.
                    m_Table_TResetLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, passToViewsOfTable: true);
                }
                catch (DomainException e)
                {
                    // Keeps the "didn't affect" DomainException from the count check as it is.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Database errors during the delete surface to callers only as STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    //Close connection in not part of transaction
                    if (!isTransactionSet && conn != null)
                    {
                        // Only the connection this call opened is closed here; a transaction's
                        // connection is left for its owner.
                        conn.Close();
                        conn.Dispose();
                    }
                    // Stops the timer started at the top of the method, whatever the outcome.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteResetLink");
                }
            }
        }

        /// <summary>
        /// Removes every reset link whose ValidTo is at or before the current UTC time. Deleting
        /// zero rows is normal.
        /// </summary>
        public async Task DeleteAllInvalidResetLinksAsync(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            // Reported to statistics under its own call name, separate from the single-row delete.
            using (var stats_storeCall = new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteAllInvalidResetLinks", auditMessageCtx))
            {
                // Times the bulk expiry delete under its own label.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteAllInvalidResetLinks");
                try
                {
                    // The comparison is inclusive. A link with ValidTo 10:00:00 is removed by a
                    // call made exactly at 10:00:00 UTC.
                    string commandText = $"delete from t_reset_link where {nameof(ResetLink.ResetLinkKeys.ValidTo)} <= @utcDate";

                    // Same connection ownership rule as the other writers in this file.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, transaction) = GetConn(transactionName);

                    using (var cmd = new MySqlCommand(cmdText: commandText, connection: conn, transaction: transaction))
                    {
                        // The cutoff is taken once, when the parameter is built. It is a UTC
                        // instant, so the comparison is meaningful only if ValidTo holds UTC
                        // values.
                        cmd.Parameters.AddWithValue("@utcDate", DateTime.UtcNow);
                        // The cached table is refreshed only when something expired, which avoids
                        // a refresh on every periodic run that finds nothing.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // Keeps the cached reset links in line with the rows just removed.
                            m_Table_TResetLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, passToViewsOfTable: true);
                        }
                    }
                }
                catch (DomainException e)
                {
                    // Re-throws domain errors without wrapping them.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Wraps driver errors as STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    //Close connection in not part of transaction
                    if (!isTransactionSet && conn != null)
                    {
                        // The connection is closed only outside a named transaction.
                        conn.Close();
                        conn.Dispose();
                    }
                    // Closes the timing pair for this method.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteAllInvalidResetLinks");
                }
            }
        }

        /// <summary>
        /// Deletes every reset link belonging to one user. Zero rows is accepted, so calling it for
        /// a user with no links is harmless.
        /// </summary>
        public async Task DeleteUsersResetLinksAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            // Recorded as its own store call in the statistics.
            using (var stats_storeCall = new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteUsersResetLinks", auditMessageCtx))
            {
                // Times the per-user delete under its own label.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteUsersResetLinks");
                try
                {
                    // The text becomes "delete from t_reset_link where User = @User".
                    string commandText = $"delete from t_reset_link where {nameof(ResetLink.ResetLinkKeys.User)} = @{nameof(ResetLink.ResetLinkKeys.User)}";

                    // Same connection ownership rule as the other writers in this file.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, transaction) = GetConn(transactionName);

                    using (var cmd = new MySqlCommand(cmdText: commandText, connection: conn, transaction: transaction))
                    {
                        // Uses the same ToByteArray byte layout as the domain delete above, so
                        // User must be stored in that order.
                        cmd.Parameters.AddWithValue("@" + nameof(ResetLink.ResetLinkKeys.User), userGuid.ToByteArray());
                        // Only a non-zero delete triggers the cache update.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // Refreshes the cached reset links after this user's rows were
                            // removed.
                            m_Table_TResetLink.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, passToViewsOfTable: true);
                        }
                    }
                }
                catch (DomainException e)
                {
                    // Domain errors propagate unchanged.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Driver errors become STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    //Close connection in not part of transaction
                    if (!isTransactionSet && conn != null)
                    {
                        // Disposes a connection that this call owns.
                        conn.Close();
                        conn.Dispose();
                    }
                    // Stops the timer started at the top of the method.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteUsersResetLinks");
                }
            }
        }

        #endregion ResetLink

        #region Token

        /// <summary>
        /// Returns cached tokens matching every supplied criterion and never returns null. A null
        /// or empty token, a null userGuid and a null authType each drop that criterion. For
        /// example, token null, userGuid G and authType null returns all of G's tokens; with all
        /// three absent, the empty predicate list makes All return true, so every cached token is
        /// returned.
        /// </summary>
        public async Task<List<TokenInfo>> GetTokenInfoAsync(string token, Guid? userGuid, AuthInfo.AuthInfoKeys_Type? authType, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Starts empty, so no match gives an empty list rather than null.
            List<TokenInfo> ret = new List<TokenInfo>();

            using (var stats_storeCall = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetTokenInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetTokenInfo");
                try
                {
                    // Predicates are collected first and combined later, so only the criteria the
                    // caller supplied take part in matching.
                    List<Predicate<TableData_TToken>> filter = new List<Predicate<TableData_TToken>>();
                    if (!string.IsNullOrEmpty(token))
                    {
                        filter.Add((x) =>
                        {
                            return x.Token == token;
                        });
                    }

                    // userGuid is nullable, so null means "any user" rather than matching rows
                    // with an empty guid.
                    if (userGuid != null)
                    {
                        filter.Add((x) =>
                        {
                            // Compares a Guid with a Guid? through C# lifted equality; here
                            // userGuid is known to be non-null.
                            return x.User == userGuid;
                        });
                    }

                    // authType is also nullable, and null means "any auth type".
                    if (authType != null)
                    {
                        filter.Add((x) =>
                        {
                            return x.AuthType == authType;
                        });
                    }

                    // One filter is applied per cached row. It calls the collected predicates in
                    // order.
                    List<TableData_TToken> listToken = await this.m_Table_TToken.GetData_TryGetTransaction(transactionName, auditMessageCtx, filter: (x) =>
                    {
                        // All stops at the first predicate that fails, and returns true when the
                        // list is empty.
                        return filter.All(y => y(x));
                    });

                    // Each cached row is copied into a new TokenInfo, so callers cannot change the
                    // cached rows through the result.
                    foreach (var item in listToken)
                    {
                        TokenInfo tokenInfo = new TokenInfo()
                        {
                            AuthType = item.AuthType,
                            CreatedUtc = item.CreatedUtc,
                            CustomData = item.CustomData,
                            Token = item.Token,
                            User = item.User,
                            ValidToUtc = item.ValidToUtc
                        };
                        ret.Add(tokenInfo);
                    }

                    // The finally block still stops the timer after this return.
                    return ret;
                }
                catch (DomainException e)
                {
                    // Domain errors from the cache layer pass through.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Covers database errors raised while the cached table loads.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    // Ends the timing started for this read.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetTokenInfo");
                }
            }
        }

        /// <summary>
        /// Runs the SQL update, then refreshes the cached token table only when the database
        /// reported at least one affected row.
        /// </summary>
        public async Task UpdateTokenInfoAsync(TokenInfo tokenInfo, List<TokenInfo.TokenInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Connection handling, validation and error translation all happen inside
            // UpdateTokenInfoAsync_Internal.
            bool isOk = await UpdateTokenInfoAsync_Internal(tokenInfo, keysToUpdate, transactionName, auditMessageCtx);
            if (isOk)
            {
                m_Table_TToken.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, passToViewsOfTable: true);
            }
        }

        /// <summary>
        /// Always updates ValidToUtc. CustomData is updated only when it is non-null, so null means
        /// "keep the stored value". The cached row is then changed in place instead of refreshing
        /// the whole table. This cache update runs whatever bool the SQL update returned.
        /// </summary>
        public async Task UpdateTokenInfoValidToAndCustomDataAsync(TokenInfo tokenInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<TokenInfo.TokenInfoKeys> keysToUpdate = new List<TokenInfo.TokenInfoKeys>() { TokenInfo.TokenInfoKeys.ValidToUtc };
            // Leaving CustomData out of the key list keeps the SQL from writing NULL over existing
            // data.
            if (tokenInfo.CustomData != null)
            {
                keysToUpdate.Add(TokenInfo.TokenInfoKeys.CustomData);
            }

            // Validation failures and database errors thrown here stop the method before the cache
            // is touched.
            await UpdateTokenInfoAsync_Internal(tokenInfo, keysToUpdate, transactionName, auditMessageCtx);

            // Update the state also to cache layer
            await m_Table_TToken.UpdatePublicStateData(
                filter: (x) =>
                {
                    // Matches cached rows by Token, the same key the SQL update uses in its WHERE
                    // clause.
                    return x.Token == tokenInfo.Token;
                },
                updaterInLock: (x) =>
                {
                    // The updater runs inside the cache's lock, so these two assignments are
                    // applied together.
                    x.ValidToUtc = tokenInfo.ValidToUtc;
                    // Mirrors the SQL choice above: a null CustomData keeps the cached value, just
                    // as it was left out of the UPDATE.
                    x.CustomData = tokenInfo.CustomData ?? x.CustomData;
                }, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Runs a parameterized UPDATE on t_token that sets only the listed keys on the row whose
        /// Token matches. It returns true when at least one row was affected. It does not touch the
        /// cache; each caller does that in its own way.
        /// </summary>
        public async Task<bool> UpdateTokenInfoAsync_Internal(TokenInfo tokenInfo, List<TokenInfo.TokenInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            using (var stats_storeCall = new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateTokenInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateTokenInfo");
                try
                {
                    // Rejects a missing token or an empty key list before any connection is
                    // opened. An UPDATE with no columns to set, or with no Token value in its
                    // WHERE clause, cannot be built meaningfully.
                    if (string.IsNullOrEmpty(tokenInfo.Token) || keysToUpdate == null || keysToUpdate.Count == 0)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "tokenInfo has empty token or keysToUpdate");
                    }

                    (string strCommand, List<MySqlParameter> MySqlParameters) = tokenInfo.GetUpdateBaseString(DBTables.t_token.ToString(), keysToUpdate, TokenInfo.TokenInfoKeys.Token, null);

                    // Decided after validation, so a rejected input never obtains a connection.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, transaction) = GetConn(transactionName);

                    using (var cmd = new MySqlCommand(cmdText: strCommand, connection: conn, transaction: transaction))
                    {
                        //Setup parametrized query  (query  will  be  prepared  (compiled)  and  values  will be  joined  later)
                        //- good  for  query  performance  and  
                        // escaping  of special  characters (e.g. all kind of quotes)  in  data
                        cmd.Parameters.AddRange(MySqlParameters.ToArray());

                        // Returning from inside the using and try still disposes the command, then
                        // runs the finally block that may close the connection.
                        return await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0;
                    }
                }
                catch (DomainException e)
                {
                    // This includes the validation DomainException thrown above.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Database errors during the update become STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    //Close connection in not part of transaction
                    if (!isTransactionSet && conn != null)
                    {
                        // Outside a named transaction the connection is released here once the row
                        // count is known.
                        conn.Close();
                        conn.Dispose();
                    }
                    // Ends the timing for the update.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateTokenInfo");
                }
            }
        }

        /// <summary>
        /// Inserts the token row, looks up the owner's numeric user Id in the cached user table,
        /// then adds the token to the cached token table. The user check runs after the SQL insert,
        /// so outside a named transaction the database row is already written when that check
        /// throws.
        /// </summary>
        public async Task InsertTokenAsync(TokenInfo tokenInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            using (var stats_storeCall = new StoreStatisticsOperator_BothCallTogether(transactionName, "InsertToken", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertToken");
                try
                {
                    (string strCommand, List<MySqlParameter> MySqlParameters) = tokenInfo.GetInsertBaseString(DBTables.t_token.ToString(), null);

                    // Same ownership rule: the connection is closed at the end only when no named
                    // transaction is active.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, transaction) = GetConn(transactionName);

                    // The command is disposed before the cache work below begins.
                    using (var cmd = new MySqlCommand(cmdText: strCommand, connection: conn, transaction: transaction))
                    {
                        //Setup parametrized query  (query  will  be  prepared  (compiled)  and  values  will be  joined  later)
                        //- good  for  query  performance  and  
                        // escaping  of special  characters (e.g. all kind of quotes)  in  data
                        cmd.Parameters.AddRange(MySqlParameters.ToArray());

                        // There can be exception on duplicate key attempt, which is fine.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            // Attempt to insert new record failed, because there is already a row with such PK value(s)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Insert operation didn't affect no one row");
                        }
                    }

                    // Update the state also to cache layer
                    uint? userId = (await m_Table_TUser.GetData_TryGetTransaction(transactionName, auditMessageCtx, filter: (x) =>
                    {
                        // Finds the cached user whose Guid equals the token's User. The cached
                        // token row needs that user's numeric Id.
                        return x.Guid == tokenInfo.User;
                    })).Select(x => (uint?)x.Id).FirstOrDefault();
                    // The Id is projected to uint? so that FirstOrDefault yields null when no user
                    // matches. A plain uint would yield 0, which could not be told apart from a
                    // real Id of 0.
                    if (!userId.HasValue)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, $"{nameof(InsertTokenAsync)}: Inconsistency ERROR, user not found for Id = {tokenInfo.User}");
                    }
                    // The cached row is added directly instead of forcing a table refresh. It
                    // carries UserId, which the TokenInfo model does not have.
                    await m_Table_TToken.InsertPublicStateData(new TableData_TToken()
                    {
                        AuthType = tokenInfo.AuthType,
                        CreatedUtc = tokenInfo.CreatedUtc,
                        CustomData = tokenInfo.CustomData,
                        Token = tokenInfo.Token,
                        User = tokenInfo.User,
                        UserId = userId.Value,
                        ValidToUtc = tokenInfo.ValidToUtc
                    }, transactionName, auditMessageCtx);
                }
                catch (DomainException e)
                {
                    // This includes the inconsistency error raised for a missing user.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Covers errors from both the insert and a cache load of the user table.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    //Close connection in not part of transaction
                    if (!isTransactionSet && conn != null)
                    {
                        // Runs after the cache insert, so the connection stays open through the
                        // whole method.
                        conn.Close();
                        conn.Dispose();
                    }
                    // Ends the timing for the insert.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertToken");
                }
            }
        }

        /// <summary>
        /// Deletes a token by its value. Zero affected rows is accepted silently. The cached entry
        /// is removed only when the database actually deleted something.
        /// </summary>
        public async Task DeleteTokenAsync(string token, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            using (var stats_storeCall = new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteToken", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteToken");
                try
                {
                    // The helper builds the delete keyed on the Token column of t_token, together
                    // with its single parameter.
                    var (commandStr, mySqlParameter) = MariaDBHelpers.GetDeleteBaseString(DBTables.t_token.ToString(), nameof(TokenInfo.TokenInfoKeys.Token), token);

                    // Same connection ownership rule as the other writers in this file.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, transaction) = GetConn(transactionName);

                    using (var cmd = new MySqlCommand(cmdText: commandStr, connection: conn, transaction: transaction))
                    {
                        //Setup parametrized query  (query  will  be  prepared  (compiled)  and  values  will be  joined  later)
                        //- good  for  query  performance  and  
                        // escaping  of special  characters (e.g. all kind of quotes)  in  data
                        cmd.Parameters.Add(mySqlParameter);

                        // Removing the cache entry only after a successful SQL delete keeps the
                        // cache from dropping a row the database still holds.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // Update the state also to cache layer
                            await m_Table_TToken.DeletePublicStateData(
                                filter: (x) =>
                                {
                                    // Uses the same token value as the SQL parameter, so the cache
                                    // and the database remove the same entry.
                                    return x.Token == token;
                                }, transactionName, auditMessageCtx);
                        }
                    }
                }
                catch (DomainException e)
                {
                    // Cache-layer domain errors pass through unchanged.
                    throw e;
                }
                catch (MySqlException e)
                {
                    // Driver errors become STORE_ERROR.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    //Close connection in not part of transaction
                    if (!isTransactionSet && conn != null)
                    {
                        // The connection is closed after the cache update, and only when this call
                        // owns it.
                        conn.Close();
                        conn.Dispose();
                    }
                    // Ends the timing for the delete.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteToken");
                }
            }
        }

        #endregion Token

    }
}
