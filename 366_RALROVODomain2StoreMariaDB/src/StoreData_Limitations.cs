/*
 * Reads and updates limitation values and authentication-type policy values stored in MariaDB.
 * System limitations are read through the default-limitation table cache object, while the
 * used-limitation query runs SQL directly against the v_system_limit_used view. The three update
 * methods share one flow: they join the caller's named transaction if one is open, otherwise start
 * their own under a unique name. They then issue one parameterised UPDATE per input item that must
 * affect exactly one row, register the transaction with the matching table cache, and commit only
 * what they started. On a domain or MySQL error they roll back only a transaction they started,
 * and every method brackets its work with a statistics operator and a timer Start/Stop pair,
 * letting MySqlException out as DomainException STORE_ERROR.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        #region Fields

        #endregion Fields

        #region Public Methode
        /// <summary>
        /// Returns every row of the default limitation table whose Type is "system" as a
        /// SystemLimitation, read through the table cache object rather than by SQL; the
        /// transaction name is passed on to that cache read. A table with no system rows yields an
        /// empty list, never null.
        /// </summary>
        public async Task<List<SystemLimitation>> GetSystemLimitationsAsync(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<SystemLimitation> result = new List<SystemLimitation>();

            // The operator is disposed when this block exits, and the timer Start below is matched
            // by the Stop in finally, so timing closes on success and on every exception path
            // alike.
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetSystemLimitations", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetSystemLimitations");

                try
                {
                    // The predicate keeps only cached rows of Type "system"; rows of Type "domain"
                    // in the same table are skipped here.
                    foreach (TableData_CLimitationDefault item in
                        await m_Table_CLimitationDefault.GetData_TryGetTransaction(transactionName, auditMessageCtx,
                                    x => x.Type == "system")

                    )
                    {
                        // The stored key text is turned back into the enum by name, so it must
                        // equal a SystemLimitationKeys_Key member name exactly, case included. A
                        // text with no matching member makes Enum.Parse throw ArgumentException,
                        // which neither catch below handles, so it leaves the method unwrapped.
                        SystemLimitation systemLimitation = 
                            new SystemLimitation
                            {
                                // The Type is allways system. No need to copy this parameter to result.
                                Key = (SystemLimitation.SystemLimitationKeys_Key)Enum.Parse(typeof(SystemLimitation.SystemLimitationKeys_Key), item.Key),
                                Value = item.Value
                            };

                        result.Add(systemLimitation);
                    }

                    return result;
                }
                catch (DomainException ex) { throw ex; }
                catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetSystemLimitations");
                }
            } // End using operator for diagnos timer                
        }

        /// <summary>
        /// Runs a direct SQL read of the v_system_limit_used view, optionally narrowed to one key,
        /// and turns each row into a SystemLimitation using the column mapping built together with
        /// the select string. A null key returns all rows of the view; no matching row returns an
        /// empty list. The connection comes from the named transaction when one is open; otherwise
        /// this call owns it and closes it.
        /// </summary>
        public async Task<List<SystemLimitation>> GetSystemLimitation_UsedAsync(SystemLimitation.SystemLimitationKeys_Key? key, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<SystemLimitation> result = new List<SystemLimitation>();
            // These three are declared outside the try so the finally block can see whether the
            // connection belongs to this call and close it.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "GetSystemLimitation_Used", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetSystemLimitation_Used");

                try
                {
                    // The helper returns both the select text and, through the out parameter, the
                    // column mapping the row parser needs later; both must come from this same
                    // call.
                    StringBuilder sb = MariaDBHelpers.GetSelectBaseString<SystemLimitation.SystemLimitationKeys>("v_system_limit_used", out Dictionary<SystemLimitation.SystemLimitationKeys, int> columnMapping,
                        new List<SystemLimitation.SystemLimitationKeys>());


                    List<MySqlParameter> parameterList = new List<MySqlParameter>();

                    // A null key adds no filter, so every row of the view is returned.
                    if (key.HasValue)
                    {
                        // The fragment starts with "and", so it forms valid SQL only when the base
                        // select already ends in a where condition. Key is backquoted because KEY
                        // is a reserved word in MariaDB.
                        sb.Append(" and `Key` = @Key");
                        // The enum is bound as its member name, the same text form the cached read
                        // above parses with Enum.Parse; binding it as a parameter keeps it out of
                        // the SQL text.
                        parameterList.Add(new MySqlParameter("@Key", key.Value.ToString()));
                    }

                    // Checked before GetConn so the finally knows whether the connection is held
                    // by the named transaction or opened for this call alone.
                    isTransactionSet = IsTransactionSet(transactionName);

                    // Get connection to use in store
                    (conn, tran) = GetConn(transactionName);

                    // Passing tran ties the command to the caller's transaction when one is open.
                    using (MySqlCommand cmd = new MySqlCommand(sb.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(parameterList.ToArray());

                        // ExecuteReaderAsync returns the base reader type, so it is cast back to
                        // MySqlDataReader for the row parser.
                        using (MySqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                SystemLimitation systemLimitation = new SystemLimitation();
                                // Each row is parsed with the mapping produced by the same helper
                                // call as the SQL, which keeps column positions and model fields
                                // in step.
                                await systemLimitation.ParseReaderRowToModel(reader, columnMapping);
                                result.Add(systemLimitation);
                            }
                        }
                    }

                    return result;
                }
                catch (DomainException ex) { throw ex; }
                catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
                finally
                {
                    // Only a connection used outside a named transaction is closed; a
                    // transaction's connection stays open for the caller's later commands. The
                    // null check covers a failure before GetConn returned.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetSystemLimitation_Used");
                }
            } // End using operator for diagnos timer       
        }


        /// <summary>
        /// Writes authentication-type policy values into t_domain_auth_type_policy when domainGuid
        /// is given, or into c_auth_type_policy_default when it is null. Each item updates the row
        /// matched by AuthType and Key (and Domain), and every update must hit exactly one row.
        /// Example: with three items where the second matches no row, the first update runs, the
        /// second throws, and an owned transaction is rolled back so the first change is undone
        /// too.
        /// </summary>
        public async Task UpdateDomainAuthTypePolicyAsync(List<AuthTypePolicyInfo> policy, Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // When no transaction with this name is open, the method starts a private one;
                // isTransactionSet then records that commit and rollback belong to this call, not
                // the caller.
                bool isTransactionSet = IsTransactionSet(transactionName);

                if (!isTransactionSet)
                {
                    // Method name plus a new GUID gives each private transaction its own name,
                    // distinct from other calls running at the same time.
                    transactionName = $"{nameof(UpdateDomainAuthTypePolicyAsync)}_{Guid.NewGuid().ToString()}";
                    StartTransaction(transactionName, false);
                }

                // Get connection to use in store
                (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);

                // Errors from StartTransaction or GetConn above happen outside this block and
                // reach only the outer catch, so no rollback is attempted for them here.
                using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateDomainAuthTypePolicy", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateDomainAuthTypePolicy");

                    try
                    {
                        // The table name comes from two fixed literals, so interpolating it into
                        // the SQL below adds no caller-supplied text.
                        string table = domainGuid.HasValue ? "t_domain_auth_type_policy" : "c_auth_type_policy_default";

                        if (domainGuid.HasValue)
                        {
                            // The domain's current policy rows are fetched only to decide whether
                            // the domain needs seeding.
                            List<AuthTypePolicyInfo> currantAuthType = await GetDomainAuthTypePolicyAsync(domainGuid, null, null, auditMessageCtx);

                            // A domain with no rows yet gets a copy of every default policy row
                            // under its GUID, so the per-item updates below have rows to match;
                            // without it each update would affect zero rows and throw. A domain
                            // that already has any rows is not topped up, so default rows missing
                            // from it stay missing.
                            if (currantAuthType.Count == 0)
                            {
                                // No existing Domain auth type policy exist. Add the default data to Domain

                                using (MySqlCommand cmd = new MySqlCommand("insert into t_domain_auth_type_policy(Domain, AuthType, `Key`, Value) select @Domain, AuthType, `Key`, Value from c_auth_type_policy_default", conn, tran))
                                {
                                    // The GUID is stored as its 16-byte array, the same form used
                                    // for the Domain filter in each update.
                                    cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                                }
                            }
                        }


                        // An empty list runs no updates but still seeds a new domain, registers
                        // the cache transaction and commits an owned transaction.
                        foreach (AuthTypePolicyInfo item in policy)
                        {
                            #region Create SQL statement
                            string whereClause = $"AuthType = @AuthType";
                            List<MySqlParameter> parameterList = new List<MySqlParameter>()
                            {
                                new MySqlParameter("@AuthType", item.AuthType)
                            };

                            // Key is bound as the enum member name; the backquotes are needed
                            // because KEY is reserved in MariaDB.
                            whereClause += $" and `Key` = @Key";
                            parameterList.Add(new MySqlParameter("@Key", item.Key.ToString()));

                            if (domainGuid.HasValue)
                            {
                                whereClause += $" and Domain = @Domain";
                                parameterList.Add(new MySqlParameter("@Domain", domainGuid.Value.ToByteArray()));
                            }

                            // Example with a domain: update t_domain_auth_type_policy set Value =
                            // @Value where AuthType = @AuthType and `Key` = @Key and Domain =
                            // @Domain.
                            string sql = $"update {table} set Value = @Value where {whereClause}";
                            #endregion

                            using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                            {
                                cmd.Parameters.AddRange(parameterList.ToArray());
                                cmd.Parameters.AddWithValue("@Value", item.Value);
                                // Any count other than one, zero for a missing row or more for
                                // duplicates, raises STORE_ERROR, which the catch below turns into
                                // a rollback when the transaction is owned.
                                if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                {
                                    throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                                }
                            }
                        }

                        // The cache object for the table actually written is registered with the
                        // transaction name, whether the transaction is owned here or by the
                        // caller.
                        if (!domainGuid.HasValue)
                        {
                            // Register transaction to cache layer                        
                            m_Table_CAuthTypePolicyDefault.RegisterTransaction(transactionName, auditMessageCtx, true);
                        }
                        else
                        {
                            // Register transaction to cache layer                        
                            m_Table_TDomainAuthTypePolicy.RegisterTransaction(transactionName, auditMessageCtx, true);
                        }


                        // Commits only a transaction this call started; with a caller's
                        // transaction, committing stays the caller's job.
                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch (Exception ex) when (ex is DomainException || ex is MySqlException)
                    {
                        // Cleanup mirrors the registration above: the same table cache is
                        // unregistered and the private transaction rolled back. Under a caller's
                        // transaction nothing is undone here and the exception is left for the
                        // caller.
                        if (!isTransactionSet)
                        {
                            if (!domainGuid.HasValue)
                            {
                                m_Table_CAuthTypePolicyDefault.UnregisterTransaction(transactionName, auditMessageCtx);
                            }
                            else
                            {
                                m_Table_TDomainAuthTypePolicy.UnregisterTransaction(transactionName, auditMessageCtx);
                            }

                            RollbackTransaction(transactionName, auditMessageCtx);
                        }
                        // Rethrown to the outer handler, which passes DomainException on and wraps
                        // MySqlException as STORE_ERROR.
                        throw ex;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateDomainAuthTypePolicy");
                    }
                } // End using operator for diagnos timer 
            }
            catch (DomainException ex) { throw ex; }
            catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
        }

        /// <summary>
        /// Same flow as the auth-type update, for limitation values: domainGuid selects
        /// t_domain_limitation, while null selects c_limitation_default restricted to Type
        /// "domain". Each item must carry a Key, and each update must affect exactly one row or the
        /// whole batch fails.
        /// </summary>
        public async Task UpdateDomainLimitationsAsync(List<DomainLimitation> domainLimitation, Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                bool isTransactionSet = IsTransactionSet(transactionName);

                if (!isTransactionSet)
                {
                    transactionName = $"{nameof(UpdateDomainLimitationsAsync)}_{Guid.NewGuid().ToString()}";
                    StartTransaction(transactionName, false);
                }

                // Get connection to use in store
                (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);

                using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateDomainLimitations", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateDomainLimitations");

                    try
                    {
                        string table = domainGuid.HasValue ? "t_domain_limitation" : "c_limitation_default";

                        if (domainGuid.HasValue)
                        {
                            // The domain's current limitation rows are read under the active
                            // transaction name, only to decide whether seeding is needed.
                            List<DomainLimitation> currantLimitations = await GetDomainLimitationsAsync(domainGuid, transactionName, auditMessageCtx);

                            // Seeding copies only default rows of Type "domain"; system rows in
                            // the same default table are not copied, so domain updates can only
                            // target domain-type keys.
                            if (currantLimitations.Count == 0)
                            {
                                // No existing Domain limitations exist. Add the default data to Domain

                                using (MySqlCommand cmd = new MySqlCommand("insert into t_domain_limitation(Domain, `Key`, Value) select @Domain, `Key`, Value from c_limitation_default where Type='domain'", conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@Domain", domainGuid.Value.ToByteArray());
                                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                                }
                            }
                        }


                        foreach (DomainLimitation item in domainLimitation)
                        {
                            // A null Key is rejected before any SQL runs for that item; updates
                            // from earlier items are undone with an owned transaction's rollback.
                            if (!item.Key.HasValue)
                            { 
                                throw new DomainException(DomainExceptionType.STORE_ERROR, "Key is not set for value=" + item.Value);
                            }

                            #region Create SQL statement
                            string whereClause = $"`Key` = @Key";
                            List<MySqlParameter> parameterList = new List<MySqlParameter>()
                            {
                                new MySqlParameter("@Key",item.Key.ToString())
                            };

                            // Without a domain, the default table holds both domain and system
                            // rows, so Type = "domain" keeps a system row with the same key from
                            // being changed and keeps the one-row check valid.
                            if (!domainGuid.HasValue)
                            {
                                whereClause += $" and Type = @Type";
                                parameterList.Add(new MySqlParameter("@Type", "domain"));
                            }

                            // With a domain, rows are narrowed by the domain's 16-byte GUID
                            // instead; the seeding insert copies no Type column into the domain
                            // table.
                            if (domainGuid.HasValue)
                            {
                                whereClause += $" and Domain = @Domain";
                                parameterList.Add(new MySqlParameter("@Domain", domainGuid.Value.ToByteArray()));
                            }

                            string sql = $"update {table} set Value = @Value where {whereClause}";
                            #endregion

                            using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                            {
                                cmd.Parameters.AddRange(parameterList.ToArray());
                                cmd.Parameters.AddWithValue("@Value", item.Value);
                                // Same exactly-one-row rule as above: a key absent from the domain
                                // or default rows fails the batch.
                                if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                {
                                    throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                                }
                            }
                        }

                        // The cache object for whichever table was written is registered with the
                        // transaction name before any commit.
                        if (!domainGuid.HasValue)
                        {
                            // Register transaction to cache layer                        
                            m_Table_CLimitationDefault.RegisterTransaction(transactionName, auditMessageCtx, true);
                        }
                        else
                        {
                            // Register transaction to cache layer                        
                            m_Table_TDomainLimitation.RegisterTransaction(transactionName, auditMessageCtx, true);
                        }


                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch (Exception ex) when (ex is DomainException || ex is MySqlException)
                    {
                        // Only a transaction started by this call is unregistered from the same
                        // cache and rolled back; a caller's transaction is left untouched.
                        if (!isTransactionSet)
                        {
                            if (!domainGuid.HasValue)
                            {
                                m_Table_CLimitationDefault.UnregisterTransaction(transactionName, auditMessageCtx);
                            }
                            else
                            {
                                m_Table_TDomainLimitation.UnregisterTransaction(transactionName, auditMessageCtx);
                            }


                            RollbackTransaction(transactionName, auditMessageCtx);
                        }
                        throw ex;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateDomainLimitations");
                    }
                } // End using operator for diagnos timer 
            }
            catch (DomainException ex) { throw ex; }
            catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
        }

        /// <summary>
        /// Updates system-type rows of c_limitation_default only. Each item's Key must be set, and
        /// its update, filtered by Key and Type "system", must affect exactly one row. The
        /// default-limitation cache is registered before an owned transaction is committed.
        /// </summary>
        public async Task UpdateSystemLimitationsAsync(List<SystemLimitation> systemLimitation, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                bool isTransactionSet = IsTransactionSet(transactionName);

                if (!isTransactionSet)
                {
                    transactionName = $"{nameof(UpdateSystemLimitationsAsync)}_{Guid.NewGuid().ToString()}";
                    StartTransaction(transactionName, false);
                }

                // Get connection to use in store
                (MySqlConnection conn, MySqlTransaction tran) = GetConn(transactionName);

                using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateSystemLimitations", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateSystemLimitations");

                    try
                    {
                        // Only the default table holds system limitations, so there is no domain
                        // branch and no seeding here.
                        string table = "c_limitation_default";

                        foreach (SystemLimitation item in systemLimitation)
                        {
                            // A missing Key stops the batch; items already updated are rolled back
                            // when the transaction is owned.
                            if (!item.Key.HasValue)
                            {
                                throw new DomainException(DomainExceptionType.STORE_ERROR, "Key is not set for value=" + item.Value);
                            }

                            #region Create SQL statement
                            string whereClause = $"`Key` = @Key";
                            List<MySqlParameter> parameterList = new List<MySqlParameter>()
                            {
                                new MySqlParameter("@Key",item.Key.ToString())
                            };

                            // Type "system" keeps the update away from a domain-type row that
                            // shares the same key.
                            whereClause += $" and Type = @Type";
                            parameterList.Add(new MySqlParameter("@Type", "system"));

                            string sql = $"update {table} set Value = @Value where {whereClause}";
                            #endregion

                            using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                            {
                                cmd.Parameters.AddRange(parameterList.ToArray());
                                cmd.Parameters.AddWithValue("@Value", item.Value);
                                // Zero or several affected rows raise STORE_ERROR, sending control
                                // to the DomainException handler below.
                                if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                                {
                                    throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
                                }
                            }
                        }

                        // Register transaction to cache layer                        
                        m_Table_CLimitationDefault.RegisterTransaction(transactionName, auditMessageCtx, true);


                        // Commits only a transaction this call started.
                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch (DomainException ex)
                    {
                        // On a DomainException, an owned transaction is unregistered from the
                        // cache and rolled back before rethrowing.
                        if (!isTransactionSet)
                        {
                            m_Table_CLimitationDefault.UnregisterTransaction(transactionName, auditMessageCtx);

                            RollbackTransaction(transactionName, auditMessageCtx);
                        }
                        throw ex;
                    }
                    catch (MySqlException)
                    {
                        // On a MySqlException, an owned transaction is rolled back without the
                        // cache unregister call.
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName, auditMessageCtx);
                        }
                        // The bare throw keeps the original stack, and the outer handler then
                        // wraps the exception as STORE_ERROR.
                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateSystemLimitations");
                    }
                } // End using operator for diagnos timer 
            }
            catch (DomainException ex) { throw ex; }
            catch (MySqlException ex) { throw new DomainException(DomainExceptionType.STORE_ERROR, ex); }
        }
        #endregion Public Methode
    }
}
