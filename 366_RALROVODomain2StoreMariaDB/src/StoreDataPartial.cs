/*
 * Deletes domain-owned records from MariaDB and reads domain policy and limitation data through
 * table caches, as part of the StoreData class. The delete methods share one pattern:
 * IsTransactionSet decides whether a caller's named transaction is joined, DeleteDomainAsync and
 * DeleteContactInfoAsync otherwise start their own uniquely named transaction and alone commit or
 * roll it back, while DeleteContactInfoDataAsync and DeleteAddressInfoAsync never start one and
 * close their connection when none is set. Nested deletes get the same transaction name, so a
 * domain delete cascades through users, groups and dependent tables in one transaction, and caches
 * are notified only after the SQL runs without error. The read methods filter cached rows, using
 * default tables when no domain is given, and every method wraps MySqlException in a STORE_ERROR
 * DomainException while timing itself in try/finally.
 */
namespace RALROVO.Domain2.Store.MariaDB
{
    using RALROVO.Domain2.Shared.Api;
    using System;
    using System.Threading.Tasks;
    using RALROVO.Domain2.Shared.Exception;
    using MySql.Data.MySqlClient;
    using System.Collections.Generic;
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.DebugDiagnostic;
    using RALROVO.Domain2.Shared.DataModel;
    using System.Linq;
    using RALROVO.Domain2.Store.MariaDB.Helpers;
    using RALROVO.Domain2.Store.MariaDB.DbTableCache;

	internal partial class StoreData : I_DS_API_InternalStore
    {
		public async Task DeleteDomainAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The flag records whether a caller already owns a transaction under this name; every
            // later commit and rollback in this method checks it, so a joined transaction is never
            // ended here.
            Boolean transaction_isTransactionSet = this.IsTransactionSet(transactionName);
            // With no caller transaction, a unique name such as "DeleteDomainAsync_" plus a new
            // Guid string is made and started, so concurrent calls never share a transaction name.
            if (!transaction_isTransactionSet) { transactionName = nameof(DeleteDomainAsync) + "_" + Guid.NewGuid().ToString(); this.StartTransaction(transactionName, false); }
            // The statistics object is disposed when the using block ends, including when an
            // exception leaves it, so the call is recorded on both success and failure.
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteDomain", auditMessageCtx))
            {
                // Start here and Stop in the finally form a pair under the same label; the
                // diagnostic id is null when auditMessageCtx or its DebugDiagnostic is null.
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteDomain");
                try
                {
                    // GetConn returns the connection and transaction registered under the name;
                    // every command below is bound to both so all deletes fall inside one
                    // transaction.
                    var transaction_x = GetConn(transactionName);
                    MySqlConnection transaction_conn = transaction_x.Item1;  MySqlTransaction transaction_tran = transaction_x.Item2;

                    // delete user, that have this domain
                    List<UserInfoBase> users2delete =  new List<UserInfoBase>();
                    // User Guids are read into a list first and the reader is closed before any
                    // DeleteUserAsync call, because MySqlConnection allows only one open reader
                    // per connection and those nested calls reuse this connection.
                    using (MySqlCommand cmd = new MySqlCommand($"select Guid from t_user where Domain = @Domain", transaction_conn, transaction_tran))
                    {
                        // Guids are stored as byte arrays in the Domain column, so the parameter
                        // is passed as ToByteArray rather than the Guid itself.
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());

                        using (MySqlDataReader reader = (MySqlDataReader)await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                // Only the Guid and owning domain are filled in on each
                                // UserInfoBase passed to DeleteUserAsync.
                                users2delete.Add(new UserInfoBase() { Guid = reader.GetGuid(0), OwnerContext_Domain = domainGuid });
                            }
                        }
                    }

                    foreach (UserInfoBase d in users2delete)
                    {
                        // Passing the same transactionName makes each nested delete join this
                        // transaction, so a failure there rolls back the whole domain delete when
                        // this method owns it.
                        await DeleteUserAsync(d, transactionName, auditMessageCtx);
                    }


                    // delete group, that have this domain
                    List<Guid> groups2delete = new List<Guid>();
                    // Same read-then-delete pattern as for users: the Guids are collected before
                    // DeleteGroupAsync runs any command on the shared connection.
                    using (MySqlCommand cmd = new MySqlCommand($"select Guid from t_group where Domain = @Domain", transaction_conn, transaction_tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());

                        using (MySqlDataReader reader = (MySqlDataReader)await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                groups2delete.Add(reader.GetGuid(0));
                            }
                        }
                    }

                    foreach (Guid d in groups2delete)
                    {
                        await DeleteGroupAsync(d, transactionName, auditMessageCtx);
                    }

