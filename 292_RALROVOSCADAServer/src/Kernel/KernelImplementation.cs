/*
 * Builds and owns the server's runtime. The constructor only stores its inputs, so Start must run
 * once before any other member is used: it creates every register, the runtime data and the
 * storage, loads the plug-in sets and the stored projects, and opens the remote-access host last.
 * Project lifecycle notifications fan out to the plug-in sets, always in the order data-point
 * cores, properties, system modules. Callers authenticate through GetConnectedPrincipalStateAsync,
 * and the resulting principal state flows into project calls and history reads that KernelData
 * carries out. Shutdown cancels the shared application-finish token before it closes the host and
 * unloads the plug-ins in the reverse of their load order.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Server;
using RALROVO.SCADA.Server.RemoteAccess;
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Orchestrator.Shared;
using RALROVO.SCADA.Server.Alarms;
using RALROVO.SCADA.Server.Caches;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Server.Events;
using RALROVO.SCADA.Server.History;
using RALROVO.SCADA.Server.Notifications;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Notifications;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using RALROVO.SCADA.Shared.Persistence.Storage.FileSystemStorage;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Server.Kernel
{
    /// <summary>
    /// The server's core: holds the runtime data, the storage, the plug-in sets (data-point cores,
    /// properties, system modules) and the registers the plug-ins reach through IServerEnvironment.
    /// Written from its callers in 292 and the host 423.
    /// </summary>
    public partial class KernelImplementation : IServerEnvironment
    {
        /// <summary>
        /// Kept from the constructor and read in Start for the instance name and the three plug-in
        /// folder paths.
        /// </summary>
        private readonly KernelInitializationParameters m_InitParams;
        private readonly DiagScada m_DiagScada;
        private readonly IConfiguration m_ConfigurationRootSection;
        /// <summary>
        /// Cancelled once in Shutdown. Its token goes to the structured storage and the favorites
        /// service, so their work can see that the application is ending.
        /// </summary>
        private readonly CancellationTokenSource m_ApplicationFinish = new CancellationTokenSource();

        // Licensed data-point counter; guarded by its own lock only (callers hold other locks).
        private readonly object m_LicenseStatsLock = new object();
        /// <summary>
        /// Running total of licensed data points, changed only by the two licensing methods below
        /// and only while m_LicenseStatsLock is held.
        /// </summary>
        private int m_LicensedDpsInUse;

        /// <summary>
        /// Null until Start runs. The fan-out and delegating methods below dereference these fields
        /// without null checks, so they need Start to have completed.
        /// </summary>
        private KernelData m_Data;
        private DataPointCorePlugins m_DataPointCorePlugins;
        private PropertyPlugins m_PropertyPlugins;
        private SystemModules m_SystemModules;
        private EventSystemRegister m_EventSystemRegister;
        private ValuePropertyHistoryRegister m_ValuePropertyHistoryRegister;
        private AlarmHistoryRegister m_AlarmHistoryRegister;
        private DataFilterRegister m_DataFilterRegister;
        private BackgroundTaskRegister m_BackgroundTaskRegister;
        private RestApiRegister m_RestApiRegister;
        private NotificationAccessor m_NotificationAccessor;
        private ProjectsDataCache m_ProjectsDataCache;
        /// <summary>
        /// Opened at the end of Start. Shutdown closes it only when its state is Opened, so a host
        /// that never opened is left alone.
        /// </summary>
        private ServiceHost m_ScadaAccessHost;
        /// <summary>
        /// Cache of authenticated principals. m_PrincipalStates is built on this same instance and
        /// keeps the per-principal state on top of it.
        /// </summary>
        private readonly ConnectedPrincipals m_ConnectedPrincipals = new ConnectedPrincipals();
        private readonly ScadaConnectedPrincipalStates m_PrincipalStates;

        /// <summary>
        /// Does no I/O and creates no registers, which leaves every register-backed property null
        /// until Start runs.
        /// </summary>
        public KernelImplementation(KernelInitializationParameters initParams, DiagScada diagScada, IConfiguration appSettingsNetCoreConfigSection)
        {
            m_InitParams = initParams;
            m_DiagScada = diagScada;
            m_ConfigurationRootSection = appSettingsNetCoreConfigSection;
            // Each construction gets a fresh Guid, so two kernel instances report different ids
            // through GetKernelId.
            KernelId = Guid.NewGuid();
            LoggerFactory = ScadaServerTraceSource.LoggerFactory;
            m_PrincipalStates = new ScadaConnectedPrincipalStates(m_ConnectedPrincipals);
        }

        /// <summary>
        /// Creates the registers, the runtime data and the storage, loads the plug-in sets from their
        /// folders and the stored projects, then opens the ScadaAccess host.
        /// </summary>
        public void Start()
        {
            // Registers and caches are created before KernelData and the plug-in sets, which
            // receive this kernel as their environment and reach these fields through its
            // properties.
            m_EventSystemRegister = new EventSystemRegister("SCADA", m_InitParams.InstanceName, LoggerFactory);
            m_ValuePropertyHistoryRegister = new ValuePropertyHistoryRegister();
            m_AlarmHistoryRegister = new AlarmHistoryRegister();
            m_DataFilterRegister = new DataFilterRegister();
            m_BackgroundTaskRegister = new BackgroundTaskRegister();
            m_ProjectsDataCache = new ProjectsDataCache();
            m_RestApiRegister = new RestApiRegister(this);
            m_NotificationAccessor = new NotificationAccessor(this);
            VolatileStorage = new VolatileStorage();

            // KernelData gets the kernel as its environment here, but its projects are loaded only
            // later, once the plug-ins exist.
            m_Data = new KernelData(this);

            // The storage root depends on the working directory at start: started from /opt/app,
            // the root is /opt/app/scada.
            FileSystemBaseDirOrNull = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "scada");
            // Whatever StatisticsService holds at this moment, possibly null, is what the
            // persistent store receives. Its internal setter has to be used before Start to reach
            // the store.
            Storage = new ScadaStorage(LoggerFactory, new ScadaFileSystemPersistentStore(LoggerFactory, StatisticsService, FileSystemBaseDirOrNull), false,
                                       new RALROVO.SCADA.Server.StructuredStorage.StructuredStorageCreator(this, false, false, ApplicationFinishCancellationToken, null));

            // The modules are told ModuleLoaded(this) as they are created, so data and storage come first.
            m_DataPointCorePlugins = new DataPointCorePlugins(LoggerFactory, this, m_InitParams.DpDataPointCorePluginsPath);
            m_PropertyPlugins = new PropertyPlugins(LoggerFactory, this, m_InitParams.DpPropertyPluginsPath);
            m_SystemModules = new SystemModules(LoggerFactory, this, m_InitParams.ModulesPath);

            // Projects load only after all three plug-in sets exist. The name restricts this call
            // to this initialization path.
            m_Data.LoadProjects_CalledDuringInitializationOnly();

            // The favorites service and its project and data-point modules are created after the
            // projects load, and each module receives this kernel.
            FavoritesService = new Favorites.FavoritesService(StatisticsService, LoggerFactory, ApplicationFinishCancellationToken);
            FavoritesService.RegisterModule(new Favorites.FavoriteProjectModule(this));
            FavoritesService.RegisterModule(new Favorites.FavoriteDatapointModule(this));

            // The remote-access host opens last, so client requests reach a kernel whose
            // registers, storage, plug-ins and projects already exist. ServerStartUtc is set only
            // after Open returns.
            m_ScadaAccessHost = new ServiceHost(new ScadaAccess(this));
            m_ScadaAccessHost.Open();
            ServerStartUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Signals the application finish and unloads the plug-in sets.
        /// </summary>
        public void Shutdown()
        {
            // Cancelling first lets token holders such as storage and favorites stop before the
            // host closes and the plug-ins unload.
            m_ApplicationFinish.Cancel();
            if (m_ScadaAccessHost != null && m_ScadaAccessHost.State == CommunicationState.Opened)
                m_ScadaAccessHost.Close();
            // The null-conditional calls let Shutdown run after a Start that failed part way.
            // Unloading goes modules, properties, cores, the reverse of the creation order in
            // Start.
            m_SystemModules?.UnloadPlugins();
            m_PropertyPlugins?.UnloadPlugins();
            m_DataPointCorePlugins?.UnloadPlugins();
        }

        public Guid KernelId { get; private set; }
        public DateTime ServerStartUtc { get; private set; }
        internal Favorites.FavoritesService FavoritesService { get; private set; }
        public ILoggerFactory LoggerFactory { get; private set; }
        public KernelData Data { get { return m_Data; } }
        public DiagScada DiagScada { get { return m_DiagScada; } }
        public DataPointCorePlugins DataPointCorePlugins { get { return m_DataPointCorePlugins; } }
        public PropertyPlugins PropertyPlugins { get { return m_PropertyPlugins; } }
        public SystemModules SystemModules { get { return m_SystemModules; } }
        internal ProjectsDataCache GetProjectsDataCache { get { return m_ProjectsDataCache; } }
        internal ValuePropertyHistoryRegister ValuePropertyHistoryRegister_Typed { get { return m_ValuePropertyHistoryRegister; } }
        internal EventSystemRegister EventSystemRegister { get { return m_EventSystemRegister; } }

        /// <summary>
        /// The internal setter lets code in this assembly replace the store that Start created.
        /// </summary>
        public ScadaStorage Storage { get; internal set; }
        public VolatileStorage VolatileStorage { get; private set; }
        public INotificationServices NotificationServices { get; internal set; }
        public IRestApiRegister RestApiRegister { get { return m_RestApiRegister; } }
        public INotificationAccessor NotificationAccessor { get { return m_NotificationAccessor; } }
        public IValuePropertyHistoryRegister ValuePropertyHistoryRegister { get { return m_ValuePropertyHistoryRegister; } }
        public IAlarmHistoryRegister AlarmHistoryRegister { get { return m_AlarmHistoryRegister; } }
        IEventSystemRegister IServerEnvironment.EventSystemRegister { get { return m_EventSystemRegister; } }
        public IDataFilterRegister DataFilterRegister { get { return m_DataFilterRegister; } }
        public IBackgroundTaskRegister BackgroundTaskRegister { get { return m_BackgroundTaskRegister; } }
        public GlobalConfig GlobalConfig { get; internal set; }
        public ScadaConfig ScadaConfig { get; internal set; }
        public DomainWrapperClient DomainWrapperClient { get; internal set; }
        public string FileSystemBaseDirOrNull { get; internal set; }
        public IStatisticsService StatisticsService { get; internal set; }
        /// <summary>
        /// Every read returns the token of the single source that Shutdown cancels.
        /// </summary>
        public CancellationToken ApplicationFinishCancellationToken { get { return m_ApplicationFinish.Token; } }
        public TreatRequestLoggingConfig TreatRequestLoggingConfig { get; internal set; }
        public IConfiguration ConfigurationRootSection { get { return m_ConfigurationRootSection; } }

        #region Plug-in notifications (cores, properties, modules in that order)

        /// <summary>
        /// Each fan-out method below calls one set after another. A later set is notified only
        /// after the earlier set returns, and an exception from one set stops the remaining sets
        /// from being notified.
        /// </summary>
        public void ProjectChange(ProjectChangeParams changeParams)
        {
            m_DataPointCorePlugins.ProjectChange(changeParams);
            m_PropertyPlugins.ProjectChange(changeParams);
            m_SystemModules.ProjectChange(changeParams);
        }

        public void ProjectStarting(ProjectStartingParams startingParams)
        {
            m_DataPointCorePlugins.ProjectStarting(startingParams);
            m_PropertyPlugins.ProjectStarting(startingParams);
            m_SystemModules.ProjectStarting(startingParams);
        }

        /// <summary>
        /// The three sets are awaited one after another rather than together, so a slow core delays
        /// the property and module phases.
        /// </summary>
        public async Task WaitToCompleteStartingPhase(ProjectStartingParams startingParams)
        {
            await m_DataPointCorePlugins.WaitToCompleteStartingPhase(startingParams);
            await m_PropertyPlugins.WaitToCompleteStartingPhase(startingParams);
            await m_SystemModules.WaitToCompleteStartingPhase(startingParams);
        }

        public void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            m_DataPointCorePlugins.ProjectStopping(stoppingParams);
            m_PropertyPlugins.ProjectStopping(stoppingParams);
            m_SystemModules.ProjectStopping(stoppingParams);
        }

        public async Task WaitToCompleteStoppingPhase(ProjectStoppingParams stoppingParams)
        {
            await m_DataPointCorePlugins.WaitToCompleteStoppingPhase(stoppingParams);
            await m_PropertyPlugins.WaitToCompleteStoppingPhase(stoppingParams);
            await m_SystemModules.WaitToCompleteStoppingPhase(stoppingParams);
        }

        /// <summary>
        /// Each set receives the project together with this kernel as its environment.
        /// </summary>
        public void ProjectActualizationCycleBegin(Project project)
        {
            m_DataPointCorePlugins.ActualizationCycleBegin(project, this);
            m_PropertyPlugins.ActualizationCycleBegin(project, this);
            m_SystemModules.ActualizationCycleBegin(project, this);
        }

        public void ProjectActualizationCycleEnd(Project project)
        {
            m_DataPointCorePlugins.ActualizationCycleEnd(project, this);
            m_PropertyPlugins.ActualizationCycleEnd(project, this);
            m_SystemModules.ActualizationCycleEnd(project, this);
        }

        #endregion

        #region Licensing counters

        /// <summary>
        /// Adds (or, negative, removes) data points to the licensed count; takes only the licence-stats lock.
        /// </summary>
        public void LicensingAddNewDps_CalledFromAllPossibleLocks_DoNotLockAnythingElse_ExceptTheLicenseStatsLock(int dpCount)
        {
            // This lock is the only one taken, so the method can be called while any other lock is
            // held without creating a lock-order conflict. For example, adding 5 and later
            // removing 2 leaves the count 3 higher.
            lock (m_LicenseStatsLock)
                m_LicensedDpsInUse += dpCount;
        }

        /// <summary>
        /// Mirror of the add method: a positive dpCount lowers the count, and a negative one raises
        /// it.
        /// </summary>
        public void LicensingRemoveDps_CalledFromAllPossibleLocks_DoNotLockAnythingElse_ExceptTheLicenseStatsLock(int dpCount)
        {
            lock (m_LicenseStatsLock)
                m_LicensedDpsInUse -= dpCount;
        }

        #endregion

        /// <summary>
        /// The system modules answer the request items of their own item types, up to count.
        /// </summary>
        internal Task<IEnumerable<GetNewVersionInfoResponseV3Item>> CreateModulesResultForGetNewVersionItemsAsync(IEnumerable<GetNewVersionInfoRequestV3Item> requestItems,
            int count, ScadaConnectedPrincipalState principalState)
        {
            // The system modules receive this kernel as environment together with the caller's
            // principal state.
            return m_SystemModules.CreateResultForGetNewVersionItemsAsync(requestItems, count, this, principalState);
        }

        /// <summary>
        /// The user store: the caller's user metadata in the domain, filtered by keys (and values).
        /// </summary>
        internal async Task<IEnumerable<UserStoreKvp>> GetUserDataToGenericStore(ServerCredentials credentials, string[] keys, string[] values = null)
        {
            // The credentials are converted to the domain client's form. Each metadata pair is
            // then mapped one to one into a UserStoreKvp through a deferred Select, with no
            // further filtering here.
            var metadata = await DomainWrapperClient.GetUserMetadata(ConvertCredentials(credentials), keys, values);
            return metadata.Select(m => new UserStoreKvp(m.Key, m.Value));
        }

        internal RestApiRegister RestApiRegister_Typed { get { return m_RestApiRegister; } }

        /// <summary>
        /// Rates one served call to the statistics service (when one is set): requests, kB in and out,
        /// duration, in total and per method; sessions as unique client keys when a key is present.
        /// </summary>
        internal void RateIt(string apiMethodName, double requestKb, double responseKb, string clientKey, double durationMs, bool clientKeyPresent)
        {
            // Read once into a local, so a concurrent reassignment of StatisticsService cannot
            // switch services part way through the call.
            IStatisticsService statistics = StatisticsService;
            if (statistics == null)
                return;
            // With a method name each value is sent twice. For api/v3/ping the count goes to
            // requests/count and to requests/api/v3/ping/count. A null or empty name sends only
            // the totals.
            foreach (string prefix in string.IsNullOrEmpty(apiMethodName) ? new[] { "requests" } : new[] { "requests", "requests/" + apiMethodName })
            {
                statistics.SendServiceValue(prefix + "/count", 1, null, MessageOperation.RATE);
                statistics.SendServiceValue(prefix + "/received", requestKb, "kB", MessageOperation.RATE);
                statistics.SendServiceValue(prefix + "/transmitted", responseKb, "kB", MessageOperation.RATE);
                // The same duration feeds both the maximum-rate and the average-rate operations.
                statistics.SendServiceValue(prefix + "/maxTime", durationMs, "ms", MessageOperation.RATE_MAX);
                statistics.SendServiceValue(prefix + "/averageTime", durationMs, "ms", MessageOperation.RATE_AVERAGE);
            }
            // Sessions are counted as distinct client keys through RATE_UNIQUE, in a separate
            // message that is sent only when the caller reports that a key is present.
            if (clientKeyPresent)
            {
                Message message = statistics.CreateNewMessage(false);
                message.MessageData.Add(new MessageData("requests/sessions", clientKey, MessageOperation.RATE_UNIQUE));
                statistics.SendMessage(message, false);
            }
        }

        #region IServerEnvironment

        public void SetUpProjectCall(ProjectCallParams callParams)
        {
            m_Data.SetUpProjectCall(callParams);
        }

        /// <summary>
        /// A static conversion done by the domain client, so it does not depend on Start.
        /// </summary>
        public RALROVO.DomainWrapper.Client.DomainWrapperClient.Credentials ConvertCredentials(ServerCredentials request)
        {
            return RALROVO.DomainWrapper.Client.DomainWrapperClient.CredentialsConverter(request);
        }

        /// <summary>
        /// The caller's principal: taken from the connected principals, or authenticated through the
        /// domain (user and its groups) and kept there for the reauthentication period.
        /// </summary>
        public async Task<ScadaConnectedPrincipalState> GetConnectedPrincipalStateAsync(ServerCredentials credentials)
        {
            // The factory runs only when the connected-principal cache asks for authentication. An
            // exception thrown inside it reaches the caller of this method.
            ConnectedPrincipal connectedPrincipal = await m_ConnectedPrincipals.GetOrAskForAuthenticationAndCreate(credentials, async passedCredentials =>
            {
                var user = await DomainWrapperClient.GetUserInfo(ConvertCredentials(passedCredentials), true, false, false, null);
                // A null user from the domain becomes an InvalidCredentialException, which every
                // caller in this class lets propagate.
                if (user == null)
                    throw new System.Security.Authentication.InvalidCredentialException("Bad credentials or other authentication problem.");
                List<string> groupNames = new List<string>();
                List<Guid> groupIds = new List<Guid>();
                // A user without MemberOf gets empty group lists, not null ones. Names and ids
                // stay index-aligned: the second group's name and id both sit at index 1.
                if (user.MemberOf != null)
                {
                    foreach (var group in user.MemberOf)
                    {
                        groupNames.Add(group.Name);
                        groupIds.Add(group.Id);
                    }
                }
                // The principal carries the login, the user id and the groups, and is stored with
                // the password entry and the user's revision hash.
                return new ConnectedPrincipal(new SessionLessPrincipal(new Identity(user.Login), user.Id, groupNames, groupIds),
                                              new PasswordEntry(passedCredentials.PasswordEncoding, passedCredentials.Password), user.RevisionHash);
            });
            // Creates or reuses the per-principal state built on top of the connected principal.
            return m_PrincipalStates.EnsurePrincipalState_NoLockNeeded(connectedPrincipal);
        }

        public List<DataOperationContext> GetDataCallContexts(ScadaConnectedPrincipalState principalState, CheckProjectRightsCallback projectAccessGrantedCalledFromKernelDataLock,
                                                              Guid[] projectIds)
        {
            return m_Data.GetProjectCallContexts(principalState, projectAccessGrantedCalledFromKernelDataLock, projectIds);
        }

        /// <summary>
        /// Checks only view rights on the project, and the operation is called outside the data
        /// lock with the prepared context. The task completes once SetUpProjectCall has returned.
        /// </summary>
        public async Task DoOperationWithDataAsync(ServerCredentials credentials, Guid projectId, Action<DataOperationContext> operation)
        {
            ScadaConnectedPrincipalState principalState = await GetConnectedPrincipalStateAsync(credentials);
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false,
                                                   DelegateCallOrigin.OutsideOfLock, context => operation(context)));
        }

        public async Task<DPValueProperty> GetHistory(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, Guid dpGuid, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
        {
            // Authentication runs first inside the argument list, then KernelData reads the
            // history for that principal.
            return await m_Data.GetHistoryAsync(await GetConnectedPrincipalStateAsync(credentials), providerId, forceUrl, projectId, dpGuid, utcFrom, utcTo, valueOffset, valueCount);
        }

        public Task<DPValuePropertyCollection> GetHistorySpecific(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, List<Guid> dpGuids, DateTime refTime, int dataSpecification, int valueOffset, int valueCount)
        {
            // The overloads without a historyState forward null for it.
            return GetHistorySpecific(credentials, forceUrl, providerId, projectId, dpGuids, refTime, dataSpecification, valueOffset, valueCount, null);
        }

        public async Task<DPValuePropertyCollection> GetHistorySpecific(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, List<Guid> dpGuids, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, string historyState)
        {
            return await m_Data.GetHistorySpecificAsync(await GetConnectedPrincipalStateAsync(credentials), providerId, forceUrl, projectId, dpGuids, refTime, dataSpecification, valueOffset, valueCount, historyState);
        }

        /// <summary>Without credentials: the server's own read, no rights table.</summary>
        public Task<DPValuePropertyCollection> GetHistorySpecific(Guid providerId, Guid projectId, List<Guid> dpGuids, DateTime refTime, int dataSpecification, int valueOffset, int valueCount)
        {
            return m_Data.GetHistorySpecificAsync(null, providerId, null, projectId, dpGuids, refTime, dataSpecification, valueOffset, valueCount, null);
        }

        public Task<DPValuePropertyCollection> GetHistoryTransformed(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, List<Guid> dpGuids, AggregationRequestParameters parameters, int valueOffset, int valueCount)
        {
            return GetHistoryTransformed(credentials, forceUrl, providerId, projectId, dpGuids, parameters, valueOffset, valueCount, null);
        }

        public async Task<DPValuePropertyCollection> GetHistoryTransformed(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, List<Guid> dpGuids, AggregationRequestParameters parameters, int valueOffset, int valueCount, string historyState)
        {
            return await m_Data.GetHistoryTransformedAsync(await GetConnectedPrincipalStateAsync(credentials), providerId, forceUrl, projectId, dpGuids, parameters, valueOffset, valueCount, historyState);
        }

        /// <summary>Without credentials: the server's own read, no rights table.</summary>
        public Task<DPValuePropertyCollection> GetHistoryTransformed(Guid providerId, Guid projectId, List<Guid> dpGuids, AggregationRequestParameters parameters, int valueOffset, int valueCount)
        {
            return m_Data.GetHistoryTransformedAsync(null, providerId, null, projectId, dpGuids, parameters, valueOffset, valueCount, null);
        }

        /// <summary>
        /// The returned function looks the project up each time it is invoked, so it sees the
        /// current project object rather than one captured now. Per the callee's name, the kernel
        /// project data lock must be held when it runs.
        /// </summary>
        public Func<Guid, T> CreateProjectGetter<T>(Func<Project, T> projectProjection)
        {
            return projectId => projectProjection(m_Data.GetProject_ReqKernelProjectDataLock(projectId));
        }

        public Func<T> CreateProjectGetter<T>(Guid projectId, Func<Project, T> projectProjection)
        {
            return () => projectProjection(m_Data.GetProject_ReqKernelProjectDataLock(projectId));
        }

        #endregion
    }
}
