/*
 * Stores and removes registration links, reset links, tokens and log entries in MariaDB as part of
 * the partial StoreData class. Every method follows one pattern. It opens a
 * StoreStatisticsOperator scope and builds the SQL, either as fixed text or through the
 * MariaDBHelpers and model builder extensions. It gets a connection and an optional transaction
 * from GetConn by transactionName, then runs one command. A DomainException is rethrown as is, and
 * a MySqlException is wrapped as store_opError. When a named transaction is active, the connection
 * stays open for the caller; otherwise the finally block closes and disposes it. No method here
 * reads auditMessageCtx.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        #region registrations links

        /// <summary>
        /// Removes every registration link row whose User column equals the user's GUID bytes. The
        /// affected row count is not checked, so a user with no links completes without error.
        /// </summary>
        public async Task DeleteUsersRegistrationLinksAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Declared before the try so the finally block can see them. If anything throws before
            // GetConn returns, conn is still null and the finally block does nothing.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            // The statistics scope encloses the whole try/catch/finally, so it is disposed only
            // after the connection cleanup has run, on both the success path and the error path.
            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "DeleteUsersRegistrationLinks"))
            {
                try
                {
                    string cmdPrepareString = "delete from t_registration_link where User = @User";

                    // Read before GetConn because this flag alone decides whether finally closes
                    // the connection. A connection that belongs to an open named transaction must
                    // stay usable for the caller's later steps.
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepareString, conn, tran))
                    {
                        // The GUID is sent in Guid.ToByteArray layout, which stores the first
                        // three groups little-endian. Rows match only if the User column was
                        // written with the same conversion.
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException)
                {
                    // Rethrown unchanged so a DomainException raised inside the try is not wrapped
                    // a second time by the handler below.
                    throw;
                }
                catch (MySqlException ex)
                {
                    // Only MySqlException is translated into store_opError. Any other exception
                    // type leaves the method unwrapped, after the finally block has run.
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    // Closes only a connection this call owns. When a named transaction is set,
                    // the transaction's holder is responsible for closing it.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every registration link row whose Domain column equals the domain's GUID bytes.
        /// It works like the user variant above, and zero matching rows is not an error.
        /// </summary>
        public async Task DeleteDomainsRegistrationLinksAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "DeleteDomainsRegistrationLinks"))
            {
                try
                {
                    string cmdPrepareString = "delete from t_registration_link where Domain = @Domain";

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepareString, conn, tran))
                    {
                        // Uses the same Guid.ToByteArray layout as the User filter, so the Domain
                        // column must have been written with that conversion.
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        #endregion

        #region reset links

        /// <summary>
        /// Looks up a reset link by its code. It returns null when no row matches. If several rows
        /// match, each one is parsed in turn, and the link from the last row read is returned.
        /// </summary>
        public async Task<ResetLink> GetResetLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            ResetLink retResetLink = null;
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "GetResetLink"))
            {
                try
                {
                    // The helper returns a builder for the base select, which is extended with
                    // AppendFormat below. It also fills columnMapping, which the row parser uses
                    // to find each key's column.
                    var cmdPrepareString = MariaDBHelpers.GetSelectBaseString<ResetLink.ResetLinkKeys>(
                        "t_reset_link", out Dictionary<ResetLink.ResetLinkKeys, int> columnMapping, null);

                    List<MySqlParameter> mySqlParams = new List<MySqlParameter>();
                    // The column name is taken from the enum member name, so ResetLinkKeys.Code
                    // must match the column's name. The code value itself travels as a parameter,
                    // never inside the SQL text.
                    cmdPrepareString.AppendFormat(" and {0} = @code", ResetLink.ResetLinkKeys.Code.ToString());
                    mySqlParams.Add(new MySqlParameter("@code", code));

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepareString.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(mySqlParams.ToArray());

                        using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                retResetLink = new ResetLink();
                                // Each matching row replaces retResetLink with a new instance, so
                                // earlier rows are discarded rather than merged.
                                await retResetLink.ParseReaderRowToModel(reader, columnMapping);
                            }
                        }
                    }

                    // Returning from inside the try still runs the finally block, so a
                    // non-transactional connection is closed after the reader has been disposed.
                    return retResetLink;
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a reset link built from the model's own values. Exactly one affected row counts
        /// as success.
        /// </summary>
        public async Task InsertResetLinkAsync(ResetLink resetLink, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "InsertResetLink"))
            {
                try
                {
                    // The builder returns a tuple of the insert SQL text (Item1) and its parameter
                    // list (Item2), and both are passed to the command below.
                    var cmdPrepare = resetLink.GetInsertBaseString<ResetLink.ResetLinkKeys>("t_reset_link", null, null, null, null);

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepare.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(cmdPrepare.Item2.ToArray());

                        var opResult = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // Any count other than 1 raises a DomainException. The catch
                        // (DomainException) handler passes it on unchanged, so the caller sees
                        // this message rather than a wrapped MySqlException.
                        if (opResult != 1)
                        {
                            throw new DomainException(DomainExceptionType.store_opError, "Insert operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the single reset link with the given code. If no row matches, it throws
        /// store_opError, so deleting the same code twice fails on the second call.
        /// </summary>
        public async Task DeleteResetLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "DeleteResetLink"))
            {
                try
                {
                    // The helper returns the delete SQL text and one parameter holding the code.
                    // That is why the parameter is added with Parameters.Add rather than AddRange.
                    var cmdPrepare = MariaDBHelpers.GetDeleteBaseString("t_reset_link", ResetLink.ResetLinkKeys.Code.ToString(), code);

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepare.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(cmdPrepare.Item2);

                        var opResult = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // A count other than 1 is an error here, so the caller learns when the
                        // code was already gone. The token delete further down does not check the
                        // count.
                        if (opResult != 1)
                        {
                            throw new DomainException(DomainExceptionType.store_opError, "Delete operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Purges reset links that have expired. A link whose ValidTo equals the current instant
        /// counts as expired, because the comparison is &lt;=.
        /// </summary>
        public async Task DeleteAllInvalidResetLinksAsync(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "DeleteAllInvalidResetLinks"))
            {
                try
                {
                    string sql = "delete from t_reset_link where ValidTo <= @utcDate";

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                    {
                        // The cutoff comes from the application server's UTC clock, not the
                        // database clock, so ValidTo must be stored in UTC. For example, a link
                        // valid to 10:00:00 UTC is removed by a run at 10:00:00 UTC or later and
                        // kept by a run at 09:59:59.
                        cmd.Parameters.AddWithValue("@utcDate", DateTime.UtcNow);

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every reset link owned by the user. It works like
        /// DeleteUsersRegistrationLinksAsync, and zero matching rows is not an error.
        /// </summary>
        public async Task DeleteUsersResetLinksAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "DeleteUsersResetLinks"))
            {
                try
                {
                    string cmdPrepareString = "delete from t_reset_link where User = @User";

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepareString, conn, tran))
                    {
                        // Same Guid.ToByteArray layout as the other user filters in this class, so
                        // the User column values must have been written the same way.
                        cmd.Parameters.AddWithValue("@User", userGuid.ToByteArray());

                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        #endregion

        #region TOKENS

        /// <summary>
        /// Returns the token rows that match every filter supplied. A null or empty token, a null
        /// userGuid and a null authType each skip their filter. With none supplied, all rows of
        /// t_token are returned. The result is an empty list, never null, when nothing matches.
        /// </summary>
        public async Task<List<TokenInfo>> GetTokenInfoAsync(string token, Guid? userGuid, AuthInfo.AuthInfoKeys_Type? authType, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<TokenInfo> retList = new List<TokenInfo>();
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "GetTokenInfo"))
            {
                try
                {
                    var cmdPrepareString = MariaDBHelpers.GetSelectBaseString<TokenInfo.TokenInfoKeys>(
                        "t_token", out Dictionary<TokenInfo.TokenInfoKeys, int> columnMapping, null);

                    List<MySqlParameter> mySqlParams = new List<MySqlParameter>();

                    // IsNullOrEmpty treats an empty string like null, so an empty token cannot be
                    // used to search for rows with an empty Token column.
                    if (!String.IsNullOrEmpty(token))
                    {
                        cmdPrepareString.AppendFormat(" and {0} = @filter_Token", TokenInfo.TokenInfoKeys.Token.ToString());
                        mySqlParams.Add(new MySqlParameter("@filter_Token", token));
                    }

                    if (userGuid.HasValue)
                    {
                        cmdPrepareString.AppendFormat(" and {0} = @filter_User", TokenInfo.TokenInfoKeys.User.ToString());
                        mySqlParams.Add(new MySqlParameter("@filter_User", userGuid.Value.ToByteArray()));
                    }

                    // The auth type is cast to uint and turned into its decimal string before it
                    // reaches the helper. An enum member whose underlying value is 2 becomes "2".
                    // The helper returns a SQL fragment (Item1) and its parameter (Item2).
                    if(authType.HasValue)
                    {
                        var authTypeNumber = MariaDBHelpers.GetFilterNumberParam(
                            TokenInfo.TokenInfoKeys.AuthInfo.ToString(), ((uint)authType.Value).ToString());

                        // The fragment is appended as returned, without the " and " prefix that
                        // the token and user filters add themselves.
                        cmdPrepareString.Append(authTypeNumber.Item1);
                        mySqlParams.Add(authTypeNumber.Item2);
                    }

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepareString.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(mySqlParams.ToArray());

                        using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                TokenInfo tmpToken = new TokenInfo();
                                await tmpToken.ParseReaderRowToModel(reader, columnMapping);
                                // A new TokenInfo is made per row, so the list holds one
                                // independent object per matching row, in the order the reader
                                // returns them.
                                retList.Add(tmpToken);
                            }
                        }
                    }

                    return retList;
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Updates only the listed columns of the token row identified by tokenInfo.Token. The
        /// affected row count is not checked, so updating a token that does not exist finishes
        /// without error.
        /// </summary>
        public async Task UpdateTokenInfoAsync(TokenInfo tokenInfo, List<TokenInfo.TokenInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "UpdateTokenInfo"))
            {
                try
                {
                    // The check runs before GetConn, so a rejected request never opens a
                    // connection, and the finally block sees conn still null.
                    if (String.IsNullOrEmpty(tokenInfo.Token) || keysToUpdate == null || keysToUpdate.Count == 0)
                    {
                        throw new DomainException(DomainExceptionType.store_opError, $"tokenInfo has empty token or keysToUpdate");
                    }
                                    
                    // TokenInfoKeys.Token is passed separately from keysToUpdate, as the key
                    // column the builder receives next to the columns it should set. Item1 is the
                    // SQL text and Item2 the parameter list.
                    var cmdPrepare = tokenInfo.GetUpdateBaseString<TokenInfo.TokenInfoKeys>(
                        "t_token", keysToUpdate, TokenInfo.TokenInfoKeys.Token, null);

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepare.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(cmdPrepare.Item2.ToArray());
                        var opResult = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                    return;
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a token row built from the model's values. As with reset links, exactly one
        /// affected row counts as success, and any other count becomes store_opError.
        /// </summary>
        public async Task InsertTokenAsync(TokenInfo tokenInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "InsertToken"))
            {
                try
                {
                    // The insert SQL and parameters come from the model's builder extension,
                    // called with the same null arguments as the reset link insert.
                    var cmdPrepare = tokenInfo.GetInsertBaseString<TokenInfo.TokenInfoKeys>("t_token", null, null, null, null);

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepare.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(cmdPrepare.Item2.ToArray());

                        var opResult = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // Any count other than 1 is rejected, and the DomainException reaches the
                        // caller unwrapped.
                        if (opResult != 1)
                        {
                            throw new DomainException(DomainExceptionType.store_opError, "Insert operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the token row with the given token value. Unlike DeleteResetLinkAsync, the
        /// affected row count is not checked, so a missing token is not an error.
        /// </summary>
        public async Task DeleteTokenAsync(string token, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "DeleteToken"))
            {
                try
                {
                    // The helper returns the delete SQL and a single parameter for the token, in
                    // the same way it does for reset links.
                    var cmdPrepare = MariaDBHelpers.GetDeleteBaseString("t_token", TokenInfo.TokenInfoKeys.Token.ToString(), token);

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepare.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(cmdPrepare.Item2);

                        var opResult = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        #endregion

        #region LOG informations

        /// <summary>
        /// Inserts a log entry under a freshly generated Guid. On a MySqlException it first traces
        /// the SQL, the parameters and the server's max_allowed_packet value, then throws the
        /// wrapped error like the other methods.
        /// </summary>
        public async Task InsertLogInfoAsync(LogInfo logInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator opStat = new StoreStatisticsOperator(transactionName, "InsertLogInfo"))
            {
                // Declared outside the try so the MySqlException handler can trace the prepared
                // SQL. It stays null if the failure happens before the insert builder runs.
                Tuple<string, List<MySqlParameter>> cmdPrepare = null;

                try
                {
                    // Here the connection is obtained before the command is built. A
                    // MySqlException thrown by GetConn therefore arrives with cmdPrepare still
                    // null and takes the "SQL is EMTY" trace path.
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = this.GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;

                    // The Guid is assigned on the caller's object, so any value set before the
                    // call is replaced, and after the call the caller can read the key that was
                    // stored. A retry with the same object inserts under another new Guid.
                    logInfo.Guid = Guid.NewGuid();

                    cmdPrepare = logInfo.GetInsertBaseString<LogInfo.LogInfoKeys>("t_log", null, null, null, null);

                    using (MySqlCommand cmd = new MySqlCommand(cmdPrepare.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(cmdPrepare.Item2.ToArray());

                        var opResult = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (opResult != 1)
                        {
                            // Anything other than one affected row is reported as store_opError
                            // and skips the diagnostic tracing, which runs only for
                            // MySqlException.
                            throw new DomainException(DomainExceptionType.store_opError, "Insert operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (MySqlException ex)
                {
                    // The prepared SQL is available only if the builder ran before the failure;
                    // otherwise a fixed marker line is traced instead.
                    if (cmdPrepare != null)
                    {
                        Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, $"SQL = {cmdPrepare.Item1}");
                        // Each parameter is traced next to its value, and the pairs are joined
                        // with semicolons into a single trace event.
                        Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, $"PARMS = {String.Join(";", cmdPrepare.Item2.Select(x => $"{x.ToString()}={x.Value.ToString()}"))}");
                    }
                    else
                    {
                        Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, "SQL is EMTY");
                    }

                    // A diagnostic query runs inside the error handler. Any exception it throws is
                    // caught and traced, so the original MySqlException is still the one wrapped
                    // and thrown afterwards.
                    try
                    {
                        // Uses the same connection and transaction as the failed insert, and waits
                        // on Result, so the query completes before the handler continues.
                        using(MySqlCommand cmdTest = new MySqlCommand("SHOW VARIABLES LIKE 'max_allowed_packet'", conn, tran))
                        using (DbDataReader rdrTest = cmdTest.ExecuteReaderAsync().Result)
                        {
                            if (rdrTest.Read())
                            {
                                // SHOW VARIABLES returns Variable_name at ordinal 0 and Value at
                                // ordinal 1, so GetInt64(1) reads the packet limit in bytes.
                                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, $"max_allowed_packet = {rdrTest.GetInt64(1)}");
                            }
                            else
                            {
                                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, $"SHOW VARIABLES LIKE ... does not return value");
                            }
                        }
                    }
                    catch (Exception el) 
                    {
                        Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, $"SHOW VARIABLES LIKE ... ERROR: " + el.ToString());
                    }

                    // This handler always ends by wrapping the original exception, whatever the
                    // diagnostic query did.
                    throw new DomainException(DomainExceptionType.store_opError, ex);
                }
                finally
                {
                    // Same ownership rule as every other method: the connection is closed only
                    // when no named transaction holds it.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        #endregion
    }
}
