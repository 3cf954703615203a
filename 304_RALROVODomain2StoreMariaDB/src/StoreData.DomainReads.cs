/*
 * Reads and updates domain-related rows in a MariaDB store through MySql.Data commands. Most
 * methods follow one pattern: a StoreStatisticsOperator is opened with the transaction name and an
 * operation label, IsTransactionSet says whether that name already has a transaction, GetConn
 * supplies the connection and transaction, and a parameterized SQL command runs on them. A
 * MySqlException becomes a DomainException of type CommunicationExceptionBackendServer, while a
 * DomainException passes through unchanged. GetContactInfoAsync differs: it starts its own
 * transaction under a generated name when none is set, and commits it in finally. Several methods
 * only delegate to GetUserInfoBaseAsync or GetDomainExternalXXXAsync. Row-to-model mapping comes
 * from MariaDBHelpers.GetSelectBaseString and ParseReaderRowToModel.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Shared.Exception;

namespace RALROVO.Domain2.Store.MariaDB
{
    /// <summary>
    /// IMPORTANT NOTES: For all TXN, pass valid string. Do not use empty string or null for internal transaction control
    /// </summary>
    partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Deletes t_log rows older than the horizon and returns the deleted-row count reported by
        /// ExecuteNonQueryAsync. The optional type and scope lists narrow the delete: values inside
        /// one list are alternatives joined by IN, and the two lists are joined by AND.
        /// </summary>
        public async Task<int> ClearOldLogRecordsAsync(DateTime dateHorizonUtc, List<LogInfo.LogInfoKeys_OperationType> filterType, List<LogInfo.LogInfoKeys_OperationScope> filterScope,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // These are declared outside the try so the finally block can see them; they stay
            // false and null if anything throws before GetConn returns.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            // The using block disposes the statistics operator only after the try/finally has
            // finished, on both normal and exceptional exits.
            using (var sso = new StoreStatisticsOperator(transactionName, "ClearOldLogRecords"))
            {
                try
                {
                    // Check the transaction status - is it new, reusabme or provided by 
                    isTransactionSet = this.IsTransactionSet(transactionName);

                    #region GET CONN

                    // Item1 is the connection and Item2 the transaction for this name. tran is
                    // passed to the command, so the statement runs inside that transaction when
                    // there is one.
                    var connTuple = this.GetConn(transactionName);
                    conn = connTuple.Item1;
                    tran = connTuple.Item2;

                    #endregion

                    #region GET COMMAND STRING PARTS STUFF

                    List<MySqlParameter> parameters = new List<MySqlParameter>();

                    // Create command string
                    StringBuilder commandString = new StringBuilder();
                    // The horizon is bound as a parameter rather than concatenated. The comparison
                    // is strict, so a row stamped exactly at dateHorizonUtc is kept.
                    commandString.Append(@"delete from t_log where LogTime < @LogTime");
                    parameters.Add(new MySqlParameter("@LogTime", dateHorizonUtc));

                    // A null or empty list adds no clause, so every operation type qualifies.
                    // Example: a two-entry list appends " and OperationType in
                    // (@filterType0,@filterType1)".
                    if (filterType != null && filterType.Count > 0)
                    {
                        commandString.Append(" and OperationType in (");
                        for (int i = 0; i < filterType.Count; i++)
                        {
                            // A comma goes before every placeholder except the first, which keeps
                            // the IN list well formed.
                            if (i > 0)
                            {
                                commandString.Append(",");
                            }
                            // The index suffix makes each placeholder unique. The scope loop uses
                            // a different prefix, so both lists can share one parameter collection
                            // without name clashes.
                            var paramName = "@filterType" + i;
                            commandString.Append(paramName);
                            // The enum value is bound as an unsigned integer, so the column is
                            // compared against the enum's numeric value.
                            parameters.Add(new MySqlParameter(paramName, (uint)filterType[i]));
                        }
                        commandString.Append(")");
                    }

                    // When both lists are given, a row is deleted only if its type is in the first
                    // list and its scope is in the second.
                    if (filterScope != null && filterScope.Count > 0)
                    {
                        commandString.Append(" and OperationScope in (");
                        for (int i = 0; i < filterScope.Count; i++)
                        {
                            if (i > 0)
                            {
                                commandString.Append(",");
                            }
                            var paramName = "@filterScope" + i;
                            commandString.Append(paramName);
                            parameters.Add(new MySqlParameter(paramName, (uint)filterScope[i]));
                        }
                        commandString.Append(")");
                    }

                    #endregion

                    using (MySqlCommand cmd = new MySqlCommand(commandString.ToString(), conn, tran))
                    {
                        // Parameters are attached only after the SQL text is complete, so every
                        // placeholder in the string has a matching parameter.
                        cmd.Parameters.AddRange(parameters.ToArray());

                        var affectedRecords = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // Returning from inside the using and try blocks still runs the finally
                        // block below.
                        return affectedRecords;
                    }

                }
                catch (DomainException ex)
                {
                    // A DomainException is rethrown as is, so callers see the original domain type
                    // rather than a wrapped one.
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    // Driver errors surface as a backend communication DomainException, with the
                    // MySqlException kept as the inner exception.
                    throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer, ex);
                }
                finally
                {
                    // The connection is closed only when it is not tied to an existing named
                    // transaction. The null check covers a failure that happened before GetConn
                    // returned.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the name of one c_application row by id and returns null when no row matches.
        /// </summary>
        public async Task<ApplicationInfo> GetApplicationInfoAsync(uint id,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (var sso = new StoreStatisticsOperator(transactionName, "GetApplicationInfo"))
            {
                try
                {
                    ApplicationInfo app = null;

                    // Check the transaction status - is it new, reusabme or provided by 
                    isTransactionSet = this.IsTransactionSet(transactionName);

                    #region GET CONN

                    var connTuple = this.GetConn(transactionName);
                    conn = connTuple.Item1;
                    tran = connTuple.Item2;

                    #endregion

                    using (MySqlCommand cmd = new MySqlCommand(@"select name from c_application where id = @id", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@id", id);

                        // ExecuteReaderAsync returns a DbDataReader, which the next line casts to
                        // MySqlDataReader.
                        var readerTmp = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

                        using (MySqlDataReader reader = readerTmp as MySqlDataReader)
                        {
                            // Only the first row is read. If several rows shared the id, the rest
                            // would be ignored.
                            if (reader.HasRows)
                            {
                                reader.Read();
                                app = new ApplicationInfo();
                                // Id is copied from the argument because the query selects only
                                // the name column.
                                app.Id = id;
                                app.Name = reader.GetString(0);
                            }
                        }
                    }
                    // Stays null when HasRows was false, so callers must handle a missing
                    // application.
                    return app;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer, ex);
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
        /// Passes filter, ordering and paging straight to GetUserInfoBaseAsync. domainGuid is
        /// nullable here, and the flag pattern is true, true, false, false, unlike the admin
        /// lookup.
        /// </summary>
        public async Task<List<DomainInfoDetail>> GetDomainInfoDetailAsync(Guid? domainGuid, Dictionary<string, string> filter,
            Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var result = await this.GetUserInfoBaseAsync
                (domainGuid, null, filter, orderBy, pageFrom, pageTo, true, true, false, false, transactionName, auditMessageCtx);

            return result;
        }

        public async Task<List<UserInfoBase>> GetDomainAdminInfoAsync(Guid domainGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // No connection is opened here; GetUserInfoBaseAsync takes its own connection from the
            // same transaction name, so there is no finally cleanup.
            using (var sso = new StoreStatisticsOperator(transactionName, "GetDomainAdminInfo"))
            {
                try
                {
                    // Filter for specific domain guid / Domain Admin role
                    var filter = new Dictionary<string, string>();
                    // The "DomainInfoRole." prefix addresses the role join table rather than the
                    // user table. The value is the DomainAdmin enum member as a decimal string.
                    filter.Add("DomainInfoRole." + DomainInfoRole.DomainInfoRoleKeys.DomainInfoRoleKeys_Role,
                        ((uint)DomainInfoRole.DomainInfoRoleKeys_Role.DomainInfoRoleRole_DomainAdmin).ToString()); // special filter for join table

                    // Ordering and paging are null, so every matching administrator comes back in
                    // a single list.
                    var result = await this.GetUserInfoBaseAsync(domainGuid, null, filter, null, null, null, false, true, true, false, transactionName, auditMessageCtx);
                    return result;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer, ex);
                }
            }
        }

        /// <summary>
        /// Runs in two stages: first the contact guids of the domain, then the data rows for each
        /// contact. Both stages share one transaction, either the caller's or one this method
        /// creates.
        /// </summary>
        public async Task<List<ContactInfo>> GetContactInfoAsync(Guid domainGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var result = new List<ContactInfo>();

            var transactionSet = this.IsTransactionSet(transactionName);
            if (!transactionSet)
            {
                // A Guid suffix keeps the generated name unique, so concurrent calls never reuse
                // each other's transaction.
                transactionName = "GetContactInfoAsync" + "_" + Guid.NewGuid().ToString();
                this.StartTransaction(transactionName, true);
            }

            using (var sso = new StoreStatisticsOperator(transactionName, "GetContactInfo"))
            {
                try
                {
                    #region CONTACT

                    // Get the information about contact
                    var baseInfoProjection = new List<ContactInfo.ContactInfoKeys>() { ContactInfo.ContactInfoKeys.ContactInfoKeys_Guid };
                    Dictionary<ContactInfo.ContactInfoKeys, int> contactColumnMapping;
                    // The helper returns the base SELECT and fills contactColumnMapping. The
                    // projection is limited to the Guid key. The appended text starts with "and",
                    // so it extends the condition the helper already emits.
                    StringBuilder commandContactInfo = MariaDBHelpers.GetSelectBaseString<ContactInfo.ContactInfoKeys>("t_domain_contact", out contactColumnMapping, baseInfoProjection);
                    List<MySqlParameter> contactParameters = new List<MySqlParameter>();
                    commandContactInfo.Append(" and Domain = @Domain");
                    // Guids are bound as the 16-byte ToByteArray form, so the Domain column must
                    // hold that same byte order.
                    contactParameters.Add(new MySqlParameter("@Domain", domainGuid.ToByteArray()));

                    // Get connection etc
                    var connTuple = this.GetConn(transactionName);
                    var conn = connTuple.Item1;
                    var tran = connTuple.Item2;

                    // Create command
                    using (MySqlCommand cmdContactInfo = new MySqlCommand(commandContactInfo.ToString(), conn, tran))
                    {
                        cmdContactInfo.Parameters.AddRange(contactParameters.ToArray());

                        // Execute reader
                        var readers = await cmdContactInfo.ExecuteReaderAsync().ConfigureAwait(false);
                        using (MySqlDataReader readerContactInfo = readers as MySqlDataReader)
                        {
                            while (await readerContactInfo.ReadAsync())
                            {
                                var contactItem = new ContactInfo();
                                // Only the projected Guid is filled from the row; the mapping
                                // tells the parser which column holds which key.
                                await contactItem.ParseReaderRowToModel<ContactInfo.ContactInfoKeys>(readerContactInfo, contactColumnMapping);
                                // The owning domain comes from the argument, since the projection
                                // did not read it from the row.
                                contactItem.OwnerContext_Domain = domainGuid; // important
                                result.Add(contactItem);
                            }
                        }
                    }

                    #endregion

                    #region CONTACT DATA

                    // Get the details obout each contact information
                    foreach (var contact in result)
                    {
                        // The second stage starts only after the first reader is disposed, because
                        // a MySql.Data connection allows one open reader at a time.
                        var contactItem = contact;

                        // Get the information about contact
                        Dictionary<ContactInfoData.ContactInfoDataKeys, int> contactDataColumnMapping;
                        // Here the projection is null, unlike the single-key list used for the
                        // contact query above.
                        StringBuilder commandContactDataInfo = MariaDBHelpers.GetSelectBaseString<ContactInfoData.ContactInfoDataKeys>("t_domain_contact_data", out contactDataColumnMapping, null);
                        List<MySqlParameter> contactDataParameters = new List<MySqlParameter>();
                        commandContactDataInfo.Append(" and Contact = @Contact");
                        // Guid.Value relies on the first stage having populated the Guid key
                        // through its projection.
                        contactDataParameters.Add(new MySqlParameter("@Contact", contactItem.Guid.Value.ToByteArray()));

                        // Create command
                        using (MySqlCommand cmdContactData = new MySqlCommand(commandContactDataInfo.ToString(), conn, tran))
                        {
                            cmdContactData.Parameters.AddRange(contactDataParameters.ToArray());

                            // Execute reader
                            var readerData = await cmdContactData.ExecuteReaderAsync().ConfigureAwait(false);
                            using (MySqlDataReader readerContactData = readerData as MySqlDataReader)
                            {
                                while (await readerContactData.ReadAsync())
                                {
                                    var contactDataItem = new ContactInfoData();
                                    await contactDataItem.ParseReaderRowToModel<ContactInfoData.ContactInfoDataKeys>(readerContactData, contactDataColumnMapping);
                                    contactDataItem.OwnerContext_Domain = domainGuid; // important

                                    // ContactDetail is created lazily, so a contact with no data
                                    // rows keeps a null list rather than an empty one.
                                    if (contactItem.ContactDetail == null)
                                    {
                                        contactItem.ContactDetail = new List<ContactInfoData>();
                                    }

                                    contactItem.ContactDetail.Add(contactDataItem);
                                }
                            }
                        }
                    }

                    #endregion
                    // The method issues one query for the contact list plus one per contact.
                    // Example: three contacts produce four queries in total.
                    return result;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer, ex);
                }
                finally
                {
                    // The commit runs only when this method created the transaction, on every path
                    // out of the try. A caller-supplied transaction is left for the caller to
                    // finish.
                    if (!transactionSet)
                    {
                        this.CommitTransaction(transactionName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every address row of the domain, with each model tagged with the owning domain.
        /// An empty list means the domain has no addresses.
        /// </summary>
        public async Task<List<AddressInfo>> GetAddressInfoAsync(Guid domainGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var result = new List<AddressInfo>();

            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (var sso = new StoreStatisticsOperator(transactionName, "GetAddressInfo"))
            {
                try
                {
                    // Get the information about addresses
                    Dictionary<AddressInfo.AddressInfoKeys, int> addressColumnMapping;
                    // The SELECT is built before any connection is taken, so a failure in the
                    // helper leaves conn null and the finally block has nothing to close.
                    StringBuilder commandAddressInfo = MariaDBHelpers.GetSelectBaseString<AddressInfo.AddressInfoKeys>("t_domain_Address", out addressColumnMapping, null);
                    List<MySqlParameter> addressParameters = new List<MySqlParameter>();
                    commandAddressInfo.Append(" and Domain = @Domain");
                    addressParameters.Add(new MySqlParameter("@Domain", domainGuid.ToByteArray()));

                    // Check the transaction status - is it new, reusabme or provided by 
                    isTransactionSet = this.IsTransactionSet(transactionName);

                    #region GET CONN

                    var connTuple = this.GetConn(transactionName);
                    conn = connTuple.Item1;
                    tran = connTuple.Item2;

                    #endregion

                    using (MySqlCommand cmd = new MySqlCommand(commandAddressInfo.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(addressParameters.ToArray());

                        // Execute the reader into result
                        var readerTmp = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                        using (MySqlDataReader reader = readerTmp as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                var address = new AddressInfo();
                                await address.ParseReaderRowToModel<AddressInfo.AddressInfoKeys>(reader, addressColumnMapping);
                                // The domain is set from the argument, so OwnerContext_Domain
                                // matches the filter used in the query.
                                address.OwnerContext_Domain = domainGuid; // important
                                result.Add(address);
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
                    throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer, ex);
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

        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>,
            Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(Guid domainGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Shares GetDomainExternalXXXAsync with the group variant; only the table name passed
            // differs.
            return await this.GetDomainExternalXXXAsync(domainGuid, UserInfo.K_TableName,
                transactionName, auditMessageCtx);
        }

        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>,
            Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(Guid domainGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Same lookup as the user variant, but against the group table named by
            // GroupInfo.K_TableName.
            return await this.GetDomainExternalXXXAsync(domainGuid, GroupInfo.K_TableName,
                transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Counts domains, users and groups in one round trip, returned in that order. A null guid
        /// counts across the whole store; a value narrows all three counts to that domain.
        /// </summary>
        public async Task<Tuple<int, int, int>> GetStatisticsInfoAsync(Guid? domainGuid, string transactionName)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (var sso = new StoreStatisticsOperator(transactionName, "GetStatisticsInfo"))
            {
                try
                {
                    // Check the transaction status - is it new, reusabme or provided by 
                    isTransactionSet = this.IsTransactionSet(transactionName);

                    #region GET CONN

                    var connTuple = this.GetConn(transactionName);
                    conn = connTuple.Item1;
                    tran = connTuple.Item2;

                    #endregion

                    #region GET COMMAND STRING PARTS STUFF

                    List<MySqlParameter> parameters = new List<MySqlParameter>();

                    // Create command string
                    string commandTemplate = "select" +
                       "(select count(1) from t_domain {0}) as dc, " +
                       "(select count(1) from t_user {1}) as uc, " +
                       "(select count(1) from t_group {1}) as gc; ";

                    // Empty fragments leave the subqueries unfiltered, so without a guid the
                    // template yields plain table-wide counts.
                    string commandPartDomain = string.Empty;
                    string commandPartUserGroup = string.Empty;
                    if (domainGuid.HasValue)
                    {
                        commandPartDomain = "where guid = @domainGuid";
                        // Placeholder {1} appears twice in the template, so the user and group
                        // counts share this filter and the single @domainGuid parameter. Example:
                        // with a guid, the domain subquery becomes "select count(1) from t_domain
                        // where guid = @domainGuid".
                        commandPartUserGroup = "where domain = @domainGuid";
                        parameters.Add(new MySqlParameter("@domainGuid", domainGuid.Value.ToByteArray()));
                    }

                    // Only these fixed fragments are formatted into the SQL; the guid itself stays
                    // a bound parameter.
                    string commandString = string.Format(commandTemplate, commandPartDomain, commandPartUserGroup);

                    #endregion

                    using (MySqlCommand cmd = new MySqlCommand(commandString, conn, tran))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());

                        var readerTmp = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                        using (MySqlDataReader reader = readerTmp as MySqlDataReader)
                        {
                            // A SELECT made only of scalar subqueries yields exactly one row, so a
                            // single read positions the reader on the counts.
                            await reader.ReadAsync();
                            return new Tuple<int, int, int>(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2));
                        }
                    }

                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer, ex);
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
        /// Update only domain info entity
        /// </summary>
        public async Task UpdateDomainInfoDetailAsync(DomainInfoDetail domainInfoDetail,
            List<DomainInfoDetail.DomainInfoDetailKeys> keysToUpdate,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Changes only the listed columns of one t_domain row and fails unless exactly one row
            // is affected.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (var sso = new StoreStatisticsOperator(transactionName, "UpdateDomainInfoDetail"))
            {
                try
                {
                    #region GET COMMAND PARTS STUFF

                    // Item1 is the UPDATE text and Item2 its parameters, built for keysToUpdate
                    // with UUId as the row key. This is done before any connection is taken.
                    var template = domainInfoDetail.GetUpdateBaseString("t_domain", keysToUpdate, DomainInfoDetail.DomainInfoDetailKeys.DomainInfoDetailKeys_UUId);

                    #endregion

                    // Check the transaction status - is it new, reusabme or provided by 
                    isTransactionSet = this.IsTransactionSet(transactionName);

                    #region GET CONN

                    var connTuple = this.GetConn(transactionName);
                    conn = connTuple.Item1;
                    tran = connTuple.Item2;

                    #endregion

                    using (MySqlCommand cmd = new MySqlCommand(template.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(template.Item2.ToArray());

                        var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        // Zero affected rows (no match) and more than one both raise an error, so
                        // exactly one matching row is a precondition.
                        if (result != 1)
                        {
                            // This DomainException is caught by the handler below and rethrown
                            // unchanged, and the finally block still closes any connection this
                            // method owns.
                            throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer,
                                "Update operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer, ex);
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
        /// Update only contact info entity
        /// </summary>
        public async Task UpdateContactInfoAsync(ContactInfo contactInfo,
            List<ContactInfo.ContactInfoKeys> keysToUpdate,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Same single-row update pattern as UpdateDomainInfoDetailAsync, applied to
            // t_domain_contact.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;
            using (var sso = new StoreStatisticsOperator(transactionName, "UpdateContactInfo"))
            {
                try
                {
                    #region GET COMMAND PARTS STUFF

                    // The row is located by ContactInfoKeys_UUId; only the columns named in
                    // keysToUpdate appear in the SET part.
                    var template = contactInfo.GetUpdateBaseString("t_domain_contact", keysToUpdate, ContactInfo.ContactInfoKeys.ContactInfoKeys_UUId);

                    #endregion

                    // Check the transaction status - is it new, reusabme or provided by 
                    isTransactionSet = this.IsTransactionSet(transactionName);

                    #region GET CONN

                    var connTuple = this.GetConn(transactionName);
                    conn = connTuple.Item1;
                    tran = connTuple.Item2;

                    #endregion

                    using (MySqlCommand cmd = new MySqlCommand(template.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(template.Item2.ToArray());

                        var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        // Any count other than 1 raises a DomainException, so callers can tell
                        // when the contact was missing.
                        if (result != 1)
                        {
                            throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer,
                                "Update operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.CommunicationExceptionBackendServer, ex);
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
    }
}