                    // Order matters: contact data goes first because its subquery finds rows
                    // through t_domain_contact; if t_domain_contact were cleared earlier, the
                    // subquery would match nothing and the contact data rows would remain. The
                    // t_domain row goes last, after every row keyed by the domain. The explicit
                    // size 13 must equal the number of entries or the code will not compile.
                    Tuple<String, MySqlParameter>[] commands = new Tuple<string, MySqlParameter>[13]
                    {
                                new Tuple<string, MySqlParameter>("delete from t_domain_contact_data where contactId in (select id from t_domain_contact where Domain = @Domain)" , new MySqlParameter("@Domain", domainGuid.ToByteArray()))
                                , MariaDBHelpers.GetDeleteBaseString("t_registration_link", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_domain_address", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_domain_auth_type_policy", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_domain_contact", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_domain_limitation", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_domain_role_permissions_default", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_domain_role_permissions_limit", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_domain_user_role", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_domain_group_role", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_group_permissions_diff", "Domain", domainGuid)
                                , MariaDBHelpers.GetDeleteBaseString("t_user_permissions_diff", "Domain", domainGuid)

                                , MariaDBHelpers.GetDeleteBaseString("t_domain", "Guid", domainGuid)
                    };

                    // Statements run one at a time in array order on the shared transaction.
                    for (int i = 0; i < commands.Length; i++)
                    {
                        using (MySqlCommand cmd = new MySqlCommand(commands[i].Item1, transaction_conn, transaction_tran))
                        {
                            cmd.Parameters.Add(commands[i].Item2);
                            // The affected row count is ignored, so a table with no rows for this
                            // domain does not stop the sequence.
                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }
                    }

                    // Every cache is registered unconditionally and only after all thirteen
                    // statements ran, so an exception in any statement leaves all caches
                    // unregistered.
                    this.m_Table_TDomainContactData.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TRegistrationLink.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TDomainAddress.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TDomainAuthTypePolicy.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TDomainContact.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TDomainLimitation.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TDomainRolePermissionsDefault.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TDomainRolePermissionsLimit.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TDomainUserRole.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TDomainGroupRole.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TGroupPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx, true);
                    this.m_Table_TUserPermissionsDiff.RegisterTransaction(transactionName, auditMessageCtx, true);

                    this.m_Table_TDomain.RegisterTransaction(transactionName, auditMessageCtx, true);

