/*
 * Keeps a process-wide, in-memory copy of every device record, keyed by owning user and device
 * Guid, and writes changes through to the store provider. The single instance loads all devices
 * from the store when first requested. After that, reads are answered from the dictionary under a
 * ReaderWriterLockSlim, while adds, updates and deletes change the dictionary under the write lock
 * and then call the store and the audit rules. Most public calls first run a cleanup that deletes
 * devices whose ValidTill has passed. Last-activity refreshes can be deferred: they stamp a due
 * time on the entry, and UpdateDbDeviceEvent later queues the database write through
 * LazyOperationManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.ErrorMessages;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Store.LazyOperations;
using System.Configuration;
using RALROVO.Domain2.Shared.ExchangeModel;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Store.Events;

namespace RALROVO.Domain2.Store.Cache
{
    /// <summary>
    /// One instance per process, obtained through GetInstance; the private constructor keeps other
    /// code from building a second dictionary that would drift from the first.
    /// </summary>
    internal class DeviceCache
    {
        /// <summary>
        /// Milliseconds read from CacheCheckElementsValidity; the constructor rejects zero or
        /// negative values.
        /// </summary>
        private TimeSpan m_CleaningPeriod;
        /// <summary>
        /// Set to now plus the cleaning period when the cache is built.
        /// </summary>
        private DateTime m_NextCleaning;
        /// <summary>
        /// Key is (OwnerContext_User, device Guid). Value holds the cached DeviceInfo and a due
        /// time for a deferred LastActivity/ValidTill store write; DateTime.MinValue means no write
        /// is pending.
        /// </summary>
        private Dictionary<Tuple<Guid, Guid>, Tuple<DeviceInfo, DateTime>> m_DeviceCache;
        /// <summary>
        /// Guards m_DeviceCache after construction; the methods below read or change the dictionary
        /// only inside one of its read, upgradeable or write sections.
        /// </summary>
        private ReaderWriterLockSlim m_CacheLock;
        private static object m_constructorLock = new object();
        private static DeviceCache m_Instance;

        /// <summary>
        /// Lazily creates the single instance under m_constructorLock, so concurrent first calls
        /// build only one. If the constructor throws, m_Instance stays null and the next call tries
        /// again, rereading the configuration and reloading the devices.
        /// </summary>
        public static DeviceCache GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_Instance == null)
                {
                    m_Instance = new DeviceCache();
                }
            }
            return m_Instance;
        }

        /// <summary>
        /// True while one CleanIfNeeded pass is running; read and written only under
        /// m_CleanIfNeededRunningLock.
        /// </summary>
        private bool m_CleanIfNeededRunning = false;
        /// <summary>
        /// Added to the current UTC time to give a device its new ValidTill; a setting of 30 days
        /// makes a device touched now expire 30 days later.
        /// </summary>
        private TimeSpan m_DeviceValidTillShift;
        /// <summary>
        /// Columns written for a last-activity refresh, whether deferred or immediate: LastActivity
        /// and ValidTill.
        /// </summary>
        private List<DeviceInfo.DeviceInfoKeys> m_UpdateDbDeviceLastActivityColumns;

        /// <summary>
        /// Signature matches a System.Timers.Timer Elapsed handler. Finds entries whose due time
        /// has passed, queues a store update of LastActivity and ValidTill for each, and clears
        /// their due time so each is queued once. For example, a refresh at time t sets the due
        /// time to t+30s; a tick at t+31s queues the write, while a tick at t+20s does nothing.
        /// </summary>
        internal void UpdateDbDeviceEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            //this method is running under a foreign thread!!! take care.
            m_CacheLock.EnterUpgradeableReadLock();
            try
            {
                // The upgradeable lock lets other readers continue during the scan. ToArray
                // materialises the matches, so the dictionary can be changed below without
                // breaking an active enumeration.
                var deviceToUpdateDbCopies = m_DeviceCache.Where(x => x.Value.Item2 != DateTime.MinValue && x.Value.Item2 < DateTime.UtcNow).ToArray();
                if (deviceToUpdateDbCopies.Length > 0)
                {
                    // The upgrade to the write lock happens only when something is due, so an idle
                    // tick does not block readers.
                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        //from cache
                        foreach (var deviceToUpdateDb in deviceToUpdateDbCopies)
                        {
                            // The queued action captures this copy rather than the cached object,
                            // which UpdateDeviceLastActivity keeps changing in place.
                            var deviceInfoCopy = deviceToUpdateDb.Value.Item1.Copy();
                            LazyOperationManager.AddAction((lazyTransactionName) =>
                            {
                                StoreProvider.GetProvider().GetStore().UpdateDeviceAsync(deviceInfoCopy, m_UpdateDbDeviceLastActivityColumns, lazyTransactionName).Wait();
                            });
                            // The entry keeps its DeviceInfo, but its due time goes back to
                            // MinValue so that a later refresh can schedule a new write.
                            m_DeviceCache[deviceToUpdateDb.Key] = new Tuple<DeviceInfo, DateTime>(deviceToUpdateDb.Value.Item1, DateTime.MinValue);
                        }
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                m_CacheLock.ExitUpgradeableReadLock();
            }
        }

        private object m_CleanIfNeededRunningLock = new object();

        /// <summary>
        /// Reads two settings, builds the empty dictionary, then loads every device from the store.
        /// Any failure while reading the settings, such as a missing key, non-numeric text or a
        /// non-positive period, surfaces as a DomainException of type ConfigFileError.
        /// </summary>
        private DeviceCache()
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            //cleaning period
            try
            {
                // The setting is in milliseconds: "60000" gives a period of 60 seconds.
                m_CleaningPeriod = new TimeSpan(0, 0, 0, 0, int.Parse(configuration.AppSettings.Settings["CacheCheckElementsValidity"].Value));
                if (m_CleaningPeriod <= TimeSpan.Zero)
                {
                    // Thrown inside the try, so it is also wrapped into the ConfigFileError
                    // exception below.
                    throw new ArgumentOutOfRangeException("Cleaning period must be greater than zero.");
                }

                // The setting is a whole number of days and is not range checked.
                m_DeviceValidTillShift = new TimeSpan(int.Parse(configuration.AppSettings.Settings["Store.DeviceValidTillShiftDays"].Value), 0, 0, 0);
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.ConfigFileError, "Error during device cache init!", ex);
            }

            m_CacheLock = new ReaderWriterLockSlim();
            m_DeviceCache = new Dictionary<Tuple<Guid, Guid>, Tuple<DeviceInfo, DateTime>>();
            m_NextCleaning = DateTime.UtcNow.Add(m_CleaningPeriod);

            //devices to update
            I_DS_API_InternalStore store = StoreProvider.GetProvider().GetStore();
            // Passing null for both filters loads every user's devices. The constructor blocks on
            // Result, so the first GetInstance call waits for the whole load.
            Task<List<DeviceInfo>> deviceListTask = store.GetUserDevicesAsync(null, null);
            foreach (DeviceInfo deviceInfo in deviceListTask.Result)
            {
                // Loaded entries start with no pending write. Dictionary.Add throws if two loaded
                // devices share the same user and Guid pair, and Guid.Value throws for a device
                // with a null Guid.
                m_DeviceCache.Add(new Tuple<Guid, Guid>(deviceInfo.OwnerContext_User, deviceInfo.Guid.Value), new Tuple<DeviceInfo, DateTime>(deviceInfo, DateTime.MinValue));
            }

            m_UpdateDbDeviceLastActivityColumns = new List<DeviceInfo.DeviceInfoKeys> { DeviceInfo.DeviceInfoKeys.LastActivity, DeviceInfo.DeviceInfoKeys.ValidTill };
        }

        /// <summary>
        /// Deletes every cached device whose ValidTill is earlier than now, removing it from the
        /// store and the cache and writing an audit entry. Callers that find a pass already running
        /// return at once without waiting, so they may still see expired devices.
        /// </summary>
        private async Task CleanIfNeeded(bool doItLazily)
        {
            //only the first call is executed, others are discarded
            bool cleaningSupposetoBeDone = false;
            lock (m_CleanIfNeededRunningLock)
            {
                if (!m_CleanIfNeededRunning)
                {
                    m_CleanIfNeededRunning = true;
                    cleaningSupposetoBeDone = true;
                }
            }

            if (cleaningSupposetoBeDone)
            {
                m_CacheLock.EnterUpgradeableReadLock();
                try
                {
                    //Lazy is ignored!
                    var devicesToUpdate = m_DeviceCache.Where(x => x.Value.Item1.ValidTill != null && x.Value.Item1.ValidTill < DateTime.UtcNow).ToArray();
                    // Devices with a null ValidTill never expire here, and the write lock is taken
                    // only when something has expired.
                    if (devicesToUpdate.Length > 0)
                    {
                        // The store calls are waited on synchronously while the write lock is held.
                        // ReaderWriterLockSlim has thread affinity, so the lock must be released on
                        // the thread that entered it.
                        m_CacheLock.EnterWriteLock();
                        try
                        {
                            //from cache
                            foreach (var deviceToUpdate in devicesToUpdate)
                            {
                                var deviceInfoCopy = deviceToUpdate.Value.Item1.Copy();
                                // The store delete comes before the cache removal. If it throws,
                                // this device and the rest of the batch stay cached, and the
                                // finally blocks release both locks.
                                StoreProvider.GetProvider().GetStore().DeleteDeviceAsync(deviceToUpdate.Key.Item1, deviceToUpdate.Key.Item2).GetAwaiter().GetResult();
                                m_DeviceCache.Remove(deviceToUpdate.Key);
                                // Written with a fixed AuthServer context and the copy taken
                                // before removal, because timed expiry has no caller context to
                                // pass.
                                StoreRules.InsertAuditDataMessageAsync(new AuditMessageCtx(prmExtensions: (uint)1000, permissionCtx: PermissionDataKeys.PermissionContext.AuthServer, parentLogName: "_EVENT_"), "Device deleted (ValidTill)", null, deviceContext: deviceInfoCopy).GetAwaiter().GetResult();
                            }
                        }
                        finally
                        {
                            m_CacheLock.ExitWriteLock();
                        }
                    }
                }
                finally
                {
                    m_CacheLock.ExitUpgradeableReadLock();
                    // The flag is cleared only after the locks are released, also when a delete
                    // threw, so later cleanings still run.
                    lock (m_CleanIfNeededRunningLock)
                    {
                        m_CleanIfNeededRunning = false;
                    }
                }
            }
        }

        /// <summary>
        /// Caller must hold m_CacheLock in read, upgradeable or write mode. Returns the cached
        /// tuple itself, not a copy, or null when the pair is absent.
        /// </summary>
        private Tuple<DeviceInfo, DateTime> GetDeviceInternal_NeedReadLock(Guid userGuid, Guid deviceGuid)
        {
            Tuple<Guid, Guid> key = new Tuple<Guid, Guid>(userGuid, deviceGuid);
            if (m_DeviceCache.ContainsKey(key))
            {
                return m_DeviceCache[key];
            }
            return null;
        }

        /// <summary>
        /// Checks only the cache and skips cleanup, so an expired device that has not yet been
        /// cleaned still counts as existing.
        /// </summary>
        public bool IsDeviceExists(Guid userGuid, Guid deviceGuid)
        {
            m_CacheLock.EnterReadLock();
            try
            {
                return m_DeviceCache.ContainsKey(new Tuple<Guid, Guid>(userGuid, deviceGuid));
            }
            finally
            {
                m_CacheLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the cached object; returns null when the device
        /// is not cached.
        /// </summary>
        public async Task<DeviceInfo> GetDevice(Guid userGuid, Guid deviceGuid)
        {
            using (new StoreStatisticsOperator("", "DEviceCache.GetDevice"))
            {
                await CleanIfNeeded(true);
                m_CacheLock.EnterReadLock();
                try
                {
                    return GetDeviceInternal_NeedReadLock(userGuid, deviceGuid)?.Item1?.Copy();
                }
                finally
                {
                    m_CacheLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// A null argument means no filter on that field. For example, userGuid U with a null
        /// domainGuid returns copies of all of U's devices, and two nulls return every cached
        /// device.
        /// </summary>
        public async Task<List<DeviceInfo>> GetDevices(Guid? userGuid, Guid? domainGuid)
        {
            using (new StoreStatisticsOperator("", "DeviceCache.GetDevices"))
            {
                await CleanIfNeeded(true);
                m_CacheLock.EnterReadLock();
                try
                {
                    return m_DeviceCache.Values.Select(x => x.Item1).Where(x =>
                    {
                        bool rs = true;
                        if (userGuid != null) rs &= (x.OwnerContext_User == userGuid.Value);
                        if (domainGuid != null) rs &= (x.OwnerContext_Domain == domainGuid.Value);
                        return rs;
                    })
                    .Select(x => { return x.Copy(); })
                    .ToList();
                }
                finally
                {
                    m_CacheLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Devices are matched by DeviceIdentifier across all users. If one with the same owner,
        /// application and platform exists, it is only refreshed and its Guid returned. Otherwise
        /// the device is inserted into the store, audited and cached, and its Guid returned.
        /// </summary>
        public async Task<Guid> AddDevice(DeviceInfo deviceInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "DeviceCache.AddDevice"))
            {
                await CleanIfNeeded(true);

                IEnumerable<DeviceInfo> existingDeviceUser = null;
                DeviceInfo existingDeviceUserByAppPlatform;
                m_CacheLock.EnterReadLock();
                try
                {
                    // Lazy query; FirstOrDefault, Count and First below each enumerate it while
                    // the read lock is still held.
                    existingDeviceUser = m_DeviceCache.Values.Where(d => d.Item1.DeviceIdentifier == deviceInfo.DeviceIdentifier).Select(d => d.Item1);
                    // Copied so it can still be used after the read lock is released.
                    existingDeviceUserByAppPlatform = existingDeviceUser.FirstOrDefault(d => d.OwnerContext_User == deviceInfo.OwnerContext_User && d.Application == deviceInfo.Application && d.Platform == deviceInfo.Platform)?.Copy();
                    if (existingDeviceUser.Count() > 0)
                    {
                        // When a device with this identifier already exists, a caller-supplied
                        // Guid must equal the first match's Guid, and a missing Guid is taken from
                        // that match.
                        if ((deviceInfo.Guid != null) && (existingDeviceUser.First().Guid.Value != deviceInfo.Guid))
                        {
                            throw new DomainException(DomainExceptionType.CacheElementExists, "DeviceInfo has filled Guid but his Guid does not match");
                        }
                        if (deviceInfo.Guid == null)
                        {
                            deviceInfo.Guid = existingDeviceUser.FirstOrDefault().Guid.Value;//I can't generate guid if exists
                        }
                    }

                    //prolongValidity becouse existingDeviceUserByAppPlatform object is not in cache
                    if (existingDeviceUserByAppPlatform == null)
                    {
                        // Only new devices get ValidTill here; on the existing-device path it is
                        // set inside UpdateDeviceLastActivity.
                        deviceInfo.ValidTill = DateTime.UtcNow.Add(m_DeviceValidTillShift);
                    }
                }
                finally
                {
                    m_CacheLock.ExitReadLock();
                }

                if (existingDeviceUserByAppPlatform == null)
                {
                    // The store insert and the audit run before the cache write, so if either
                    // throws, the device is not cached.
                    await StoreProvider.GetProvider().GetStore().InsertDeviceAsync(deviceInfo, transactionName);

                    await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Device created", transactionName, deviceToChange: deviceInfo);
                    //here I have copy of the device. The details are equal to persistent store.
                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        var key = new Tuple<Guid, Guid>(deviceInfo.OwnerContext_User, deviceInfo.Guid.Value);
                        // Caches a copy, so later changes to the caller's object do not reach the
                        // cache; no deferred write is pending for the new entry.
                        m_DeviceCache[key] = new Tuple<DeviceInfo, DateTime>(deviceInfo.Copy(), DateTime.MinValue);
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }
                    return deviceInfo.Guid.Value;
                }
                else
                {
                    // Deferred refresh: sets LastActivity and ValidTill in the cache and schedules
                    // the store write about 30 seconds later.
                    await UpdateDeviceLastActivity(existingDeviceUserByAppPlatform.OwnerContext_User, existingDeviceUserByAppPlatform.Guid.Value, DateTime.UtcNow, transactionName, auditMessageCtx, true);
                    return existingDeviceUserByAppPlatform.Guid.Value;
                }
            }
        }

        /// <summary>
        /// Removes the cache entry under the write lock before touching the store, and runs no
        /// cleanup. The store delete and the audit still run when the device was not cached, with a
        /// null device in the audit. When doItLazily is true, both are queued to
        /// LazyOperationManager and this method returns before they run.
        /// </summary>
        public async Task DeleteDevice(Guid userGuid, Guid deviceGuid, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "DeviceCache.DeleteDevice"))
            {
                DeviceInfo deviceToDelete = null;
                m_CacheLock.EnterWriteLock();
                try
                {
                    Tuple<Guid, Guid> key = new Tuple<Guid, Guid>(userGuid, deviceGuid);
                    if (m_DeviceCache.ContainsKey(key))
                    {
                        deviceToDelete = m_DeviceCache[key].Item1.Copy();
                        m_DeviceCache.Remove(key);
                    }
                }
                finally
                {
                    m_CacheLock.ExitWriteLock();
                }

                if (!doItLazily)
                {
                    await StoreProvider.GetProvider().GetStore().DeleteDeviceAsync(userGuid, deviceGuid, transactionName);
                    await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Device deleted", transactionName, deviceContext: deviceToDelete);
                }
                else
                {
                    LazyOperationManager.AddAction((lazyTransactionName) =>
                    {
                        StoreProvider.GetProvider().GetStore().DeleteDeviceAsync(userGuid, deviceGuid, lazyTransactionName).Wait();
                        StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Device deleted", transactionName, deviceContext: deviceToDelete).Wait();
                    });
                }
            }
        }

        /// <summary>
        /// Changes the cached object in place rather than replacing it, and throws IdNotFoundInDS
        /// when the pair is not cached. When doItLazily is true, only a due time is set; otherwise
        /// a copy is written to the store right after the lock is released.
        /// </summary>
        private async Task UpdateDeviceLastActivity(Guid userGuid, Guid deviceGuid, DateTime newDeviceLastActivityUtc, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "DeviceCache.UpdateDeviceLastActivity"))
            {
                await CleanIfNeeded(doItLazily);
                DeviceInfo deviceInfoToUpdate = null;
                m_CacheLock.EnterWriteLock();
                try//write lock, the store is operated in the function. There could be timer event too!
                {
                    var deviceInfo = GetDeviceInternal_NeedReadLock(userGuid, deviceGuid);
                    if (deviceInfo != null)
                    {
                        lock (deviceInfo.Item1)
                        {
                            deviceInfo.Item1.LastActivity = newDeviceLastActivityUtc;
                            deviceInfo.Item1.ValidTill = DateTime.UtcNow.Add(m_DeviceValidTillShift);
                        }

                        if (!doItLazily)
                        {
                            deviceInfoToUpdate = deviceInfo.Item1.Copy();
                        }
                        else
                        {
                            // An already pending due time is kept, so calls at t, t+10s and t+25s
                            // produce one store write, made on the first tick after t+30s.
                            if (deviceInfo.Item2 == DateTime.MinValue)
                            {
                                m_DeviceCache[new Tuple<Guid, Guid>(userGuid, deviceGuid)] = new Tuple<DeviceInfo, DateTime>(deviceInfo.Item1, DateTime.UtcNow.AddSeconds(30));
                            }
                        }
                    }
                    else
                    {
                        throw new DomainException(DomainExceptionType.IdNotFoundInDS, "This device doesn't exist");
                    }
                }
                finally
                {
                    m_CacheLock.ExitWriteLock();
                }
                if (deviceInfoToUpdate != null)//do not call update with !lastActivity only! m_updateDbCache will resolve this
                {
                    await StoreProvider.GetProvider().GetStore().UpdateDeviceAsync(deviceInfoToUpdate, m_UpdateDbDeviceLastActivityColumns, transactionName);
                }
            }
        }

        /// <summary>
        /// Does nothing when keysToUpdate is null. Otherwise it replaces the cache entry with the
        /// passed object and writes the listed columns to the store. doItLazily is only passed on
        /// to CleanIfNeeded.
        /// </summary>
        private async Task UpdateDeviceWholeObject(DeviceInfo deviceInfo, List<DeviceInfo.DeviceInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            if (keysToUpdate != null)
            {
                using (new StoreStatisticsOperator(transactionName, "DeviceCache.UpdateDeviceWholeObject"))
                {
                    await CleanIfNeeded(doItLazily);
                    DeviceInfo deviceToUpdateBackup = null;
                    DeviceInfo deviceCopyForDB = null;
                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        if (deviceInfo == null || deviceInfo.Guid == null)
                        {
                            throw new DomainException(DomainExceptionType.IdNotFoundInDS, "This device has not guid");
                        }

                        var deviceInfoCache = GetDeviceInternal_NeedReadLock(deviceInfo.OwnerContext_User, deviceInfo.Guid.Value);
                        if (deviceInfoCache == null)
                        {
                            throw new DomainException(DomainExceptionType.IdNotFoundInDS, "This device doesn't exist");
                        }

                        // Keeps the later LastActivity: a cached 10:05 and an incoming 10:00 leave
                        // 10:05, so an update carrying stale data cannot roll back recorded
                        // activity.
                        if (deviceInfoCache.Item1.LastActivity > deviceInfo.LastActivity)//I need to be aware for new activity (expiration)
                        {
                            deviceInfo.LastActivity = deviceInfoCache.Item1.LastActivity;//The newer is ever more important!
                        }
                        deviceInfo.ValidTill = DateTime.UtcNow.Add(m_DeviceValidTillShift);

                        //can be disposed while async awaiting!
                        deviceToUpdateBackup = m_DeviceCache[new Tuple<Guid, Guid>(deviceInfo.OwnerContext_User, deviceInfo.Guid.Value)]?.Item1.Copy();

                        // Stores the caller's object itself, not a copy, and clears any pending
                        // due time; the backup taken above keeps the previous state for the audit.
                        m_DeviceCache[new Tuple<Guid, Guid>(deviceInfo.OwnerContext_User, deviceInfo.Guid.Value)] = new Tuple<DeviceInfo, DateTime>(deviceInfo, DateTime.MinValue);

                        deviceCopyForDB = deviceInfo.Copy();
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }

                    // Always set when this point is reached, because every failing path above
                    // throws.
                    if (deviceCopyForDB != null)
                    {
                        // The audit runs before the store update, so a store write that fails
                        // still leaves the audit entry.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Device updated", transactionName, deviceContext: deviceToUpdateBackup, deviceToChange: deviceCopyForDB);
                        await StoreProvider.GetProvider().GetStore().UpdateDeviceAsync(deviceCopyForDB, keysToUpdate, transactionName);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the Guid, then chooses a path from the keys returned by
        /// GetKeysToUpdateByNullValueNoGuid; a null or empty list changes nothing.
        /// </summary>
        public async Task UpdateDevice(DeviceInfo deviceInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (deviceInfo == null || deviceInfo.Guid == null)
            {
                throw new DomainException(DomainExceptionType.IdNotFoundInDS, "This device has not guid");
            }
            List<DeviceInfo.DeviceInfoKeys> keysToUpdate = deviceInfo.GetKeysToUpdateByNullValueNoGuid();
            if (keysToUpdate != null && keysToUpdate.Count > 0)
            {
                // When LastActivity is the only key, the deferred last-activity path is used; any
                // other set of keys goes through the immediate whole-object update with those
                // keys.
                if (keysToUpdate.Count == 1 && keysToUpdate[0] == DeviceInfo.DeviceInfoKeys.LastActivity)
                {
                    await UpdateDeviceLastActivity(deviceInfo.OwnerContext_User, deviceInfo.Guid.Value, deviceInfo.LastActivity.Value, transactionName, auditMessageCtx, true);
                }
                else
                {
                    await UpdateDeviceWholeObject(deviceInfo, keysToUpdate, transactionName, auditMessageCtx, false);
                }
            }
        }
    }
}
