/*
 * Exposes a process-wide store object that sits between callers and the storage provider, with
 * in-memory caches in front of devices, applications and groups. The private constructor runs a
 * fixed start-up sequence: it reads the provider's version, creates the caches, drains pending
 * lazy operations, reads three app settings, checks the provider's permission table against the
 * library's permission database, rejects circular group references, and then starts a 30-second
 * timer that flushes cached token, device and last-login data. Public async methods wrap each call
 * in a StoreStatisticsOperator scope, pass DomainException through and wrap any other exception as
 * StoreExError. Link writes join the caller's transaction or open, commit or roll back their own.
 */
using RALROVO.StatServer.Shared;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.AuthInfo;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Store.Rules;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Given in seconds, unlike the timer period below, which is in milliseconds; both come to
        /// 30 seconds.
        /// </summary>
        internal const int DelayedUpdateDbItemTimeShiftSec = 30;

        /// <summary>
        /// 30 * 1000 = 30000 ms. The constructor assigns it as the flush timer's Interval with
        /// AutoReset on, so the flush handler fires every 30 seconds.
        /// </summary>
        internal const int DelayedUpdateDbItemTimerPeriodMs = 30 * 1000; // 30 sec


        /*
           Statistics counters
         */
        /// <summary>
        /// Timer period for sending gathered counters representing count of operations done on Domain2, and count of errors on Domain2
        /// </summary>
        internal const int PassiveStatDataSentPeriodMs = 1000 / 2;


        /// <summary>
        /// Static, so one value is shared by the whole process, and it starts at zero. The period
        /// constant above evaluates to 500 ms by integer division.
        /// </summary>
        internal static long PassiveStatDataSentNextTime = 0;

        /// <summary>
        ///     Object holding user authInfo data
        /// </summary>
        private Cache.UserAuthInfoCache m_UserAuthInfoCache;

        /// <summary>
        ///     Object holding domain data
        /// </summary>
        private DomainCache m_DomainCache;

        /// <summary>
        ///     Object holding domain-role default-permission data
        /// </summary>
        private DomainRoleDefaultPermissionCache m_DomainRoleDefaultPermissionCache;

        /// <summary>
        ///     Object holding domain limitations
        /// </summary>
        private DomainLimitationCache m_DomainLimitationCache;

        /// <summary>
        ///     Object holding domain authtype policy infos
        /// </summary>
        private DomainAuthTypePolicyInfoCache m_DomainAuthTypePolicyInfoCache;

        /// <summary>
        ///     Cahe for user accesable groups
        /// </summary>
        private UserGroupsCache m_UserGroupsCache;

        /// <summary>
        ///     Caches application informations
        /// </summary>
        private ApplicationCache m_ApplicationCache;

        /// <summary>
        /// Set once in the constructor by bool.Parse of the "Store.PermanentlyDeleteUserOrDomain"
        /// app setting. A missing key or a value other than true/false aborts construction with
        /// StoreExFatal.
        /// </summary>
        private bool m_PermanentlyDeleteUserOrDomain;

        /// <summary>
        /// Parsed with int.Parse from "Store.MaxDaysToPermanentDeleteUserOrDomain". Any parse
        /// failure aborts construction with StoreExFatal.
        /// </summary>
        private int m_MaxDaysToPermanentDeleteUserOrDomain;

        /// <summary>
        /// Parsed with uint.Parse from "Store.MaxTmpUserValidity". A negative or non-numeric value
        /// fails the parse, so the store is never created.
        /// </summary>
        private uint m_MaxTmpUserValidity;

        /// <summary>
        ///     The singleton object of the StoreService
        /// </summary>
        private static RALROVO.Domain2.Store.Store m_instance;

        /// <summary>
        /// A public static field that the constructor does not assign, so it keeps whatever value
        /// outside code gives it.
        /// </summary>
        public static StatServerClient StatServerClient;

        public static string StatServerId;

        public static ContextData[] ContextData;

        /// <summary>
        /// Used in timer event (<see cref="DelayedUpdateDbItemTimerEvent(object,ElapsedEventArgs)"/>) to update <c>AuthToken</c> and <c>Device</c> cached items in database.
        /// Prevents timer work to be stared again if previous is not finished. Overtaking which can lead even to dead-lock.
        /// </summary>
        private volatile bool m_DelayedUpdateDbItemTimerRunning;

        /// <summary>
        /// A timer to update <c>AuthToken</c> and <c>Device</c> cached items in database, less often than updating happens on predefined event.
        /// </summary>
        private System.Timers.Timer m_DelayedUpdateDbItemTimer;

        /// <summary>
        ///     Cache for groups
        /// </summary>
        private GroupCache m_GroupCache;

        /// <summary>
        /// Created together with m_GroupCache in InitializeStoreGroupCache.
        /// SetOrUpdateGroupCacheGetCopy takes it around every read and write of that cache.
        /// </summary>
        private object m_GroupCacheLock;

        /// <summary>
        ///     Cache for users
        /// </summary>
        private UserCache m_UserCache;

        private object m_UserCacheLock;

        /// <summary>
        ///     holding user's last authuenticated timestamp, this dictionary grout in time
        /// </summary>
        private Dictionary<Guid, Dictionary<AuthInfoKeys_Type, Tuple<DateTime, DateTime>>>
            m_UserAuthInfoLastLogin_ForDbUpdate;


        /// <summary>
        ///     holding user's last authuenticated timestamp
        /// </summary>
        private Dictionary<Guid, Dictionary<AuthInfoKeys_Type, DateTime>> m_UserAuthInfoLastLogin;

        /// <summary>
        ///     holding user's lst access timestamp
        /// </summary>
        private Dictionary<Guid, Dictionary<AuthInfoKeys_Type, DateTime>> m_UserAuthInfoLastAccess;


        /// <summary>
        ///     User auth info locking until token is created
        /// </summary>
        private ReaderWriterLockSlim m_UserAuthInfoLastLoginLock;


        #region --C--

        /// <summary>
        ///     initialise the store
        /// </summary>
        private Store()
        {
            // Set before anything can fail, so the critical log in the catch block can always
            // print a version; it prints "UNKNOWN" if the provider call itself throws.
            var storeVersion = "UNKNOWN";

            // A failure at any step logs two critical events and rethrows. The assignment in
            // GetInstance then never happens, so m_instance stays null and the next GetInstance
            // call tries the whole initialisation again.
            try
            {
                storeVersion = StoreProvider.GetProvider().GetVersionOfStore();

                // The caches are created before any provider data is read or checked. Later steps
                // and the timer handler depend on them.
                this.m_UserAuthInfoCache = new UserAuthInfoCache();
                this.m_UserGroupsCache = new UserGroupsCache();
                this.m_DomainCache = new DomainCache();
                this.m_DomainLimitationCache = new DomainLimitationCache();
                this.m_DomainAuthTypePolicyInfoCache = new DomainAuthTypePolicyInfoCache();
                this.m_DomainRoleDefaultPermissionCache = new DomainRoleDefaultPermissionCache();
                this.m_ApplicationCache = new ApplicationCache();

                // Initialises the user and group caches along with the lock objects that guard
                // them.
                this.InitializeStoreUserCache();
                this.InitializeStoreGroupCache();

                // Wait blocks the constructor, and so the GetInstance lock, until the task
                // finishes. A fault in the task surfaces as an AggregateException and reaches the
                // outer catch.
                LazyOperationManager.WaitAndClearActionListAsync(10 * 1000).Wait();

                // ConfigurationUserLevel.None opens the application's own configuration file
                // rather than any per-user file.
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                // The three settings are parsed in one block, so the first bad or missing setting
                // stops the rest. The original error is kept as the inner exception of the
                // StoreExFatal.
                try
                {
                    this.m_PermanentlyDeleteUserOrDomain =
                        bool.Parse(configuration.AppSettings.Settings["Store.PermanentlyDeleteUserOrDomain"].Value);
                    this.m_MaxDaysToPermanentDeleteUserOrDomain =
                        int.Parse(
                            configuration.AppSettings.Settings["Store.MaxDaysToPermanentDeleteUserOrDomain"].Value);
                    this.m_MaxTmpUserValidity =
                        uint.Parse(configuration.AppSettings.Settings["Store.MaxTmpUserValidity"].Value);
                }
                catch (System.Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExFatal,
                        "Error during Store init!", ex);
                }
                // The deletion timer starts only after all three settings have parsed.
                StoreRules.StartTimerForDeleteOldUsersAndDomains();

                // get the currently available permissions
                var currentPermissions =
                    StoreProvider.GetProvider().GetStore().GetPermissionDatabaseAsync(null).Result.ToList();

                // get the permissions from the library
                var permissions = PermissionDataBase.GetPermissionDatabase();

                // Check if the permissions are identical
                uint matches = 0;
                // Stays null when the lengths differ, because the matching loop is skipped in that
                // case. The error message then shows "UNKNOWN".
                Permission firstBrokenPermission = null;
                // Matching runs only when both sets have the same size. Example: 4 library
                // permissions against 3 stored ones skips the loop, leaves matches at 0, and 0 !=
                // 4 throws.
                if (currentPermissions.Count == permissions.Length)
                {
                    // Each library permission is looked up among the stored permissions not yet
                    // matched. Example: with 3 and 3, where the second library entry has no equal,
                    // matches stops at 1 and the second entry is reported.
                    foreach (var permission in permissions)
                    {
                        var isFoundInCurrentPermissions = false;
                        foreach (var currentPermission in currentPermissions)
                        {
                            if (permission.Equals(currentPermission))
                            {
                                // Removing the match means no stored row can satisfy two library
                                // entries. Changing the list inside its own foreach is allowed
                                // here only because the break right after ends that enumeration.
                                currentPermissions.Remove(currentPermission);

                                // sync up description because it's not important for internal functions
                                permission.Description = currentPermission.Description;
                                isFoundInCurrentPermissions = true;
                                matches++;
                                break;
                            }
                        }
                        if (isFoundInCurrentPermissions == false)
                        {
                            // Checking stops at the first library permission with no stored equal.
                            // Later entries are not examined.
                            firstBrokenPermission = permission;
                            break;
                        }
                    }
                }

                // This comparison decides the check. Every library permission must have found a
                // distinct stored equal for matches to reach the library count.
                if (matches != permissions.Length)
                {
                    var exceptionMsg =
                        $"Permissions don't match. Permissions integrity is broken. FirstBrokenPermission = {firstBrokenPermission?.Key.ToString() ?? "UNKNOWN"}";
                    throw new DomainException(DomainExceptionType.StoreExError, exceptionMsg);
                }

                // ********************************************
                // check if circular reference in groups exist
                var storeApi = StoreProvider.GetProvider().GetStore();
                // Result blocks until the provider returns the group list.
                var groups = storeApi
                    .GetGroupInfoAsync(null, null, null, null, null, null, false, false, true, true)
                    .Result;

                // A null or empty group list skips the check.
                if ((groups != null) && (groups.Count > 0))
                {
                    foreach (var group in groups)
                    {
                        // The first group that has a circular reference aborts start-up. The group
                        // is named by its detail name, or by its Guid when GroupDetail is null.
                        if (StoreRules.CheckCircularReferencesInGroup(@group, null, null).Result ==
                            true)
                            throw new DomainException(DomainExceptionType.StoreExError,
                                "One or more groups have circular reference. Group = " +
                                ((group.GroupDetail == null) ? group.Guid.ToString() : group.GroupDetail.Name));
                    }
                }

                // Initializes the caches
                TokenCache.GetInstance();
                // Both cache instances are fetched here, so any set-up they do happens during
                // store initialisation, before the timer whose handler uses them is started.
                DeviceCache.GetInstance();

                // The timer is built last, so it starts only when every check above has passed. A
                // failed initialisation never starts it.
                m_DelayedUpdateDbItemTimer = new System.Timers.Timer();
                m_DelayedUpdateDbItemTimer.Elapsed += DelayedUpdateDbItemTimerEvent;
                m_DelayedUpdateDbItemTimer.Interval = DelayedUpdateDbItemTimerPeriodMs;
                // With AutoReset on, System.Timers.Timer raises Elapsed on thread-pool threads
                // each period, even while an earlier handler is still running.
                // m_DelayedUpdateDbItemTimerRunning is what skips such overlapping ticks.
                m_DelayedUpdateDbItemTimer.AutoReset = true;
                m_DelayedUpdateDbItemTimer.Start();
            }
            catch (System.Exception e)
            {
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Exception during store init, supported store version: " + storeVersion);
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Inner exception: ", e.ToString());
                // A bare throw rethrows the original exception with its stack. GetInstance callers
                // receive the unwrapped failure.
                throw;
            }
        }

        #endregion --C--


        /// <summary>
        ///     gets the singelton object of the store
        /// </summary>
        /// <returns>singleton object of the store</returns>
        public static Store GetInstance()
        {
            // Runs the constructor inside the lock, so concurrent first callers wait for the
            // complete initialisation, including its blocking waits, instead of creating a second
            // instance.
            lock (m_constructorLock)
            {
                if (m_instance == null)
                {
                    m_instance = new Store();
                }
            }
            // Read outside the lock. Once set, the field is never reassigned here, so later calls
            // return the same object.
            return m_instance;
        }

        /// <summary>
        /// Handles each 30-second tick and passes the timer's sender and event arguments unchanged
        /// to the three update routines.
        /// </summary>
        private void DelayedUpdateDbItemTimerEvent(object sender, ElapsedEventArgs e)
        {
            // Ensure that in the case of time consuming database interactions (within these functions) 
            // this timer will not be fired again (dead-locking etc.).
            if (!m_DelayedUpdateDbItemTimerRunning)
            {
                // The steps run synchronously in this order: tokens, then devices, then last-login
                // data. An exception in any of them still clears the flag, so later ticks run
                // again.
                m_DelayedUpdateDbItemTimerRunning = true;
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


        #region --Interface implementation--

        #region -- MariaDB interface

        /*----------------------------------*/
        /* DEVICE TABLE INTERFACE FUNCTIONS */
        /*----------------------------------*/


        public async Task<List<DeviceInfo>> GetDeviceInfoAsync(Guid? userGuid, Guid? domainGuid, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            // The using scope covers the whole call, including both rethrow paths, so the
            // statistics operator is disposed whether the call succeeds or fails.
            using (new StoreStatisticsOperator(transactionName, "GetDeviceInfo"))
            {
                try
                {
                    // Served by DeviceCache rather than the provider. Either Guid may be null and
                    // is forwarded as given.
                    return await DeviceCache.GetInstance().GetDevices(
                        userGuid,
                        domainGuid
                    );
                }
                catch (DomainException ex)
                {
                    // DomainException passes through unchanged. The next catch wraps every other
                    // exception as StoreExError with the original as its inner exception; the
                    // other wrappers in this class follow the same pattern.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        public async Task UpdateDeviceInfoAsync(DeviceInfo deviceInfo, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateDeviceInfo"))
            {
                try
                {
                    // The transaction name and audit context are forwarded, so DeviceCache decides
                    // how the update is audited and written.
                    await DeviceCache.GetInstance().UpdateDevice(
                        deviceInfo,
                        transactionName,
                        auditMessageCtx
                    );
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        public async Task<Guid> InsertDeviceAsync(DeviceInfo deviceInfo, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "InsertDevice"))
            {
                try
                {
                    // Returns the Guid produced by DeviceCache.AddDevice for the new device.
                    return await DeviceCache.GetInstance().AddDevice(
                        deviceInfo,
                        transactionName,
                        auditMessageCtx
                    );
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        public async Task DeleteDeviceAsync(Guid userGuid, Guid deviceGuid, string transactionName,
            AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "DeleteDevice"))
            {
                try
                {
                    // doItLazily is passed through untouched; this wrapper does not choose between
                    // immediate and lazy deletion.
                    await DeviceCache.GetInstance().DeleteDevice(userGuid, deviceGuid, transactionName, auditMessageCtx,
                        doItLazily);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        /* END DEVICE TABLE INTERFACE FUNCTIONS */
        /*~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~*/
        /* END MariaDB interface functions */
        /*~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~*/

        #endregion -- MariaDB interface

        #region --- Other Interface implementation ---


        public async Task<bool> PingAsync()
        {
            // Passes a null transaction name because a ping belongs to no caller transaction.
            using (new StoreStatisticsOperator(null, "Ping"))
            {
                var result = false;
                // Never surfaces provider errors. Both catch branches log the same message, and
                // the method then returns false.
                try
                {
                    await StoreProvider.GetProvider().GetStore().PingAsync();
                    // Reached only when the provider's ping completes without throwing.
                    result = true;
                }
                catch (DomainException ex)
                {
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId,
                        " >> RALROVO.Domain2 Server Exception: Ping {0}", ex.ToString());
                }
                catch (Exception ex)
                {
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId,
                        " >> RALROVO.Domain2 Server Exception: Ping {0}", ex.ToString());
                }
                return result;
            }
        }

        #region application

        public async Task<ApplicationInfo> GetApplicationInfoAsync(uint id, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetApplicationInfo"))
            {
                try
                {
                    // Cache first; a hit returns without touching the provider.
                    var applicationInfo = this.m_ApplicationCache.GetCachedItem(id);
                    if (applicationInfo == null)
                    {
                        // A cache miss goes to the provider with a null audit context, not the
                        // caller's. ConfigureAwait(false) lets the rest of the method continue on
                        // any thread.
                        applicationInfo =
                            await StoreProvider.GetProvider().GetStore().GetApplicationInfoAsync(id, transactionName, null)
                                .ConfigureAwait(false);

                        if (applicationInfo == null)
                        {
                            // An unknown id throws AuthApiEntryPointNotFound and caches nothing,
                            // so every later lookup of that id goes to the provider again.
                            throw new DomainException(DomainExceptionType.AuthApiEntryPointNotFound);
                        }
                        //Application info must be cached only if data has been successfully acquired from the engine
                        this.m_ApplicationCache.SetItemToCache(id, applicationInfo);
                    }

                    return applicationInfo;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        #endregion application

        #endregion --- Other Interface implementation ---

        #region --- GroupCache ---

        /// <summary>
        /// cache used for group storage
        /// </summary>
        private void InitializeStoreGroupCache()
        {
            // Replaces the cache and its lock together, so the lock always guards the cache that
            // was created with it.
            this.m_GroupCache = new GroupCache();
            this.m_GroupCacheLock = new object();
        }


        private async Task<GroupInfo> SetOrUpdateGroupCacheGetCopy(GroupInfo group,
            string transactionName,
            AuditMessageCtx auditMessageCtx,
            bool test = false)
        {
            // Recorded under an empty transaction name, even though transactionName is passed on
            // to the permission computation.
            using (new StoreStatisticsOperator("", "SetOrUpdateGroup"))
            {
                GroupInfo g = null;

                //If not all effective permissions available, compute them
                if ((@group.PermissionInfo_Effective == null) || (@group.PermissionInfo_Effective.Count == 0))
                {
                    // Permissions are computed only when the effective set is null or empty and a
                    // difference set exists. Without PermissionInfo_Diff, the group goes to the
                    // cache step as it is.
                    if (@group.PermissionInfo_Diff != null)
                    {
                        //try to get permissions which are in cache, permissions difference may not exist in source group object
                        lock (this.m_GroupCacheLock)
                        {
                            // A first, separate lock only peeks at the cache. It is released
                            // before the await below, because C# does not allow await inside a
                            // lock block.
                            var cachedGroup = this.m_GroupCache.GetCachedItem(@group.Guid.Value);
                            if (cachedGroup != null)
                            {
                                g = cachedGroup.Copy();
                            }
                        }

                        // Computation runs when the group is not cached, or when the cached copy
                        // has no effective permissions either.
                        if (g == null || g.PermissionInfo_Effective == null)
                        {
                            // The random suffix gives each call its own timing key, so concurrent
                            // test timings do not collide. It is used only when test is true.
                            var tid = "__" + CallIdentifier.GetRandomString();
                            if (test)
                            {
                                TimePerformance.GetInstance.Start("Store.ComputeGroupPermission.0" + tid);
                                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information,
                                    Thread.CurrentThread.ManagedThreadId, $"ComputeGroupPermission.0");
                            }

                            // Runs outside any lock. Another thread may add the same group in the
                            // meantime, and the second lock block handles that by re-reading the
                            // cache.
                            await StoreRules.ComputeGroupPermission(@group, transactionName, auditMessageCtx, null, false);
                            if (test)
                            {
                                TimePerformance.GetInstance.Stop("Store.ComputeGroupPermission.0" + tid);
                            }
                        }
                    }
                }

                lock (this.m_GroupCacheLock)
                {
                    // Re-reads under the lock, so the decision between merging and inserting uses
                    // the cache as it is now, not the earlier peek.
                    g = this.m_GroupCache.GetCachedItem(@group.Guid.Value);
                    if (g != null)
                    {
                        // The merge only fills gaps: a field is taken from the argument only when
                        // the cached one is null. Example: cached Effective = null and argument
                        // Effective = X gives the cached entry X; a cached non-null value is never
                        // replaced.
                        if ((g.DomainInfoRole.DomainInfo == null) && (@group.DomainInfoRole.DomainInfo != null))
                        {
                            g.DomainInfoRole.DomainInfo = @group.DomainInfoRole.DomainInfo;
                        }
                        if ((g.PermissionInfo_Diff == null) && (@group.PermissionInfo_Diff != null))
                        {
                            g.PermissionInfo_Diff = @group.PermissionInfo_Diff;
                        }
                        if ((g.PermissionInfo_Effective == null) && (@group.PermissionInfo_Effective != null))
                        {
                            g.PermissionInfo_Effective = @group.PermissionInfo_Effective;
                        }

                        // The merged entry stays in the cache; the caller receives the result of
                        // its Copy.
                        return g.Copy();
                    }

                    // On a miss, a copy goes into the cache and the caller gets back the same
                    // object it passed in.
                    this.m_GroupCache.SetItemToCache(@group.Guid.Value, @group.Copy());
                    return @group;
                }
            }
        }

        #endregion --- GroupCache ---


        #region --- RegistrationLinks ---

        public async Task<RegistrationLink> GetRegistrationLinkAsync(string code, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetRegistrationLink"))
            {
                //Delete invalid registration links
                try
                {
                    // Every lookup first deletes all invalid registration links under the caller's
                    // transaction name, so even a read writes to the store. A null result is what
                    // the insert method treats as "not found".
                    await StoreProvider.GetProvider().GetStore().DeleteAllInvalidRegistrationLinksAsync(transactionName,
                        auditMessageCtx);
                    return await StoreProvider.GetProvider().GetStore().GetRegistrationLinkAsync(code, transactionName,
                        auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        public async Task InsertRegistrationLinkAsync(RegistrationLink resetLink, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "InsertRegistrationLink"))
            {
                try
                {
                    // The duplicate check runs before this method opens its own transaction, so
                    // its purge of invalid links runs under the caller's transaction name as
                    // given.
                    if ((await GetRegistrationLinkAsync(resetLink.Code, transactionName, auditMessageCtx)) != null)
                    {
                        throw new DomainException(DomainExceptionType.StoreExError, "This link already exists");
                    }

                    // Without a caller transaction, a uniquely named one is opened here, e.g.
                    // "InsertRegistrationLinkAsync_" plus a new Guid. This method then commits or
                    // rolls it back. When the caller owns the transaction, commit and rollback are
                    // left to the caller.
                    var isTransactionSet = IsTransactionSet(transactionName);
                    if (isTransactionSet == false)
                    {
                        transactionName = "InsertRegistrationLinkAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    try
                    {
                        // The audit record and the insert both run under the same transaction
                        // name, audit first, with the new link passed as the audit's new data.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                            string.Format("Reset link for user {0} inserted", resetLink.User.ToString()),
                            transactionName,
                            null, resetLink, null, null);

                        await StoreProvider.GetProvider().GetStore().InsertRegistrationLinkAsync(resetLink,
                            transactionName, auditMessageCtx);

                        if (isTransactionSet == false)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (isTransactionSet == false)
                        {
                            RollbackTransaction(transactionName);
                        }

                        // Rethrows after any rollback so the outer catches can pass on a
                        // DomainException or wrap anything else.
                        throw;
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        public async Task DeleteRegistrationLinkAsync(string code, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // Unlike the insert, this method opens its own transaction before the lookup. The
                // purge of invalid links and the read therefore run inside that transaction.
                var isTransactionSet = IsTransactionSet(transactionName);
                if (isTransactionSet == false)
                {
                    transactionName = "DeleteRegistrationLinkAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }

                using (new StoreStatisticsOperator(transactionName, "DeleteRegistrationLink"))
                {
                    try
                    {
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                            "Reset link deleted", transactionName,
                            await GetRegistrationLinkAsync(code, transactionName, auditMessageCtx), null, null, null);

                        await StoreProvider.GetProvider().GetStore().DeleteRegistrationLinkAsync(code, transactionName,
                            auditMessageCtx);

                        if (isTransactionSet == false)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (isTransactionSet == false)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
            }
            catch (DomainException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.StoreExError, ex);
            }
        }

        public async Task DeleteUsersRegistrationLinksAsync(Guid userGuid, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // Same own-or-caller transaction pattern as the single delete. The audit carries
                // only a message naming the user Guid.
                var isTransactionSet = IsTransactionSet(transactionName);
                if (isTransactionSet == false)
                {
                    transactionName = "DeleteUsersRegistrationLinksAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }

                using (new StoreStatisticsOperator(transactionName, "DeleteUsersRegistrationLinks"))
                {
                    try
                    {
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                            string.Format("Reset links of user {0} deleted", userGuid.ToString()), transactionName);

                        await StoreProvider.GetProvider().GetStore().DeleteUsersRegistrationLinksAsync(userGuid,
                            transactionName, auditMessageCtx);

                        if (isTransactionSet == false)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (isTransactionSet == false)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
            }
            catch (DomainException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.StoreExError, ex);
            }
        }

        public async Task DeleteDomainsRegistrationLinksAsync(Guid domainGuid, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // Same transaction pattern, keyed by domain. The audit message names the domain
                // Guid.
                var isTransactionSet = IsTransactionSet(transactionName);
                if (isTransactionSet == false)
                {
                    transactionName = "DeleteDomainsRegistrationLinksAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }

                using (new StoreStatisticsOperator(transactionName, "DeleteUsersRegistrationLinks"))
                {
                    try
                    {
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                            string.Format("Reset links of domain {0} deleted", domainGuid.ToString()), transactionName);

                        await StoreProvider.GetProvider().GetStore().DeleteDomainsRegistrationLinksAsync(domainGuid,
                            transactionName, auditMessageCtx);

                        if (isTransactionSet == false)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (isTransactionSet == false)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
            }
            catch (DomainException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.StoreExError, ex);
            }
        }

        #endregion --- RegistrationLinks ---

        #region --- ResetLinks ---

        public async Task<ResetLink> GetResetLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetResetLink"))
            {
                //Delete invalid reset links
                try
                {
                    // Purges invalid reset links in the provider before reading, under the
                    // caller's transaction name. The read therefore never returns a link that the
                    // purge has removed.
                    await StoreProvider.GetProvider().GetStore().DeleteAllInvalidResetLinksAsync(transactionName, auditMessageCtx);
                    return await StoreProvider.GetProvider().GetStore().GetResetLinkAsync(code, transactionName, auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        public async Task InsertResetLinkAsync(ResetLink resetLink, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "InsertResetLink"))
            {
                try
                {
                    // The duplicate check purges and reads before any transaction of this method's
                    // own exists. Only the audit and the insert below fall inside the transaction
                    // it may open.
                    if ((await GetResetLinkAsync(resetLink.Code, transactionName, auditMessageCtx)) != null)
                    {
                        throw new DomainException(DomainExceptionType.StoreExError, "This link already exists");
                    }

                    // If no caller transaction exists, a new one named "InsertResetLinkAsync_"
                    // plus a Guid is started. The catch block rolls it back on any failure of the
                    // audit or the insert.
                    var isTransactionSet = IsTransactionSet(transactionName);
                    if (isTransactionSet == false)
                    {
                        transactionName = "InsertResetLinkAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    try
                    {
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                            string.Format("Reset link for user {0} inserted", resetLink.User.ToString()),
                            transactionName,
                            null, resetLink, null, null);

                        await StoreProvider.GetProvider().GetStore().InsertResetLinkAsync(resetLink, transactionName, auditMessageCtx);

                        if (isTransactionSet == false)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (isTransactionSet == false)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.StoreExError, ex);
                }
            }
        }

        #endregion --- ResetLinks ---

        #endregion --Interface implementation--

    }
}
