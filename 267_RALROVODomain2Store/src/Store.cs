/*
 * Store is a single shared object that sits between callers and the storage provider returned by
 * StoreProvider.GetProvider(). Initialize must run first: it starts the provider, builds the
 * in-memory caches and the group lock, and drains lazy operations. It then starts the store rules,
 * checks that the DS2 permissions in the database match the internal permission table, initializes
 * the token and device caches, and finally starts a repeating timer that flushes delayed token,
 * device and last-login updates. Every public data method follows one pattern: it opens a
 * StoreStatisticsOperator scope and brackets the work with a TimePerformanceVer2 Start/Stop pair.
 * Where a cache exists it reads the cache before the provider. It passes a DomainException on
 * unchanged and wraps any other exception in a DomainException of type STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Cache.Lock;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Store.Rules;
using RALROVO.StatServer.Shared;
using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Threading;
using System.Timers;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        #region Timers
        /// <summary>
        /// Time shift (30sek) for caching LastAccesdDateTime
        /// </summary>
        internal const int DelayedUpdateDbItemTimeShiftSec = 30;
        /// <summary>
        /// Time period (30sek) for updating LastAccesdDateTime
        /// </summary>
        internal const int DelayedUpdateDbItemTimerPeriodMs = DelayedUpdateDbItemTimeShiftSec * 1000;
        /// <summary>
        /// Time period (500ms) for sending passive stat data to stat server
        /// </summary>
        internal const int PassiveStatDataSentPeriodMs = 500;
        #endregion

        #region Caches
        /// <summary>
        /// All six caches are built in Initialize from the same CacheConfig and stay null until
        /// then. A data method called before Initialize gets a NullReferenceException, which its
        /// catch block turns into a STORE_ERROR DomainException.
        /// </summary>
        private UserAuthInfoCache m_UserAuthInfoCache;
        private DomainCache m_DomainCache;
        private DomainRoleDefaultPermissionCache m_DomainRoleDefaultPermissionCache;
        private DomainLimitationCache m_DomainLimitationCache;
        private DomainAuthTypePolicyInfoCache m_DomainAuthTypePolicyInfoCache;
        private ApplicationCache m_ApplicationCache;
        #endregion

        /// <summary>
        /// Set at the very start of Initialize. It is checked for null before the try block because
        /// the catch block of Initialize logs through it and would otherwise fail while reporting
        /// the real error.
        /// </summary>
        private ILogger m_Logger;

        #region Distributed Lock Logic For Groups
        /// <summary>
        /// Created in Initialize from the logger factory, after the caches and before the user and
        /// group caches.
        /// </summary>
        private GroupItemLock m_GroupItemLock;
        #endregion

        #region Store Rules
        /// <summary>
        /// These three values are copied from StoreConfig in Initialize. The same StoreConfig is
        /// then handed to StoreRules.Initialize.
        /// </summary>
        private bool m_PermanentlyDeleteUserOrDomain;
        private int m_MaxDaysToPermanentDeleteUserOrDomain;
        private uint m_MaxTmpUserValidity;
        #endregion

        public static List<string> SaveMonitoringToStatServer_StoreExtraStatsFilter;

        /// <summary>
        /// This is StatServerClient. Not for setting timestamp
        /// </summary>
        public static StatServerClient StatServerClient;
        /// <summary>
        /// This is StatServerId. Not for settingtimestamp
        /// </summary>
        public static string StatServerId;
        /// <summary>
        /// This is StatServerDataSource. Not for setting timestamp
        /// </summary>
        public static string StatServerDataSource;
        public static ContextData[] ContextData;

        #region Statistics Timestamps
        /// <summary>
        /// There is no check for a valid timestamp or double setting check 
        /// </summary>
        internal static long PassiveStatDataSentNextTime = long.MaxValue;
        #endregion

        /// <summary>
        /// The one shared instance, created on the first GetInstance call and returned by every
        /// later call.
        /// </summary>
        private static Store m_instance;

        /// <summary>
        /// Private, so instances come only from GetInstance. It does no work, and all setup happens
        /// in Initialize.
        /// </summary>
        private Store()
        {
        }

        /// <summary>
        /// Takes the lock on every call, so the null check and the creation happen together and two
        /// threads racing on the first call get the same object. The field is only assigned inside
        /// the lock, which is why it can be returned after the lock is released.
        /// </summary>
        public static Store GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_instance == null)
                { 
                    m_instance = new Store();
                }
            }
            return m_instance;
        }

        /// <summary>
        /// This is the only thread-safe method that returns immediately if inner variable is already true.
        /// It should be used for inner timer event to ensure that we don't do any overlapping calls to database
        /// </summary>
        private volatile bool m_DelayedUpdateDbItemTimerRunning;
        /// <summary>
        /// Created and started as the last step of Initialize. With AutoReset set to true, Elapsed
        /// is raised every 30000 ms on a thread-pool thread until the timer is stopped.
        /// </summary>
        private System.Timers.Timer m_DelayedUpdateDbItemTimer;

        private GroupCache m_GroupCache;
        private object m_GroupCacheLock;
        private UserCache m_UserCache;
        private object m_UserCacheLock;
        /// <summary>
        /// Three per-user maps, each keyed first by user Guid and then by AuthInfoKeys_Type. The
        /// first holds a pair of DateTime values per key, and the other two hold a single DateTime.
        /// </summary>
        private Dictionary<Guid, Dictionary<AuthInfoKeys_Type, Tuple<DateTime, DateTime>>> m_UserAuthInfoLastLogin_ForDbUpdate;
        private Dictionary<Guid, Dictionary<AuthInfoKeys_Type, DateTime>> m_UserAuthInfoLastLogin;
        private Dictionary<Guid, Dictionary<AuthInfoKeys_Type, DateTime>> m_UserAuthInfoLastAccess;
        /// <summary>
        /// A ReaderWriterLockSlim lets many readers hold it at once but only one writer, and no
        /// readers while that writer holds it.
        /// </summary>
        private ReaderWriterLockSlim m_UserAuthInfoLastLoginLock;

        /// <summary>
        /// The steps run in a fixed order, and later steps depend on earlier ones. The provider is
        /// initialized before its version is read and before any store query runs. The
        /// lazy-operation manager is initialized and drained before the rules start. The permission
        /// check runs before the token and device caches are initialized, and the flush timer
        /// starts last, so ticks never run against uninitialized token or device caches. If any
        /// step throws, the error is logged and rethrown, and whatever was already set up stays in
        /// place.
        /// </summary>
        public async Task Initialize(StoreConfig storeConfig, StoreModulesConfig storeImplementationConfig, CacheConfig cacheConfig, ILoggerFactory loggerFactory)
        {
            m_Logger = loggerFactory?.CreateLogger<Store>();
            if (m_Logger == null)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, "Store: logger is null");
            }

            // Stays "UNKNOWN" in the critical log line when the provider's Initialize or
            // GetVersionOfStore throws before the real version is read.
            string storeVersion = "UNKNOWN";
            try
            {
                StoreProvider.GetProvider().Initialize(storeImplementationConfig, loggerFactory);
                storeVersion = StoreProvider.GetProvider().GetVersionOfStore();

                m_UserAuthInfoCache = new UserAuthInfoCache(cacheConfig);
                m_DomainCache = new DomainCache(cacheConfig);
                m_DomainLimitationCache = new DomainLimitationCache(cacheConfig);
                m_DomainAuthTypePolicyInfoCache = new DomainAuthTypePolicyInfoCache(cacheConfig);
                m_DomainRoleDefaultPermissionCache = new DomainRoleDefaultPermissionCache(cacheConfig);
                m_ApplicationCache = new ApplicationCache(cacheConfig);

                #region Distributed Lock Logic For Groups
                m_GroupItemLock = new GroupItemLock(loggerFactory);
                #endregion

                InitializeStoreUserCache(cacheConfig);
                InitializeStoreGroupCache(cacheConfig);
                LazyOperationManager.Initialize(loggerFactory);
                // The lazy action list is awaited here, with the argument 10000, before the rule
                // settings are read and the rules timer is started.
                await LazyOperationManager.WaitAndClearActionListAsync(10000);
                m_PermanentlyDeleteUserOrDomain = storeConfig.PermanentlyDeleteUserOrDomain;
                m_MaxDaysToPermanentDeleteUserOrDomain = storeConfig.MaxDaysToPermanentDeleteUserOrDomain;
                m_MaxTmpUserValidity = storeConfig.MaxTmpUserValidity;
                StoreRules.Initialize(loggerFactory, storeConfig);
                // This starts the rules timer before the permission check below. If that check
                // throws, this timer has already been started.
                StoreRules.StartTimerForDeleteOldUsersAndDomains();

                //After DataBase init permissions we can refresh our internal cache values
                List<Permission> allPermissionListFromDb = (await StoreProvider.GetProvider().GetStore().GetPermissionListAsync(null, null)).ToList();
                // Only permissions whose AppName equals the DS2 reserved name are checked against
                // the internal table. All other permissions go to RefreshExternalAppsPermissions
                // once the check has passed.
                List<Permission> permissionsDs2List = allPermissionListFromDb.Where(x => x.AppName == AppNameReserved.DS2.ToString()).ToList();
                Permission[] permissionsDs2fromDatabase = InternalDs2PermissionDataBase.GetPermissionDatabase();
                // Counts internal permissions that found an equal database entry. The check after
                // the loop requires this to equal the internal table's length.
                uint countMatches = 0;
                Permission errorPermission = null;
                // I have to compare the numbers of elements 
                // The first loop from the DB and the second from the permissionsDs2fromDatabase 
                // second seems to valid check!
                if (permissionsDs2List.Count == permissionsDs2fromDatabase.Length)
                {
                    // Pairs each internal permission with one equal database entry. A database
                    // entry is removed once it is matched, so it cannot be matched twice. For
                    // example, with internal [A, A] and database [A, B], the first A matches and
                    // removes A. The second A then finds only B, so errorPermission becomes A,
                    // countMatches ends at 1 instead of 2, and Initialize throws.
                    foreach (var itemInternal in permissionsDs2fromDatabase)
                    {
                        bool isFound = false;
                        foreach (var itemFromDb in permissionsDs2List)
                        {
                            if (itemInternal.Equals(itemFromDb))
                            {
                                // this is necessary because after first found match I have to make sure that another element is not the same
                                permissionsDs2List.Remove(itemFromDb); 
                                // Only matched permissions are updated: the internal entry takes
                                // its Description from the database row, so later reads of the
                                // internal table show the database text.
                                itemInternal.Description = itemFromDb.Description;  // take description from DB to internal
                                isFound = true;
                                countMatches++;
                                // The break right after Remove ends the inner foreach. Continuing
                                // to enumerate the modified List would throw
                                // InvalidOperationException.
                                break;
                            }
                        }
                        if (!isFound)
                        {
                            // Records the first internal permission with no database match and
                            // stops the outer loop, leaving countMatches below the table length.
                            errorPermission = itemInternal;
                            break;
                        }
                    }
                }

                // If the two counts differed, the loops were skipped and countMatches is still 0.
                // For example, with 5 DS2 rows in the database and 6 internal entries, 0 is not 6,
                // so this throws and reports FirstBrokenPermission = UNKNOWN.
                if (countMatches != permissionsDs2fromDatabase.Length)
                {
                    string ex = $"Permissions don't match. Permissions integrity is broken. FirstBrokenPermission = {errorPermission?.Key.ToString() ?? "UNKNOWN"}";
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }

                // Runs only after the DS2 check has passed, so external permissions are not
                // refreshed when integrity fails.
                AllPermissionDataBase.RefreshExternalAppsPermissions(allPermissionListFromDb.Where(x => x.AppName != AppNameReserved.DS2.ToString()));
                // End of permissions check

                // Initialize Token cache
                await TokenCache.GetInstance().Initialize(cacheConfig);

                #region Devices
                // The device cache receives both the cache settings and the store settings.
                await DeviceCache.GetInstance().Initialize(cacheConfig, storeConfig);
                #endregion

                #region DelayedUpdateDbCachedItemList
                m_DelayedUpdateDbItemTimer = new System.Timers.Timer();
                m_DelayedUpdateDbItemTimer.Elapsed += new ElapsedEventHandler(DelayedUpdateDbItemTimerEvent);
                // 30 seconds times 1000 gives 30000 ms between ticks.
                m_DelayedUpdateDbItemTimer.Interval = DelayedUpdateDbItemTimerPeriodMs;
                m_DelayedUpdateDbItemTimer.AutoReset = true;
                m_DelayedUpdateDbItemTimer.Start();
                #endregion
            }
            catch (Exception ex)
            {
                // The critical line carries the provider version, or "UNKNOWN", and the error line
                // carries the full exception text. The bare throw then rethrows the original
                // exception with its stack trace intact.
                m_Logger.LogCritical("Exception during store init, supported store version: " + storeVersion);
                m_Logger.LogError("Inner exception: {Exception}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs on each timer tick. The volatile flag makes a tick that fires while an earlier
        /// flush is still running skip its work entirely rather than queue, so its pending updates
        /// wait for the next tick 30 seconds later.
        /// </summary>
        private void DelayedUpdateDbItemTimerEvent(Object sender, ElapsedEventArgs e)
        {
            if (!m_DelayedUpdateDbItemTimerRunning)
            {
                m_DelayedUpdateDbItemTimerRunning = true;

                // Tokens, devices and user last-login data are flushed in this order, one after
                // another, on the timer thread. An exception in any of them still clears the flag.
                try
                {
                    TokenCache.GetInstance().UpdateDbTokenEvent(sender, e);
                    DeviceCache.GetInstance().UpdateDbDeviceEvent(sender, e);
                    UpdateUserAuthInfoLastLoginCacheEvent(sender, e);
                }
                finally
                {
                    m_DelayedUpdateDbItemTimerRunning = false;
                }
            }
        }
        #region Application

        /// <summary>
        /// Reads the application cache by id first. On a miss it queries the provider and caches
        /// the result. A null from the provider raises NO_DATA_FOUND and caches nothing, so the
        /// next call for that id queries the provider again. Stop sits in the finally block so
        /// every Start is paired, even when an exception propagates.
        /// </summary>
        public async Task<ApplicationInfo> GetApplicationInfoAsync(uint id, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The using block disposes the statistics operator when the scope ends, after the
            // finally block has stopped the timing.
            using (new StoreStatisticsOperator(transactionName, "GetApplicationInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetApplicationInfo");
                try
                {
                    //1.Check cache
                    ApplicationInfo value = m_ApplicationCache.GetCachedItem(id);
                    if (value == null)
                    {
                        //2.Get and save in cache if not exist
                        value = await StoreProvider.GetProvider().GetStore().GetApplicationInfoAsync(id, transactionName, auditMessageCtx).ConfigureAwait(false);
                        if (value == null)
                            throw new DomainException(DomainExceptionType.NO_DATA_FOUND);

                        m_ApplicationCache.SetItemToCache(id, value);
                    }

                    return value;
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetApplicationInfo");
                }
            } // using stat server operator
        }
        #endregion

        #region Domains
        #region DeviceInfo
        /// <summary>
        /// The four device methods do no work of their own: each passes its arguments to the
        /// DeviceCache singleton inside the usual statistics, timing and exception-mapping wrapper.
        /// </summary>
        public async Task<List<DeviceInfo>> GetDeviceInfoAsync(Guid? userGuid, Guid? domainGuid, string application, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDeviceInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDeviceInfo");
                try
                {
                    return await DeviceCache.GetInstance().GetDevices(userGuid, domainGuid, application, auditMessageCtx);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDeviceInfo");
                }
            } // using stat server operator
        }

        public async Task UpdateDeviceInfoAsync(DeviceInfo deviceInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateDeviceInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateDeviceInfo");
                try
                {
                    await DeviceCache.GetInstance().UpdateDevice(deviceInfo, transactionName, auditMessageCtx);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateDeviceInfo");
                }
            } // using stat server operator
        }

        // Returns deviceGuid
        public async Task<Guid> InsertDeviceAsync(DeviceInfo deviceInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "InsertDevice", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertDevice");
                try
                {
                    return await DeviceCache.GetInstance().AddDevice(deviceInfo, transactionName, auditMessageCtx);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertDevice");
                }
            } // using stat server operator
        }

        /// <summary>
        /// doItLazily defaults to false and is passed unchanged to DeviceCache.DeleteDevice, which
        /// decides what lazy deletion means.
        /// </summary>
        public async Task DeleteDeviceAsync(Guid userGuid, Guid deviceGuid, string application, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily = false)
        {
            using (new StoreStatisticsOperator(transactionName, "DeleteDevice", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteDevice");
                try
                {
                    await DeviceCache.GetInstance().DeleteDevice(userGuid, deviceGuid, application, transactionName, auditMessageCtx, doItLazily);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteDevice");
                }
            } // using stat server operator
        }
        #endregion

        /// <summary>
        /// Uses the domain cache only for single-domain lookups: either a domainGuid is given, or
        /// the filter has the domain-name key with a value that CheckIfStringContainsCharsForFilter
        /// reports as free of filter characters. Any other query always goes to the provider.
        /// </summary>
        public async Task<List<DomainInfoDetail>> GetDomainInfoDetailAsync(Guid? domainGuid = null, Dictionary<string, string> filter = null, Dictionary<string, string> orderBy = null, uint? pageFrom = null, uint? pageTo = null, string transactionName = null, AuditMessageCtx auditMessageCtx = null, bool throwNoDataFoundException = true)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDomainInfoDetail", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainInfoDetail");
                try
                {
                    // The key is built from nameof and the enum name, giving
                    // "DomainInfoDetail.DomainName", the filter key this method looks for.
                    string dckey = nameof(DomainInfoDetail) + "." + DomainInfoDetail.DomainInfoDetailKeys.DomainName.ToString();
                    //1.Check if getting in cache is allowed
                    if ((domainGuid != null) || (filter != null && filter.ContainsKey(dckey) && DataModelHelpers.CheckIfStringContainsCharsForFilter(filter[dckey]) == false)) // use cache only for simple filters
                    {
                        //2.Check cache
                        string domainName = filter != null && filter.ContainsKey(dckey) ? filter[dckey] : null;
                        // The guid and the name, either of which may be null, are both passed to
                        // the cache lookup. When only the guid is given, domainName is null.
                        DomainInfoDetail value = m_DomainCache.GetCachedItem(domainGuid, domainName);
                        if (value == null)
                        {
                            //3.Get and save in cache if not exist
                            var ldi = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(domainGuid, filter, orderBy, pageFrom, pageTo, transactionName, auditMessageCtx).ConfigureAwait(false);

                            // With throwNoDataFoundException true, a null or empty provider result
                            // raises NO_DATA_FOUND.
                            if (throwNoDataFoundException && (ldi == null || ldi.Count == 0))
                                throw new DomainException(DomainExceptionType.NO_DATA_FOUND);

                            // With throwNoDataFoundException false, the same empty result makes
                            // the method return null rather than an empty list.
                            if (ldi == null || ldi.Count == 0)
                                return null;

                            // The cached path must return exactly one domain. Two or more rows for
                            // one guid or name raise STORE_ERROR, and nothing is cached.
                            if (ldi.Count > 1)
                                throw new DomainException(DomainExceptionType.STORE_ERROR, "Too many objects found");

                            value = ldi[0];
                            m_DomainCache.SetItemToCache(value);
                        }
                        // The cached path always wraps its single domain in a one-element list,
                        // whether it came from the cache or the provider.
                        return new List<DomainInfoDetail> { value };
                    }
                    else
                    {
                        // Non-cacheable queries, such as those with paging, wildcard filters or
                        // other filter keys, always reach the provider. Each returned domain is
                        // still stored with SetItemToCache.
                        var ldi = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(domainGuid, filter, orderBy, pageFrom, pageTo, transactionName, auditMessageCtx).ConfigureAwait(false);
                        foreach (var item in ldi)
                        {
                            m_DomainCache.SetItemToCache(item);
                        }
                        return ldi;
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainInfoDetail");
                }
            } // using stat server operator
        }

        /// <summary>
        /// Passes the call straight to the provider with no caching. NO_DATA_FOUND or other
        /// DomainExceptions from the provider pass through unchanged, and other exceptions become
        /// STORE_ERROR.
        /// </summary>
        public async Task<List<UserInfoBase>> GetDomainAdminInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetDomainAdminInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainAdminInfo"); try
                {
                    return await StoreProvider.GetProvider().GetStore().GetDomainAdminInfoAsync(domainGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainAdminInfo");
                }
            }
        }

        /// <summary>
        /// Like the admin lookup, this passes the call straight to the provider with no caching,
        /// inside the same statistics, timing and exception-mapping wrapper.
        /// </summary>
        public async Task<List<ContactInfo>> GetContactInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetContactInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetContactInfo"); try
                {
                    return await StoreProvider.GetProvider().GetStore().GetContactInfoAsync(domainGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetContactInfo");
                }
            }
        }

        /// <summary>
        /// A direct provider call with no caching, inside the same wrapper as the other domain
        /// lookups.
        /// </summary>
        public async Task<List<AddressInfo>> GetAddressInfoAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetAddressInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetAddressInfo"); try
                {
                    return await StoreProvider.GetProvider().GetStore().GetAddressInfoAsync(domainGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetAddressInfo");
                }
            }
        }


        /// <summary>
        /// Returns the provider's three-integer tuple unchanged. The nullable domainGuid is passed
        /// through as given, and no caching is applied.
        /// </summary>
        public async Task<Tuple<int, int, int>> GetStatisticsInfoAsync(Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetStatisticsInfo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetStatisticsInfo"); try
                {
                    return await StoreProvider.GetProvider().GetStore().GetStatisticsInfoAsync(domainGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetStatisticsInfo");
                }
            }
        }
        #endregion
    }
}
