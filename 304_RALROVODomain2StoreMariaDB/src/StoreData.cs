/*
 * Implements a MariaDB-backed store for user devices and registration links, plus a connectivity
 * ping. Each public method builds parameterized SQL, gets a connection and transaction from the
 * factory passed to the constructor, runs the command, and wraps any MySqlException in a
 * DomainException of type OperationFailed. Every method but PingAsync records IsTransactionSet for
 * its transaction name before fetching the connection. Its finally block closes and disposes the
 * connection only when that flag was false, so a connection tied to a named transaction stays open
 * for later calls. Guids travel to the database as byte arrays and are read back with GetGuid.
 */
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DataModel;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Store.MariaDB.Helpers;
using System.Data.Common;
using System.Diagnostics;
using RALROVO.Domain2.Store.MariaDB.Extensions;

namespace RALROVO.Domain2.Store.MariaDB
{
    partial class StoreData : I_DS_API_InternalStore
    {
        private readonly ReaderWriterLockSlim m_transactionDirectoryLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Keyed by a string. Each entry holds a transaction, its connection and a Boolean flag, in
        /// that tuple order.
        /// </summary>
        private readonly Dictionary<string, Tuple<MySqlTransaction, MySqlConnection, Boolean>> m_transactionDirectory = new Dictionary<string, Tuple<MySqlTransaction, MySqlConnection, bool>>();
        /// <summary>
        /// Connection factory taking a transaction name and a flag. Every database access in this
        /// class goes through it via GetConn or PrepareConn.
        /// </summary>
        private Func<string, bool, Tuple<MySqlConnection, MySqlTransaction>> m_GetConn;

        /// <summary>
        /// The factory is stored as given and is not checked for null, so a null factory only fails
        /// on the first store call.
        /// </summary>
        internal StoreData(Func<string, bool, Tuple<MySqlConnection, MySqlTransaction>> getConn)
        {
            m_GetConn = getConn;
        }

        #region Helpers

        /// <summary>
        /// Asks the factory for a connection with the flag set to true. All store methods shown
        /// here use this variant.
        /// </summary>
        private Tuple<MySqlConnection, MySqlTransaction> GetConn(string transactionName)
        {
            return m_GetConn(transactionName, true);
        }

        /// <summary>
        /// Same factory call as GetConn, differing only in passing false as the flag.
        /// </summary>
        private Tuple<MySqlConnection, MySqlTransaction> PrepareConn(string transactionName)
        {
            return m_GetConn(transactionName, false);
        }
        #endregion

        #region User Device


