/*
 * Implements the device and domain parts of the MariaDB store: registering a device for a user,
 * unlinking it, and reading domains, domain administrators, contacts and addresses. Writes go
 * straight to MariaDB through the connection and optional transaction that GetConn returns for the
 * given transaction name. Each write then tells the matching table cache to register the
 * transaction or refresh its data, so later reads see the change. Reads go through in-memory table
 * caches with GetData_TryGetTransaction, passing a predicate, an optional sort and paging. Every
 * method wraps its work in a statistics scope and a timing Start/Stop pair, and turns
 * MySqlException into DomainException.
 */
using RALROVO.Domain2.Shared.Api;
using System;
using System.Collections.Generic;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;
using MySql.Data.MySqlClient;
using System.Linq;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using Microsoft.Extensions.Logging;
using static RALROVO.Domain2.Shared.DataModel.DeviceInfo;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;
using static RALROVO.Domain2.Shared.DataModel.UserInfoBase;
using static RALROVO.Domain2.Shared.DataModel.AddressInfo;
using static RALROVO.Domain2.Shared.DataModel.ContactInfo;
using static RALROVO.Domain2.Shared.DataModel.ContactInfoData;

namespace RALROVO.Domain2.Store.MariaDB
{
    partial class StoreData : I_DS_API_InternalStore
    {
        /// <summary>
        /// Registers a device for a user and returns the device Guid. A device row in t_device is
        /// shared by identifier. If one already exists, its stored Guid wins over whatever the
        /// caller put in deviceInfo.Guid; otherwise a new Guid is generated and the row is
        /// inserted. In both cases a new t_user_device row linking OwnerContext_User to that Guid
        /// is inserted, so the same device can be linked to several users.
        /// </summary>
        public async Task<Guid> InsertDeviceAsync(DeviceInfo deviceInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Decides in finally whether this method owns the connection. It stays false, and conn
            // stays null, if validation throws before the lookup, so nothing is closed then.
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran;

            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "InsertDevice", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertDevice");
                try
                {
                    // Both checks run before any connection is obtained, so invalid input never
                    // reaches the database.
                    if (deviceInfo == null || String.IsNullOrEmpty(deviceInfo.DeviceIdentifier))
                    {
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "deviceInfo can't be null and has to be set DeviceIdentifier");
                    }

                    if (deviceInfo.OwnerContext_Domain == Guid.Empty || deviceInfo.OwnerContext_User == null)
                    {
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Domain or User not found");
                    }

                    // Must be read before GetConn so the finally block knows whether the
                    // connection came from an open caller transaction, which is left open, or was
                    // created for this call, which is closed here.
                    isTransactionSet = IsTransactionSet(transactionName);
                    var conn_tran = GetConn(transactionName);
                    conn = conn_tran.Item1;
                    tran = conn_tran.Item2;

                    bool needToCreateDevice = false;
                    // Looks up the device by identifier on the same connection and transaction, so
                    // a device inserted earlier in the same transaction is found.
                    using (MySqlCommand cmd = new MySqlCommand($"select Guid from t_device where DeviceIdentifier = @DeviceIdentifier", conn, tran))
                    {
                        cmd.Parameters.Add(new MySqlParameter("@DeviceIdentifier", deviceInfo.DeviceIdentifier));
                        using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            if (await reader.ReadAsync())
                            {
                                Guid storedGuid = reader.GetGuid(0);
                                // Example: if the caller passes a null Guid and the row holds G,
                                // deviceInfo.Guid becomes G. If the caller passes H, different
                                // from G, it is still overwritten with G and a warning is logged.
                                // The caller's object is changed either way.
                                if (deviceInfo.Guid == null)
                                {
                                    deviceInfo.Guid = storedGuid;
                                }
                                else if (storedGuid != deviceInfo.Guid)
                                {
                                    deviceInfo.Guid = storedGuid;
                                    m_Logger.LogWarning($"deviceInfo Guid mismatch, set it to storedGuid: device={deviceInfo.DeviceIdentifier}, guid={deviceInfo.Guid}, storedGuid={storedGuid}");
                                }
                                // device bol zaregistrovane
                            }
                            else
                            {
                                // A fresh Guid is generated only when no row matched; any Guid the
                                // caller supplied is discarded in that case too.
                                deviceInfo.Guid = Guid.NewGuid();
                                needToCreateDevice = true;
                            }
                        }
                    }

