/*
 * Writes domain records to MariaDB: it updates contact data and addresses, inserts domains,
 * contacts, contact data and addresses, and deletes domains, contacts, contact data and addresses.
 * Every method takes a transaction name and asks IsTransactionSet and GetConn for the connection
 * and transaction to run on. When no named transaction is active, the single-statement methods
 * close and dispose their connection in a finally block. The two cascading deletes instead start
 * their own uniquely named transaction, commit it on success and roll it back on a DomainException
 * or MySqlException. MySQL errors reach callers wrapped as DomainException with type
 * DataBaseOperationFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using RALROVO.Domain2.Shared.Api;
using System.Data.Common;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Store.MariaDB
{
    /// <summary>
    /// StoreData is the MariaDB-Class for Data-Operations on the Database.
    /// All Methods contain asynchronous Calls (Non-blocking) and should be aswell
    /// called asynchronous.
    /// </summary>
    internal partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Updates one row of t_domain_contact_data, using only the columns named in
        /// keysToUpdateData; the SQL text and parameters come from GetUpdateBaseString as Item1 and
        /// Item2. It fails unless exactly one row is reported as affected.
        /// </summary>
        public async Task UpdateContactInfoDataAsync(ContactInfoData contactInfoData, List<ContactInfoData.ContactInfoDataKeys> keysToUpdateData, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The operator is tagged with the transaction name and an operation label, and the
            // using block disposes it whether the update returns or throws.
            using (new StoreStatisticsOperator(transactionName, "UpdateContactInfoData"))
            {
                // These are declared before the try so the finally block can see them; if building
                // the SQL throws, conn is still null and nothing is closed.
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                try
                {
                    var sqlCmdUpdate = contactInfoData.GetUpdateBaseString(
                        "t_domain_contact_data",
                        keysToUpdateData);
                    // Whether a named transaction is active decides, in the finally block, who
                    // owns the connection.
                    isTransactionSet = IsTransactionSet(transactionName);
                    // GetConn returns the connection as Item1 and the transaction as Item2; the
                    // command is bound to both so the update joins the named transaction when
                    // there is one.
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (var cmd = new MySqlCommand(sqlCmdUpdate.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(sqlCmdUpdate.Item2.ToArray());
                        var ret = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // The affected-row count must be exactly 1: a key that matches no row
                        // gives 0 and raises DomainException, and so would any count above 1.
                        if (ret != 1)
                        {
                            throw new DomainException(DomainExceptionType.DataBaseOperationFailed, $"Update operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException e)
                {
                    // DomainExceptions, including the row-count failure above, are rethrown so
                    // they do not fall into the MySqlException wrapping below.
                    throw e;
                }
                catch (MySqlException ex)
                {
                    // Driver errors are wrapped so that callers only need to handle
                    // DomainException.
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
                finally
                {
                    // close the used connection to release the pool object if no transaction was used
                    if (!isTransactionSet && conn != null)
                    {
                        // When a named transaction is active, the connection is left open because
                        // that transaction still runs on it and is ended elsewhere.
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as UpdateContactInfoDataAsync, but on t_domain_address with the columns chosen
        /// by keysToUpdate. Exactly one row must be affected, or DomainException is thrown.
        /// </summary>
        public async Task UpdateAddressInfoAsync(AddressInfo addressInfo, List<AddressInfo.AddressInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateAddressInfo"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                try
                {
                    var sqlCmdUpdate = addressInfo.GetUpdateBaseString(
                        "t_domain_address",
                        keysToUpdate);
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (var cmd = new MySqlCommand(sqlCmdUpdate.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(sqlCmdUpdate.Item2.ToArray());
                        var ret = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // Zero affected rows, for example an address Guid with no matching row,
                        // ends in DomainException.
                        if (ret != 1)
                        {
                            throw new DomainException(DomainExceptionType.DataBaseOperationFailed, $"Update operation didn't affect no one row");
                        }
                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
                finally
                {
                    // close the used connection to release the pool object if no transaction was used
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one row into t_domain and returns the Guid the method generated for it.
        /// </summary>
        public async Task<Guid> InsertDomainAsync(DomainInfoDetail domainInfoDetail, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The new Guid is written into the caller's object before the insert, so
            // GetInsertBaseString can pick it up as a column value. The object keeps this Guid
            // even if the insert then fails.
            domainInfoDetail.Guid = Guid.NewGuid();
            using (new StoreStatisticsOperator(transactionName, "InsertDomain"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;

                try
                {
                    // Builds the INSERT statement and its parameter list from the object's own
                    // values for the t_domain table.
                    var sqlCmdInsert = domainInfoDetail.GetInsertBaseString(
                        "t_domain");
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (var cmd = new MySqlCommand(sqlCmdInsert.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(sqlCmdInsert.Item2.ToArray());
                        var ret = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        // An insert must report exactly one affected row; any other count is
                        // turned into a DomainException.
                        if (ret != 1)
                        {
                            throw new DomainException(DomainExceptionType.DataBaseOperationFailed, $"Update operation didn't affect no one row");
                        }
                    }

                    // Guid is nullable on the model; it was set above, so Value is present here.
                    return domainInfoDetail.Guid.Value;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
                finally
                {
                    // close the used connection to release the pool object if no transaction was used
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a contact row into t_domain_contact, tied to the domain given by
        /// OwnerContext_Domain, and returns its newly generated Guid.
        /// </summary>
        public async Task<Guid> InsertContactInfoAsync(ContactInfo contactInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            contactInfo.Guid = Guid.NewGuid();
            using (new StoreStatisticsOperator(transactionName, "InsertContactInfo"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                try
                {
                    // No value is passed as the second argument, and a list holding only the Id
                    // key is passed as the third. The domain reference is added as an extra
                    // parameter named Domain, in its 16-byte ToByteArray form.
                    var sqlCmdInsert = contactInfo.GetInsertBaseString(
                        "t_domain_contact",
                        null,
                        new List<ContactInfo.ContactInfoKeys>() { ContactInfo.ContactInfoKeys.Id },
                        // define additional parameter
                        additionalParam: new List<KeyValuePair<string, object>>()
                        {
                        new KeyValuePair<string, object>("Domain", contactInfo.OwnerContext_Domain.ToByteArray())
                        });
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (var cmd = new MySqlCommand(sqlCmdInsert.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(sqlCmdInsert.Item2.ToArray());
                        var ret = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (ret != 1)
                        {
                            throw new DomainException(DomainExceptionType.DataBaseOperationFailed, $"Update operation didn't affect no one row");
                        }
                    }

                    // Returns the Guid assigned at the start of the method, which the caller can
                    // pass to InsertContactInfoDataAsync as contactInfoGuid.
                    return contactInfo.Guid.Value;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
                finally
                {
                    // close the used connection to release the pool object if no transaction was used
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one contact-data row into t_domain_contact_data under the contact given by
        /// contactInfoGuid and returns the row's new Guid.
        /// </summary>
        public async Task<Guid> InsertContactInfoDataAsync(Guid contactInfoGuid, ContactInfoData contactInfoData, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            contactInfoData.Guid = Guid.NewGuid();
            using (new StoreStatisticsOperator(transactionName, "InsertContactInfoData"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                // define additional parameter
                List<KeyValuePair<string, object>> addParams = new List<KeyValuePair<string, object>>();
                // The owning contact is supplied as an extra Contact parameter holding the 16
                // bytes of contactInfoGuid, since the data object itself does not carry that link
                // here.
                addParams.Add(new KeyValuePair<string, object>("Contact", contactInfoGuid.ToByteArray()));
                try
                {
                    var sqlCmdInsert = contactInfoData.GetInsertBaseString(
                        "t_domain_contact_data",
                        additionalParam: addParams);
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (var cmd = new MySqlCommand(sqlCmdInsert.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(sqlCmdInsert.Item2.ToArray());
                        var ret = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (ret != 1)
                        {
                            throw new DomainException(DomainExceptionType.DataBaseOperationFailed, $"Update operation didn't affect no one row");
                        }
                    }

                    return contactInfoData.Guid.Value;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
                finally
                {
                    // close the used connection to release the pool object if no transaction was used
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts an address into t_domain_address for the domain in OwnerContext_Domain and
        /// returns its freshly generated Guid.
        /// </summary>
        public async Task<Guid> InsertAddressInfoAsync(AddressInfo addressInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            addressInfo.Guid = Guid.NewGuid();
            using (new StoreStatisticsOperator(transactionName, "InsertAddressInfo"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                // define additional parameter
                List<KeyValuePair<string, object>> addParams = new List<KeyValuePair<string, object>>();
                // The owning domain is passed as the extra Domain parameter, using the same
                // 16-byte Guid form used for Domain columns elsewhere in this class.
                addParams.Add(new KeyValuePair<string, object>("Domain", addressInfo.OwnerContext_Domain.ToByteArray()));
                try
                {
                    var sqlCmdInsert = addressInfo.GetInsertBaseString(
                        "t_domain_address",
                        additionalParam: addParams);
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (var cmd = new MySqlCommand(sqlCmdInsert.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(sqlCmdInsert.Item2.ToArray());
                        var ret = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                        if (ret != 1)
                        {
                            throw new DomainException(DomainExceptionType.DataBaseOperationFailed, $"Update operation didn't affect no one row");
                        }
                    }

                    return addressInfo.Guid.Value;
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
                finally
                {
                    // close the used connection to release the pool object if no transaction was used
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all Domain-Data connected to this DomainGuid, e.g. all contacts, all users, all groups...
        /// The Method manages its own Transaction if none is set
        /// </summary>
        public async Task DeleteDomainAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The cascading delete needs every step in one transaction. If the caller has none,
            // the method opens its own, and commits or rolls it back itself.
            var isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                // A new Guid in the name keeps concurrent calls from sharing or colliding with
                // each other's transaction.
                transactionName = "DeleteDomainAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }
            using (new StoreStatisticsOperator(transactionName, "DeleteDomain"))
            {
                try
                {
                    // The same connection and transaction are used for every query below and are
                    // passed on by name to the nested deletes.
                    var connTran = GetConn(transactionName);
                    var conn = connTran.Item1;
                    var tran = connTran.Item2;
                    // delete all users assigned to this domain
                    var users2delete = new List<UserInfoBase>();
                    // User Guids are first read into a list, and the reader is closed, before any
                    // delete runs. A MySQL connection allows only one open reader at a time, so
                    // deleting while reading would fail.
                    using (var cmd = new MySqlCommand("select Guid from t_user where Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false) as MySqlDataReader)
                        {
                            while (await reader.ReadAsync())
                            {
                                users2delete.Add(new UserInfoBase() { Guid = reader.GetGuid(0), OwnerContext_Domain = domainGuid });
                            }
                        }
                    }
                    // Each user is removed through DeleteUserAsync under the same transaction
                    // name, so a failure there reaches the catch blocks here and can roll back the
                    // whole domain delete.
                    foreach (var u in users2delete)
                    {
                        await DeleteUserAsync(u, transactionName, auditMessageCtx);
                    }

                    // delete all groups defined for this domain
                    var groups2delete = new List<Guid>();
                    // Group Guids are collected the same way, after all users have been deleted,
                    // and the reader is closed before DeleteGroupAsync runs.
                    using (var cmd = new MySqlCommand("select Guid from t_group where Domain = @Domain", conn, tran))
                    {
                        cmd.Parameters.AddWithValue("@Domain", domainGuid.ToByteArray());
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                groups2delete.Add(reader.GetGuid(0));
                            }
                        }
                    }
                    foreach (var g in groups2delete)
                    {
                        // Groups go through DeleteGroupAsync rather than a plain row delete, so
                        // that method handles whatever belongs to each group.
                        await DeleteGroupAsync(g, transactionName, auditMessageCtx);
                    }

                    // delete all the domain-details of the Domain (e.g. contacts)
                    Tuple<string, MySqlParameter>[] commands =
                    {
                    new Tuple<string, MySqlParameter>(
                        "delete from t_domain_contact_data where contactId in (select id from t_domain_contact where Domain = @Domain)",
                        new MySqlParameter("@Domain", domainGuid.ToByteArray())),
                    MariaDBHelpers.GetDeleteBaseString("t_registration_link", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain_address", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain_auth_type_policy", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain_contact", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain_limitation", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain_role_permissions_default", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain_role_permissions_limit", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain_user_role", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain_group_role", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_group_permissions_diff", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_user_permissions_diff", "Domain", domainGuid),
                    MariaDBHelpers.GetDeleteBaseString("t_domain", "Guid", domainGuid)
                };

                    // The table deletes run in array order, each with its single parameter.
                    // Contact data comes first because it is found through a subquery on
                    // t_domain_contact, so it must run before the contact rows are removed. The
                    // t_domain row itself is removed last. Row counts are not checked, so a domain
                    // with no contacts or addresses just yields zero-row deletes.
                    for (var i = 0; i < commands.Length; i++)
                    {
                        using (var cmd = new MySqlCommand(commands[i].Item1, conn, tran))
                        {
                            cmd.Parameters.Add(commands[i].Item2);
                            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        }
                    }
                    // The commit happens only for the transaction this method started; a caller's
                    // transaction is left for the caller to commit.
                    if (!isTransactionSet)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException e)
                {
                    // The rollback also applies only to the method's own transaction; with a
                    // caller's transaction, the caller decides after the exception is rethrown.
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw e;
                }
                catch (MySqlException ex)
                {
                    // The MySQL error is wrapped only after the self-started transaction has been
                    // rolled back, so no partial delete of the domain is committed.
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
            }
        }

        /// <summary>
        /// Deletes the ContactInfo and all its ContactInfoData.
        /// The Method manages its own Transaction if none is set
        /// </summary>
        public async Task DeleteContactInfoAsync(Guid contactInfoGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Deletes one contact and all its contact-data rows in a single transaction, starting
            // its own transaction when the caller supplies none.
            var isTransactionSet = IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "DeleteContactInfoAsync_" + Guid.NewGuid().ToString();
                StartTransaction(transactionName, false);
            }
            using (new StoreStatisticsOperator(transactionName, "DeleteContactInfo"))
            {
                try
                {
                    var connTran = GetConn(transactionName);
                    var conn = connTran.Item1;
                    var tran = connTran.Item2;
                    // The contact is looked up among all contacts of domainGuid within the same
                    // transaction. A contact Guid that belongs to a different domain is therefore
                    // not found.
                    var orig = (await GetContactInfoAsync(domainGuid, transactionName, auditMessageCtx)).FirstOrDefault(
                                    x => x.Guid == contactInfoGuid);
                    // A missing contact raises DomainException, which the catch below turns into a
                    // rollback of the self-started transaction before rethrowing.
                    if (orig == null)
                    {
                        throw new DomainException(DomainExceptionType.DataBaseOperationFailed, $"original ContactInfo not found: {contactInfoGuid}");
                    }

                    // delete ContactData
                    if (orig.ContactDetail != null)
                    {
                        // Each contact-data row is deleted by its Guid through
                        // DeleteContactInfoDataAsync. Because the transaction name is passed on,
                        // that method sees a set transaction and leaves the shared connection
                        // open.
                        foreach (var cd in orig.ContactDetail)
                        {
                            await DeleteContactInfoDataAsync(cd.Guid.Value, domainGuid, transactionName, auditMessageCtx);
                        }
                    }

                    // delete contactInfo
                    var deleteCmd = MariaDBHelpers.GetDeleteBaseString("t_domain_contact", "Guid", contactInfoGuid);
                    // The contact row is deleted last, after its data rows, and its affected-row
                    // count is not checked.
                    using (var cmd = new MySqlCommand(deleteCmd.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(deleteCmd.Item2);
                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                    // The commit runs only when this method created the transaction at its start.
                    if (!isTransactionSet)
                    {
                        CommitTransaction(transactionName);
                    }
                }
                catch (DomainException e)
                {
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw e;
                }
                catch (MySqlException ex)
                {
                    if (!isTransactionSet)
                    {
                        RollbackTransaction(transactionName);
                    }
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
            }
        }

        /// <summary>
        /// Deletes a single contact-data row, matched by its Guid alone. Deleting nothing raises no
        /// error, because the affected-row count is not checked.
        /// </summary>
        public async Task DeleteContactInfoDataAsync(Guid contactInfoDataGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "DeleteContactInfoData"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                try
                {
                    // The DELETE text and its single parameter are built before the connection is
                    // fetched, so a failure here leaves conn null and the finally block does
                    // nothing.
                    var deleteCmd = MariaDBHelpers.GetDeleteBaseString(
                        "t_domain_contact_data",
                        "Guid",
                        contactInfoDataGuid);
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (var cmd = new MySqlCommand(deleteCmd.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(deleteCmd.Item2);
                        // This method is also called once per data row from
                        // DeleteContactInfoAsync, running inside that method's transaction.
                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
                finally
                {
                    // close the used connection to release the pool object if no transaction was used
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the AddressInfo with the given Guid.
        /// </summary>
        public async Task DeleteAddressInfoAsync(Guid addressInfoGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Deletes one row of t_domain_address matched by addressInfoGuid. The connection
            // follows the same ownership rule as the other single-statement methods.
            using (new StoreStatisticsOperator(transactionName, "DeleteAddressInfo"))
            {
                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                try
                {
                    // delete addressinfo
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    // Only the Guid column is used to match the row, and no error is raised if no
                    // row matched.
                    var deleteCmd = MariaDBHelpers.GetDeleteBaseString("t_domain_address", "Guid", addressInfoGuid);
                    using (var cmd = new MySqlCommand(deleteCmd.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(deleteCmd.Item2);
                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (MySqlException ex)
                {
                    throw new DomainException(DomainExceptionType.DataBaseOperationFailed, ex);
                }
                finally
                {
                    // close the used connection to release the pool object if no transaction was used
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
