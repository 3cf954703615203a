/*
 * Serves store reads and device updates for a MariaDB backend through a set of table wrapper
 * objects, which the constructor builds with a reference to this instance, the shared logger and
 * the store configuration. View wrappers also receive the tables they are built from. Connections
 * and transactions come from a delegate supplied at construction, selected by a transaction name
 * that the public methods pass down to the table wrappers. Reads filter rows with predicates and
 * map them into API models, while device updates run SQL on a connection and then bring the
 * wrapped rows in line. The read methods and the shared update routine time themselves and turn
 * MySqlException into a DomainException with STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData : I_DS_API_InternalStore
    {
        //Transactions names map
        private ReaderWriterLockSlim m_transactionDirectoryLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps a transaction name to its transaction, its connection and a flag.
        /// m_transactionDirectoryLock is the ReaderWriterLockSlim paired with it, which allows many
        /// concurrent readers or a single writer.
        /// </summary>
        private readonly Dictionary<string, Tuple<MySqlTransaction, MySqlConnection, bool>> m_transactionDirectory = new Dictionary<string, Tuple<MySqlTransaction, MySqlConnection, bool>>();

        //Functions references
        private Func<string, bool, Tuple<MySqlConnection, MySqlTransaction>> m_GetConn;

        //Loggers
        private ILogger m_Logger;

        //Table references
        private Table_CAddressType m_Table_CAddressType;
        private Table_CApplication m_Table_CApplication;
        private Table_CAuthType m_Table_CAuthType;
        private Table_CAuthTypePolicyDefault m_Table_CAuthTypePolicyDefault;
        private Table_CContactType m_Table_CContactType;
        private Table_CDomainState m_Table_CDomainState;
        private Table_CGroupState m_Table_CGroupState;
        private Table_CLimitationDefault m_Table_CLimitationDefault;
        private Table_CPermission m_Table_CPermission;
        private Table_CPermissionGroup m_Table_CPermissionGroup;
        private Table_CPermissionState m_Table_CPermissionState;
        private Table_CRole m_Table_CRole;
        private Table_CUserState m_Table_CUserState;
        private Table_TDevice m_Table_TDevice;
        private Table_TDomain m_Table_TDomain;
        private Table_TDomainAddress m_Table_TDomainAddress;
        private Table_TDomainAuthTypePolicy m_Table_TDomainAuthTypePolicy;
        private Table_TDomainContact m_Table_TDomainContact;
        private Table_TDomainContactData m_Table_TDomainContactData;
        private Table_TDomainGroupRole m_Table_TDomainGroupRole;
        private Table_TDomainLimitation m_Table_TDomainLimitation;
        private Table_TDomainRolePermissionsDefault m_Table_TDomainRolePermissionsDefault;
        private Table_TDomainRolePermissionsLimit m_Table_TDomainRolePermissionsLimit;
        private Table_TDomainUserRole m_Table_TDomainUserRole;
        private Table_TGroup m_Table_TGroup;
        private Table_TGroupGroup m_Table_TGroupGroup;
        private Table_TGroupPermissionsDiff m_Table_TGroupPermissionsDiff;
        private Table_TRegistrationLink m_Table_TRegistrationLink;
        private Table_TResetLink m_Table_TResetLink;
        private Table_TRolePermissionsDefault m_Table_TRolePermissionsDefault;
        private Table_TRolePermissionsLimit m_Table_TRolePermissionsLimit;
        private Table_TToken m_Table_TToken;
        private Table_TUser m_Table_TUser;
        private Table_TUserAuth m_Table_TUserAuth;
        private Table_TUserAuthHistory m_Table_TUserAuthHistory;
        private Table_TUserDevice m_Table_TUserDevice;
        private Table_TUserGroup m_Table_TUserGroup;
        private Table_TUserMetadata m_Table_TUserMetadata;
        private Table_TUserPermissionsDiff m_Table_TUserPermissionsDiff;

        /// <summary>
        /// View wrappers must be built after the tables they depend on, because the constructor
        /// hands them those instances in an array.
        /// </summary>
        private Table_VDevice m_Table_VDevice;
        private Table_VDomainLimitUsed m_Table_VDomainLimitUsed;
        private Table_VGroup m_Table_VGroup;
        private Table_VMetadata m_Table_VMetadata;
        private Table_VUser m_Table_VUser;

        //Registered tables List
        private List<IDbTableBase> m_RegisteredTables;
        /// <summary>
        /// Guards m_RegisteredTables so that registration and the initialization pass cannot
        /// interleave across threads. A table registered while InitAllRegisteredTablesData is
        /// running waits for the lock and is not initialized by that pass.
        /// </summary>
        private object m_RegisteredTablesLock;

        /// <summary>
        /// The registration list and its lock are set up before any table receives this instance.
        /// The plain tables are created first and the view wrappers last, because each dependency
        /// array reads fields that must already be assigned; a dependency created later would
        /// appear in the array as null. For the same reason m_Table_VUser is created before
        /// m_Table_VDomainLimitUsed, which lists it as a dependency.
        /// </summary>
        internal StoreData(
            Func<string, bool, Tuple<MySqlConnection, MySqlTransaction>> getConn,
            ILogger logger,
            StoreModulesConfig storeConfig)
        {
            m_RegisteredTables = new List<IDbTableBase>();
            m_RegisteredTablesLock = new object();

            m_GetConn = getConn;
            m_Logger = logger;

            m_Table_CAddressType = new Table_CAddressType(this, m_Logger, storeConfig);
            m_Table_CApplication = new Table_CApplication(this, m_Logger, storeConfig);
            m_Table_CAuthType = new Table_CAuthType(this, m_Logger, storeConfig);
            m_Table_CAuthTypePolicyDefault = new Table_CAuthTypePolicyDefault(this, m_Logger, storeConfig);
            m_Table_CContactType = new Table_CContactType(this, m_Logger, storeConfig);
            m_Table_CDomainState = new Table_CDomainState(this, m_Logger, storeConfig);
            m_Table_CGroupState = new Table_CGroupState(this, m_Logger, storeConfig);
            m_Table_CLimitationDefault = new Table_CLimitationDefault(this, m_Logger, storeConfig);
            m_Table_CPermission = new Table_CPermission(this, m_Logger, storeConfig);
            m_Table_CPermissionGroup = new Table_CPermissionGroup(this, m_Logger, storeConfig);
            m_Table_CPermissionState = new Table_CPermissionState(this, m_Logger, storeConfig);
            m_Table_CRole = new Table_CRole(this, m_Logger, storeConfig);
            m_Table_CUserState = new Table_CUserState(this, m_Logger, storeConfig);
            m_Table_TDevice = new Table_TDevice(this, m_Logger, storeConfig);
            m_Table_TDomain = new Table_TDomain(this, m_Logger, storeConfig);
            m_Table_TDomainAddress = new Table_TDomainAddress(this, m_Logger, storeConfig);
            m_Table_TDomainAuthTypePolicy = new Table_TDomainAuthTypePolicy(this, m_Logger, storeConfig);
            m_Table_TDomainContact = new Table_TDomainContact(this, m_Logger, storeConfig);
            m_Table_TDomainContactData = new Table_TDomainContactData(this, m_Logger, storeConfig);
            m_Table_TDomainGroupRole = new Table_TDomainGroupRole(this, m_Logger, storeConfig);
            m_Table_TDomainLimitation = new Table_TDomainLimitation(this, m_Logger, storeConfig);
            m_Table_TDomainRolePermissionsDefault = new Table_TDomainRolePermissionsDefault(this, m_Logger, storeConfig);
            m_Table_TDomainRolePermissionsLimit = new Table_TDomainRolePermissionsLimit(this, m_Logger, storeConfig);
            m_Table_TDomainUserRole = new Table_TDomainUserRole(this, m_Logger, storeConfig);
            m_Table_TGroup = new Table_TGroup(this, m_Logger, storeConfig);
            m_Table_TGroupGroup = new Table_TGroupGroup(this, m_Logger, storeConfig);
            m_Table_TGroupPermissionsDiff = new Table_TGroupPermissionsDiff(this, m_Logger, storeConfig);
            m_Table_TRegistrationLink = new Table_TRegistrationLink(this, m_Logger, storeConfig);
            m_Table_TResetLink = new Table_TResetLink(this, m_Logger, storeConfig);
            m_Table_TRolePermissionsDefault = new Table_TRolePermissionsDefault(this, m_Logger, storeConfig);
            m_Table_TRolePermissionsLimit = new Table_TRolePermissionsLimit(this, m_Logger, storeConfig);
            m_Table_TToken = new Table_TToken(this, m_Logger, storeConfig);
            m_Table_TUser = new Table_TUser(this, m_Logger, storeConfig);
            m_Table_TUserAuth = new Table_TUserAuth(this, m_Logger, storeConfig);
            m_Table_TUserAuthHistory = new Table_TUserAuthHistory(this, m_Logger, storeConfig);
            m_Table_TUserDevice = new Table_TUserDevice(this, m_Logger, storeConfig);
            m_Table_TUserGroup = new Table_TUserGroup(this, m_Logger, storeConfig);
            m_Table_TUserMetadata = new Table_TUserMetadata(this, m_Logger, storeConfig);
            m_Table_TUserPermissionsDiff = new Table_TUserPermissionsDiff(this, m_Logger, storeConfig);
            
            m_Table_VDevice = new Table_VDevice(
                this,
                m_Logger,
                storeConfig,
                new IDbTableBase[] { m_Table_TUserDevice, m_Table_TDevice, m_Table_TUser });
            m_Table_VUser = new Table_VUser(
                this,
                m_Logger,
                storeConfig,
                new IDbTableBase[] { m_Table_TUser, m_Table_TDomainUserRole, m_Table_TDomain });
            m_Table_VDomainLimitUsed = new Table_VDomainLimitUsed(
                this,
                m_Logger,
                storeConfig,
                new IDbTableBase[] { m_Table_TDomainLimitation, m_Table_TDomainAddress, m_Table_TDomainContactData, m_Table_TGroup, m_Table_TUserMetadata, m_Table_VUser, m_Table_TUser, m_Table_TDomainUserRole, m_Table_TUserGroup, m_Table_TDomainGroupRole, m_Table_TGroupGroup });
            m_Table_VGroup = new Table_VGroup(
                this,
                m_Logger,
                storeConfig,
                new IDbTableBase[] { m_Table_TGroup, m_Table_TDomainGroupRole, m_Table_TDomain });
            m_Table_VMetadata = new Table_VMetadata(
                this,
                m_Logger,
                storeConfig,
                new IDbTableBase[] { m_Table_TUserMetadata, m_Table_CApplication, m_Table_TUser });
        }

        /// <summary>
        /// Calls InitCurrentData(null) on every registered table in registration order and holds
        /// the lock for the whole pass. If nothing is registered, it does nothing.
        /// </summary>
        internal void InitAllRegisteredTablesData()
        {
            lock (m_RegisteredTablesLock)
            {
                foreach (IDbTableBase item in m_RegisteredTables)
                {
                    item.InitCurrentData(null);
                }
            }
        }

        /// <summary>
        /// Appends without checking for duplicates, so a table registered twice is also initialized
        /// twice by InitAllRegisteredTablesData.
        /// </summary>
        internal void RegisterTable(IDbTableBase table)
        {
            lock (m_RegisteredTablesLock)
            {
                m_RegisteredTables.Add(table);
            }
        }
        /// <summary>
        /// Supply connection and transaction from directory or create new
        /// </summary>
        /// <param name="transactionName">Name of transaction, provided from domain to determine which transaction to use or that the new should be created, here</param>
        internal Tuple<MySqlConnection, MySqlTransaction> GetConn(string transactionName)
        {
            // Passes true as the delegate's second argument; PrepareConn differs only by passing
            // false.
            return m_GetConn(transactionName, true);
        }
        /// <summary>
        /// Just prepare connection fo transaction, no data will be fetched
        /// </summary>
        internal Tuple<MySqlConnection, MySqlTransaction> PrepareConn(string transactionName)
        {
            return m_GetConn(transactionName, false);
        }
        /// <summary>
        /// Returns a model holding only Id and Name for the application with the given id, or null
        /// when no row matches. If several rows match, only the first one is used.
        /// </summary>
        public async Task<ApplicationInfo> GetApplicationInfoAsync(
            uint id,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator_MariaDbCacheLayerCall statOperator = new StoreStatisticsOperator_MariaDbCacheLayerCall(
                transactionName,
                "GetApplicationInfo",
                auditMessageCtx))
            {
                // Start here and Stop in the finally block use the same label and optional debug
                // id, so the measurement is closed on a normal return and on every exception. A
                // null auditMessageCtx just yields a null id.
                TimePerformanceVer2.GetInstance.Start(
                    auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
                    "StoreMariaDB.GetApplicationInfo");

                try
                {
                    ApplicationInfo app = null;

                    // The predicate runs inside the table wrapper under the given transaction
                    // name, and FirstOrDefault turns an empty result into null.
                    TableData_CApplication m = (await m_Table_CApplication.GetData_TryGetTransaction(
                        transactionName,
                        auditMessageCtx,
                        x =>
                            x.Id == id
                    )).FirstOrDefault();
                    if (m != null)
                    {
                        app = new ApplicationInfo
                        {
                            Id = m.Id,
                            Name = m.Name
                        };
                    }

                    return app;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException my)
                {
                    // Driver errors are rethrown as STORE_ERROR with the MySqlException passed to
                    // the DomainException. A DomainException passes through the catch above with
                    // its type unchanged.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, my);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(
                        auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
                        "StoreMariaDB.GetApplicationInfo");
                }
            }
        }
        /// <summary>
        /// Returns devices from the VDevice view, filtered by any combination of domain, user and
        /// application. A null Guid, or a null or empty application, drops that criterion. With no
        /// criteria at all, every row is returned. For example, a domainGuid with a null userGuid
        /// and an application of "" gives one predicate, which matches that domain's rows for all
        /// users and applications.
        /// </summary>
        public async Task<List<DeviceInfo>> GetUserDevicesAsync(
            Guid? domainGuid,
            Guid? userGuid,
            string application,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (StoreStatisticsOperator_MariaDbCacheLayerCall statOperator = new StoreStatisticsOperator_MariaDbCacheLayerCall(
                transactionName,
                "GetUserDevices",
                auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(
                    auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
                    "StoreMariaDB.GetUserDevices");

                // Created before the try block, so a call that matches no row returns an empty
                // list rather than null.
                List<DeviceInfo> ret = new List<DeviceInfo>();
                try
                {
                    // The predicates are combined with AND. All over an empty list is true, which
                    // is why an unfiltered call keeps every row.
                    List<Predicate<TableData_VDevice>> filter = new List<Predicate<TableData_VDevice>>();
                    if (domainGuid.HasValue)
                    {
                        filter.Add(x =>
                            x.Domain == domainGuid.Value
                        );
                    }
                    if (userGuid.HasValue)
                    {
                        filter.Add(x =>
                            x.User == userGuid.Value
                        );
                    }
                    if (!string.IsNullOrEmpty(application))
                    {
                        filter.Add(x =>
                            x.Application == application
                        );
                    }

                    foreach (TableData_VDevice m in await m_Table_VDevice.GetData_TryGetTransaction(
                        transactionName,
                        auditMessageCtx,
                        x =>
                            filter.All(f => f(x))
                    ))
                    {
                        // Copies each view row field by field, moving the view's Domain and User
                        // into the OwnerContext properties.
                        DeviceInfo di = new DeviceInfo
                        {
                            Application = m.Application,
                            Description = m.Description,
                            DeviceIdentifier = m.DeviceIdentifier,
                            Enable = m.Enable,
                            Guid = m.Guid,
                            LastActivity = m.LastActivity,
                            Platform = m.Platform,
                            Registered = m.Registered,
                            ValidTill = m.ValidTill,

                            OwnerContext_Domain = m.Domain,
                            OwnerContext_User = m.User
                        };

                        ret.Add(di);
                    }

                    return ret;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException my)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, my);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(
                        auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
                        "StoreMariaDB.GetUserDevices");
                }
            }
        }
        /// <summary>
        /// Writes the selected fields through UpdateDeviceAsync_Internal and then calls
        /// RegisterTransactionOrEnforceDataRefresh on the TUserDevice wrapper. That second step
        /// runs only if the write did not throw. Unlike UpdateDeviceLastActivityAsync, this method
        /// does not patch any VDevice rows itself.
        /// </summary>
        public async Task UpdateDeviceAsync(DeviceInfo deviceInfo, List<DeviceInfo.DeviceInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            await UpdateDeviceAsync_Internal(deviceInfo, keysToUpdate, transactionName, auditMessageCtx);

            m_Table_TUserDevice.RegisterTransactionOrEnforceDataRefresh(
                transactionName,
                auditMessageCtx);
        }
        /// <summary>
        /// Updates only LastActivity and ValidTill, and chooses the keys from whichever of the two
        /// are set. When neither is set, nothing is written and no wrapper is touched. After the
        /// database write, it patches the matching rows held by the TUserDevice and VDevice
        /// wrappers directly.
        /// </summary>
        public async Task UpdateDeviceLastActivityAsync(
            DeviceInfo deviceInfo,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            if (deviceInfo.LastActivity.HasValue || deviceInfo.ValidTill.HasValue)
            {
                // Example: with LastActivity set and ValidTill null, the list is [LastActivity].
                // The ?? in both patches then leaves each row's ValidTill as it was.
                List<DeviceInfo.DeviceInfoKeys> keysToUpdate = new List<DeviceInfo.DeviceInfoKeys>();
                if (deviceInfo.LastActivity.HasValue)
                {
                    keysToUpdate.Add(DeviceInfo.DeviceInfoKeys.LastActivity);
                }
                if (deviceInfo.ValidTill.HasValue)
                {
                    keysToUpdate.Add(DeviceInfo.DeviceInfoKeys.ValidTill);
                }
                await UpdateDeviceAsync_Internal(deviceInfo, keysToUpdate, transactionName, auditMessageCtx);

                // TUserDevice rows are matched on User, Device and Application, the same composite
                // key the UPDATE uses. The view exposes the device id as Guid, so the VDevice
                // predicate below compares x.Guid instead of x.Device.
                await m_Table_TUserDevice.UpdatePublicStateData(
                    x => 
                        x.User == deviceInfo.OwnerContext_User && 
                        x.Device == deviceInfo.Guid &&
                        x.Application == deviceInfo.Application,
                    x => 
                    {
                        x.LastActivity = deviceInfo.LastActivity ?? x.LastActivity;
                        x.ValidTill = deviceInfo.ValidTill ?? x.ValidTill;
                    },
                    transactionName,
                    auditMessageCtx);
                await m_Table_VDevice.UpdatePublicStateData(
                    x => 
                        x.User == deviceInfo.OwnerContext_User && 
                        x.Guid == deviceInfo.Guid &&
                        x.Application == deviceInfo.Application,
                    x => 
                    {
                        x.LastActivity = deviceInfo.LastActivity ?? x.LastActivity;
                        x.ValidTill = deviceInfo.ValidTill ?? x.ValidTill;
                    },
                    transactionName,
                    auditMessageCtx);
            }
        }

        /// <summary>
        /// Runs one UPDATE on t_user_device for the listed keys, using the connection and
        /// transaction that belong to transactionName. A null or empty key list makes the call a
        /// no-op that still acquires and releases a connection. In that case deviceInfo is not
        /// checked, so even a null deviceInfo passes. DeviceIdentifier is rejected as a key before
        /// any SQL is built.
        /// </summary>
        private async Task UpdateDeviceAsync_Internal(DeviceInfo deviceInfo, List<DeviceInfo.DeviceInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            bool isTransactionSet = false;
            MySqlConnection conn = null;
            MySqlTransaction transaction = null;
            using (StoreStatisticsOperator_BothCallTogether statOperator = new StoreStatisticsOperator_BothCallTogether(
                transactionName,
                "UpdateDevice",
                auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(
                    auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
                    "StoreMariaDB.UpdateDevice");

                try
                {
                    // Captured before GetConn is called, so the finally block decides from the
                    // state that held when this call started.
                    isTransactionSet = IsTransactionSet(transactionName);
                    var rConn = GetConn(transactionName);
                    conn = rConn.Item1;
                    transaction = rConn.Item2;

                    if (keysToUpdate != null && keysToUpdate.Count > 0)
                    {
                        if (deviceInfo == null)
                        {
                            throw new DomainException(
                                DomainExceptionType.STORE_ERROR,
                                "deviceInfo can't be null");
                        }
                        if (keysToUpdate.Contains(DeviceInfo.DeviceInfoKeys.DeviceIdentifier))
                        {
                            throw new DomainException(
                                DomainExceptionType.STORE_ERROR,
                                "DeviceIdentifier is not possible to change");
                        }

                        // GetUpdateBaseString returns the SQL text and a parameter list keyed on
                        // Guid. A row in t_user_device is identified by User, Device and
                        // Application instead, so the where clause is rewritten and the @Guid
                        // parameter is dropped. The rewrite depends on the generated text
                        // containing exactly "where Guid=@Guid".
                        var command_text = deviceInfo.GetUpdateBaseString("t_user_device", keysToUpdate, DeviceInfo.DeviceInfoKeys.Guid);
                        var updateStr = command_text.Item1.Replace("where Guid=@Guid", "where User=@User and Device=@Device and Application=@Application");
                        var updateParams = command_text.Item2;

                        updateParams.RemoveAll(p => p.ParameterName == "@Guid"); //remove Guid param

                        // The Guids are bound as the 16-byte arrays from ToByteArray. If
                        // deviceInfo.Guid is null, .Value throws InvalidOperationException, and
                        // neither catch block converts that exception into a DomainException.
                        updateParams.Add(new MySqlParameter("@User", deviceInfo.OwnerContext_User.ToByteArray()));
                        updateParams.Add(new MySqlParameter("@Device", deviceInfo.Guid.Value.ToByteArray()));
                        updateParams.Add(new MySqlParameter("@Application", deviceInfo.Application));

                        using (MySqlCommand cmd = new MySqlCommand(updateStr, conn, transaction))
                        {
                            // The command is bound to the transaction when one exists, so the
                            // change becomes durable only when that transaction is committed.
                            cmd.Parameters.AddRange(updateParams.ToArray());

                            int affectedRows = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                            // Exactly one row must change. Zero means no row has that User, Device
                            // and Application, and more than one means the triple matched several
                            // rows. Either case raises STORE_ERROR, which the DomainException
                            // catch rethrows.
                            if (affectedRows != 1)
                            {
                                throw new DomainException(
                                    DomainExceptionType.STORE_ERROR,
                                    "Update operation didn't affect no one row");
                            }
                        }
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (MySqlException my)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, my);
                }
                finally
                {
                    // Closes and disposes the connection only when no named transaction existed at
                    // the start of the call. A connection that belongs to a named transaction
                    // stays open so that later calls under that name can keep using it.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    TimePerformanceVer2.GetInstance.Stop(
                        auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
                        "StoreMariaDB.UpdateDevice");
                }
            }
        }
    }
}