                    if (needToCreateDevice == true)
                    {
                        using (MySqlCommand cmd = new MySqlCommand($"insert into t_device(Guid, DeviceIdentifier) values (@Guid, @DeviceIdentifier)", conn, tran))
                        {
                            // The Guid is stored as its 16-byte array, the form that
                            // reader.GetGuid reads back in the lookup above.
                            cmd.Parameters.Add(new MySqlParameter("@Guid", deviceInfo.Guid.Value.ToByteArray()));
                            cmd.Parameters.Add(new MySqlParameter("@DeviceIdentifier", deviceInfo.DeviceIdentifier));

                            // Exactly one affected row is required; any other count aborts with a
                            // DomainException before the link row is written.
                            if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            {
                                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "insert operation didn't affect no one row");
                            }
                        }

                        // Runs only when a t_device row was really inserted, so the device cache
                        // is not disturbed for already known devices.
                        m_Table_TDevice.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);
                    }

                    // Builds the insert for t_user_device from deviceInfo with an empty key list,
                    // plus the two extra columns User and Device, both passed as Guid byte arrays.
                    // Item1 is the SQL text and Item2 its parameters.
                    var cmdData = deviceInfo.GetInsertBaseString("t_user_device", null,
                        new List<DeviceInfoKeys>(),
                        null,
                        new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>("User", deviceInfo.OwnerContext_User.ToByteArray()), new KeyValuePair<string, object>("Device", deviceInfo.Guid.Value.ToByteArray()) });
                    using (MySqlCommand cmd = new MySqlCommand(cmdData.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(cmdData.Item2.ToArray());

                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "insert operation didn't affect no one row");
                        }
                    }
                    // Called after every successful link insert, because each successful run adds
                    // a row to t_user_device.
                    m_Table_TUserDevice.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);

                    return deviceInfo.Guid.Value;
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySqlException mex)
                {
                    // Database errors are wrapped so callers only have to handle DomainException.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, mex);
                }
                finally
                {
                    // Closing here only when no caller transaction existed keeps an ongoing
                    // transaction's connection usable for later calls under the same
                    // transactionName.
                    if (!isTransactionSet)
                    {
                        // ak sme transakciu nemali nastavenu, tak spojenie zavrieme 
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }

                    // Sits in finally so every Start above gets its matching Stop, including when
                    // validation or SQL throws.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.InsertDevice");
                }
            }
        }

        #region DeleteDevice
        /// <summary>
        /// Removes the link between a user and a device from t_user_device and leaves the t_device
        /// row in place. The delete matches Device and User, and also Application when one is
        /// given. A null or empty application leaves Application out of the condition, so every
        /// matching link of that user and device is removed.
        /// </summary>
        public async Task DeleteDeviceAsync(Guid userGuid, Guid deviceGuid, string application, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator_BothCallTogether(transactionName, "DeleteDevice", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteDevice");

                bool isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction t = null;
                try
                {
                    // GetDeleteBaseString returns the base delete text with the Device condition
                    // in Item1 and its parameter in Item2; the extra conditions are appended to
                    // that text with "and".
                    var where = RALROVO.Domain2.Store.MariaDB.Helpers.MariaDBHelpers.GetDeleteBaseString("t_user_device", "Device", deviceGuid);
                    string deleteCommand = where.Item1 + " and User=@User";
                    List<MySqlParameter> addParams = new List<MySqlParameter>();
                    addParams.Add(where.Item2);
                    addParams.Add(new MySqlParameter("@User", userGuid.ToByteArray()));

                    // Example: application "web" gives Device, User and Application conditions
                    // with three parameters; application "" gives only the Device and User
                    // conditions with two parameters.
                    if (!String.IsNullOrEmpty(application))
                    {
                        deleteCommand += " and Application=@Application";
                        addParams.Add(new MySqlParameter("@Application", application));
                    }

                    // The SQL text and parameters are built before the connection is taken, so a
                    // failure while building leaves conn null and the finally block does nothing.
                    isTransactionSet = IsTransactionSet(transactionName);
                    var conn_t = GetConn(transactionName);
                    conn = conn_t.Item1;
                    t = conn_t.Item2;

                        using (MySqlCommand cmd = new MySqlCommand(deleteCommand, conn, t))
                        {
                            cmd.Parameters.AddRange(addParams.ToArray());

                            // Deleting zero rows is not an error; the cache is told to refresh
                            // only when something was actually removed.
                            if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
                            {
                                m_Table_TUserDevice.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx);
                            }
                        }
                    
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySqlException mex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, mex);
                }
                finally
                {
                    // Same ownership rule as in InsertDeviceAsync: the connection is closed only
                    // when it was opened for this call.
                    if (!isTransactionSet)
                    {
                        // ak sme transakciu nemali nastavenu, tak spojenie zavrieme 
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }
                    }

                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.DeleteDevice");
                }
            }
        }

        #endregion

        #region Domain
        /// <summary>
        /// Returns domains from the cached t_domain table. A non-null domainGuid selects that one
        /// domain, and filter and orderBy are then ignored. Otherwise filter and orderBy are turned
        /// into a predicate and a sort function. pageFrom and pageTo are passed to the cache in
        /// both cases.
        /// </summary>
        public async Task<List<DomainInfoDetail>> GetDomainInfoDetailAsync(Guid? domainGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<DomainInfoDetail> ret = new List<DomainInfoDetail>();
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDomainInfoDetail", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainInfoDetail");
                try
                {
                    // Both stay null when there is no domainGuid and no filter or orderBy entry,
                    // and are passed on to the cache as null.
                    Predicate<TableData_TDomain> p = null;
                    Func<IEnumerable<TableData_TDomain>, IEnumerable<TableData_TDomain>> sortFunc = null;

                    if (domainGuid != null)
                    {
                        p = (x) =>
                        {
                            return x.Guid == domainGuid.Value;
                        };
                    }
                    else
                    {
                        if (filter != null && filter.Count > 0)
                        {
                            // The callback maps each filter name to the value type to compare by
                            // and to the property name; returning null means the name is not one
                            // of the supported keys.
                            p = RALROVO.Domain2.Store.MariaDB.DbTableCache.DbTableBaseHelper.CreatePredicateFromFilter<TableData_TDomain>(filter, (x) =>
                            {
                                if (!String.IsNullOrEmpty(x))
                                {
                                    // prevod stringoveho nazvu filter param na realnu property v DomainInfoDetail
                                    DbTableBaseHelper.PredicateSupportedType? type = null;
                                    DomainInfoDetailKeys key;
                                    // The name has to parse, with the "DomainInfoDetail." prefix,
                                    // into a DomainInfoDetailKeys member. Example:
                                    // "DomainInfoDetail.ValidTo" gives ValidTo, so the callback
                                    // returns (_dateTime, "ValidTo"). A key that parses but is not
                                    // listed in the switch leaves type null and yields null.
                                    if (RALROVO.Domain2.Store.MariaDB.Helpers.MariaDBHelpers.TryParseEnumForFilterOrOrderBy("DomainInfoDetail.", x, out key))
                                    {
                                        switch (key)
                                        {
                                            case DomainInfoDetailKeys.DomainName:
                                            case DomainInfoDetailKeys.Name:
                                                type = DbTableBaseHelper.PredicateSupportedType._string;
                                                break;
                                            case DomainInfoDetailKeys.State:
                                                type = DbTableBaseHelper.PredicateSupportedType._enum;
                                                break;
                                            case DomainInfoDetailKeys.ValidFrom:
                                            case DomainInfoDetailKeys.ValidTo:
                                            case DomainInfoDetailKeys.DeleteAfter:
                                                type = DbTableBaseHelper.PredicateSupportedType._dateTime;
                                                break;
                                        }
                                    }

                                    if (type != null)
                                    {
                                        return new Tuple<DbTableBaseHelper.PredicateSupportedType, string>(type.Value, key.ToString());
                                    }
                                }
                                return null;
                            }, m_Logger);
                        }

                        if (orderBy != null && orderBy.Count > 0)
                        {
                            // Unlike the filter, ordering accepts any key that parses into
                            // DomainInfoDetailKeys, with no type check.
                            sortFunc = DbTableBaseHelper.CreateOrderBy<TableData_TDomain>(orderBy, (x) =>
                            {
                                // prevod stringoveho nazvu filter param na realnu property v DomainInfoDetail
                                if (!String.IsNullOrEmpty(x))
                                {
                                    DomainInfoDetailKeys key;
                                    if (RALROVO.Domain2.Store.MariaDB.Helpers.MariaDBHelpers.TryParseEnumForFilterOrOrderBy("DomainInfoDetail.", x, out key))
                                    {
                                        return key.ToString();
                                    }
                                }
                                return null;
                            }, m_Logger);
                        }
                    }

                    // The cache applies the predicate, sort and paging; this loop only copies each
                    // cached row into a new DomainInfoDetail.
                    foreach (var d in await m_Table_TDomain.GetData_TryGetTransaction(transactionName, auditMessageCtx, p, sortFunc, pageFrom, pageTo))
                    {
                        DomainInfoDetail info = new DomainInfoDetail() { Guid = d.Guid, State = d.State, DomainName = d.DomainName, Name = d.Name, ValidFrom = d.ValidFrom, ValidTo = d.ValidTo, DeleteAfter = d.DeleteAfter };
                        // A domain is its own owner context, so OwnerContext_Domain is set to the
                        // domain's own Guid.
                        info.OwnerContext_Domain = info.Guid.Value;
                        ret.Add(info);
                    }
                    return ret;
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySqlException mex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, mex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainInfoDetail");
                }
            }
        }
        /// <summary>
        /// Returns the administrators of a domain by delegating to GetUserInfoBaseAsync with a
        /// filter on DomainInfoRole.Role equal to "1". The boolean flags are passed there as they
        /// stand.
        /// </summary>
        public async Task<List<UserInfoBase>> GetDomainAdminInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetDomainAdminInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainAdminInfo");
                try
                {
                    Dictionary<string, string> filter = new Dictionary<string, string>();
                    // The value is passed as a string because the filter dictionary holds only
                    // strings.
                    filter.Add("DomainInfoRole." + DomainInfoRole.DomainInfoRoleKeys.Role.ToString(), 1u.ToString());

                    return await GetUserInfoBaseAsync(domainGuid, null, filter, null, null, null, false, true, true, false, transactionName, auditMessageCtx);
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySqlException mex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, mex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetDomainAdminInfo");
                }
            }
        }

        #endregion

        #region ContactInfo
        
        /// <summary>
        /// Reads the contacts of a domain and their detail entries from two cached tables. Contacts
        /// are read first, then each contact's data rows are read in a separate cache query, so a
        /// domain with n contacts costs n+1 cache reads.
        /// </summary>
        public async Task<List<ContactInfo>> GetContactInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<ContactInfo> result = new List<ContactInfo>();
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetContactInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetContactInfo");
                try
                {
                    // Every contact of the domain is collected before any detail is read, so
                    // result already holds all contacts when the second loop starts.
                    foreach (var d in await m_Table_TDomainContact.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) =>
                    {
                        return x.Domain == domainGuid;
                    }, null, null, null))
                    {
                        ContactInfo ci = new ContactInfo() { Guid = d.Guid, Name = d.Name};
                        ci.OwnerContext_Domain = domainGuid;

                        result.Add(ci);
                    }

                    foreach (var c in result)
                    {
                        // Each query captures the current contact c and matches data rows by their
                        // Contact column.
                        foreach (var d in await m_Table_TDomainContactData.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) =>
                        {
                            return x.Contact == c.Guid;
                        }, null, null, null))
                        {
                            ContactInfoData cid = new ContactInfoData() { Guid = d.Guid, Type = d.Type, Value = d.Value };
                            // Detail entries get the same domain owner as their contact.
                            cid.OwnerContext_Domain = domainGuid;

                            // ContactDetail is created on first use, so a contact without data
                            // rows keeps ContactDetail null rather than an empty list.
                            if (c.ContactDetail == null) { c.ContactDetail = new List<ContactInfoData>(); }
                            c.ContactDetail.Add(cid);
                        }
                    }

                    return result;
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySqlException mex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, mex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetContactInfo");
                }
            }
        }
        #endregion

        #region AddressInfo
        /// <summary>
        /// Reads every address of a domain from the cached address table with no sort or paging,
        /// copying each row into an AddressInfo owned by that domain. A domain without addresses
        /// yields an empty list.
        /// </summary>
        public async Task<List<AddressInfo>> GetAddressInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<AddressInfo> result = new List<AddressInfo>();
            using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetAddressInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetAddressInfo");
                try
                {
                    foreach (var d in await m_Table_TDomainAddress.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) =>
                    {
                        return x.Domain == domainGuid;
                    }, null, null, null))
                    {
                        AddressInfo ci = new AddressInfo() { Guid = d.Guid, Type = d.Type, Country = d.Country, City = d.City, Street = d.Street, Number = d.Number, Postal = d.Postal };
                        ci.OwnerContext_Domain = domainGuid;
                        result.Add(ci);
                    }

                    return result;
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySqlException mex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, mex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.GetAddressInfo");
                }
            }
        }
        #endregion
    }
}
