/*
 * Keeps an in-memory, process-wide copy of device records keyed by user, device and application,
 * and mirrors changes to the store. Initialize must run once before any other member, because it
 * creates the lock and dictionary and loads every device returned by the store. Reads take the
 * read lock and hand out copies, while writes change the dictionary under the write lock and then
 * reach the store either directly or through LazyOperationManager. Last-activity changes can be
 * deferred: the second tuple item of an entry holds when the pending change is due, and
 * UpdateDbDeviceEvent queues the due ones. The read, add and update paths first call
 * CleanIfNeeded, which removes entries whose ValidTill has passed from both the store and the
 * cache.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Api;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.Rules;
using System.Threading;
using System.Timers;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Shared.Audit;
using DebugDiagnostic = RALROVO.Domain2.Shared.DebugDiagnostic;

namespace RALROVO.Domain2.Store.Cache
{
    /// <summary>
    /// Singleton obtained through GetInstance; every public member except GetInstance and
    /// Initialize throws until Initialize has succeeded.
    /// </summary>
    internal class DeviceCache
    {
        /// <summary>
        /// Stored in place of a null or empty application, so cache keys created by AddDevice and
        /// UpdateDevice never carry an empty application, which lookups would treat as a wildcard.
        /// </summary>
        private const string NotFilledDeviceApplication = "__NOTFILLED__";

        /// <summary>
        /// Built from CacheCheckElementsValidity read as milliseconds; Initialize rejects zero or
        /// negative values.
        /// </summary>
        private TimeSpan m_CleaningPeriod;
        /// <summary>
        /// Set by Initialize to the current UTC time plus the cleaning period.
        /// </summary>
        private DateTime m_NextCleaning;

        /// <summary>
        /// Value Item2 is DateTime.MinValue when no last-activity write is pending; otherwise it is
        /// the UTC time from which UpdateDbDeviceEvent will queue the store write for that entry.
        /// </summary>
        private Dictionary<Tuple<Guid /*User*/, Guid /*Device*/, string /*Application*/>, Tuple<DeviceInfo, DateTime /*DbLastUpdated by  !!! UTC  !!!*/>> m_DeviceCache;
        /// <summary>
        /// Guards m_DeviceCache; the DeviceInfo objects inside are also locked individually while
        /// their activity fields change.
        /// </summary>
        private ReaderWriterLockSlim m_CacheLock;

        private static DeviceCache m_Instance = null;
        private static object m_constructorLock = new Object();
        /// <summary>
        /// Guards only m_CleanIfNeededRunning, never the dictionary.
        /// </summary>
        private object m_CleanIfNeededRunningLock = new Object();
        /// <summary>
        /// True while one caller runs the expiry sweep; other callers skip the sweep instead of
        /// waiting for it.
        /// </summary>
        private bool m_CleanIfNeededRunning = false;
        private bool m_IsInitialized = false;
        /// <summary>
        /// Added to the current UTC time to set ValidTill whenever a device is created or its
        /// activity or contents are refreshed.
        /// </summary>
        private TimeSpan m_DeviceValidTillShift;

        /// <summary>
        /// Every call takes the constructor lock, so concurrent first calls still create exactly
        /// one instance.
        /// </summary>
        public static DeviceCache GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_Instance == null)
                    m_Instance = new DeviceCache();
            }

            return m_Instance;
        }
        private DeviceCache()
        {
        }
        /// <summary>
        /// Validates the config, builds the lock and dictionary, then loads all devices with no
        /// pending write marker; configuration errors are rethrown as a STORE_ERROR
        /// DomainException.
        /// </summary>
        public async Task Initialize(CacheConfig cacheConfig, StoreConfig storeConfig)
        {
            try
            {
                // The five-argument TimeSpan constructor takes days, hours, minutes, seconds and
                // milliseconds, so a value of 60000 gives a one-minute period.
                m_CleaningPeriod = new TimeSpan(0, 0, 0, 0, cacheConfig.CacheCheckElementsValidity);

                if (m_CleaningPeriod <= TimeSpan.Zero)
                    throw new ArgumentOutOfRangeException("Cleaning period must be greater than zero.");
                m_DeviceValidTillShift = new TimeSpan(storeConfig.DeviceValidTillShiftDays, 0, 0, 0);
                // The flag is set before the lock and dictionary exist, so nothing may use the
                // cache until this method's task has completed.
                m_IsInitialized = true;
            }
            catch (Exception exc)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, "Error during device cache init!", exc);
            }

            m_CacheLock = new ReaderWriterLockSlim();
            m_DeviceCache = new Dictionary<Tuple<Guid, Guid, string>, Tuple<DeviceInfo, DateTime>>();
            m_NextCleaning = DateTime.UtcNow.Add(m_CleaningPeriod);


            // The store is queried with every filter argument null and its result fills the cache.
            var devices = await StoreProvider.GetProvider().GetStore().GetUserDevicesAsync(null, null, null, null, null);

            // Indexer assignment is used, so a device that appears twice with the same user, guid
            // and application overwrites the earlier one instead of throwing.
            foreach (var device in devices)
                m_DeviceCache[new Tuple<Guid, Guid, string>(device.OwnerContext_User, device.Guid.Value, device.Application)] = new Tuple<DeviceInfo, DateTime>(device, DateTime.MinValue);
        }

        /// <summary>
        /// Has the shape of a System.Timers Elapsed handler and flushes deferred last-activity
        /// changes whose due time has passed.
        /// </summary>
        internal void UpdateDbDeviceEvent(object sender, ElapsedEventArgs e)
        {
            // An upgradeable read lock lets other readers continue during the scan, and it is
            // upgraded to the write lock only when something is due.
            m_CacheLock.EnterUpgradeableReadLock();
            try
            {
                // Entries with MinValue have nothing pending; an entry due at T+30s is picked up
                // by the first run after that time.
                var dbDevices =
                    m_DeviceCache
                        .Where(x => x.Value.Item2 != DateTime.MinValue && x.Value.Item2 < DateTime.UtcNow)
                        .ToArray();

                if (dbDevices.Length > 0)
                {
                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        foreach (var dbDevice in dbDevices)
                        {
                            // The lazy action gets a snapshot, so later changes to the cached
                            // object do not alter what is written.
                            var deviceInfoCopy = dbDevice.Value.Item1.Copy();
                            LazyOperationManager.AddAction(
                            (lazyTransactionName) =>
                            {
                                StoreProvider.GetProvider().GetStore().UpdateDeviceLastActivityAsync(deviceInfoCopy, lazyTransactionName, auditMessageCtx: null).Wait();
                            }, isReadnOnlyTransaction: false);

                            // The same DeviceInfo is kept and only the marker is reset to
                            // MinValue, so the next activity change schedules a new write.
                            m_DeviceCache[dbDevice.Key] = new Tuple<DeviceInfo, DateTime>(dbDevice.Value.Item1, DateTime.MinValue);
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
        private void CheckIfInit()
        {
            if (!m_IsInitialized)
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "DeviceCache is not initialized!");
        }
        /// <summary>
        /// Deletes every entry whose ValidTill lies in the past. The method has no await, so it
        /// completes synchronously and its callers' awaits return at once.
        /// </summary>
        private async Task CleanIfNeeded(bool doItLazily)
        {
            bool runCheckIfNeeded = false;

            // The check and the set happen under one lock, so only one caller at a time passes
            // this point with runCheckIfNeeded true.
            lock (m_CleanIfNeededRunningLock)
                if (!m_CleanIfNeededRunning)
                {
                    m_CleanIfNeededRunning = true;
                    runCheckIfNeeded = true;
                }

            if (runCheckIfNeeded)
            {
                m_CacheLock.EnterUpgradeableReadLock();
                try
                {
                    // Entries with a null ValidTill never expire here.
                    var devicesToDelete =
                        m_DeviceCache
                            .Where(x => x.Value.Item1.ValidTill != null && x.Value.Item1.ValidTill < DateTime.UtcNow)
                            .ToArray();

                    if (devicesToDelete.Length > 0)
                    {
                        m_CacheLock.EnterWriteLock();
                        try
                        {
                            foreach (var deviceToDelete in devicesToDelete)
                            {
                                var deviceInfoCopy = deviceToDelete.Value.Item1.Copy();

                                // Storage is deleted before the cache entry is removed. If the
                                // delete throws, the entry stays cached and is retried on a later
                                // cleanup. The calls are waited on synchronously: the write lock has
                                // thread affinity and must be left on the thread that entered it.
                                StoreProvider.GetProvider().GetStore().DeleteDeviceAsync(deviceToDelete.Key.Item1, deviceToDelete.Key.Item2, deviceToDelete.Key.Item3, transactionName: null, auditMessageCtx: null).GetAwaiter().GetResult();
                                m_DeviceCache.Remove(deviceToDelete.Key);

                                StoreRules.InsertAuditDataMessageAsync(new AuditMessageCtx(1000, null, null, null), "Device deleted (ValidTill)", transactionName: null, orig: deviceInfoCopy).GetAwaiter().GetResult();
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

                    // The flag is reset only after both locks are released, so another cleanup
                    // cannot start while this one still holds them; also when a delete threw.
                    lock (m_CleanIfNeededRunningLock)
                        m_CleanIfNeededRunning = false;
                }
            }
        }
        /// <summary>
        /// The caller must hold the read or write lock. It scans all keys linearly, and a null or
        /// empty application matches every application of that user and device. It returns the live
        /// tuples, not copies, and gives an empty array when nothing matches.
        /// </summary>
        private Tuple<DeviceInfo, DateTime>[] GetDeviceInternal_NeedReadLock(Guid userGuid, Guid deviceGuid, string application)
        {
            return m_DeviceCache
                    .Where(x => x.Key.Item1 == userGuid && x.Key.Item2 == deviceGuid && (string.IsNullOrEmpty(application) || x.Key.Item3 == application))
                    .Select(x => x.Value)
                    .ToArray();
        }
        /// <summary>
        /// Does not run the expiry sweep, so an entry whose ValidTill has passed but that has not
        /// been swept still counts as existing.
        /// </summary>
        public bool IsDeviceExists(Guid userGuid, Guid deviceGuid, string application)
        {
            CheckIfInit();
            m_CacheLock.EnterReadLock();
            try
            {
                // With an application the full key allows a direct hash lookup; without one, any
                // application for the user and device is enough.
                if (!string.IsNullOrEmpty(application))
                    return m_DeviceCache.ContainsKey(new Tuple<Guid, Guid, string>(userGuid, deviceGuid, application));
                else
                    return m_DeviceCache.Keys.Any(x => x.Item1 == userGuid && x.Item2 == deviceGuid);
            }
            finally
            {
                m_CacheLock.ExitReadLock();
            }
        }
        /// <summary>
        /// Returns copies of all matching entries, so callers cannot change cached objects. An
        /// empty application returns one element per application.
        /// </summary>
        public async Task<DeviceInfo[]> GetDevice(Guid userGuid, Guid deviceGuid, string application, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transaction: "", methodName: "DEviceCache.GetDevice", auditMessageCtx: auditMessageCtx))
            {
                CheckIfInit();
                await CleanIfNeeded(doItLazily: true);

                m_CacheLock.EnterReadLock();
                try
                {
                    return
                        GetDeviceInternal_NeedReadLock(userGuid, deviceGuid, application)
                        .Select(x => x.Item1.Copy())
                        .ToArray();
                }
                finally
                {
                    m_CacheLock.ExitReadLock();
                }
            }
        }
        /// <summary>
        /// Each filter that is null or empty is skipped, so calling with all three empty returns a
        /// copy of every cached device.
        /// </summary>
        public async Task<List<DeviceInfo>> GetDevices(Guid? userGuid, Guid? domainGuid, string application, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transaction: "", methodName: "DeviceCache.GetDevices", auditMessageCtx: auditMessageCtx))
            {
                CheckIfInit();
                await CleanIfNeeded(doItLazily: true);

                m_CacheLock.EnterReadLock();
                try
                {
                    return
                        m_DeviceCache
                        .Values
                        .Select(x => x.Item1)
                        .Where(x =>
                        {
                            bool ret = true;
                            if (userGuid.HasValue)
                                ret &= x.OwnerContext_User == userGuid.Value;
                            if (domainGuid.HasValue)
                                ret &= x.OwnerContext_Domain == domainGuid.Value;
                            if (!string.IsNullOrEmpty(application))
                                ret &= x.Application == application;

                            return ret;
                        })
                        .Select(x => x.Copy())
                        .ToList();
                }
                finally
                {
                    m_CacheLock.ExitReadLock();
                }
            }
        }
        /// <summary>
        /// Registers a device, or reuses the entry already cached for the same user and
        /// application, and returns its guid.
        /// </summary>
        public async Task<Guid> AddDevice(DeviceInfo deviceInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transaction: transactionName, methodName: "DeviceCache.AddDevice", auditMessageCtx: auditMessageCtx))
            {
                DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeviceCache.AddDevice", additionalInfo: null);
                try
                {
                    CheckIfInit();
                    await CleanIfNeeded(doItLazily: true);

                    IEnumerable<DeviceInfo> devicesWithSameIdentifier = null;

                    // Runs before the lookup so the application comparison and the new key use the
                    // stored placeholder instead of an empty value.
                    FixDeviceApplicaion(deviceInfo);

                    m_CacheLock.EnterReadLock();
                    DeviceInfo existingDeviceForUserAndApp;
                    try
                    {
                        // The query is lazy and is evaluated again by FirstOrDefault, Count and
                        // First, all inside this read lock.
                        devicesWithSameIdentifier = m_DeviceCache.Values.Where(d => d.Item1.DeviceIdentifier == deviceInfo.DeviceIdentifier).Select(d => d.Item1);
                        existingDeviceForUserAndApp = devicesWithSameIdentifier.FirstOrDefault(d => d.OwnerContext_User == deviceInfo.OwnerContext_User && d.Application == deviceInfo.Application)?.Copy();

                        if (devicesWithSameIdentifier.Count() > 0)
                        {
                            // A device identifier keeps a single guid across users and
                            // applications: a supplied guid must equal the guid of the first
                            // match, and a missing guid is taken from it. For example, if
                            // identifier X is cached for user A with guid G and user B adds X
                            // without a guid, B's new entry is keyed (B, G, application).
                            if (deviceInfo.Guid != null)
                                if (devicesWithSameIdentifier.First().Guid.Value != deviceInfo.Guid.Value)
                                    throw new DomainException(DomainExceptionType.STORE_ERROR, "DeviceInfo has filled Guid but his Guid does not match");

                            if (deviceInfo.Guid == null)
                                deviceInfo.Guid = devicesWithSameIdentifier.First().Guid;
                        }

                        // Only new registrations get a ValidTill here; existing ones have it
                        // extended by UpdateDeviceLastActivity below.
                        if (existingDeviceForUserAndApp == null)
                            deviceInfo.ValidTill = DateTime.UtcNow.Add(m_DeviceValidTillShift);
                    }
                    finally
                    {
                        m_CacheLock.ExitReadLock();
                    }

                    // The read lock is released before the store calls, so another caller may add
                    // the same device in between; the later cache write then replaces the entry
                    // under the same key.
                    if (existingDeviceForUserAndApp == null)
                    {
                        await StoreProvider.GetProvider().GetStore().InsertDeviceAsync(deviceInfo, transactionName, auditMessageCtx);
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Device created", transactionName, null, deviceInfo);
                        m_CacheLock.EnterWriteLock();
                        try
                        {
                            // A copy is cached, so changes the caller makes to deviceInfo later do
                            // not reach the cache.
                            m_DeviceCache[new Tuple<Guid, Guid, string>(deviceInfo.OwnerContext_User, deviceInfo.Guid.Value, deviceInfo.Application)] = new Tuple<DeviceInfo, DateTime>(deviceInfo.Copy(), DateTime.MinValue);
                        }
                        finally
                        {
                            m_CacheLock.ExitWriteLock();
                        }

                        return deviceInfo.Guid.Value;
                    }
                    else
                    {
                        // An existing registration only refreshes its activity, deferred through
                        // the pending-write marker, and the existing guid is returned.
                        await UpdateDeviceLastActivity(existingDeviceForUserAndApp.OwnerContext_User, existingDeviceForUserAndApp.Guid.Value, existingDeviceForUserAndApp.Application, DateTime.UtcNow, transactionName, auditMessageCtx, doItLazily: true);

                        return existingDeviceForUserAndApp.Guid.Value;
                    }
                }
                finally
                {
                    DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeviceCache.AddDevice", additionalInfo: null);
                }
            }
        }
        /// <summary>
        /// Removes the matching entries from the cache first, then deletes them from the store
        /// either now or through a lazy action. An empty application removes every application of
        /// that user and device. The store delete runs even when no cached entry matched.
        /// </summary>
        public async Task DeleteDevice(Guid userGuid, Guid deviceGuid, string application, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transaction: transactionName, methodName: "DeviceCache.DeleteDevice", auditMessageCtx: auditMessageCtx))
            {
                DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeviceCache.DeleteDevice", additionalInfo: null);
                try
                {
                    CheckIfInit();
                    m_CacheLock.EnterWriteLock();

                    List<DeviceInfo> deviceToDelete = new List<DeviceInfo>();
                    try
                    {
                        // Keys are copied to an array first because the dictionary cannot be
                        // changed while it is being enumerated.
                        foreach (var key in m_DeviceCache
                                .Keys
                                .Where(x => x.Item1 == userGuid && x.Item2 == deviceGuid && (string.IsNullOrEmpty(application) || x.Item3 == application))
                                .ToArray())
                        {
                            // Copies are kept for the audit messages written after the store
                            // delete.
                            deviceToDelete.Add(m_DeviceCache[key].Item1.Copy());
                            m_DeviceCache.Remove(key);
                        }
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }
                    // With doItLazily false, the store delete and audit writes finish before this
                    // task completes; otherwise they run later inside a lazy transaction.
                    if (!doItLazily)
                    {
                        await StoreProvider.GetProvider().GetStore().DeleteDeviceAsync(userGuid, deviceGuid, application, transactionName, auditMessageCtx);

                        foreach (var device in deviceToDelete)
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Device deleted", transactionName, orig: device);

                    }
                    else
                    {
                        LazyOperationManager.AddAction(
                            (lazyTransactionName) =>
                            {
                                // The lazy action uses its own copy of the audit context, and its
                                // timing parent is stopped in the finally block even when the
                                // delete throws.
                                AuditMessageCtx auditMessageCtxLazy = LazyOperationManager.CreateCustomCopyOfAuditMessageCtxForLazyOper(auditMessageCtx);
                                try
                                {
                                    StoreProvider.GetProvider().GetStore().DeleteDeviceAsync(userGuid, deviceGuid, application, lazyTransactionName, auditMessageCtxLazy).Wait();

                                    foreach (var device in deviceToDelete)
                                        StoreRules.InsertAuditDataMessageAsync(auditMessageCtxLazy, "Device deleted", transactionName, orig: device).Wait();
                                }
                                finally
                                {
                                    DebugDiagnostic.TimePerformanceVer2.GetInstance.StopWholeParent(auditMessageCtxLazy?.DebugDiagnostic?.DebugDiagnosticId, getOtherInfoWhenWriteToLog: () => string.Empty);
                                }
                            });
                    }
                }
                finally
                {
                    DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeviceCache.DeleteDevice", additionalInfo: null);
                }
            }
        }
        /// <summary>
        /// Sets LastActivity and extends ValidTill on every matching cached device. The store write
        /// happens now, after the lock is released, or it is deferred to UpdateDbDeviceEvent.
        /// </summary>
        private async Task UpdateDeviceLastActivity(Guid userGuid, Guid deviceGuid, string application, DateTime newDeviceLastActivityUtc, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transaction: transactionName, methodName: "DeviceCache.UpdateDeviceLastActivity", auditMessageCtx: auditMessageCtx))
            {
                DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeviceCache.UpdateDeviceLastActivity", additionalInfo: null);
                try
                {
                    CheckIfInit();
                    await CleanIfNeeded(doItLazily);

                    DeviceInfo deviceInfoCopyForStore = null;

                    // The write lock is needed because the lazy branch replaces dictionary entries
                    // while it iterates over the matches.
                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        var devices = GetDeviceInternal_NeedReadLock(userGuid, deviceGuid, application);

                        if (devices != null)
                        {
                            foreach (var device in devices)
                            {
                                // Locking the DeviceInfo object keeps the two field updates
                                // together for other code that locks the same object.
                                lock (device.Item1)
                                {
                                    device.Item1.LastActivity = newDeviceLastActivityUtc;
                                    device.Item1.ValidTill = DateTime.UtcNow.Add(m_DeviceValidTillShift);
                                }

                                if (!doItLazily)
                                {
                                    deviceInfoCopyForStore = device.Item1.Copy();
                                }
                                else if (device.Item2 == DateTime.MinValue)
                                    m_DeviceCache[new Tuple<Guid, Guid, string>(userGuid, deviceGuid, device.Item1.Application)] = new Tuple<DeviceInfo, DateTime>(device.Item1, DateTime.UtcNow.AddSeconds(30));
                            }
                        }
                        else
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "This device doesn't exist");
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }

                    if (deviceInfoCopyForStore != null)
                        await StoreProvider.GetProvider().GetStore().UpdateDeviceLastActivityAsync(deviceInfoCopyForStore, transactionName, auditMessageCtx);
                }
                finally
                {
                    DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeviceCache.UpdateDeviceLastActivity", additionalInfo: null);
                }
            }
        }
        /// <summary>
        /// Replaces a cached device with the supplied object, audits the old and new state, and
        /// then writes the listed keys to the store. When keysToUpdate is null no statistics
        /// operator is created, and a using statement over null is allowed and disposes nothing.
        /// </summary>
        private async Task UpdateDeviceWholeObject(DeviceInfo deviceInfo, List<DeviceInfo.DeviceInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (keysToUpdate == null ? null : new StoreStatisticsOperator(transaction: transactionName, methodName: "DeviceCache.UpdateDeviceWholeObject", auditMessageCtx: auditMessageCtx))
            {
                DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeviceCache.UpdateDeviceWholeObject", additionalInfo: null);
                try
                {
                    CheckIfInit();
                    await CleanIfNeeded(doItLazily);

                    DeviceInfo deviceInfoDataBaseCopy = null;
                    DeviceInfo deviceInfoCacheCopyForAudit = null;

                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        // Both the guid and a non-empty application are required, because the
                        // lookup below needs the exact key and not the wildcard match.
                        if (deviceInfo == null || deviceInfo.Guid == null || string.IsNullOrEmpty(deviceInfo.Application))
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "This device has not guid or application is emty");

                        var deviceInDB = GetDeviceInternal_NeedReadLock(userGuid: deviceInfo.OwnerContext_User, deviceGuid: deviceInfo.Guid.Value, application: deviceInfo.Application).FirstOrDefault();
                        if (deviceInDB == null)
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "This device doesn't exist");
                        else
                        {
                            // LastActivity never moves backward: if the cache holds T2 and the
                            // caller sends an earlier T1, T2 is kept.
                            if (deviceInDB.Item1.LastActivity != null && deviceInfo.LastActivity != null && deviceInDB.Item1.LastActivity > deviceInfo.LastActivity)
                                deviceInfo.LastActivity = deviceInDB.Item1.LastActivity;

                            deviceInfo.ValidTill = DateTime.UtcNow.Add(m_DeviceValidTillShift);

                            var key = new Tuple<Guid, Guid, string>(deviceInfo.OwnerContext_User, deviceInfo.Guid.Value, deviceInfo.Application);
                            deviceInfoCacheCopyForAudit = m_DeviceCache[key]?.Item1.Copy();
                            // The entry now holds the caller's instance itself, not a copy, and
                            // the pending-write marker is cleared because the full store update
                            // below also writes the object.
                            m_DeviceCache[key] = new Tuple<DeviceInfo, DateTime>(deviceInfo, DateTime.MinValue);

                            deviceInfoDataBaseCopy = deviceInfo.Copy();
                        }
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }

                    if (deviceInfoDataBaseCopy != null)
                    {
                        // The audit message is written before the store update and receives a
                        // copy, not the cached instance.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Device updated", transactionName, deviceInfoCacheCopyForAudit, deviceInfoDataBaseCopy);
                        await StoreProvider.GetProvider().GetStore().UpdateDeviceAsync(deviceInfoDataBaseCopy, keysToUpdate, transactionName, auditMessageCtx);
                    }
                }
                finally
                {
                    DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeviceCache.UpdateDeviceWholeObject", additionalInfo: null);
                }
            }
        }
        /// <summary>
        /// Chooses a path by the keys the extension returns for the object: a change of
        /// LastActivity alone takes the deferred activity path, and any other set of keys takes a
        /// full, non-lazy update. A null or empty key list changes nothing.
        /// </summary>
        public async Task UpdateDevice(DeviceInfo deviceInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (deviceInfo == null || deviceInfo.Guid == null)
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "This device has not guid");

            FixDeviceApplicaion(deviceInfo);

            var keysToUpdate = deviceInfo.GetKeysToUpdateByNullValueNoGuid<DeviceInfo, DeviceInfo.DeviceInfoKeys>();

            if (keysToUpdate != null && keysToUpdate.Count > 0)
            {
                // On this path deviceInfo.LastActivity must have a value, because .Value is read.
                if (keysToUpdate.Count == 1 && keysToUpdate[0] == DeviceInfo.DeviceInfoKeys.LastActivity)
                    await UpdateDeviceLastActivity(userGuid: deviceInfo.OwnerContext_User, deviceGuid: deviceInfo.Guid.Value, application: deviceInfo.Application, newDeviceLastActivityUtc: deviceInfo.LastActivity.Value, transactionName: transactionName, auditMessageCtx: auditMessageCtx, doItLazily: true);
                else
                    await UpdateDeviceWholeObject(deviceInfo, keysToUpdate, transactionName, auditMessageCtx, doItLazily: false);
            }
        }
        /// <summary>
        /// Changes the passed object in place, so the caller sees the placeholder application
        /// afterwards.
        /// </summary>
        private void FixDeviceApplicaion(DeviceInfo deviceInfo)
        {
            if (string.IsNullOrEmpty(deviceInfo.Application))
            {
                deviceInfo.Application = NotFilledDeviceApplication;
            }
        }

    }
}
