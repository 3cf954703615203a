/*
 * Writes domain, contact, contact-data and address rows to MariaDB and counts domains, users and
 * groups. Each write method builds a parameterized statement from its data-model object, gets a
 * connection and transaction for the transaction name from GetConn, runs the statement, and treats
 * any affected-row count other than 1 as a store error. Only after a write succeeds does it call
 * RegisterTransactionOrEnforceDataRefresh on the matching table cache. The count method reads
 * through the table caches instead of running SQL here. In every method, a MySqlException becomes
 * a STORE_ERROR DomainException, a statistics scope surrounds the work, and a timer Start is
 * paired with a Stop in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB
{
  internal partial class StoreData : I_DS_API_InternalStore
  {
    /// <summary>
    /// Returns (domains, users, groups) counts. With domainGuid null, all rows in each cache table
    /// are counted. With a value, only rows tied to that domain are counted. The three reads run
    /// one after another under the same transaction name, so all three counts belong to that
    /// transaction's view.
    /// </summary>
    public async Task<Tuple<int, int, int>> GetStatisticsInfoAsync(Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      // The statistics operator lives for the whole call and is disposed when the method leaves
      // this block, after the finally below has stopped the timer.
      using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetStatisticsInfo", auditMessageCtx))
      {
        // This timer key must match the Stop in finally exactly, or the measurement is never
        // closed.
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetStatisticsInfo", null, false);
        try
        {
          int domainCount;
          int userCount;
          int groupCount;

          {
            // Domains are matched on their own Guid, while users and groups below are matched on
            // their Domain field. A Guid that matches nothing gives a count of 0, not an error.
            List<TableData_TDomain> resultDomain = await m_Table_TDomain.GetData_TryGetTransaction(transactionName ,auditMessageCtx,
              (filter_tableData) => (domainGuid == null || filter_tableData.Guid == domainGuid.Value)).ConfigureAwait(false);
            domainCount = resultDomain.Count;

            List<TableData_TUser> resultUser = await m_Table_TUser.GetData_TryGetTransaction(transactionName ,auditMessageCtx,
              (filter_tableData) => (domainGuid == null || filter_tableData.Domain == domainGuid.Value)).ConfigureAwait(false);
            userCount = resultUser.Count;

            List<TableData_TGroup> resultGroup = await m_Table_TGroup.GetData_TryGetTransaction(transactionName ,auditMessageCtx,
              (filter_tableData) => (domainGuid == null || filter_tableData.Domain == domainGuid.Value)).ConfigureAwait(false);
            groupCount = resultGroup.Count;
          }
          
          // Callers read the counts by position: Item1 is domains, Item2 is users, Item3 is
          // groups.
          return Tuple.Create(domainCount, userCount, groupCount);
        }
        catch (DomainException ex)
        {
          throw ex;
        }
        catch (MySqlException ex)
        {
          // Only MySqlException is wrapped as STORE_ERROR. Any other exception type leaves the
          // method unchanged.
          throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
        }
        finally
        {
          // Runs on success and on every exception path, so each Start is always matched.
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetStatisticsInfo", null, false);
        }
      }
    }

    /// <summary>
    /// Updates one t_domain row with the columns named in keysToUpdate. It fails unless exactly one
    /// row is affected, then refreshes or registers the domain cache table.
    /// </summary>
    public async Task UpdateDomainInfoDetailAsync(DomainInfoDetail domainInfoDetail, List<DomainInfoDetail.DomainInfoDetailKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      // Starts as false so that the finally block can tell whether it owns the connection, even
      // when an exception is thrown before the transaction check runs.
      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction dbTransaction = null;

      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateDomainInfoDetail", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateDomainInfoDetail", null, false);
        try
        {
          // Item1 is the SQL text and Item2 is the parameter list. The Guid key is passed
          // separately from keysToUpdate.
          var updateCommandBaseResult = domainInfoDetail.GetUpdateBaseString("t_domain", keysToUpdate, DomainInfoDetail.DomainInfoDetailKeys.Guid);
          // This is checked before GetConn so the finally block knows whether the connection
          // belongs to a named transaction and must stay open for it.
          isTransactionSet = IsTransactionSet(transactionName);

          {
            // The connection and its transaction come back as a pair, and the command below is
            // bound to both, so the update joins that transaction.
            var conn_transaction = GetConn(transactionName);
            conn = conn_transaction.Item1;
            dbTransaction = conn_transaction.Item2;
          }

          using (var cmd = new MySqlCommand(updateCommandBaseResult.Item1, conn, dbTransaction))
          {
            cmd.Parameters.AddRange(updateCommandBaseResult.Item2.ToArray());
            var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            // A count of 0 (for example, no row with this Guid) or more than 1 both raise
            // STORE_ERROR, which the DomainException catch below passes on.
            if (result != 1)
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
          }

          // This is reached only after the write succeeded, so a failed update never touches the
          // cache.
          m_Table_TDomain.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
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
          // A connection is closed and disposed only when no named transaction is set. A
          // transaction's connection stays open for whoever ends that transaction. If GetConn was
          // never reached, conn is null and nothing is closed.
          if ((!isTransactionSet) && (conn != null))
          {
            conn.Close();
            conn.Dispose();
          }
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateDomainInfoDetail", null, false);
        }
      }
    }

    /// <summary>
    /// Same flow as UpdateDomainInfoDetailAsync, but against t_domain_contact and the contact cache
    /// table.
    /// </summary>
    public async Task UpdateContactInfoAsync(ContactInfo contactInfo, List<ContactInfo.ContactInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction dbTransaction = null;

      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateContactInfo", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateContactInfo", null, false);
        try
        {
          // The statement covers only the ContactInfo keys listed, with the Guid key passed
          // separately.
          var updateCommandBaseResult = contactInfo.GetUpdateBaseString("t_domain_contact", keysToUpdate, ContactInfo.ContactInfoKeys.Guid);
          isTransactionSet = IsTransactionSet(transactionName);

          {
            var conn_transaction = GetConn(transactionName);
            conn = conn_transaction.Item1;
            dbTransaction = conn_transaction.Item2;
          }

          using (var cmd = new MySqlCommand(updateCommandBaseResult.Item1, conn, dbTransaction))
          {
            cmd.Parameters.AddRange(updateCommandBaseResult.Item2.ToArray());
            var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            if (result != 1)
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
          }

          // Refreshes the contact cache only after exactly one row was updated.
          m_Table_TDomainContact.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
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
          if ((!isTransactionSet) && (conn != null))
          {
            conn.Close();
            conn.Dispose();
          }
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateContactInfo", null, false);
        }
      }
    }

    /// <summary>
    /// Same flow as the other updates, but for one t_domain_contact_data row and the contact-data
    /// cache table.
    /// </summary>
    public async Task UpdateContactInfoDataAsync(ContactInfoData contactInfoData, List<ContactInfoData.ContactInfoDataKeys> keysToUpdateData, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction dbTransaction = null;

      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateContactInfoData", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateContactInfoData", null, false);
        try
        {
          // The parameter list in Item2 must match the placeholders in Item1, since both come from
          // this single call.
          var updateCommandBaseResult = contactInfoData.GetUpdateBaseString("t_domain_contact_data", keysToUpdateData, ContactInfoData.ContactInfoDataKeys.Guid);
          isTransactionSet = IsTransactionSet(transactionName);

          {
            var conn_transaction = GetConn(transactionName);
            conn = conn_transaction.Item1;
            dbTransaction = conn_transaction.Item2;
          }

          using (var cmd = new MySqlCommand(updateCommandBaseResult.Item1, conn, dbTransaction))
          {
            cmd.Parameters.AddRange(updateCommandBaseResult.Item2.ToArray());
            var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            if (result != 1)
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
          }

          m_Table_TDomainContactData.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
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
          if ((!isTransactionSet) && (conn != null))
          {
            conn.Close();
            conn.Dispose();
          }
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateContactInfoData", null, false);
        }
      }
    }
    
    /// <summary>
    /// Same flow as the other updates, but for one t_domain_address row and the address cache
    /// table.
    /// </summary>
    public async Task UpdateAddressInfoAsync(AddressInfo addressInfo, List<AddressInfo.AddressInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction dbTransaction = null;

      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "UpdateAddressInfo", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateAddressInfo", null, false);
        try
        {
          // Only the AddressInfo keys in keysToUpdate are written.
          var updateCommandBaseResult = addressInfo.GetUpdateBaseString("t_domain_address", keysToUpdate, AddressInfo.AddressInfoKeys.Guid);
          isTransactionSet = IsTransactionSet(transactionName);

          {
            var conn_transaction = GetConn(transactionName);
            conn = conn_transaction.Item1;
            dbTransaction = conn_transaction.Item2;
          }

          using (var cmd = new MySqlCommand(updateCommandBaseResult.Item1, conn, dbTransaction))
          {
            cmd.Parameters.AddRange(updateCommandBaseResult.Item2.ToArray());
            var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            if (result != 1)
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
          }

          m_Table_TDomainAddress.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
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
          if ((!isTransactionSet) && (conn != null))
          {
            conn.Close();
            conn.Dispose();
          }
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.UpdateAddressInfo", null, false);
        }
      }
    }

    /// <summary>
    /// Inserts a new t_domain row under a freshly generated Guid and returns that Guid once exactly
    /// one row was written.
    /// </summary>
    public async Task<Guid> InsertDomainAsync(DomainInfoDetail domainInfoDetail, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      // The Guid is set on the caller's object before the insert runs, so it stays changed even
      // when the insert later fails.
      domainInfoDetail.Guid = Guid.NewGuid();

      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction dbTransaction = null;

      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "InsertDomain", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertDomain", null, false);
        try
        {
          // The insert statement is built from the object's own values, including the Guid just
          // assigned.
          var insertCommandBaseResult = domainInfoDetail.GetInsertBaseString("t_domain");
          isTransactionSet = IsTransactionSet(transactionName);

          {
            var conn_transaction = GetConn(transactionName);
            conn = conn_transaction.Item1;
            dbTransaction = conn_transaction.Item2;
          }

          using (var cmd = new MySqlCommand(insertCommandBaseResult.Item1, conn, dbTransaction))
          {
            cmd.Parameters.AddRange(insertCommandBaseResult.Item2.ToArray());
            var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            // Any count other than 1 is treated as a failed insert.
            if (result != 1)
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
          }

          // Unlike the other writes here, this one passes false as the last argument.
          m_Table_TDomain.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, false);

          // Value is safe to read because the Guid was assigned at the start of this method.
          return domainInfoDetail.Guid.Value;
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
          if ((!isTransactionSet) && (conn != null))
          {
            conn.Close();
            conn.Dispose();
          }
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertDomain", null, false);
        }
      }
    }

    /// <summary>
    /// Inserts a t_domain_contact row under a new Guid. The Domain column is taken from the
    /// object's owner domain rather than from its own keys.
    /// </summary>
    public async Task<Guid> InsertContactInfoAsync(ContactInfo contactInfo, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      // Assigned before the statement is built, so the insert carries this Guid.
      contactInfo.Guid = Guid.NewGuid();

      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction dbTransaction = null;

      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "InsertContactInfo", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertContactInfo", null, false);
        try
        {
          // ContactDetail is left out of the insert, and Domain is supplied as a custom value: the
          // 16-byte form of OwnerContext_Domain from Guid.ToByteArray.
          var insertCommandBaseResult = contactInfo.GetInsertBaseString("t_domain_contact",
            keysToSkip: new List<ContactInfo.ContactInfoKeys>()
            {
              ContactInfo.ContactInfoKeys.ContactDetail,
            },
            customValues: new List<KeyValuePair<string, object>>()
            {
              new KeyValuePair<string, object>("Domain", contactInfo.OwnerContext_Domain.ToByteArray()),
            });
          isTransactionSet = IsTransactionSet(transactionName);

          {
            var conn_transaction = GetConn(transactionName);
            conn = conn_transaction.Item1;
            dbTransaction = conn_transaction.Item2;
          }

          using (var cmd = new MySqlCommand(insertCommandBaseResult.Item1, conn, dbTransaction))
          {
            cmd.Parameters.AddRange(insertCommandBaseResult.Item2.ToArray());
            var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            if (result != 1)
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
          }

          // Refreshes the contact cache only after the single-row insert succeeded.
          m_Table_TDomainContact.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);

          return contactInfo.Guid.Value;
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
          if ((!isTransactionSet) && (conn != null))
          {
            conn.Close();
            conn.Dispose();
          }
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertContactInfo", null, false);
        }
      }
    }

    /// <summary>
    /// Inserts a t_domain_contact_data row under a new Guid and links it to its parent through the
    /// Contact column, filled from contactInfoGuid.
    /// </summary>
    public async Task<Guid> InsertContactInfoDataAsync(Guid contactInfoGuid, ContactInfoData contactInfoData, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      contactInfoData.Guid = Guid.NewGuid();

      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction dbTransaction = null;

      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "InsertContactInfoData", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertContactInfoData", null, false);
        try
        {
          // Holds the extra column values that are not taken from ContactInfoData itself. Here
          // that is only Contact, as the 16 bytes from Guid.ToByteArray.
          var kvAllDefaultPlus = new List<KeyValuePair<string, object>>();
          kvAllDefaultPlus.Add(new KeyValuePair<string, object>("Contact", contactInfoGuid.ToByteArray()));

          // No keys are skipped and no extra keys are added, so every ContactInfoData key is
          // written alongside the custom Contact value.
          var insertCommandBaseResult = contactInfoData.GetInsertBaseString("t_domain_contact_data",
            keysToSkip: null,
            additionalKeys: null,
            customValues: kvAllDefaultPlus);
          isTransactionSet = IsTransactionSet(transactionName);

          {
            var conn_transaction = GetConn(transactionName);
            conn = conn_transaction.Item1;
            dbTransaction = conn_transaction.Item2;
          }

          using (var cmd = new MySqlCommand(insertCommandBaseResult.Item1, conn, dbTransaction))
          {
            cmd.Parameters.AddRange(insertCommandBaseResult.Item2.ToArray());
            var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            if (result != 1)
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
          }

          m_Table_TDomainContactData.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);

          // Returns the Guid assigned at the start of this method, not one read back from the
          // database.
          return contactInfoData.Guid.Value;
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
          if ((!isTransactionSet) && (conn != null))
          {
            conn.Close();
            conn.Dispose();
          }
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertContactInfoData", null, false);
        }
      }
    }

    /// <summary>
    /// Inserts a t_domain_address row under a new Guid, with the Domain column filled from
    /// OwnerContext_Domain, and returns that Guid.
    /// </summary>
    public async Task<Guid> InsertAddressInfoAsync(AddressInfo addressInfo, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      addressInfo.Guid = Guid.NewGuid();

      bool isTransactionSet = false;
      MySqlConnection conn = null;
      MySqlTransaction dbTransaction = null;

      using (new StoreStatisticsOperator_BothCallTogether(transactionName, "InsertAddressInfo", auditMessageCtx))
      {
        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertAddressInfo", null, false);
        try
        {
          // Domain comes from the owner context as bytes rather than from an AddressInfo key. All
          // AddressInfo keys are written as well.
          var insertCommandBaseResult = addressInfo.GetInsertBaseString("t_domain_address",
            keysToSkip: null,
            additionalKeys: null,
            customValues: new List<KeyValuePair<string, object>>()
            {
              new KeyValuePair<string, object>("Domain", addressInfo.OwnerContext_Domain.ToByteArray()),
            });
          isTransactionSet = IsTransactionSet(transactionName);

          {
            var conn_transaction = GetConn(transactionName);
            conn = conn_transaction.Item1;
            dbTransaction = conn_transaction.Item2;
          }

          using (var cmd = new MySqlCommand(insertCommandBaseResult.Item1, conn, dbTransaction))
          {
            cmd.Parameters.AddRange(insertCommandBaseResult.Item2.ToArray());
            var result = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            if (result != 1)
              throw new DomainException(DomainExceptionType.STORE_ERROR, "Update operation didn't affect no one row");
          }

          m_Table_TDomainAddress.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);

          // This is reached only when exactly one row was inserted and the address cache was
          // notified.
          return addressInfo.Guid.Value;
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
          // As in every write here, a connection tied to a named transaction is left open, and
          // only a connection this call owns is closed.
          if ((!isTransactionSet) && (conn != null))
          {
            conn.Close();
            conn.Dispose();
          }
          TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertAddressInfo", null, false);
        }
      }
    }
  }
}