        /// <summary>
        /// Returns every device row from v_device matching the optional filters. A null domainGuid
        /// or userGuid drops that condition, so with both null every row of the view is returned.
        /// No match yields an empty list, never null.
        /// </summary>
        public async Task<List<DeviceInfo>> GetUserDevicesAsync(Guid? domainGuid, Guid? userGuid, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // The statistics operator is disposed when the block exits, including when an
            // exception leaves the method.
            using (new StoreStatisticsOperator(transactionName, "GetUserDevices"))
            {
                var ret = new List<DeviceInfo>();
                Boolean isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                try
                {
                    // Domain and User come first, then one column per DeviceInfoKeys value.
                    // columnMapping later turns these names into reader ordinals.
                    var columns = new List<string>();
                    columns.Add("Domain");
                    columns.Add("User");
                    foreach (var k in DataModelHelpers.EnumGetValues<DeviceInfo.DeviceInfoKeys>())
                    {
                        columns.Add(k.ToString());
                    }
                    Dictionary<string, int> columnMapping;
                    // The filters below are appended as " and ..." clauses, so the base string
                    // must already end in a condition that can take further and-terms.
                    StringBuilder cmdStr = MariaDBHelpers.GetSelectBaseString("v_device", columns, out columnMapping);
                    List<MySqlParameter> pars = new List<MySqlParameter>();

                    if (domainGuid != null)
                    {
                        cmdStr.Append(" and domain = @domain");
                        // Guids are bound as their ToByteArray form, matching how they are stored
                        // and how GetGuid reads them back.
                        pars.Add(new MySqlParameter("@domain", domainGuid.Value.ToByteArray()));
                    }
                    if (userGuid != null)
                    {
                        cmdStr.Append(" and user = @user");
                        pars.Add(new MySqlParameter("@user", userGuid.Value.ToByteArray()));
                    }

                    // Checked before fetching the connection so that finally knows whether this
                    // method owns the connection and must close it.
                    isTransactionSet = IsTransactionSet(transactionName);
                    // The connection is fetched only after the SQL is built. A failure while
                    // building leaves conn null, and finally then has nothing to close.
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(cmdStr.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(pars.ToArray());
                        using (DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            while (await reader.ReadAsync())
                            {
                                DeviceInfo deviceInfo = new DeviceInfo();
                                // The DeviceInfoKeys columns are parsed first. The owner context
                                // is filled in afterwards from the two extra columns, which are
                                // not part of the key set.
                                await deviceInfo.ParseReaderRowToModel(reader, columnMapping);
                                deviceInfo.OwnerContext_Domain = reader.GetGuid(columnMapping["Domain"]);
                                deviceInfo.OwnerContext_User = reader.GetGuid(columnMapping["User"]);
                                ret.Add(deviceInfo);
                            }
                        }
                        return ret;
                    }
                }
                catch (DomainException domEx)
                {
                    // Domain errors pass through unchanged. Only MySqlException is converted, and
                    // any other exception type propagates as is.
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
                }
                finally
                {
                    // A connection that belongs to a named transaction is left open, so that later
                    // calls in the same transaction can reuse it.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Updates the chosen fields of one user-device link in t_user_device. A null or empty
        /// keysToUpdate makes the call a no-op, although a connection is still obtained first.
        /// </summary>
        public async Task UpdateDeviceAsync(DeviceInfo deviceInfo, List<DeviceInfo.DeviceInfoKeys> keysToUpdate, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            Boolean isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;


            using (new StoreStatisticsOperator(transactionName, "UpdateDevice"))
            {
                try
                {
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    if (keysToUpdate != null && keysToUpdate.Count > 0)
                    {
                        if (deviceInfo == null)
                        {
                            throw new DomainException(DomainExceptionType.OperationFailed, "deviceInfo can't be null");
                        }
                        // DeviceIdentifier is rejected here because the link row is located
                        // through the device Guid, and the identifier lives in t_device.
                        if (keysToUpdate.Contains(DeviceInfo.DeviceInfoKeys.DeviceIdentifier))
                        {
                            throw new DomainException(DomainExceptionType.OperationFailed, "DeviceIdentifier is not possible to change");
                        }
                        var cmdValuesInfo = deviceInfo.GetUpdateBaseString("t_user_device", keysToUpdate);
                        // The generated update targets a row by Guid. The where clause is
                        // rewritten to match the link by User and Device instead, and the
                        // now-unused @Guid parameter is removed.
                        var cmdstr = cmdValuesInfo.Item1.Replace("where Guid=@Guid", "where User=@User and Device=@Device");
                        var pars = cmdValuesInfo.Item2;
                        pars.RemoveAll(p => p.ParameterName == "@Guid");
                        pars.Add(new MySqlParameter("@User", deviceInfo.OwnerContext_User.ToByteArray()));
                        // deviceInfo.Guid must be set. Its Value is read here without a null
                        // check.
                        pars.Add(new MySqlParameter("@Device", deviceInfo.Guid.Value.ToByteArray()));

                        using (MySqlCommand cmd = new MySqlCommand(cmdstr, conn, tran))
                        {
                            cmd.Parameters.AddRange(pars.ToArray());
                            int rows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            // Exactly one row must change. Zero rows, meaning no link exists for
                            // that user and device, is reported as a failure.
                            if (rows != 1)
                            {
                                throw new DomainException(DomainExceptionType.OperationFailed, "Update operation didn't affect no one row");
                            }
                        }
                    }
                    return;
                }
                catch (DomainException domEx)
                {
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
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
        /// Registers a device for a user and returns the device Guid. The shared t_device row is
        /// looked up by DeviceIdentifier and created only if absent, then a t_user_device link row
        /// is always inserted. deviceInfo.Guid is overwritten with the Guid actually used.
        /// </summary>
        public async Task<Guid> InsertDeviceAsync(DeviceInfo deviceInfo, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            Boolean isTransactionSet = false;
            MySqlConnection conn = null;

            using (new StoreStatisticsOperator(transactionName, "InsertDevice"))

            {
                try
                {
                    // Validation happens before any connection is fetched, so invalid input never
                    // opens a connection.
                    if (deviceInfo == null || string.IsNullOrEmpty(deviceInfo.DeviceIdentifier))
                    {
                        throw new DomainException(DomainExceptionType.OperationFailed, "deviceInfo can't be null and has to be set DeviceIdentifier");
                    }

                    if (deviceInfo.OwnerContext_Domain == Guid.Empty || deviceInfo.OwnerContext_User == Guid.Empty)
                    {
                        throw new DomainException(DomainExceptionType.OperationFailed, "Domain or User not found");
                    }
                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    MySqlTransaction tran = connTran.Item2;

                    bool needToCreateDevice = false;
                    // Example: if user A already registered identifier X, then user B inserting X
                    // finds the existing Guid here. The t_device insert is skipped, and only B's
                    // link row is added.
                    using (MySqlCommand cmd = new MySqlCommand("select Guid from t_device where DeviceIdentifier = @DeviceIdentifier", conn, tran))
                    {
                        cmd.Parameters.Add(new MySqlParameter("@DeviceIdentifier", deviceInfo.DeviceIdentifier));
                        using (DbDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            if (await reader.ReadAsync())
                            {
                                var storedGuid = reader.GetGuid(0);
                                if (deviceInfo.Guid == null)
                                {
                                    // Ok if null we just want to set, and it self find device and return it to be updated if it exist
                                    deviceInfo.Guid = storedGuid;
                                }
                                else if (storedGuid != deviceInfo.Guid)
                                {
                                    // The stored Guid wins over the caller's, so the link row
                                    // always points at the existing device record.
                                    deviceInfo.Guid = storedGuid;
                                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, $"deviceInfo Guid mismatch, set it to storedGuid: device={deviceInfo.DeviceIdentifier}, guid={deviceInfo.Guid}, storedGuid={storedGuid}");
                                }
                            }
                            else
                            {
                                // Generate a new guid only for a new device
                                deviceInfo.Guid = Guid.NewGuid();
                                needToCreateDevice = true;
                            }
                        }
                    }
                    // The existence check and the insert are separate statements on the same
                    // connection and transaction.
                    if (needToCreateDevice)
                    {
                        using (MySqlCommand cmd = new MySqlCommand("insert into t_device(Guid, DeviceIdentifier) values (@Guid, @DeviceIdentifier)", conn, tran))
                        {
                            cmd.Parameters.Add(new MySqlParameter("@Guid", deviceInfo.Guid.Value.ToByteArray()));
                            cmd.Parameters.Add(new MySqlParameter("@DeviceIdentifier", deviceInfo.DeviceIdentifier));
                            var rows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            if (rows != 1)
                            {
                                throw new DomainException(DomainExceptionType.OperationFailed, "insert operation didn't affect no one row");
                            }
                        }
                    }

                    // None and DeviceIdentifier are passed in the key list, and User and Device
                    // are supplied as extra byte-array column values. Domain is validated above
                    // but is not among these extra values.
                    var cmdValuesInfo = deviceInfo.GetInsertBaseString("t_user_device", null, new List<DeviceInfo.DeviceInfoKeys>() { DeviceInfo.DeviceInfoKeys.None, DeviceInfo.DeviceInfoKeys.DeviceIdentifier }, null,
                        new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>("User", deviceInfo.OwnerContext_User.ToByteArray()),
                        new KeyValuePair<string, object>("Device", deviceInfo.Guid.Value.ToByteArray())
                        });


                    using (MySqlCommand cmd = new MySqlCommand(cmdValuesInfo.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(cmdValuesInfo.Item2.ToArray());
                        var rows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        // A duplicate link or any other result that is not exactly one row ends in
                        // a DomainException. A MySqlException, such as a key violation, is wrapped
                        // the same way.
                        if (rows != 1)
                        {
                            throw new DomainException(DomainExceptionType.OperationFailed, "insert operation didn't affect no one row");
                        }
                    }

                    return deviceInfo.Guid.Value;
                }
                catch (DomainException domEx)
                {
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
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
        /// Removes one user's link to a device from t_user_device, leaving the t_device row in
        /// place. No row count is checked, so deleting a link that does not exist completes without
        /// error.
        /// </summary>
        public async Task DeleteDeviceAsync(Guid userGuid, Guid deviceGuid, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "DeleteGroup"))

            {
                Boolean isTransactionSet = false;
                MySqlConnection conn = null;
                MySqlTransaction tran = null;
                try
                {
                    var queryValueInfo = MariaDBHelpers.GetDeleteBaseString("t_user_device", "Device", deviceGuid);
                    // The helper's delete string filters on Device. Appending the User condition
                    // restricts the delete to this user's link only.
                    string cmdStr = queryValueInfo.Item1 + " and User=@User";
                    var pars = new List<MySqlParameter>();
                    // The helper returns a single parameter for the Device value, which is
                    // combined here with the @User parameter.
                    pars.Add(queryValueInfo.Item2);
                    pars.Add(new MySqlParameter("@User", userGuid.ToByteArray()));

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(cmdStr, conn, tran))
                    {
                        cmd.Parameters.AddRange(pars.ToArray());
                        int rows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException domEx)
                {
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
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

        /// <summary>
        /// Opens a connection with no transaction name, pings the server, then closes and disposes
        /// that connection itself. The result is the Ping return value.
        /// </summary>
        public async Task<bool> PingAsync()
        {
            using (new StoreStatisticsOperator(null, "Ping"))
            {
                bool result = false;
                try
                {
                    // With a null transaction name the connection is not shared, so it is released
                    // right here rather than in a finally block.
                    var connTran = GetConn(null);
                    result = connTran.Item1.Ping();
                    await connTran.Item1.CloseAsync();
                    connTran.Item1.Dispose();
                }
                catch (DomainException domEx)
                {
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
                }

                return result;
            }
        }

        #region RegistrationLink
        /// <summary>
        /// Looks up a registration link by its Code. Returns null when no row matches.
        /// </summary>
        public async Task<RegistrationLink> GetRegistrationLinkAsync(string code, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            RegistrationLink ret = null;
            Boolean isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "GetRegistrationLink"))
            {
                try
                {
                    Dictionary<RegistrationLink.RegistrationLinkKeys, int> columnMapping;
                    // The generic overload maps each RegistrationLinkKeys value to its column
                    // ordinal, rather than mapping string column names.
                    var cmdStr = MariaDBHelpers.GetSelectBaseString<RegistrationLink.RegistrationLinkKeys>("t_registration_link", out columnMapping);

                    List<MySqlParameter> pars = new List<MySqlParameter>();

                    // The column name comes from the enum member's name, so renaming Code in the
                    // enum also changes the SQL column it queries.
                    cmdStr.AppendFormat(" and {0} = @code", RegistrationLink.RegistrationLinkKeys.Code.ToString());
                    pars.Add(new MySqlParameter("@code", code));

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(cmdStr.ToString(), conn, tran))
                    {
                        cmd.Parameters.AddRange(pars.ToArray());
                        using (MySqlDataReader reader = (MySqlDataReader)(await cmd.ExecuteReaderAsync().ConfigureAwait(false)))
                        {
                            // Every matching row is parsed into a fresh object. If several rows
                            // shared a code, the last row read would be returned.
                            while (await reader.ReadAsync())
                            {
                                ret = new RegistrationLink();
                                await ret.ParseReaderRowToModel(reader, columnMapping);
                            }
                        }
                        return ret;
                    }
                }
                catch (DomainException domEx)
                {
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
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
        /// Inserts one registration link built from all of the object's insert columns. Exactly one
        /// affected row is required.
        /// </summary>
        public async Task InsertRegistrationLinkAsync(RegistrationLink registrationLink, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            Boolean isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "InsertRegistrationLink"))

            {
                try
                {
                    // The SQL and parameters are built before the connection is fetched, so a
                    // build failure leaves conn null.
                    var valueInfo = registrationLink.GetInsertBaseString("t_registration_link");

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(valueInfo.Item1, conn, tran))
                    {
                        cmd.Parameters.AddRange(valueInfo.Item2.ToArray());
                        int rows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        if (rows != 1)
                        {
                            throw new DomainException(DomainExceptionType.OperationFailed, "Insert operation didn't affect no one row");
                        }
                        return;
                    }
                }
                catch (DomainException domEx)
                {
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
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
        /// Deletes the link with the given code. Unlike DeleteDeviceAsync, an unknown code affects
        /// zero rows and raises a DomainException.
        /// </summary>
        public async Task DeleteRegistrationLinkAsync(string code, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            Boolean isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "DeleteRegistrationLink"))

            {
                try
                {
                    // The helper builds a delete keyed on the Code column, together with its
                    // single parameter.
                    var queryValueInfo = MariaDBHelpers.GetDeleteBaseString("t_registration_link", RegistrationLink.RegistrationLinkKeys.Code.ToString(), code);

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(queryValueInfo.Item1, conn, tran))
                    {
                        cmd.Parameters.Add(queryValueInfo.Item2);
                        int rows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        if (rows != 1)
                        {
                            throw new DomainException(DomainExceptionType.OperationFailed, "Delete operation didn't affect no one row");
                        }
                        return;
                    }
                }
                catch (DomainException domEx)
                {
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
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
        /// Purges every registration link whose ValidTo is at or before the current UTC time. Zero
        /// deleted rows is not an error.
        /// </summary>
        public async Task DeleteAllInvalidRegistrationLinksAsync(string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {

            Boolean isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction tran = null;

            using (new StoreStatisticsOperator(transactionName, "DeleteAllInvalidRegistrationLinks"))

            {
                try
                {
                    string cmdStr = $"delete from t_registration_link where ValidTo <= @utcDate";

                    isTransactionSet = IsTransactionSet(transactionName);
                    var connTran = GetConn(transactionName);
                    conn = connTran.Item1;
                    tran = connTran.Item2;
                    using (MySqlCommand cmd = new MySqlCommand(cmdStr, conn, tran))
                    {
                        // The cutoff is DateTime.UtcNow, so ValidTo values must be stored in UTC
                        // for this comparison to expire the right rows.
                        cmd.Parameters.AddWithValue("@utcDate", System.DateTime.UtcNow);

                        // The affected-row count is not used, so any number of deletions,
                        // including none, completes normally.
                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
                catch (DomainException domEx)
                {
                    throw domEx;
                }
                catch (MySqlException sqlEx)
                {
                    throw new DomainException(DomainExceptionType.OperationFailed, sqlEx);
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
    }
}
