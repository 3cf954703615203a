/*
 * Reads and writes authentication-type policies and limitation values stored in MariaDB, either as
 * shared defaults or as per-domain copies. Each read builds a select with
 * MariaDBHelpers.GetSelectBaseString, adds parameterised filters, runs it on the connection and
 * transaction that GetConn returns for the transaction name, and maps each row through
 * ParseReaderRowToModel. A read closes its connection only when no named transaction is active.
 * The two update methods start their own transaction when none is active, copy the defaults into
 * the domain table the first time a domain has no rows, and then require every update statement to
 * affect exactly one row. MySqlException is rethrown as a DomainException of type DbError
 * throughout.
 */
using RALROVO.Core;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.StatServer.Shared.Perfmon;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        #region Get

        /// <summary>
        /// Returns the auth type policies of one domain, or the default policies when domainGuid is
        /// null, optionally narrowed to one authType. A domain with no rows of its own gets an
        /// empty list, not the defaults, because the table switch is the only fallback logic here.
        /// </summary>
        public async Task<List<AuthTypePolicyInfo>> GetDomainAuthTypePolicyAsync(Guid? domainGuid,
            AuthInfo.AuthInfoKeys_Type? authType,
            string transactionName, 
            AuditMessageCtx auditMessageCtx
            )
        {
            // Returned as is when nothing matches, so callers get an empty list rather than null.
            var result = new List<AuthTypePolicyInfo>();

            // Stays false if anything throws before the transaction check; conn is still null at
            // that point, so the finally block has nothing to close.
            bool isTransactionSet = false;

            // Declared outside the try so the finally block can decide whether this method owns
            // the connection and must close it.
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            // Wraps the whole call, finally block included, and is labelled with the transaction
            // name and this operation's name.
            using (StoreStatisticsOperator storeStatsOperator = new StoreStatisticsOperator(transactionName, "GetDomainAuthTypePolicy"))
            {
                try
                {

                    //
                    //Columns columnMapping setup
                    //
                    Dictionary<AuthTypePolicyInfo.AuthTypePolicyInfoKeys, int> columnMapping;
                    // The base select reads the default table when domainGuid is null and the
                    // per-domain table otherwise. It returns columnMapping, which
                    // ParseReaderRowToModel later uses to find each key's column in the reader.
                    // OwnerContext_Domain is passed in the key list; in the domain case that
                    // property is set from the argument after parsing.
                    StringBuilder sqlQuery = MariaDBHelpers.GetSelectBaseString<AuthTypePolicyInfo.AuthTypePolicyInfoKeys>(domainGuid == null ? "c_auth_type_policy_default" : "t_domain_auth_type_policy", out columnMapping,
                        new List<AuthTypePolicyInfo.AuthTypePolicyInfoKeys>() { AuthTypePolicyInfo.AuthTypePolicyInfoKeys.OwnerContext_Domain });
                    var parameters = new List<MySqlParameter>();

                    //
                    //Optional: Domain
                    //
                    if (domainGuid != null)
                    {
                        // Each optional filter is appended as an "and" clause onto the base string
                        // and bound as a parameter, never spliced into the text.
                        sqlQuery.Append(" and Domain = @Domain");
                        // The Guid is bound as its 16 bytes from ToByteArray, .NET's byte order;
                        // the inserts in the update methods store Domain in that same form.
                        parameters.Add(new MySqlParameter("@Domain", domainGuid.Value.ToByteArray()));
                    }

                    //
                    //Optional: Auth type
                    //
                    if (authType != null)
                    {
                        sqlQuery.Append(" and AuthType = @AuthType");
                        // The auth type enum is bound as its numeric value cast to uint.
                        parameters.Add(new MySqlParameter("@AuthType", (uint)authType));
                    }

                    //
                    //Db request
                    //
                    isTransactionSet = IsTransactionSet(transactionName);
                    // Item1 is the connection and Item2 the transaction; tran is attached to the
                    // command so the select runs inside whatever transaction GetConn supplies for
                    // this name.
                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(sqlQuery.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        // ConfigureAwait(false) avoids resuming on the caller's synchronisation
                        // context.
                        DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                        // The cast via "as" gives null for any other reader type, and a using on
                        // null disposes nothing; for a MySqlDataReader, disposal frees the
                        // connection for the next command.
                        using (reader as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                AuthTypePolicyInfo item = new AuthTypePolicyInfo();
                                // Fills the model from the current row, using columnMapping to
                                // pick each key's column.
                                await item.ParseReaderRowToModel(reader, columnMapping);
                                // Only domain rows are stamped with the domain; default rows keep
                                // whatever parsing left in OwnerContext_Domain.
                                if (domainGuid != null)
                                    item.OwnerContext_Domain = domainGuid.Value;
                                result.Add(item);
                            }
                        }
                    }

                    return result;



                }
                catch (DomainException ex)
                {
                    // Domain errors pass through unchanged so they are not wrapped a second time
                    // as DbError.
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    // Driver errors become a DbError DomainException that keeps the MySqlException
                    // as its inner cause.
                    throw new DomainException(DomainExceptionType.DbError, ex);
                }
                finally
                {
                    // A connection that belongs to an active named transaction stays open for
                    // later commands and the final commit or rollback; only a connection this call
                    // used outside a transaction is closed and disposed.
                    if (isTransactionSet == false && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }


        /// <summary>
        /// Only domain limitations are supported at the time, limitations that canoot be overrriden is not supported
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        public async Task<List<DomainLimitation>> GetDomainLimitationsAsync(Guid? domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx
            )
        {
            var result = new List<DomainLimitation>();

            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator storeStatsOperator = new StoreStatisticsOperator(transactionName, "GetDomainLimitations"))
            {
                try
                {

                    //
                    //Columns columnMapping setup
                    //
                    Dictionary<DomainLimitation.DomainLimitationKeys, int> columnMapping;
                    // With a domain, rows come from t_domain_limitation filtered only by Domain;
                    // without one, rows come from c_limitation_default restricted below to Type
                    // 'domain'.
                    StringBuilder sqlQuery = MariaDBHelpers.GetSelectBaseString<DomainLimitation.DomainLimitationKeys>(domainGuid == null ? "c_limitation_default" : "t_domain_limitation", out columnMapping,
                        new List<DomainLimitation.DomainLimitationKeys>() { DomainLimitation.DomainLimitationKeys.OwnerContext_Domain });
                    var parameters = new List<MySqlParameter>();

                    //
                    //Optional: Domain
                    //
                    if (domainGuid.HasValue)
                    {
                        sqlQuery.Append(" and Domain = @Domain");
                        parameters.Add(new MySqlParameter("@Domain", domainGuid.Value.ToByteArray()));
                    }

                    //
                    //Select all domain limitation
                    //
                    if (domainGuid == null)
                    {
                        // The Type filter applies only to the default table, so system-type
                        // defaults never appear here. Per-domain rows are not filtered by Type.
                        sqlQuery.Append(" and Type = @Type");
                        parameters.Add(new MySqlParameter("@Type", "domain"));
                    }

                    //
                    //Db request
                    //
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(sqlQuery.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                        using (reader as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                DomainLimitation item = new DomainLimitation();
                                await item.ParseReaderRowToModel(reader, columnMapping);
                                // Per-domain rows get OwnerContext_Domain from the argument;
                                // default rows are left as parsed.
                                if (domainGuid !=  null)
                                    item.OwnerContext_Domain = domainGuid.Value;
                                result.Add(item);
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
                    throw new DomainException(DomainExceptionType.DbError, ex);
                }
                finally
                {
                    // Same ownership rule as the other reads: close only when no named transaction
                    // holds this connection.
                    if (isTransactionSet == false && conn != null )
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Both domain and system limitations shall be represented by this method
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        public async Task<List<DomainLimitation>> GetDomainLimitation_UsedAsync(Guid domainGuid,

            DomainLimitation.DomainLimitationsKeys_Key? key,

            string transactionName,
            AuditMessageCtx auditMessageCtx
            )
        {
            var result = new List<DomainLimitation>();

            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator storeStatsOperator = new StoreStatisticsOperator(transactionName, "GetDomainLimitation_Used"))
            {
                try
                {

                    //
                    //Columns columnMapping setup
                    //
                    Dictionary<DomainLimitation.DomainLimitationKeys, int> columnMapping;
                    // Reads the v_domain_limit_used view. The domain is mandatory here, so every
                    // result belongs to domainGuid.
                    StringBuilder sqlQuery = MariaDBHelpers.GetSelectBaseString<DomainLimitation.DomainLimitationKeys>("v_domain_limit_used", out columnMapping,
                        new List<DomainLimitation.DomainLimitationKeys>() { DomainLimitation.DomainLimitationKeys.OwnerContext_Domain });
                    var parameters = new List<MySqlParameter>();

                    //
                    //Mandatory: domain guid
                    //
                    sqlQuery.Append(" and Domain = @Domain");
                    // The domain filter is always present; a Guid.Empty argument is still bound
                    // and simply matches rows keyed by those bytes.
                    parameters.Add(new MySqlParameter("@Domain", domainGuid.ToByteArray()));


                    //
                    //Optional: key
                    //
                    if (key.HasValue)
                    {
                        // Key is backquoted because KEY is a reserved word in MySQL and MariaDB.
                        sqlQuery.Append(" and `Key` = @Key");
                        // The enum is bound by its name as text, so the Key column holds enum
                        // names, not numbers.
                        parameters.Add(new MySqlParameter("@Key", key.Value.ToString()));
                    }


                    //
                    //Db request
                    //
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(sqlQuery.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                        using (reader as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                DomainLimitation item = new DomainLimitation();
                                await item.ParseReaderRowToModel(reader, columnMapping);
                                // Every row is stamped with the requested domain, since the filter
                                // above guarantees it.
                                item.OwnerContext_Domain = domainGuid;
                                result.Add(item);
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
                    throw new DomainException(DomainExceptionType.DbError, ex);
                }
                finally
                {
                    if (isTransactionSet == false && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Only system limitations
        /// </summary>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        public async Task<List<SystemLimitation>> GetSystemLimitationsAsync(
            string transactionName,
            AuditMessageCtx auditMessageCtx
            )
        {
            var result = new List<SystemLimitation>();

            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator storeStatsOperator = new StoreStatisticsOperator(transactionName, "GetSystemLimitations"))
            {
                try
                {

                    //
                    //Columns columnMapping setup
                    //
                    Dictionary<SystemLimitation.SystemLimitationKeys, int> columnMapping;
                    // Uses the same default table as GetDomainLimitationsAsync with a null domain,
                    // but takes the Type 'system' rows; together the two methods split
                    // c_limitation_default by Type.
                    StringBuilder sqlQuery = MariaDBHelpers.GetSelectBaseString<SystemLimitation.SystemLimitationKeys>("c_limitation_default", out columnMapping,
                        new List<SystemLimitation.SystemLimitationKeys>() { SystemLimitation.SystemLimitationKeys.OwnerContext_Domain });
                    var parameters = new List<MySqlParameter>();

                    //
                    //Mandatory : Type
                    //
                    sqlQuery.Append(" and Type = @Type");
                    // The Type filter is mandatory, so domain-type defaults are never returned
                    // here.
                    parameters.Add(new MySqlParameter("@Type", "system"));

                    //
                    //Db request
                    //
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(sqlQuery.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                        using (reader as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                SystemLimitation item = new SystemLimitation();
                                // No domain stamping: system limitations have no owning domain in
                                // this method.
                                await item.ParseReaderRowToModel(reader, columnMapping);
                                result.Add(item);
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
                    throw new DomainException(DomainExceptionType.DbError, ex);
                }
                finally
                {
                    if (isTransactionSet == false && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Both domain and system limitations shall be represented by this method
        /// </summary>
        /// <param name="key"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        public async Task<List<SystemLimitation>> GetSystemLimitation_UsedAsync(
            SystemLimitation.SystemLimitationKeys_Key? key,

            string transactionName,
            AuditMessageCtx auditMessageCtx
            )
        {
            var result = new List<SystemLimitation>();

            bool isTransactionSet = false;

            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (StoreStatisticsOperator storeStatsOperator = new StoreStatisticsOperator(transactionName, "GetSystemLimitation_Used"))
            {
                try
                {

                    //
                    //Columns columnMapping setup
                    //
                    Dictionary<SystemLimitation.SystemLimitationKeys, int> columnMapping;
                    // Reads the v_system_limit_used view with no domain filter; a null key returns
                    // every row in the view.
                    StringBuilder sqlQuery = MariaDBHelpers.GetSelectBaseString<SystemLimitation.SystemLimitationKeys>("v_system_limit_used", out columnMapping,
                        new List<SystemLimitation.SystemLimitationKeys>() { SystemLimitation.SystemLimitationKeys.OwnerContext_Domain });
                    var parameters = new List<MySqlParameter>();

                    //
                    //Optional: key
                    //
                    if (key.HasValue)
                    {
                        // As in the domain variant, the key is matched by its enum name as text.
                        sqlQuery.Append(" and `Key` = @Key");
                        parameters.Add(new MySqlParameter("@Key", key.Value.ToString()));
                    }


                    //
                    //Db request
                    //
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connAndTran = GetConn(transactionName);
                    conn = connAndTran.Item1;
                    tran = connAndTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(sqlQuery.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                        using (reader as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                SystemLimitation item = new SystemLimitation();
                                await item.ParseReaderRowToModel(reader, columnMapping);
                                result.Add(item);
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
                    throw new DomainException(DomainExceptionType.DbError, ex);
                }
                finally
                {
                    if (isTransactionSet == false && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }
        #endregion

        #region Update

        /// <summary>
        /// Sets Value on existing policy rows, in the defaults table when domainGuid is null or in
        /// the domain table otherwise. Rows are matched by AuthType and Key, plus Domain when
        /// given. No rows are inserted apart from the first-time copy of the defaults.
        /// </summary>
        public async Task UpdateDomainAuthTypePolicyAsync(List<AuthTypePolicyInfo> policy,
            Guid? domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx
            )
        {
            try
            {
                //
                //Connection handling
                //
                bool isTransactionSet = IsTransactionSet(transactionName);

                // Without a caller's transaction, one is started so the default copy and all
                // updates commit or roll back together.
                if (isTransactionSet == false)
                {
                    // A new Guid makes the name unique per call. Reassigning transactionName means
                    // every later call, including the nested read and the commit, uses this
                    // transaction.
                    transactionName = "UpdateDomainAuthTypePolicyAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }
                // Fetched once and shared by the copy insert and every update below.
                var connAndTran = GetConn(transactionName);
                var conn = connAndTran.Item1;
                var tran = connAndTran.Item2;

                // Created after any transaction start, so it is labelled with the generated name
                // when this method owns the transaction.
                using (StoreStatisticsOperator storeStatsOperator = new StoreStatisticsOperator(transactionName, "UpdateDomainAuthTypePolicy"))
                {
                    try
                    {
                        // Only these two fixed literals can reach the concatenated update text
                        // below.
                        string table = (domainGuid == null ? "c_auth_type_policy_default" :"t_domain_auth_type_policy");

                        //
                        //Check if any rows exists in db if domainGuid != null
                        //
                        if (domainGuid != null)
                        {
                            // Passes the same transaction name, so the existence check goes
                            // through the same GetConn lookup as the statements that follow.
                            var testRows = await GetDomainAuthTypePolicyAsync(domainGuid, null, transactionName, auditMessageCtx);
                            // Zero rows means the domain has no policy of its own yet, so every
                            // default row for all auth types is copied under this domain. For
                            // example, 4 default rows become 4 domain rows, which the updates then
                            // overwrite. A domain that already has some rows gets no copy, and an
                            // item missing from it fails the one-row check.
                            if (testRows.Count == 0)
                            {
                                using (MySqlCommand cmd = new MySqlCommand("insert into t_domain_auth_type_policy(Domain, AuthType, `Key`, Value) select @Domain, AuthType, `Key`, Value from c_auth_type_policy_default", conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());

                                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                                }
                            }
                        }

                        // One update per item, in list order. An empty list runs no updates, only
                        // the possible copy and the commit.
                        foreach (AuthTypePolicyInfo item in policy)
                        {

                            string sqlQuery = "AuthType = @AuthType";
                            var parameters = new List<MySqlParameter>() { new MySqlParameter("@AuthType", item.AuthType) };

                            //
                            //key
                            //
                            sqlQuery += " and `Key` = @Key";
                            // The key is matched by its enum name as text, as stored by the copy
                            // and read back by the selects.
                            parameters.Add(new MySqlParameter("@Key", item.Key.ToString()));

                            //
                            //domainGuid if set, otherise only system default limitations can be updated
                            //
                            if (domainGuid != null)
                            {
                                // With no domain, the where clause has no Domain term and targets
                                // the defaults table chosen above.
                                sqlQuery += " and Domain = @Domain";
                                parameters.Add(new MySqlParameter("@Domain", domainGuid.Value.ToByteArray()));
                            }

                            // Only the table name is concatenated; every value is a parameter.
                            using (MySqlCommand cmd = new MySqlCommand("update " + table + " set Value = @Value where " + sqlQuery, conn, tran))
                            {
                                cmd.Parameters.AddRange(parameters.ToArray());
                                // The new value is bound last, after the where-clause parameters.
                                cmd.Parameters.AddWithValue("@Value", item.Value);

                                //Each update shall affect one row
                                if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                {
                                    // A count other than one aborts the batch: zero when no row
                                    // matches AuthType and Key, more when several do. If this
                                    // method owns the transaction, the catch below rolls back
                                    // earlier updates and the copy.
                                    DomainException ex = new DomainException(DomainExceptionType.DbError, $"Update operation didn't affect no one row");
                                    throw ex;
                                }

                            }

                        }

                        //
                        //Commit changes
                        //
                        if (isTransactionSet == false)
                        {
                            // A caller's transaction is left open; committing it is the caller's
                            // job.
                            CommitTransaction(transactionName);
                        }

                    }
                    catch (DomainException ex)
                    {
                        // Only a transaction started by this method is rolled back here; a
                        // caller's transaction is left for the caller to end.
                        if (isTransactionSet == false)
                            RollbackTransaction(transactionName);

                        throw ex;
                    }
                }

            }
            catch (DomainException ex)
            {
                // Rethrown unchanged; rollback, when owned, already happened in the inner catch.
                throw ex;
            }
            catch (MySqlException ex)
            {
                // Driver errors from connection handling or statements are wrapped as DbError.
                throw new DomainException(DomainExceptionType.DbError, ex);
            }
        }

        /// <summary>
        /// Sets Value on limitation rows matched by Key. The target is the Type 'domain' defaults
        /// when domainGuid is null, or the domain's own rows otherwise. The first change to a
        /// domain with no rows copies the domain-type defaults first.
        /// </summary>
        public async Task UpdateDomainLimitationsAsync(List<DomainLimitation> domainLimitation,
            Guid? domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx
            )
        {
            try
            {
                //
                //Connection handling
                //
                bool isTransactionSet = IsTransactionSet(transactionName);

                // Same ownership rule as the policy update: start a uniquely named transaction
                // only when the caller has none.
                if (isTransactionSet == false)
                {
                    transactionName = "UpdateDomainLimitationsAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }
                var connAndTran = GetConn(transactionName);
                var conn = connAndTran.Item1;
                var tran = connAndTran.Item2;

                using (StoreStatisticsOperator storeStatsOperator = new StoreStatisticsOperator(transactionName, "UpdateDomainLimitations"))
                {
                    try
                    {
                        // Chosen once from two fixed literals, the only text concatenated into the
                        // update below.
                        string table = (domainGuid == null ? "c_limitation_default" : "t_domain_limitation");

                        //
                        //Check if any rows exists in db if domainGuid != null
                        //
                        if (domainGuid != null)
                        {
                            // With a domain, this read is not filtered by Type, so any row already
                            // stored for the domain counts and blocks the copy.
                            var testRows = await GetDomainLimitationsAsync(domainGuid, transactionName, auditMessageCtx);
                            if (testRows.Count == 0)
                            {
                                // Copies only the Type 'domain' defaults, so a domain never
                                // receives system-type rows. For example, with 3 domain-type and 2
                                // system-type defaults, 3 rows are inserted.
                                using (MySqlCommand cmd = new MySqlCommand("insert into t_domain_limitation(Domain, `Key`, Value) select @Domain, `Key`, Value from c_limitation_default where Type='domain'", conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());

                                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                                }
                            }
                        }

                        foreach (DomainLimitation item in domainLimitation)
                        {

                            // Checked per item inside the loop, so items before a keyless one have
                            // already been updated. A transaction owned by this method is rolled
                            // back by the catch below.
                            if (item.Key == null)
                            {
                                throw new DomainException(DomainExceptionType.DbError, $"Key is not set for value={item.Value}");
                            }


                            string sqlQuery = "`Key` = @Key";
                            // The key is bound by its enum name as text, matching the stored Key
                            // column.
                            var parameters = new List<MySqlParameter>() { new MySqlParameter("@Key", item.Key.ToString()) };


                            //
                            //limitation type if no domainGuid
                            //
                            if (domainGuid == null)
                            {
                                // Updating defaults is limited to Type 'domain' rows, so a system
                                // limitation with the same key is never changed here.
                                sqlQuery += " and Type = @Type";
                                parameters.Add(new MySqlParameter("@Type", "domain"));
                            }

                            //
                            //domainGuid if set, otherise only system default limitations can be updated
                            //
                            if (domainGuid != null)
                            {
                                // With a domain, rows are matched by Domain and Key only; the
                                // domain table is not filtered by Type.
                                sqlQuery += " and Domain = @Domain";
                                parameters.Add(new MySqlParameter("@Domain", domainGuid.Value.ToByteArray()));
                            }

                            using (MySqlCommand cmd = new MySqlCommand("update " + table + " set Value = @Value where " + sqlQuery, conn, tran))
                            {
                                cmd.Parameters.AddRange(parameters.ToArray());
                                cmd.Parameters.AddWithValue("@Value", item.Value);

                                //Each update shall affect one row
                                if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                {
                                    // Zero or several matching rows abort the whole batch; the
                                    // catch below rolls back an owned transaction.
                                    DomainException ex = new DomainException(DomainExceptionType.DbError, $"Update operation didn't affect no one row");
                                    throw ex;
                                }

                            }

                        }

                        //
                        //Commit changes
                        //
                        if (isTransactionSet == false)
                        {
                            // A caller's transaction stays open for the caller to commit or roll
                            // back.
                            CommitTransaction(transactionName);
                        }

                    }
                    catch (DomainException ex)
                    {
                        // Only a transaction started by this method is rolled back before the
                        // error is rethrown.
                        if (isTransactionSet == false)
                            RollbackTransaction(transactionName);

                        throw ex;
                    }
                }

            }
            catch (DomainException ex)
            {
                // Already handled by the inner catch; rethrown unchanged.
                throw ex;
            }
            catch (MySqlException ex)
            {
                // Any driver error is surfaced as a DbError DomainException with the original as
                // its cause.
                throw new DomainException(DomainExceptionType.DbError, ex);
            }
        }
        #endregion
    }
}