                    // When the caller supplied the transaction, committing is left to that caller.
                    if (!transaction_isTransactionSet) { CommitTransaction(transactionName); }
                }
                catch (DomainException ex)
                {
                    // A DomainException, including one from a nested delete, rolls back only a
                    // transaction this method started, then is rethrown unchanged.
                    if (!transaction_isTransactionSet) { RollbackTransaction(transactionName, auditMessageCtx, true); }
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (!transaction_isTransactionSet) { RollbackTransaction(transactionName, auditMessageCtx, true); }
                    // Driver errors are rolled back the same way and then wrapped as STORE_ERROR
                    // with the MySqlException kept as inner exception.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteDomain");
                }
            }
        }

        public async Task DeleteContactInfoAsync(Guid contactInfoGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            Boolean transaction_isTransactionSet = this.IsTransactionSet(transactionName);
            // Same ownership pattern as DeleteDomainAsync: a generated name and own transaction
            // only when the caller has none.
            if (!transaction_isTransactionSet) { transactionName = nameof(DeleteContactInfoAsync) + "_" + Guid.NewGuid().ToString(); this.StartTransaction(transactionName, false); }
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteContactInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteContactInfo");
                try
                {
                    var transaction_x = GetConn(transactionName);
                    MySqlConnection transaction_conn = transaction_x.Item1;  MySqlTransaction transaction_tran = transaction_x.Item2;

                    // All contact infos of the domain are loaded and the one whose Guid matches is
                    // picked. For example, if the domain holds contacts A and B and
                    // contactInfoGuid is C, FirstOrDefault returns null.
                    ContactInfo originalContactInfo = (await GetContactInfoAsync(domainGuid, null, auditMessageCtx)).FirstOrDefault(x => x.Guid == contactInfoGuid);
                    if (originalContactInfo == null)
                    {
                        // This DomainException is caught by the handler below, which rolls back an
                        // owned transaction before rethrowing it.
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "original ContactInfo not found: " + contactInfoGuid.ToString());
                    }

                    // A null ContactDetail means there are no data rows to remove, and the loop is
                    // skipped.
                    if (originalContactInfo.ContactDetail != null)
                    {
                        foreach (ContactInfoData d in originalContactInfo.ContactDetail)
                        {
                            // Each data row is deleted under the same transaction name, so
                            // DeleteContactInfoDataAsync joins this transaction and leaves its
                            // connection open.
                            await DeleteContactInfoDataAsync(d.Guid.Value, domainGuid, transactionName, auditMessageCtx);
                        }
                    }

                    Tuple<String, MySqlParameter> cmdData = MariaDBHelpers.GetDeleteBaseString("t_domain_contact", "Guid", contactInfoGuid);
                    using (MySqlCommand cmd = new MySqlCommand(cmdData.Item1, transaction_conn, transaction_tran))
                    {
                        cmd.Parameters.Add(cmdData.Item2);
                        // The cache is registered only when at least one row was deleted; zero
                        // affected rows leaves it untouched.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            this.m_Table_TDomainContact.RegisterTransaction(transactionName, auditMessageCtx, true);
                        }
                    }

                    if (!transaction_isTransactionSet) { CommitTransaction(transactionName); }
                }
                catch (DomainException ex)
                {
                    if (!transaction_isTransactionSet) { RollbackTransaction(transactionName, auditMessageCtx, true); }
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    if (!transaction_isTransactionSet) { RollbackTransaction(transactionName, auditMessageCtx, true); }
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteContactInfo");
                }
            }
        }
        public async Task DeleteContactInfoDataAsync(Guid contactInfoDataGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // These are set before the try so the finally can test them even when GetConn or
            // IsTransactionSet throws.
            Boolean transaction_isTransactionSet = false;
            MySqlConnection transaction_conn = null;
            MySqlTransaction transaction_tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteContactInfoData", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteContactInfoData");
                try
                {
                    Tuple<String, MySqlParameter> cmdData = MariaDBHelpers.GetDeleteBaseString("t_domain_contact_data", "Guid", contactInfoDataGuid);
                    // Unlike the two methods above, no transaction is started here; the passed
                    // name is used as is, whether or not a transaction exists for it.
                    transaction_isTransactionSet = IsTransactionSet(transactionName);
                    var transaction_x = GetConn(transactionName);
                    transaction_conn = transaction_x.Item1;  transaction_tran = transaction_x.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(cmdData.Item1, transaction_conn, transaction_tran))
                    {
                        cmd.Parameters.Add(cmdData.Item2);
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // Called whether or not a transaction is set, since this method never
                            // starts one; the methods that start their own transaction call
                            // RegisterTransaction instead.
                            this.m_Table_TDomainContactData.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                        }
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    // With no transaction set, the connection GetConn returned is closed and
                    // disposed here; inside a transaction it is left open for later commands of
                    // that transaction.
                    if (!transaction_isTransactionSet && transaction_conn != null)
                    {
                        transaction_conn.Close();
                        transaction_conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteContactInfoData");
                }
            }
        }
        /// <summary>
        /// Follows the same non-owning pattern as DeleteContactInfoDataAsync, for one row of
        /// t_domain_address.
        /// </summary>
        public async Task DeleteAddressInfoAsync(Guid addressInfoGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            Boolean transaction_isTransactionSet = false;
            MySqlConnection transaction_conn = null;
            MySqlTransaction transaction_tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteAddressInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteAddressInfo");
                try
                {
                    transaction_isTransactionSet = IsTransactionSet(transactionName);
                    var transaction_x = GetConn(transactionName);
                    transaction_conn = transaction_x.Item1;  transaction_tran = transaction_x.Item2;

                    Tuple<String, MySqlParameter> cmdData = MariaDBHelpers.GetDeleteBaseString("t_domain_address", "Guid", addressInfoGuid);
                    using (MySqlCommand cmd = new MySqlCommand(cmdData.Item1, transaction_conn, transaction_tran))
                    {
                        cmd.Parameters.Add(cmdData.Item2);
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                        {
                            // Reached only when a row was removed; a Guid that matches nothing
                            // changes neither the table nor the cache.
                            this.m_Table_TDomainAddress.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                        }
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    // The null check covers a GetConn failure, where no connection exists to
                    // close.
                    if (!transaction_isTransactionSet && transaction_conn != null)
                    {
                        transaction_conn.Close();
                        transaction_conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteAddressInfo");
                }
            }
        }




        /// <summary>
        /// Reads from table caches rather than issuing SQL here; a null domainGuid selects system
        /// defaults, otherwise the domain's own rows.
        /// </summary>
        public async Task<List<AuthTypePolicyInfo>> GetDomainAuthTypePolicyAsync(Guid? domainGuid, AuthInfo.AuthInfoKeys_Type? authType, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<AuthTypePolicyInfo> result = new List<AuthTypePolicyInfo>();
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDomainAuthTypePolicy", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainAuthTypePolicy");
                try
                {
                    // Results from the default table carry no OwnerContext_Domain, which marks
                    // them as defaults rather than domain rows.
                    if (!domainGuid.HasValue)
                    {
                        foreach (TableData_CAuthTypePolicyDefault d in (await this.m_Table_CAuthTypePolicyDefault.GetData_TryGetTransaction(transactionName, auditMessageCtx, (a => !authType.HasValue || a.AuthType == authType)))) // No type = every type (267 asks so)
                        {
                            AuthTypePolicyInfo n = new AuthTypePolicyInfo() { AuthType = d.AuthType, Key = d.Key, Value = d.Value };
                            result.Add(n);
                        }
                    }
                    else
                    {
                        // A domain without its own policy rows returns an empty list; this branch
                        // never falls back to the defaults. With authType set, say to one type,
                        // only rows of that type for the domain are kept.
                        foreach (TableData_TDomainAuthTypePolicy d in (await this.m_Table_TDomainAuthTypePolicy.GetData_TryGetTransaction(transactionName, auditMessageCtx, ((a => ((a.Domain == domainGuid.Value) && (!authType.HasValue || a.AuthType == authType)))))))
                        {
                            AuthTypePolicyInfo n = new AuthTypePolicyInfo() { AuthType = d.AuthType, Key = d.Key, Value = d.Value, OwnerContext_Domain = domainGuid.Value };
                            result.Add(n);
                        }
                    }
                    // Returning inside the try still runs the finally, so the timer is stopped.
                    return result;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainAuthTypePolicy");
                }
            }
        }

        /// <summary>
        /// Same split as GetDomainAuthTypePolicyAsync: defaults for a null domainGuid, the domain's
        /// own rows otherwise, with no fallback between them.
        /// </summary>
        public async Task<List<DomainLimitation>> GetDomainLimitationsAsync(Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<DomainLimitation> result = new List<DomainLimitation>();
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDomainLimitations", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainLimitations");
                try
                {
                    if (!domainGuid.HasValue)
                    {
                        // The table holds the system limits too (Type 'system', read by GetSystemLimitationsAsync);
                        // only the other rows are domain limits
                        foreach (TableData_CLimitationDefault d in (await this.m_Table_CLimitationDefault.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => x.Type != "system")))
                        {
                            // Default keys are stored as strings and parsed into the enum; a name
                            // that is not an enum member makes Enum.Parse throw ArgumentException,
                            // which neither catch clause here wraps.
                            DomainLimitation n = new DomainLimitation() { Key = (DomainLimitation.DomainLimitationsKeys_Key)Enum.Parse(typeof(DomainLimitation.DomainLimitationsKeys_Key), d.Key), Value = d.Value };
                            result.Add(n);
                        }
                    }
                    else
                    {
                        foreach (TableData_TDomainLimitation d in (await this.m_Table_TDomainLimitation.GetData_TryGetTransaction(transactionName, auditMessageCtx, (a => a.Domain == domainGuid.Value))))
                        {
                            // Domain rows already hold a typed Key, and each is tagged with the
                            // domain, unlike the defaults.
                            DomainLimitation n = new DomainLimitation() { Key = d.Key, Value = d.Value, OwnerContext_Domain = domainGuid.Value };
                            result.Add(n);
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
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainLimitations");
                }
            }
        }
        /// <summary>
        /// Here a null key means every key, as authType does in GetDomainAuthTypePolicyAsync. For
        /// example, key = null returns every used-limit row for the domain, while a set key returns
        /// at most the rows for that key.
        /// </summary>
        public async Task<List<DomainLimitation>> GetDomainLimitation_UsedAsync(Guid domainGuid, DomainLimitation.DomainLimitationsKeys_Key? key, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<DomainLimitation> result = new List<DomainLimitation>();
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDomainLimitation_Used", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainLimitation_Used");
                try
                {
                    // The domain is required here, unlike the two readers above, and there is no
                    // default table behind it; a domain with no rows in the used-limit cache gives
                    // an empty list.
                    foreach (TableData_VDomainLimitUsed d in (await this.m_Table_VDomainLimitUsed.GetData_TryGetTransaction(transactionName, auditMessageCtx, (a => (a.Domain == domainGuid) && (!key.HasValue || (a.Key == key))))))
                    {
                        DomainLimitation n = new DomainLimitation() { Key = d.Key, Value = d.Value };
                        n.OwnerContext_Domain = domainGuid;
                        result.Add(n);
                    }

                    return result;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainLimitation_Used");
                }
            }
        }
    }
}
