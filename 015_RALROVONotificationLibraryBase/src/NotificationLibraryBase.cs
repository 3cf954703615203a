/*
 * Hosts notification graphs in groups and moves each graph through its levels on repeated
 * processing cycles. Initialize wires in the outside clients and callbacks and builds the store,
 * ack-code and action-controller managers. Start registers the instance with the Controller
 * singleton. AddOrReplaceGroup and AddOrReplaceGraph first fill prototype references and validate
 * the input, then either apply it at once or queue it; queued items are applied at the start of
 * the next ProcessAllGraphs call, once no graph they replace is active. Groups, their
 * ConditionEvalCtx and their GraphState lists are shared under GroupsLock, and prototype data sits
 * under two separate locks. A timer pushes passive statistics to a stat server when one is
 * configured.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationGate.Shared;
using RALROVO.NotificationLibrary.Base.Action;
using RALROVO.NotificationLibrary.Base.Action.Service;
using RALROVO.NotificationLibrary.Base.Service;
using RALROVO.NotificationLibrary.Base.Store.Service;
using RALROVO.NotificationLibrary.Shared;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Prototype;
using RALROVO.NotificationLibrary.Shared.Store;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Base
{
    /// <summary>
    /// Subclasses supply GraphRestarted, GetLibraryType and GetAuditCategory. Initialize must run
    /// before any other API call; until then those calls return LibraryNotInitialized, Ping and
    /// IsGraphActive return false, and the locks guard empty collections.
    /// </summary>
    public abstract class NotificationLibraryBase : INotificationLibrary, IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool). A second Dispose call then returns at once instead of
        /// stopping the library and disposing the store again.
        /// </summary>
        private bool m_Disposed;
        private bool m_IsInitialized;

        /// <summary>
        /// Groups the library owns, keyed by group id. Each value is a copy of the caller's object,
        /// so later changes by the caller do not reach the running graphs. Guarded by GroupsLock.
        /// </summary>
        private readonly Dictionary<Guid, Group> m_Groups;
        /// <summary>
        /// Per-group ready flag. It is false from the moment a group is installed until its context
        /// data has first been resolved from paths. ProcessAllGraphs skips any group whose flag is
        /// false or missing.
        /// </summary>
        private readonly Dictionary<Guid, bool> m_GroupCtxDataRefereshedFromPaths;
        /// <summary>
        /// Running states per group id, one GraphState for each started graph.
        /// GraphStart_NeedToLock creates the list and its entries; RemoveGraph,
        /// GraphRestart_NeedToLock and ClearGroup_NeedToLock shrink it.
        /// </summary>
        private readonly Dictionary<Guid, List<GraphState>> m_GraphStates;

        /// <summary>
        /// Domain2 client and credentials are handed on to the action controllers and to every
        /// action executed from a transition.
        /// </summary>
        private Domain2Client m_Domain2Client;
        private AuthRequest m_Domain2Credentials;

        private NotificationGateClient m_NotificationGateClient;

        /// <summary>
        /// Evaluation context per group id. RegisterCtxData_NeedToLock creates it on the group's
        /// first context data, and its GroupVersion then fixes which group version may register
        /// more data.
        /// </summary>
        protected readonly Dictionary<Guid, ConditionEvalCtx> ConditionEvalCtx;
        /// <summary>
        /// Guards m_Groups, ConditionEvalCtx, m_GraphStates and the ready flags. Most code enters
        /// it through MakeChangeToGroupInUpgradableLock, which holds the upgradeable read lock and
        /// lets callbacks take the write lock inside it.
        /// </summary>
        protected readonly ReaderWriterLockSlim GroupsLock;

        protected ActionControllerManager ActionControllerManager;
        protected StoreManager StoreManager;
        protected AckCodeManager AckCodeManager;

        protected ILoggerFactory m_LoggerFactory;
        protected ILogger m_Logger;
        protected IAudit m_Audit;

        /// <summary>
        /// Stat keys are built by string concatenation. For example, the passive stats prefix is
        /// "/" + "NotificationLibraryBase/" + "PassiveStats/" =
        /// "/NotificationLibraryBase/PassiveStats/", and RatePassiveData adds a metric name such as
        /// "groupsCount" to it.
        /// </summary>
        public const string ServerMonitoringPath = "/";
        internal const string ServerMonitoringNotifLibBasePath = ServerMonitoringPath + "NotificationLibraryBase/";
        internal const string ServerMonitoringNotifLibBaseActiveStatsPath = ServerMonitoringNotifLibBasePath + "ActiveStats/";
        internal const string ServerMonitoringNotifLibBasePassiveStatsPath = ServerMonitoringNotifLibBasePath + "PassiveStats/";
        internal const string ServerMonitoringServerApiCallPath = ServerMonitoringPath + "apiCall/";
        internal const string ServerMonitoringRequestsTotalCountPath = ServerMonitoringServerApiCallPath + "requestsTotalCount";
        internal const string ServerMonitoringRequestsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "requestsPerMinute";
        internal const string ServerMonitoringBytesReceivedTotalCountPath = ServerMonitoringServerApiCallPath + "kilobytesReceivedTotalCount";
        internal const string ServerMonitoringBytesTransmittedTotalCountPath = ServerMonitoringServerApiCallPath + "kilobytesTransmittedTotalCount";
        internal const string ServerMonitoringBytesReceivedPerMinuteRatePath = ServerMonitoringServerApiCallPath + "kilobytesReceivedPerMinute";
        internal const string ServerMonitoringBytesTransmittedPerMinuteRatePath = ServerMonitoringServerApiCallPath + "kilobytesTransmittedPerMinute";
        internal const string ServerMonitoringMaxRequestTimeRatePath = ServerMonitoringServerApiCallPath + "maxRequestTime";
        internal const string ServerMonitoringAverageRequestTimeRatePath = ServerMonitoringServerApiCallPath + "averageRequestTime";

        /// <summary>
        /// Five minutes. ProcessAllGraphs writes its "timed log" lines at most once per interval.
        /// </summary>
        private readonly TimeSpan m_LogMessageDivisor_Interval = new TimeSpan(0, 5, 0);

        private StatServerClient m_StatServerClient;
        /// <summary>
        /// Context data from Initialize. SendRatingMessage adds it to every stat message before
        /// sending.
        /// </summary>
        private ContextData[] m_ContextData;
        private string m_StatServerId;
        private System.Timers.Timer m_RatingSaveTimer;
        /// <summary>
        /// True only when a stat server client was given and the stat server id is not null or
        /// empty. Every rating method checks it before building a message.
        /// </summary>
        private bool m_StatServerEnabled;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first ProcessAllGraphs call writes the timed logs
        /// and moves this mark five minutes ahead.
        /// </summary>
        private DateTime m_LogMessageDivisor_NextTimeToWrite;

        /// <summary>
        /// Non-generic wrapper around the resolver passed to Initialize. It stays null before
        /// Initialize, and RefreshContextDataFromPaths then skips path resolution and returns Ok.
        /// </summary>
        private Func<IEnumerable<IConditionEvalCtxDataItemPaths>, Task<IEnumerable<IConditionEvalCtxDataItem>>> m_ResolverItemPathToItems;

        /// <summary>
        /// Queue of deferred group replacements keyed by group id. A later call for the same id
        /// overwrites the earlier one, so only the last version is applied.
        /// </summary>
        private readonly Dictionary<Guid, Group> m_GroupsAddOrReplaceAfterFinish;
        private readonly Dictionary<Tuple<Guid, Guid>, Graph> m_GraphsAddOrReplaceAfterFinish;
        /// <summary>
        /// SemaphoreSlim rather than ReaderWriterLockSlim, because the queue lock is held across
        /// awaits while queued items are applied, and that work may continue on another thread.
        /// </summary>
        private readonly SemaphoreSlim m_GroupsOrGraphsAddOrReplaceAfterFinishLock;

        /// <summary>
        /// Graph prototype definitions keyed by prototype id.
        /// EvaluatePrototypeReferences_NeedToLock copies their content into graphs that reference
        /// them. Guarded by m_PrototypesLock, which is also used for m_PrototypesActions.
        /// </summary>
        private readonly Dictionary<Guid, PrototypeDefinition<Graph>> m_PrototypwelriRen;
        private readonly Dictionary<Guid, PrototypeDefinition<Actions>> m_PrototypesActions;
        private readonly ReaderWriterLockSlim m_PrototypesLock;
        /// <summary>
        /// Usage index: group id, then graph id, then the (prototype type, prototype id) pairs that
        /// graph references. AddOrReplacePrototypes uses it to find the groups and graphs to
        /// refresh, and RemovePrototype uses it to refuse removal. Guarded by
        /// m_GroupPrototypesLock.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<Guid, List<Tuple<string, Guid>>>> m_GroupPrototypes;
        private readonly ReaderWriterLockSlim m_GroupPrototypesLock;

        /// <summary>
        /// Creates only empty collections and locks. Clients, managers and the logger stay null
        /// until Initialize.
        /// </summary>
        public NotificationLibraryBase()
        {
            m_Groups = new Dictionary<Guid, Group>();
            m_GroupCtxDataRefereshedFromPaths = new Dictionary<Guid, bool>();
            m_GraphStates = new Dictionary<Guid, List<GraphState>>();

            GroupsLock = new ReaderWriterLockSlim();
            ConditionEvalCtx = new Dictionary<Guid, ConditionEvalCtx>();

            m_GroupsAddOrReplaceAfterFinish = new Dictionary<Guid, Group>();
            m_GraphsAddOrReplaceAfterFinish = new Dictionary<Tuple<Guid, Guid>, Graph>();
            m_GroupsOrGraphsAddOrReplaceAfterFinishLock = new SemaphoreSlim(1, 1);

            m_PrototypwelriRen = new Dictionary<Guid, PrototypeDefinition<Graph>>();
            m_PrototypesActions = new Dictionary<Guid, PrototypeDefinition<Actions>>();
            m_PrototypesLock = new ReaderWriterLockSlim();

            m_GroupPrototypes = new Dictionary<Guid, Dictionary<Guid, List<Tuple<string, Guid>>>>();
            m_GroupPrototypesLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Returns false before Initialize. After it, the result is true only if every check
        /// passes: Domain2 (when requested), the notification gate, the store manager and the
        /// action controllers. A failing remote ping does not stop the later pings, because each
        /// await still runs and only the combined flag is affected.
        /// </summary>
        public async Task<bool> Ping(bool pingToClientsInstantitedOutside)
        {
            var result = m_IsInitialized;

            if (result)
            {
                //ping to another apis
                if (pingToClientsInstantitedOutside)
                {
                    // Domain2 is pinged only when pingToClientsInstantitedOutside is true. A null
                    // response, a missing GlobalResult, a non-zero Result or IsOk other than true
                    // each make the ping fail.
                    var domain2pingResp = await m_Domain2Client.PingAsync(new PingRequest());
                    result = result && domain2pingResp != null && domain2pingResp.GlobalResult != null && domain2pingResp.GlobalResult.Result == 0 && domain2pingResp.IsOk == true;
                }

                {
                    // The gate ping runs on every initialized Ping call. It succeeds only with
                    // Result.Code 0 and Data.IsOk true.
                    var notifLibpingResp = await m_NotificationGateClient.Ping(new Core.Rest.RemoteData.GlobalRequest<NotificationGate.Shared.RemoteData.PingRequest>(null, new NotificationGate.Shared.RemoteData.PingRequest()));
                    result = result && notifLibpingResp != null && notifLibpingResp.Result != null && notifLibpingResp.Result.Code == 0 && notifLibpingResp.Data != null && notifLibpingResp.Data.IsOk == true;
                }

                //ping to my sub instances
                result &= await StoreManager.Ping();
                // The same flag is passed to the action controllers, which decide for themselves
                // which of their clients to ping.
                result &= await ActionControllerManager.Ping(pingToClientsInstantitedOutside);
            }

            return result;
        }

        #region API Functions

        /// <summary>
        /// Order matters. StoreManager must exist before AckCodeManager and
        /// ActionControllerManager, because both take sub-managers from it. m_IsInitialized is set
        /// last, so if any step throws, the library stays uninitialized and every API call refuses
        /// to run.
        /// </summary>
        public virtual void Initialize<TItem, TItemPath>(Domain2Client domain2Client,
                                                         AuthRequest domain2Credentials,
                                                         NotificationGateClient notificationGateClient,
                                                         ILoggerFactory loggerFactory,
                                                         IAudit audit,
                                                         double refreshControllerInterval,
                                                         double readMessageInterval,
                                                         double storeSynchroInterval,
                                                         Func<IEnumerable<TItem>, String, Task<bool>> requestToChangeCtxDataStateCallback,
                                                         Func<IEnumerable<TItemPath>, Task<IEnumerable<TItem>>> resolverItemPathToItems,
                                                         StoreInitializer[] storeInitializers,
                                                         StatServerClient statServerClient,
                                                         String statServerId,
                                                         ContextData[] statServerContextData,
                                                         double statServerPassiveDataInterval,
                                                         bool statServerStoreExtraStats,
                                                         CancellationToken applicationStoppingToken,
                                                         TimeSpan ackCodeValidTo_WhenCreateNew
                                                        )
                                                        where TItem : IConditionEvalCtxDataItem
                                                        where TItemPath : IConditionEvalCtxDataItemPaths
        {
            // GetAuditCategory is an abstract call, so the subclass override runs here, before any
            // other Initialize step has completed.
            MessageTemplateManager.GetInstance().Initialize(loggerFactory, new Tuple<IAudit, String>(audit, GetAuditCategory()));

            m_Domain2Client = domain2Client;
            m_Domain2Credentials = domain2Credentials;
            m_NotificationGateClient = notificationGateClient;

            m_LoggerFactory = loggerFactory;
            m_Logger = m_LoggerFactory.CreateLogger<NotificationLibraryBase>();
            m_Audit = audit;

            ActionMessageResolverBase.SetLogger(loggerFactory);

            // Paths that are not TItemPath are dropped by OfType before the host resolver sees
            // them, and results that are not IConditionEvalCtxDataItem are dropped on the way
            // back.
            m_ResolverItemPathToItems = async (IEnumerable<IConditionEvalCtxDataItemPaths> itemPath) =>
            {
                return (await resolverItemPathToItems(itemPath.OfType<TItemPath>())).OfType<IConditionEvalCtxDataItem>();
            };

            // Sets up the stat server fields and, when enabled, starts the passive stats timer at
            // once.
            InitializeRatingsStore(statServerClient, statServerId, statServerContextData, statServerPassiveDataInterval);

            // Extra store statistics go to the same stat server, but only when
            // statServerStoreExtraStats is true.
            StoreManager = new StoreManager(loggerFactory, storeInitializers, applicationStoppingToken);
            if (statServerStoreExtraStats)
            {
                StoreManager.SetStatServer(statServerClient, statServerId, statServerContextData);
            }

            // The Controller singleton gets the refresh interval here. Start and Stop later
            // register and deregister this instance with it.
            Controller.Instance.Initialize(loggerFactory, refreshControllerInterval);

            // The ack-code manager gets a lookup that returns the group's ConditionEvalCtx, or
            // null for an unknown group id.
            AckCodeManager = new AckCodeManager(loggerFactory, new Tuple<IAudit, string>(audit, GetAuditCategory()), m_NotificationGateClient, StoreManager.GetAckCodeManagers(), applicationStoppingToken, ackCodeValidTo_WhenCreateNew, (Guid groupId) =>
            {
                // GroupsLock is created without recursion support, so this lookup must not be
                // invoked on a thread that already holds GroupsLock in any mode;
                // ReaderWriterLockSlim would throw LockRecursionException.
                GroupsLock.EnterUpgradeableReadLock();
                try
                {
                    if (ConditionEvalCtx.ContainsKey(groupId))
                    {
                        return ConditionEvalCtx[groupId];
                    }
                    else
                    {
                        return null;
                    }
                }
                finally
                {
                    GroupsLock.ExitUpgradeableReadLock();
                }
            });

            ActionControllerManager = new ActionControllerManager();
            // The controllers' change-state callback filters the items down to TItem before
            // calling the host callback, so items of other types are not passed on.
            // RateActiveControllerData is given so controllers can report active stats.
            ActionControllerManager.Initialize(loggerFactory, new Tuple<IAudit, String>(audit, GetAuditCategory()), readMessageInterval, storeSynchroInterval, m_NotificationGateClient, m_Domain2Client, m_Domain2Credentials, async (IEnumerable<IConditionEvalCtxDataItem> dataItem, String user) =>
            {
                return await requestToChangeCtxDataStateCallback(dataItem.OfType<TItem>(), user);
            }, StoreManager.GetActionControllers(), RateActiveControllerData, AckCodeManager);

            // Only reached when every step above has succeeded.
            m_IsInitialized = true;
        }

        public IMessageTemplateManager GetMessageTemplateManager()
        {
            return MessageTemplateManager.GetInstance();
        }

        /// <summary>
        /// No step is awaited. The result is wrapped in Task.FromResult, and exceptions become
        /// LibraryInternalError instead of propagating.
        /// </summary>
        public async Task<Result> Start()
        {
            Result result = null;

            try
            {
                if (!m_IsInitialized)
                {
                    result = new Result(ResultCodeType.LibraryNotInitialized);
                    return result;
                }

                // The registration result becomes the method's result. Controllers are started
                // whether or not registration returned Ok.
                result = Controller.Instance.RegisterNotificationLibraryInstance(this);

                ActionControllerManager.StartAllControllers();

                // auditIfNotOk is false, so a failed registration is only logged, while a
                // successful one is both logged and audited.
                LogMessageWithAudit(String.Format("Register and START instance: {0}: {1}", GetLibraryType(), result.ToString()), result, false);
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.Start");

                result = new Result(ResultCodeType.LibraryInternalError, ex);
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Mirrors Start: deregisters, stops all controllers and logs. Dispose(bool) also calls it
        /// and blocks on the returned task.
        /// </summary>
        public async Task<Result> Stop()
        {
            Result result = null;

            try
            {
                if (!m_IsInitialized)
                {
                    result = new Result(ResultCodeType.LibraryNotInitialized);
                    return result;
                }

                // The deregistration result is returned even though the controllers are stopped
                // regardless of it.
                result = Controller.Instance.DeregisterNotificationLibraryInstance(this);

                ActionControllerManager.StopAllControllers();

                LogMessageWithAudit(String.Format("Deregister and STOP instance: {0}: {1}", GetLibraryType(), result.ToString()), result, false);
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.Stop");

                result = new Result(ResultCodeType.LibraryInternalError, ex);
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Steps run in a fixed order: record prototype usage, fill prototype references, then
        /// validate. A group that fails validation and is not runnable is refused. A runnable one
        /// goes on with LibraryValidationFailedButContinue. After that the group is applied at once
        /// or queued for the next ProcessAllGraphs cycle.
        /// </summary>
        public virtual async Task<Result> AddOrReplaceGroup(Group groupFromOutside, bool doItImmediately)
        {
            if (!m_IsInitialized)
            {
                return new Result(ResultCodeType.LibraryNotInitialized);
            }

            try
            {
                Result result;
                string localMessage;

                // Usage is recorded before references are resolved or the group is validated, so
                // the usage index keeps these entries even when a later step refuses the group.
                result = UpdateGroupPrototypesList(groupFromOutside);
                if (result.ResultCodeType != ResultCodeType.Ok)
                {
                    return result;
                }

                // References are filled into the graphs of groupFromOutside itself, before any
                // copy is taken. The copies made later therefore carry the prototype content.
                result = EvaluatePrototypeReferences(groupFromOutside);
                if (result.ResultCodeType != ResultCodeType.Ok)
                {
                    return result;
                }

                // Delegates to Group.ValidateAndExtend, which both checks the group and extends
                // its graphs; the message collects what failed.
                if (!GroupValidateAndGraphExtend(groupFromOutside, out localMessage))
                {
                    // IsRunnable is read after validation, so its value here decides between
                    // refusing the group and continuing with a partly valid one.
                    if (groupFromOutside.IsRunnable == false)
                    {
                        return new Result(ResultCodeType.LibraryValidationFailed, localMessage);
                    }
                    else
                    {
                        m_Logger.LogError($"Group contains some valid items, but some are invalid. Continue in proccessing. Error message: {localMessage}");
                        result = new Result(ResultCodeType.LibraryValidationFailedButContinue, localMessage);
                    }
                }
                else
                {
                    result = new Result(ResultCodeType.Ok);
                }

                // On success of the immediate path, the validation outcome is returned, either Ok
                // or LibraryValidationFailedButContinue. Otherwise the error from the immediate
                // path is returned.
                if (doItImmediately)
                {
                    var immediateResult = await AddOrReplaceGroupImmediately_Internal(groupFromOutside);
                    if (immediateResult.ResultCodeType == ResultCodeType.Ok)
                    {
                        return result;
                    }
                    else
                    {
                        return immediateResult;
                    }
                }
                else
                {
                    // The queued copy is independent of the caller's object, so the caller may
                    // keep changing its own group.
                    var groupToAdd = groupFromOutside.Copy();

                    //Lock must be after EvaluatePrototypeReferences .... cause problem with deadlock: m_PrototypesLock
                    await m_GroupsOrGraphsAddOrReplaceAfterFinishLock.WaitAsync();
                    // A queued group replaces any earlier queued version. Every graph queued for
                    // the same group id is dropped, because applying the group installs all of its
                    // graphs. The keys are materialized with ToArray so the dictionary is not
                    // changed while it is being enumerated.
                    try
                    {
                        //there can be only one version after sorting and only one version will be saved
                        m_GroupsAddOrReplaceAfterFinish[groupToAdd.Id] = groupToAdd;

                        //it will prune all graphs for current version of group, graphs will be not proccessed
                        foreach (var removableKey in m_GraphsAddOrReplaceAfterFinish.Select(x => x.Key).Where(x => x.Item1 == groupToAdd.Id).ToArray())
                        {
                            m_GraphsAddOrReplaceAfterFinish.Remove(removableKey);
                        }

                        return result;
                    }
                    finally
                    {
                        m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.AddOrReplaceGroup");

                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Replacing a group means removing it entirely and rebuilding it. Steps: read the current
        /// version and clear the ready flag, remove the old group, register runnable graphs with
        /// the store, install the group and start its graphs under the write lock (rolling back on
        /// failure), resolve context data from paths, then set the ready flag.
        /// </summary>
        protected virtual async Task<Result> AddOrReplaceGroupImmediately_Internal(Group groupFromOutside)
        {
            // The library keeps its own copy, so later changes to groupFromOutside do not affect
            // the installed group.
            var group = groupFromOutside.Copy();
            String groupCurrentVersion = null;

            // needToExists is false, so an unknown group id reaches the callback with null
            // arguments instead of failing.
            var result = MakeChangeToGroupInUpgradableLock(group.Id, false, (ReaderWriterLockSlim groupsLock, Group currentGroup, bool currentGroupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
            {
                if (currentGroup != null)
                {
                    groupCurrentVersion = currentGroup.Version;

                    // Clearing the flag before removal makes ProcessAllGraphs skip this group as
                    // soon as the write lock is released.
                    if (currentGroupGraphsReadyToRun)
                    {
                        groupsLock.EnterWriteLock();
                        try
                        {
                            m_GroupCtxDataRefereshedFromPaths[group.Id] = false;
                        }
                        finally
                        {
                            groupsLock.ExitWriteLock();
                        }
                    }
                }

                return new Result(ResultCodeType.Ok);
            });

            // The old group's graph states are discarded with it. The new version starts again
            // from boot transitions and whatever state the store loads.
            if (groupCurrentVersion != null)
            {
                m_Logger.LogInformation($"Group exists. Will be removed first: {group.Id}({groupCurrentVersion} -> {group.Version})");
                // RemoveGroup takes GroupsLock again. It is called after the first callback has
                // returned, because the lock does not allow recursion.
                result = RemoveGroup(group.Id);
            }

            if (result.ResultCodeType != ResultCodeType.Ok)
            {
                m_Logger.LogError($"Replace group ERROR: {result}");
                return result;
            }

            // Awaited outside GroupsLock, since a lock held across an await could be released on a
            // different thread. Only runnable graphs are registered.
            await RegisterGroupToStore(group);

            // needToExists is false because the group was just removed, or never existed.
            result = MakeChangeToGroupInWriteLock(group.Id, false, (Group g, bool ggrr, ConditionEvalCtx c, List<GraphState> a) =>
            {
                // Stays true unless every step succeeds. Any early return, or any exception from a
                // step, makes the finally block call ClearGroup_NeedToLock and undo the partial
                // install.
                var executeUnregistration = true;

                try
                {
                    // The group is stored first, so ClearGroup_NeedToLock can find it and remove
                    // everything in a rollback.
                    m_Groups[group.Id] = group;
                    m_GroupCtxDataRefereshedFromPaths[group.Id] = false;

                    if (group.IsRunnable)
                    {
                        // Each context data goes into the group's ConditionEvalCtx, which is
                        // created on the first registration with this group's version.
                        foreach (var ctxData in group.ContextData)
                        {
                            // The first failing registration ends the install and triggers the
                            // rollback.
                            var resultCtx = RegisterCtxData_NeedToLock(group.Id, group.Version, ctxData);
                            if (resultCtx.ResultCodeType != ResultCodeType.Ok)
                            {
                                return resultCtx;
                            }
                        }

                        // Only graphs marked runnable are started. Their states load earlier
                        // values from the store, because loadOldState is true.
                        foreach (var ngForEach in group.NotificationGraphs.Where(ng => ng.IsRunnable))
                        {
                            // The context indexed here exists only if the registration loop above
                            // created one for this group.
                            var resultNGra = GraphStart_NeedToLock(ngForEach, group, ConditionEvalCtx[group.Id], true);
                            if (resultNGra.ResultCodeType != ResultCodeType.Ok)
                            {
                                return resultNGra;
                            }
                        }
                    }

                    executeUnregistration = false;
                    return new Result(ResultCodeType.Ok);
                }
                finally
                {
                    if (executeUnregistration)
                    {
                        // Rollback (and clean) in case of the graph (that graphs have been added so far) couldn't be started
                        ClearGroup_NeedToLock(group);
                    }
                }
            });

            // A group that is not runnable keeps its ready flag false, so ProcessAllGraphs never
            // evaluates it.
            if (group.IsRunnable)
            {
                //first time is refresh from paths in sync mode (after refresh is can call functions).
                //second, refresh is from callback ontop.
                if (result.ResultCodeType == ResultCodeType.Ok)
                {
                    // Paths are resolved through the host resolver outside GroupsLock, and the
                    // results are applied to the contexts.
                    result = await RefreshContextDataFromPaths(group.Id);
                }

                if (result.ResultCodeType == ResultCodeType.Ok)
                {
                    // The flag is set only while it is still false, and only after the first
                    // refresh has succeeded, so processing starts in the next cycle with resolved
                    // data.
                    result = MakeChangeToGroupInWriteLock(group.Id, true, (Group g, bool ggrr, ConditionEvalCtx c, List<GraphState> a) =>
                    {
                        if (!ggrr)
                        {
                            m_GroupCtxDataRefereshedFromPaths[group.Id] = true;
                        }
                        return new Result(ResultCodeType.Ok);
                    });
                }
            }

            // The fifth argument adds " (but not in runnable state)" to the message for
            // non-runnable groups. The message is audited only when the result is Ok.
            LogMessageWithAudit(String.Format("Group ADDED{4}: {0}, {1}({2}), {3}", GetLibraryType(), group.Id, group.Version, result.ToString(), group.IsRunnable ? String.Empty : " (but not in runnable state)"), result, false);

            return result;
        }

        /// <summary>
        /// Removes the group, its context, its graph states and its store registrations under the
        /// write lock. A missing group yields LibraryGraphNotFound, and the removal attempt is
        /// logged either way.
        /// </summary>
        public virtual Result RemoveGroup(Guid groupId)
        {
            try
            {
                if (!m_IsInitialized)
                {
                    return new Result(ResultCodeType.LibraryNotInitialized);
                }

                String groupVersion = null;

                // needToExists is false, so the callback receives null for an unknown group and
                // reports the error with its own message.
                var result = MakeChangeToGroupInWriteLock(groupId, false, (Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                {
                    if (group == null)
                    {
                        return new Result(ResultCodeType.LibraryGraphNotFound, "Internal critical error: Group does not exist: " + groupId.ToString());
                    }

                    groupVersion = group.Version;
                    // Also tells every action controller that the group's context is gone.
                    ClearGroup_NeedToLock(group);

                    return new Result(ResultCodeType.Ok);
                });

                LogMessageWithAudit(String.Format("Group REMOVED: {0}, {1}({2}), {3}", GetLibraryType(), groupId, groupVersion, result.ToString()), result, false);

                return result;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.RemoveGroup");

                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Copies the data, then applies the change to the group's context under the write lock. An
        /// unknown group or missing context yields LibraryGraphNotFound. The change is logged but
        /// not audited.
        /// </summary>
        public virtual Result ChangeContextDataCustom<T>(Guid groupId, T data, ChangeContextDataType changeType) where T : IConditionEvalCtxData
        {
            try
            {
                if (!m_IsInitialized)
                {
                    return new Result(ResultCodeType.LibraryNotInitialized);
                }

                // The context gets its own copy, not the caller's object; the copy is cast back to
                // T through object.
                data = (T)(object)data.Copy();

                var result = MakeChangeToGroupInWriteLock(groupId, true, (Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                {
                    return condEvalCtx.ChangeContextDataCustom(data, changeType);
                });

                m_Logger.LogInformation($"ChangeContextData({GetLibraryType()}): {groupId}/{changeType}: {result.ToString()}");

                return result;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.ChangeContextData");

                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Runs in three phases: collect each context data's item paths under the lock, resolve
        /// them through the host resolver with no lock held, then apply the results under the lock.
        /// Without a resolver it returns Ok at once.
        /// </summary>
        public virtual async Task<Result> RefreshContextDataFromPaths(Guid groupId)
        {
            try
            {
                if (!m_IsInitialized)
                {
                    return new Result(ResultCodeType.LibraryNotInitialized);
                }

                Result result = new Result(ResultCodeType.Ok);

                if (m_ResolverItemPathToItems != null)
                {
                    var pathsToProcess = new Dictionary<String, IEnumerable<IConditionEvalCtxDataItemPaths>>();

                    // Only reads are done here, so the upgradeable read lock is enough.
                    result = MakeChangeToGroupInUpgradableLock(groupId, true, (ReaderWriterLockSlim groupsLock, Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                    {
                        foreach (var ctxData in group.ContextData)
                        {
                            // Dictionary.Add throws when two context data share a key. The catch
                            // below then returns LibraryInternalError.
                            pathsToProcess.Add(ctxData.GetKey(), ctxData.GetDataItemPathsInReadLock());
                        }

                        return new Result(ResultCodeType.Ok);
                    });

                    if (result.ResultCodeType != ResultCodeType.Ok)
                    {
                        return result;
                    }

                    // One list per context data key collects the items resolved for it.
                    var newCtxDataFromPaths = new Dictionary<String, List<IConditionEvalCtxDataItem>>();
                    foreach (var path in pathsToProcess)
                    {
                        if (!newCtxDataFromPaths.ContainsKey(path.Key))
                        {
                            newCtxDataFromPaths.Add(path.Key, new List<IConditionEvalCtxDataItem>());
                        }

                        var coll = newCtxDataFromPaths[path.Key];
                        var items = await m_ResolverItemPathToItems(path.Value);   //this function can be async - external stores can add there things right now, but group has been not initialized yet... it must be outside of the lock
                        coll.AddRange(items);
                    }

                    // The group can change during the awaits above. Keys that are no longer
                    // present are skipped, and context data added in the meantime is left as it
                    // is.
                    result = MakeChangeToGroupInUpgradableLock(groupId, true, (ReaderWriterLockSlim groupsLock, Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                    {
                        foreach (var ctxData in group.ContextData)
                        {
                            var key = ctxData.GetKey();
                            // Only keys resolved in the previous phase are refreshed, each from
                            // its own list.
                            if ((newCtxDataFromPaths.ContainsKey(key)) && (newCtxDataFromPaths[key] != null))
                            {
                                condEvalCtx.RefreshContextDataFromPaths(key, newCtxDataFromPaths[key]);
                            }
                        }

                        return new Result(ResultCodeType.Ok);
                    });
                }

                return result;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.RefreshContextDataFromPaths");

                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Records prototype usage and fills prototype references, then validates the graph against
        /// its current group, which must exist. It then either applies the graph now or queues it.
        /// A queued graph goes into a queued copy of its group when that group is queued too.
        /// </summary>
        public virtual async Task<Result> AddOrReplaceGraph(Guid groupId, Graph graphFromOutside, bool doItImmediately)
        {
            if (!m_IsInitialized)
            {
                return new Result(ResultCodeType.LibraryNotInitialized);
            }

            try
            {
                Result result, localResult;

                // This is a write lock because CheckAndUpdateGraphPrototypesList_NeedToLock may
                // add entries to m_GroupPrototypes.
                m_GroupPrototypesLock.EnterWriteLock();
                try
                {
                    // Usage is recorded before validation, so a graph refused later still leaves
                    // its entries in the index.
                    result = CheckAndUpdateGraphPrototypesList_NeedToLock(groupId, graphFromOutside);
                    if (result.ResultCodeType != ResultCodeType.Ok)
                    {
                        return result;
                    }
                }
                finally
                {
                    m_GroupPrototypesLock.ExitWriteLock();
                }

                // Takes m_PrototypesLock only after m_GroupPrototypesLock has been released.
                result = EvaluatePrototypeReferences(graphFromOutside);
                if (result.ResultCodeType != ResultCodeType.Ok)
                {
                    return result;
                }

                // Validation needs the parent group, so it runs under GroupsLock. needToExists is
                // true, so a missing group returns LibraryGraphNotFound before validation.
                localResult = MakeChangeToGroupInUpgradableLock(groupId, true, (ReaderWriterLockSlim groupsLock, Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                {
                    String localMessage;

                    if (!GraphValidateAndExtend(graphFromOutside, group, out localMessage))
                    {
                        return new Result(ResultCodeType.LibraryValidationFailed, localMessage);
                    }

                    return new Result(ResultCodeType.Ok);
                });

                if (localResult.ResultCodeType != ResultCodeType.Ok)
                {
                    return localResult;
                }

                // The immediate path's result is returned as it is.
                if (doItImmediately)
                {
                    return await AddOrReplaceGraphImmediately_Internal(groupId, graphFromOutside);
                }
                else
                {
                    // The queued graph is a copy, independent of graphFromOutside.
                    var graph = graphFromOutside.Copy();

                    //Lock must be after EvaluatePrototypeReferences .... cause problem with deadlock: m_PrototypesLock
                    await m_GroupsOrGraphsAddOrReplaceAfterFinishLock.WaitAsync();
                    try
                    {
                        // When the whole group is queued, the graph is merged into that queued
                        // copy. Any queued graph with the same id is replaced, so both are applied
                        // together by one group replacement.
                        if (m_GroupsAddOrReplaceAfterFinish.ContainsKey(groupId))
                        {
                            //it will add or replace graph in the group in memory. group will be sent in next nest time :-()
                            var sortedGroup = m_GroupsAddOrReplaceAfterFinish[groupId];
                            // The graph is matched by id. If no graph matches, the new graph is
                            // appended as an additional one.
                            var sortedGraph = sortedGroup.NotificationGraphs.FirstOrDefault(g => g.Id == graph.Id);
                            if (sortedGraph != null)
                            {
                                sortedGroup.NotificationGraphs.Remove(sortedGraph);
                            }
                            sortedGroup.NotificationGraphs.Add(graph);
                        }
                        else
                        {
                            //graph can be replaced many times -> it very important to save the last version only (dictionary is for this reason)
                            m_GraphsAddOrReplaceAfterFinish[new Tuple<Guid, Guid>(groupId, graph.Id)] = graph;
                        }

                        return result;
                    }
                    finally
                    {
                        m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.AddOrReplaceGroup");

                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Needs the group to exist. Steps: read the group and current graph versions, remove the
        /// old graph if present, register the new one with the store, then add and start it under
        /// the write lock, rolling back if starting fails.
        /// </summary>
        protected virtual async Task<Result> AddOrReplaceGraphImmediately_Internal(Guid groupId, Graph graphFromOutside)
        {
            try
            {
                // Works on a copy, so the installed graph is independent of the caller's object.
                var graph = graphFromOutside.Copy();
                String groupCurrentVersion = null;
                String graphCurrentVersion = null;

                //remove old if exists
                var result = MakeChangeToGroupInUpgradableLock(groupId, true, (ReaderWriterLockSlim groupsLock, Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                {
                    // The group version is captured for the store registration below, so the graph
                    // is stored under the version of the group that is currently installed.
                    groupCurrentVersion = group.Version;
                    var currentGraph = group.NotificationGraphs.FirstOrDefault(g => g.Id == graph.Id);
                    if (currentGraph != null)
                    {
                        graphCurrentVersion = currentGraph.Version;
                    }

                    return new Result(ResultCodeType.Ok);
                });

                // The old graph's state is discarded with it, so a replaced graph starts from its
                // boot transitions and any stored state.
                if (graphCurrentVersion != null)
                {
                    m_Logger.LogInformation($"Graph exists. Will be removed first: {groupId}/{graph.Id}({graphCurrentVersion} -> {graph.Version})");
                    // RemoveGraph takes GroupsLock again, which is why it runs after the first
                    // callback has returned.
                    result = RemoveGraph(groupId, graph.Id);
                }

                if (result.ResultCodeType != ResultCodeType.Ok)
                {
                    m_Logger.LogError($"Replace graph ERROR: {result}");
                    return result;
                }

                // Awaited outside GroupsLock. If the group was missing, the result check above has
                // already returned.
                await RegisterGraphToStore(groupId, groupCurrentVersion, graph);

                result = MakeChangeToGroupInWriteLock(groupId, true, (Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                {
                    var executeUnregistration = true;

                    try
                    {
                        // A graph with this id may have been added between the removal and this
                        // write lock. In that case the method refuses with
                        // LibraryGraphAlreadyExists.
                        var localGraph = group.NotificationGraphs.FirstOrDefault(g => g.Id == graph.Id);
                        if (localGraph != null)
                        {
                            return new Result(ResultCodeType.LibraryGraphAlreadyExists, "Graph exists");
                        }

                        group.NotificationGraphs.Add(graph);

                        // loadOldState is true, so the new state can take up what the store kept
                        // for this graph.
                        var graphResult = GraphStart_NeedToLock(graph, group, condEvalCtx, true);
                        if (graphResult.ResultCodeType != ResultCodeType.Ok)
                        {
                            return graphResult;
                        }

                        executeUnregistration = false;
                        return new Result(ResultCodeType.Ok);
                    }
                    finally
                    {
                        // On failure or exception the graph is taken out of the group, its states
                        // are removed and its store registration is dropped.
                        if (executeUnregistration)
                        {
                            // Rollback in case of the graph couldn't be started
                            group.NotificationGraphs.Remove(graph);
                            // States are matched by reference to this graph instance.
                            m_GraphStates[groupId].RemoveAll(gs => gs.ParentGraph_ForReadOnly == graph);
                            UnregisterGraphFromStore(group.Id, graph);
                        }
                    }
                });

                LogMessageWithAudit(String.Format("Graph ADDED: {0}, {1}/{2}, {3}", GetLibraryType(), groupId, graph.Id, result.ToString()), result, false);

                return result;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.AddOrReplaceGraph");

                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Removes the graph from its group, drops all of its states by graph id, and unregisters
        /// it from the store under the write lock. Both an unknown group and an unknown graph give
        /// LibraryGraphNotFound.
        /// </summary>
        public virtual Result RemoveGraph(Guid groupId, Guid graphId)
        {
            try
            {
                if (!m_IsInitialized)
                {
                    return new Result(ResultCodeType.LibraryNotInitialized);
                }

                String graphVersion = null;

                var result = MakeChangeToGroupInWriteLock(groupId, true, (Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                {
                    var graph = group.NotificationGraphs.FirstOrDefault(g => g.Id == graphId);
                    if (graph == null)
                    {
                        return new Result(ResultCodeType.LibraryGraphNotFound, "Graph does not exist");
                    }

                    graphVersion = graph.Version;
                    group.NotificationGraphs.Remove(graph);

                    // States are matched by id here, so every state belonging to any instance with
                    // this graph id is removed.
                    actualGraphStates.RemoveAll(gs => gs.ParentGraph_ForReadOnly.Id == graphId);

                    UnregisterGraphFromStore(group.Id, graph);

                    return new Result(ResultCodeType.Ok);
                });

                LogMessageWithAudit(String.Format("Graph REMOVED: {0}, {1}/{2}({3}), {4}", GetLibraryType(), groupId, graphId, graphVersion, result.ToString()), result, false);

                return result;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.RemoveGraph");

                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Returns true only when every state of the graph is active. All over an empty sequence is
        /// true, so a graph with no running state, or an unknown graph id in an existing group,
        /// also gives true. An unknown group or uninitialized library gives false.
        /// </summary>
        public virtual bool IsGraphActive(Guid groupId, Guid graphId)
        {
            try
            {
                if (!m_IsInitialized)
                {
                    return false;
                }

                var result = false;

                MakeChangeToGroupInUpgradableLock(groupId, true, (ReaderWriterLockSlim groupsLock, Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                {
                    // The callback does not run when the group fails the existence check, so
                    // result keeps its false default.
                    result = actualGraphStates.Where(gs => gs.ParentGraph_ForReadOnly.Id == graphId).All(gs => gs.IsActive);
                    return new Result(ResultCodeType.Ok);
                });

                return result;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.IsGraphActive");

                return false;
            }
        }

        /// <summary>
        /// Replaces the graph's running state with a fresh one from its boot transitions. Stored
        /// state is not loaded. The store and the subclass are told about the restart, and the
        /// action is logged and audited when it succeeds.
        /// </summary>
        public virtual async Task<Result> RestartGraph(Guid groupId, Guid graphId)
        {
            try
            {
                if (!m_IsInitialized)
                {
                    return new Result(ResultCodeType.LibraryNotInitialized);
                }

                String graphVersion = null;

                var result = MakeChangeToGroupInWriteLock(groupId, true, (Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                {
                    var graph = group.NotificationGraphs.FirstOrDefault(g => g.Id == graphId);
                    if (graph == null)
                    {
                        return new Result(ResultCodeType.LibraryGraphNotFound, "Graph not found");
                    }

                    graphVersion = graph.Version;
                    // Runs under the write lock, so the GraphRestarted override is invoked while
                    // GroupsLock is held for writing.
                    return GraphRestart_NeedToLock(graph, group, condEvalCtx);
                });

                LogMessageWithAudit(String.Format("Graph RESTARTED: {0}, {1}/{2}({3}), {4}", GetLibraryType(), groupId, graphId, graphVersion, result.ToString()), result, false);

                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.RestartGraph");

                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// One processing cycle. It applies queued groups and graphs, then handles each runnable
        /// group in turn. For each group, graph states are classified under GroupsLock, restarts
        /// and level changes are done under short write locks, and the actions they queue are
        /// awaited after the lock is released. Group failures are collected into the result, but a
        /// thrown exception ends the cycle.
        /// </summary>
        public async Task<Result> ProcessAllGraphs()
        {
#pragma warning disable CS1522 // Empty switch block

            try
            {
                // Start of the cycle, used for the TimeToProcessAllGraphs rating at the end.
                var startTime = DateTime.Now;

                if (!m_IsInitialized)
                {
                    return new Result(ResultCodeType.LibraryNotInitialized);
                }

                m_Logger.LogTrace($"ProcessAllGraphs ({GetLibraryType()}) START");

                // The result of applying the queue is not checked. Items that could not be applied
                // stay queued until a later cycle.
                await AddOrReplaceGroupsOrGraphsBeforeProcessStart();

                var result = true;

                var errorMessage = "";

                var writeTimedLogs = false;

                // Example: with the mark at 10:00, a cycle at 10:02 writes no timed log, and a
                // cycle at 10:05 writes one and moves the mark to 10:10.
                if (m_LogMessageDivisor_NextTimeToWrite <= DateTime.Now)
                {
                    writeTimedLogs = true;
                    m_LogMessageDivisor_NextTimeToWrite = DateTime.Now.Add(m_LogMessageDivisor_Interval);
                }

                // A snapshot of ids. Groups added during the cycle wait for the next one. A group
                // removed in the meantime fails the existence check, and that is added to the
                // error message.
                var groups = GetRunnableGroupIds();

                for (var groupsInd = 0; groupsInd < groups.Length; groupsInd++)
                {
                    Guid groupId = groups[groupsInd];

                    m_Logger.LogTrace($"ProcessAllGraphs started: Group={groupId}", $"ProcessAllGraphs ({GetLibraryType()})");

                    //Prevents modifying a collection of graphs while executing actions that may update context data of the graph by itself. (E.g. [SetGraphStartTime])
                    var taskToProcessOutsideOfLock = new List<Task>();

                    try
                    {
                        // The whole group is evaluated under one upgradeable read lock. The write
                        // lock is taken only around each restart and each level change.
                        var subResult = MakeChangeToGroupInUpgradableLock(groupId, true, (ReaderWriterLockSlim groupsLock, Group group, bool groupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                        {
                            // A group whose context data has not been resolved yet is skipped
                            // without counting as an error.
                            if (!groupGraphsReadyToRun)
                            {
                                var locResult0 = new Result(ResultCodeType.Ok, "Groups graphs are not INTERNAL enabled");

                                if (writeTimedLogs)
                                {
                                    m_Logger.LogInformation($"ProcessAllGraphs (timed log) ({GetLibraryType()})/{groupId}: {locResult0.ToString()}");
                                }

                                return locResult0;
                            }

                            var locResult = true;
                            var locResultMessage = "";

                            // The first loop only evaluates and classifies. Restarts remove and
                            // add entries in actualGraphStates, so they are done later from these
                            // separate collections and not while actualGraphStates is being
                            // enumerated.
                            var graphStatesWithRestart = new List<GraphState>();
                            var graphsWithTransition = new Dictionary<GraphState, List<Transition>>();
                            var graphStatesLevelCondition = new Dictionary<GraphState, ConditionEvalResult>();

                            foreach (var graphState in actualGraphStates)
                            {
                                if (!graphState.ParentGraph_ForReadOnly.IsRunnable)
                                {
                                    m_Logger.LogTrace($"Graph is not in runnable state: Group={group.Id}, Graph={graphState.ParentGraph_ForReadOnly.Id}");
                                    continue;
                                }

                                // Incremented for every runnable graph on every cycle, before any
                                // condition is evaluated.
                                graphState.GraphStateInnerCtx.IncreaseGraphLoopCounter();

                                ConditionEvalResult globCond;
                                // A graph without a global condition is treated as if the
                                // condition held.
                                if (graphState.ParentGraph_ForReadOnly.GlobalCondition == null)
                                {
                                    globCond = new ConditionEvalResult(true); //200 OK IF CONDITION IS MISSING (SOME JUST ONE PROTOTYPE)
                                }
                                else
                                {
                                    globCond = graphState.ParentGraph_ForReadOnly.GlobalCondition.Evaluate(condEvalCtx, graphState.GraphStateInnerCtx);
                                }

                                graphStatesLevelCondition.Add(graphState, globCond);

                                // When the global condition is false, active graphs and graphs in
                                // passive end are restarted. Idle graphs are left as they are.
                                if (globCond.Result == false)
                                {
                                    if ((graphState.IsActive) || (graphState.IsInPassiveEnd))
                                    {
                                        graphStatesWithRestart.Add(graphState);
                                    }
                                }
                                else
                                {
                                    // When the global condition holds, a true restart condition
                                    // restarts the graph only if it is active. Either way it
                                    // blocks this cycle's transitions for that graph.
                                    var hasRestart = false;
                                    if (graphState.ParentGraph_ForReadOnly.RestartCondition != null)
                                    {
                                        if (graphState.ParentGraph_ForReadOnly.RestartCondition.Evaluate(condEvalCtx, graphState.GraphStateInnerCtx).Result == true)
                                        {
                                            hasRestart = true;

                                            if (graphState.IsActive == true)
                                            {
                                                graphStatesWithRestart.Add(graphState);
                                            }
                                        }
                                    }

                                    // Graphs in passive end do not move. The current transitions
                                    // are copied into a new list, because a level change replaces
                                    // GraphActualItems.
                                    if ((!hasRestart) && (!graphState.IsInPassiveEnd))
                                    {
                                        graphsWithTransition.Add(graphState, new List<Transition>());
                                        foreach (var feor in graphState.GraphActualItems)
                                        {
                                            graphsWithTransition[graphState].Add(feor);
                                        }
                                    }
                                }
                            }

                            // Restart pass. Actions of the restart transitions are queued first,
                            // using the old state's inner context, and the graph is restarted
                            // afterwards.
                            foreach (var graphState in graphStatesWithRestart)
                            {
                                var graph = graphState.ParentGraph_ForReadOnly;

                                // Restart graph actions
                                if (graph.RestartTransitions != null)
                                {
                                    // Each restart transition is checked on its own, so several
                                    // restart actions can fire for one restart.
                                    foreach (var newRestartTransition in graph.RestartTransitions)
                                    {
                                        // The exception leaves the callback, is logged and
                                        // rethrown by the per-group catch, and ends the cycle with
                                        // LibraryInternalError.
                                        if (newRestartTransition.Item == null)
                                        {
                                            throw new Exception("Internal critical error: restast transition is invalid - Item is missing: " + newRestartTransition.Id.ToString());
                                        }

                                        ConditionEvalResult transitionCondResult = null;
                                        if (newRestartTransition.Condition != null)
                                        {
                                            transitionCondResult = newRestartTransition.Condition.Evaluate(condEvalCtx, graphState.GraphStateInnerCtx);
                                        }
                                        else
                                        {
                                            transitionCondResult = new ConditionEvalResult(true); //200 OK IF CONDITION IS MISSING (SOME JUST ONE PROTOTYPE)
                                        }

                                        // Execute returns a task that is already started. Only
                                        // awaiting it is deferred until GroupsLock has been
                                        // released.
                                        if ((newRestartTransition.Item.Action != null) && (transitionCondResult.Result == true))
                                        {
                                            //attention: api can be called - can add to entire group references! it is not good to do it inside lock

                                            taskToProcessOutsideOfLock.Add(
                                                newRestartTransition.Item.Action.Execute(
                                                    m_LoggerFactory,
                                                    ActionControllerManager,
                                                    m_Domain2Client,
                                                    m_Domain2Credentials,
                                                    condEvalCtx,
                                                    graphState.GraphStateInnerCtx,
                                                    AckCodeManager,
                                                    graph.Id,
                                                    graph.Version
                                                )
                                            );

                                            m_Logger.LogTrace($"Restart action registered: Group={group.Id}, Graph={graph.Id}");
                                        }
                                    }
                                }

                                // The thread already holds the upgradeable read lock from
                                // MakeChangeToGroupInUpgradableLock, so it can upgrade to the
                                // write lock here.
                                groupsLock.EnterWriteLock();
                                try
                                {
                                    m_Logger.LogTrace($"Before restart: Group={group.Id}, Graph={graph.Id}");

                                    // A failed restart marks the group result as failed and adds
                                    // to its message, but the remaining graphs in the pass are
                                    // still restarted.
                                    var restartResult = GraphRestart_NeedToLock(graph, group, condEvalCtx);

                                    var mes = "Graph RESTART in process: ";
                                    if (restartResult.ResultCodeType != ResultCodeType.Ok)
                                    {
                                        locResult = false;
                                        locResultMessage += $"Restart graph({graph.Id}) -> {restartResult.ResultCode}: {restartResult.ResultMessage}; ";
                                        mes += $"ERROR: Group={group.Id}, Graph={graph.Id}";

                                        m_Logger.LogError(mes);
                                    }
                                    else
                                    {
                                        mes += $"SUCCESS: Group={group.Id}, Graph={graph.Id}";

                                        m_Logger.LogTrace(mes);
                                    }

                                    // Every restart is audited, whether it succeeded or failed.
                                    m_Audit.WriteAudit(new AuditRecord(GetAuditCategory(), mes));
                                }
                                finally
                                {
                                    groupsLock.ExitWriteLock();
                                }
                            }

                            // Transition pass. Because each list is the snapshot taken above,
                            // every transition of the old level whose condition holds fires in
                            // this cycle, in list order, and each one changes the state again.
                            foreach (var graphStateTransisionPair in graphsWithTransition)
                            {
                                var graphState = graphStateTransisionPair.Key;
                                var graph = graphState.ParentGraph_ForReadOnly;

                                foreach (var graphItemTransition in graphStateTransisionPair.Value)
                                {
                                    ConditionEvalResult transitionCondResult;
                                    if (graphItemTransition.Condition != null)
                                    {
                                        transitionCondResult = graphItemTransition.Condition.Evaluate(condEvalCtx, graphState.GraphStateInnerCtx);
                                    }
                                    else
                                    {
                                        transitionCondResult = new ConditionEvalResult(true); //200 OK IF CONDITION IS MISSING (SOME JUST ONE PROTOTYPE)
                                    }

                                    // A transition without a condition always fires.
                                    if (transitionCondResult.Result == true)
                                    {
                                        // A missing Item is only noticed when the transition
                                        // fires. The exception ends the cycle the same way as in
                                        // the restart pass.
                                        if (graphItemTransition.Item == null)
                                        {
                                            throw new Exception("Internal critical error: transition is invalid - Item is missing: " + graphItemTransition.Id.ToString());
                                        }

                                        groupsLock.EnterWriteLock();
                                        try
                                        {
                                            var goingToPassiveEnd = false;
                                            var goingToPassiveEndMessage = String.Empty;

                                            // The count is raised with the item's action before
                                            // the limits are checked, so the transition that
                                            // crosses a limit is the one that ends the graph.
                                            graphState.IncreaseRepetitionCount(graphItemTransition.Item.Action);

                                            var graphActionsLimitCountActual = graphState.GraphActionsLoopCount;
                                            var graphRepetitionCountActual = graphState.GraphRepetitionCount;

                                            // The comparison is strictly greater. For example,
                                            // with ActionLoopLimit 10, a count of 10 still runs
                                            // the action and a count of 11 sends the graph to
                                            // passive end without running it.
                                            if (graphActionsLimitCountActual > graphState.ParentGraph_ForReadOnly.ActionLoopLimit)
                                            {
                                                goingToPassiveEnd = true;
                                                goingToPassiveEndMessage = $"Graph going to PASSIVE END - Action loop count is bigger than limit ({graphActionsLimitCountActual}): Group={group.Id}, Graph={graph.Id}";
                                                m_Logger.LogWarning(goingToPassiveEndMessage);
                                            }

                                            // When both limits are exceeded, the repetition
                                            // message replaces the action-loop message.
                                            if (graphRepetitionCountActual > graphState.ParentGraph_ForReadOnly.GraphRepetitionLimit)
                                            {
                                                goingToPassiveEnd = true;
                                                goingToPassiveEndMessage = $"Graph going to PASSIVE END - Graph repetition loop count is bigger than limit ({graphRepetitionCountActual}): Group={group.Id}, Graph={graph.Id}";
                                                m_Logger.LogWarning(goingToPassiveEndMessage);
                                            }

                                            // Below both limits, the item's action is queued and
                                            // the graph moves to the item's level.
                                            if (!goingToPassiveEnd)
                                            {
                                                if (graphItemTransition.Item.Action != null)
                                                {
                                                    //attention: api can be called - can add to entire group references! it is not good to do it inside lock

                                                    taskToProcessOutsideOfLock.Add(
                                                        graphItemTransition.Item.Action.Execute(
                                                            m_LoggerFactory,
                                                            ActionControllerManager,
                                                            m_Domain2Client,
                                                            m_Domain2Credentials,
                                                            condEvalCtx,
                                                            graphState.GraphStateInnerCtx,
                                                            AckCodeManager,
                                                            graph.Id,
                                                            graph.Version
                                                        )
                                                    );

                                                    m_Logger.LogTrace($"Change action registered: Group={group.Id}, Graph={graph.Id}");
                                                }

                                                // Without an internal loop, reaching a PassiveEnd
                                                // item, or a Standard item with no outgoing
                                                // transitions, ends the graph in passive end. The
                                                // item's action has still been queued above.
                                                if (!graph.GraphContainsInternalLoop)
                                                {
                                                    if (graphItemTransition.Item.ItemType == GraphItemType.PassiveEnd || (graphItemTransition.Item.ItemType == GraphItemType.Standard && (graphItemTransition.Item.Transitions == null || graphItemTransition.Item.Transitions.Count == 0)))
                                                    {
                                                        goingToPassiveEnd = true;
                                                    }
                                                }
                                            }

                                            // In passive end the graph keeps its current level.
                                            // Only the flag changes, and the state is written to
                                            // the store.
                                            if (goingToPassiveEnd)
                                            {
                                                graphState.IsInPassiveEnd = true;
                                                StoreManager.SetState_NeedToLock(condEvalCtx.GroupId, graphState.ParentGraph_ForReadOnly.Id, graphState);
                                                goingToPassiveEndMessage = $"Graph has gone to PASSIVE END: GraphActionsLoopLimitCountActual={graphActionsLimitCountActual}/GraphRepetitionCountActual={graphRepetitionCountActual}, Group={group.Id}, Graph={graph.Id}";
                                            }
                                            else
                                            {
                                                // The level becomes the item's transitions, and the
                                                // change is written to the store.
                                                ChangeGraphState_NeedToLock(graphState, graphItemTransition.Item.Transitions, condEvalCtx, true);
                                                goingToPassiveEndMessage = $"Graph LEVEL changed: Group={group.Id}, Graph={graph.Id}";
                                            }

                                            m_Logger.LogTrace(goingToPassiveEndMessage);
                                            m_Audit.WriteAudit(new AuditRecord(GetAuditCategory(), goingToPassiveEndMessage));
                                        }
                                        finally
                                        {
                                            groupsLock.ExitWriteLock();
                                        }
                                    }
                                }
                            }

                            // Failed restarts make the group's result LibraryInternalError with
                            // the collected messages. Otherwise the result is Ok.
                            var r = new Result(locResult ? ResultCodeType.Ok : ResultCodeType.LibraryInternalError, locResultMessage);

                            m_Logger.LogTrace($"ProcessAllGraphs ({GetLibraryType()})/{groupId}: {r.ToString()}");

                            return r;
                        });

                        //await actions that were collected in the code above.
                        foreach (var task in taskToProcessOutsideOfLock)
                        {
                            // Tasks are awaited one at a time after GroupsLock has been released.
                            // An action that throws lands in the catch below and ends the cycle.
                            await task;
                        }

                        // A failed group makes the whole cycle's result fail, but the loop goes on
                        // with the next group.
                        if (subResult.ResultCodeType != ResultCodeType.Ok)
                        {
                            result = false;
                            errorMessage += $" Group ({groupId}) process graph error -> {subResult.ResultCode}: {subResult.ResultMessage}; ";
                        }
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ex, $"ProcessAllGraphs ({GetLibraryType()})/{groupId} Exception ({ex.Message})");
                        // Rethrowing leaves the group loop, so groups not yet processed wait for
                        // the next cycle. The outer catch turns the exception into
                        // LibraryInternalError.
                        throw ex;
                    }
                }

                // The overall result is Ok only if every group returned Ok; otherwise it carries
                // the messages of all failed groups.
                Result r2 = new Result(result ? ResultCodeType.Ok : ResultCodeType.LibraryInternalError, errorMessage);

                m_Logger.LogTrace($"ProcessAllGraphs ({GetLibraryType()}) END: {r2.ToString()}");

                // The duration in milliseconds is reported only for cycles that did not throw.
                RateActiveData(RateActiveDataType.TimeToProcessAllGraphs, (DateTime.Now - startTime).TotalMilliseconds);

                return r2;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.ProcessAllGraphs");
                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
#pragma warning restore CS1522 // Empty switch block
        }

        /// <summary>
        /// The caller must hold GroupsLock at least for reading. An unknown group id gives false.
        /// </summary>
        protected virtual bool IsGroupGraphsReadyToRun_NeedToReadLock(Guid groupId)
        {
            if (!m_GroupCtxDataRefereshedFromPaths.ContainsKey(groupId))
            {
                return false;
            }

            return m_GroupCtxDataRefereshedFromPaths[groupId];
        }

        #endregion API Functions

        #region NotificationLibraryBase Object Life

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup stops the instance, blocking until Stop's task completes, then stops the
        /// stats timer and disposes the store manager. Later calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_Disposed)
            {
                return;
            }

            if (disposing)
            {
                // If Initialize never ran, Stop returns LibraryNotInitialized without throwing, so
                // disposal goes on.
                Stop().Wait();
                DisposeRatingsStore();

                if (StoreManager != null)
                {
                    StoreManager.Dispose();
                }
            }

            m_Disposed = true;
        }

        #endregion NotificationLibraryBase Object Life

        #region NotificationLibraryBase - helpers functions

        /// <summary>
        /// Called from GraphRestart_NeedToLock while GroupsLock is held for writing, after the new
        /// state has been started and the store has been told.
        /// </summary>
        public abstract void GraphRestarted(Graph graph, ConditionEvalCtx conditionEvalCtx);
        /// <summary>
        /// Used in log and audit messages to identify the concrete library.
        /// </summary>
        public abstract String GetLibraryType();
        /// <summary>
        /// The category passed to the audit writer and to the message template, ack-code and
        /// action-controller managers.
        /// </summary>
        public abstract String GetAuditCategory();

        /// <summary>
        /// Finds the first state whose graph has the given id and hands it to lockAction together
        /// with GroupsLock, which is held in upgradeable read mode, so the callback can enter the
        /// write lock. Failures are only logged; the caller gets no result.
        /// </summary>
        protected void GraphStateInLockGetter(Guid groupId, Guid graphId, Action<ReaderWriterLockSlim, GraphState> lockAction)
        {
            var result = MakeChangeToGroupInUpgradableLock(groupId, true, (ReaderWriterLockSlim groupsLock, Group g, bool ggrr, ConditionEvalCtx c, List<GraphState> s) =>
            {
                var graphState = s.FirstOrDefault(gs => (gs.ParentGraph_ForReadOnly != null) && (gs.ParentGraph_ForReadOnly.Id == graphId));
                if (graphState != null)
                {
                    lockAction(groupsLock, graphState);
                }
                else
                {
                    return new Result(ResultCodeType.LibraryGraphNotFound, "graphId not found: " + graphId.ToString());
                }

                return new Result(ResultCodeType.Ok);
            });

            if (result.ResultCodeType != ResultCodeType.Ok)
            {
                m_Logger.LogError("GraphStateInLockGetter() " + graphId.ToString() + "; " + result.ToString());
            }
        }

        /// <summary>
        /// Same contract as MakeChangeToGroupInUpgradableLock, but the callback runs under the
        /// write lock. The write lock is taken inside the upgradeable read lock and released before
        /// it.
        /// </summary>
        protected Result MakeChangeToGroupInWriteLock(Guid groupId, bool needToExists, Func<Group, bool, ConditionEvalCtx, List<GraphState>, Result> lockFun)
        {
            return MakeChangeToGroupInUpgradableLock(groupId, needToExists, (ReaderWriterLockSlim groupsLock, Group g, bool ggrr, ConditionEvalCtx c, List<GraphState> s) =>
            {
                groupsLock.EnterWriteLock();
                try
                {
                    return lockFun(g, ggrr, c, s);
                }
                finally
                {
                    groupsLock.ExitWriteLock();
                }
            });
        }

        /// <summary>
        /// Central accessor for group state. Only one thread at a time can hold the upgradeable
        /// lock, so these calls run one after another, while plain readers run beside them. The
        /// lock does not allow recursion, so the callback must not call this method,
        /// MakeChangeToGroupInWriteLock or a method that uses them.
        /// </summary>
        protected Result MakeChangeToGroupInUpgradableLock(Guid groupId, bool needToExists, Func<ReaderWriterLockSlim, Group, bool, ConditionEvalCtx, List<GraphState>, Result> lockFun)
        {
            GroupsLock.EnterUpgradeableReadLock();
            try
            {
                Group group = null;
                ConditionEvalCtx condEvalCtx = null;
                List<GraphState> actualGraphStates = null;

                // With needToExists true, the group, its context and its state list must all be
                // present. Otherwise LibraryGraphNotFound is returned and the callback is not run.
                if (needToExists == true)
                {
                    if (!m_Groups.ContainsKey(groupId))
                    {
                        return new Result(ResultCodeType.LibraryGraphNotFound, "Internal critical error: Group does not exist: " + groupId.ToString());
                    }

                    if (!ConditionEvalCtx.ContainsKey(groupId))
                    {
                        return new Result(ResultCodeType.LibraryGraphNotFound, "Internal critical error: ConditionEvalCtx does not exist: " + groupId.ToString());
                    }

                    if (!m_GraphStates.ContainsKey(groupId))
                    {
                        return new Result(ResultCodeType.LibraryGraphNotFound, "Internal critical error: actualGraphStates does not exist: " + groupId.ToString());
                    }

                    group = m_Groups[groupId];
                    condEvalCtx = ConditionEvalCtx[groupId];
                    actualGraphStates = m_GraphStates[groupId];
                }
                else if (m_Groups.ContainsKey(groupId))
                {
                    // With needToExists false, the callback always runs. Any part that is missing
                    // is passed as null.
                    group = m_Groups[groupId];
                    condEvalCtx = ConditionEvalCtx.ContainsKey(groupId) ? ConditionEvalCtx[groupId] : null;
                    actualGraphStates = m_GraphStates.ContainsKey(groupId) ? m_GraphStates[groupId] : null;
                }

                // Read for every call, including unknown groups, for which it is false.
                var groupRunnable = IsGroupGraphsReadyToRun_NeedToReadLock(groupId);

                return lockFun(GroupsLock, group, groupRunnable, condEvalCtx, actualGraphStates);
            }
            finally
            {
                GroupsLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Returns a snapshot array, so the caller can loop over it without holding GroupsLock.
        /// </summary>
        protected Guid[] GetRunnableGroupIds()
        {
            GroupsLock.EnterReadLock();
            try
            {
                return m_Groups.Where(g => g.Value.IsRunnable).Select(g => g.Key).ToArray();
            }
            finally
            {
                GroupsLock.ExitReadLock();
            }
        }

        #endregion NotificationLibraryBase - helpers functions

        #region NotificationLibraryBase - internal functions

        /// <summary>
        /// The caller must hold the write lock. The first call for a group creates its context with
        /// this version. A later call with a different version is refused; for example, a context
        /// made for version "2" rejects data for version "3".
        /// </summary>
        private Result RegisterCtxData_NeedToLock(Guid groupId, String groupVersion, IConditionEvalCtxData ctxData)
        {
            if (!ConditionEvalCtx.ContainsKey(groupId))
            {
                ConditionEvalCtx.Add(groupId, new ConditionEvalCtx(groupId, groupVersion));
            }
            else
                if (ConditionEvalCtx[groupId].GroupVersion != groupVersion)
            {
                // The data is not registered, and the caller rolls back the group install.
                return new Result(ResultCodeType.LibraryInternalError, String.Format("Internal error: system can not register ctxData of group with diferent version of group. Registered version:{0}. Version of ctxData group: {1}.", ConditionEvalCtx[groupId].GroupVersion, groupVersion));
            }

            return ConditionEvalCtx[groupId].RegisterNewContextData(ctxData);
        }

        /// <summary>
        /// The caller must hold the write lock. The graph's level is set to its boot transitions,
        /// and stored state may then replace it. The global condition is initialized last, against
        /// the group's context.
        /// </summary>
        private Result GraphStart_NeedToLock(Graph graph, Group group, ConditionEvalCtx condEvalCtx, bool loadOldState)
        {
            if (!m_GraphStates.ContainsKey(condEvalCtx.GroupId))
            {
                m_GraphStates.Add(condEvalCtx.GroupId, new List<GraphState>());
            }

            // Duplicates are found by reference, so a different instance with the same graph id is
            // not caught by this check.
            if (m_GraphStates[condEvalCtx.GroupId].FirstOrDefault(gs => gs.ParentGraph_ForReadOnly == graph) != null)
            {
                return new Result(ResultCodeType.LibraryGraphAlreadyExists, "Internal critical error: graph is already started");
            }

            var graphState = new GraphState(m_LoggerFactory, graph, group);

            m_GraphStates[condEvalCtx.GroupId].Add(graphState);

            // The boot level is not written to the store. Writing it would overwrite the stored
            // state before LoadState_NeedToLock could read it.
            ChangeGraphState_NeedToLock(graphState, graph.BootTransitions, condEvalCtx, false);

            // Only new or replaced graphs load stored state. A restart passes false so the graph
            // really starts over.
            if (loadOldState)
            {
                StoreManager.LoadState_NeedToLock(graphState, condEvalCtx);
            }

            if (graph.GlobalCondition != null)
            {
                graph.GlobalCondition.Initialize(condEvalCtx, m_LoggerFactory);
            }

            return new Result(ResultCodeType.Ok);
        }

        /// <summary>
        /// The caller must hold the write lock. Fails with LibraryGraphNotFound when this graph
        /// instance has no running state. Otherwise the state is dropped and rebuilt from the boot
        /// transitions without loading stored state.
        /// </summary>
        private Result GraphRestart_NeedToLock(Graph graph, Group group, ConditionEvalCtx condEvalCtx)
        {
            var inRunningGraphs = m_GraphStates[condEvalCtx.GroupId];

            if (inRunningGraphs.FirstOrDefault(gs => gs.ParentGraph_ForReadOnly == graph) == null)
            {
                return new Result(ResultCodeType.LibraryGraphNotFound, "Error: graph is not started");
            }

            // Removes by reference, so only states of this exact graph instance are dropped.
            inRunningGraphs.RemoveAll(gs => gs.ParentGraph_ForReadOnly == graph);

            var gr = GraphStart_NeedToLock(graph, group, condEvalCtx, false);
            if (gr.ResultCodeType != ResultCodeType.Ok)
            {
                return gr;
            }

            // The store and then the subclass hear about the restart only after the new state has
            // started.
            StoreManager.GraphRestarted_NeedToLock(condEvalCtx.GroupId, graph.Id);

            GraphRestarted(graph, condEvalCtx);

            return new Result(ResultCodeType.Ok);
        }

        /// <summary>
        /// The caller must hold the write lock. Removes the group from every in-memory map and
        /// unregisters all of its graphs from the store, runnable or not. The queues and the
        /// prototype usage index are left untouched.
        /// </summary>
        private void ClearGroup_NeedToLock(Group group)
        {
            var groupId = group.Id;

            m_Groups.Remove(groupId);
            m_GroupCtxDataRefereshedFromPaths.Remove(groupId);

            if (ConditionEvalCtx.ContainsKey(groupId))
            {
                // Controllers are told while the context still exists, so they receive it before
                // it is removed.
                ActionControllerManager.GroupClearedCallToAllControllers(ConditionEvalCtx[groupId]);
                ConditionEvalCtx.Remove(groupId);
            }

            if (m_GraphStates.ContainsKey(groupId))
            {
                m_GraphStates.Remove(groupId);
            }

            UnregisterGroupFromStore(group);
        }

        /// <summary>
        /// The caller must hold the write lock. Sets the new level and initializes each transition
        /// condition against the context. When the level is not null, it also tracks the time the
        /// graph spends active. It then optionally persists the state and re-initializes the
        /// restart condition.
        /// </summary>
        private void ChangeGraphState_NeedToLock(GraphState graphState, List<Transition> newLevelOfGraph, ConditionEvalCtx condEvalCtx, bool writeChangeToStore)
        {
            // Read before the swap. IsActive is read again afterwards, so the comparison sees the
            // effect of the new level.
            bool wasActive = graphState.IsActive;
            graphState.GraphActualItems = newLevelOfGraph;
            if (newLevelOfGraph != null)
            {
                foreach (var graphItem in newLevelOfGraph)
                {
                    if (graphItem.Condition != null)
                    {
                        graphItem.Condition.Initialize(condEvalCtx, m_LoggerFactory);
                    }
                }

                // Example: a graph that turns active at 12:00:00.000 and inactive at 12:00:01.500
                // reports 1500 ms as TimeToResetGraph.
                if (wasActive == false && graphState.IsActive == true)
                {
                    graphState.ActiveStartTime = DateTime.UtcNow;
                }
                else if (wasActive == true && graphState.IsActive == false)
                {
                    RateActiveData(RateActiveDataType.TimeToResetGraph, (DateTime.UtcNow - graphState.ActiveStartTime).TotalMilliseconds);
                }
            }

            // False when a graph is started, so the boot level does not overwrite stored state.
            // True for level changes during processing.
            if (writeChangeToStore)
            {
                StoreManager.SetState_NeedToLock(condEvalCtx.GroupId, graphState.ParentGraph_ForReadOnly.Id, graphState);
            }

            // Re-initialized after every level change, whether or not the new level is null.
            if (graphState.ParentGraph_ForReadOnly.RestartCondition != null)
            {
                graphState.ParentGraph_ForReadOnly.RestartCondition.Initialize(condEvalCtx, m_LoggerFactory);
            }
        }

        /// <summary>
        /// Registers only runnable graphs, one awaited call after another. A null group, or a group
        /// with no graph list, registers nothing.
        /// </summary>
        private async Task RegisterGroupToStore(Group group)
        {
            if ((group != null) && (group.NotificationGraphs != null))
            {
                foreach (var graph in group.NotificationGraphs.Where(ng => ng.IsRunnable))
                {
                    await RegisterGraphToStore(group.Id, group.Version, graph);
                }
            }
        }

        private async Task RegisterGraphToStore(Guid groupId, string groupVersion, Graph graph)
        {
            if (graph != null)
            {
                await StoreManager.AddGraph(groupId, groupVersion, graph.Id, graph.Version);
            }
        }

        /// <summary>
        /// Unlike registration, every graph of the group is unregistered, runnable or not.
        /// </summary>
        private void UnregisterGroupFromStore(Group group)
        {
            if ((group != null) && (group.NotificationGraphs != null))
            {
                foreach (var graph in group.NotificationGraphs)
                {
                    UnregisterGraphFromStore(group.Id, graph);
                }
            }
        }

        private void UnregisterGraphFromStore(Guid groupId, Graph graph)
        {
            if (graph != null)
            {
                StoreManager.RemoveGraph(groupId, graph.Id);
            }
        }

        private Boolean GroupValidateAndGraphExtend(Group group, out string errorMessage)
        {
            return group.ValidateAndExtend(out errorMessage);
        }

        /// <summary>
        /// Validates with the parent group, with the prototype flag false. AddOrReplacePrototypes
        /// passes a null parent and true instead.
        /// </summary>
        private Boolean GraphValidateAndExtend(Graph graph, Group parentGroup, out string errorMessage)
        {
            return graph.ValidateAndExtend(parentGroup, false, out errorMessage);
        }

        /// <summary>
        /// An Ok result is audited and logged as information. Any other result gets an "ERROR: "
        /// prefix and is logged as an error, and it is audited only when auditIfNotOk is true.
        /// </summary>
        private void LogMessageWithAudit(String message, Result result, Boolean auditIfNotOk)
        {
            if (result.ResultCodeType == ResultCodeType.Ok)
            {
                m_Audit.WriteAudit(new AuditRecord(GetAuditCategory(), message));
                m_Logger.LogInformation(message);
            }
            else
            {
                message = "ERROR: " + message;
                m_Logger.LogError(message);

                if (auditIfNotOk)
                {
                    m_Audit.WriteAudit(new AuditRecord(GetAuditCategory(), message));
                }
            }
        }

        /// <summary>
        /// Applies queued work at the start of a cycle while holding the queue semaphore, so API
        /// calls that queue more items wait until this finishes. Groups are applied before graphs.
        /// A group is replaced only when none of its states is active, and a graph only when its
        /// own state is not active.
        /// </summary>
        private async Task<Result> AddOrReplaceGroupsOrGraphsBeforeProcessStart()
        {
            await m_GroupsOrGraphsAddOrReplaceAfterFinishLock.WaitAsync();
            try
            {
                //---- groups ----

                var groupToRemove = new List<Guid>();

                foreach (var group in m_GroupsAddOrReplaceAfterFinish)
                {
                    var readyToAddOrReplace = false;
                    var result = MakeChangeToGroupInUpgradableLock(group.Key, true, (ReaderWriterLockSlim groupsLock, Group currentGroup, bool currentGroupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                    {
                        // All over an empty list is true, so a group with no running states is
                        // replaced at once.
                        readyToAddOrReplace = actualGraphStates.All(ags => ags.IsActive == false);
                        return new Result(ResultCodeType.Ok);
                    });

                    // With needToExists true, LibraryGraphNotFound also comes back when the group
                    // exists but lacks a context or a state list. Such a group is handled like a
                    // new one and replaced.
                    if (result.ResultCodeType == ResultCodeType.Ok)
                    {
                        m_Logger.LogTrace($"Group is inactive, going to replace it. {group.Key}");
                    }
                    else if (result.ResultCodeType == ResultCodeType.LibraryGraphNotFound)
                    {
                        m_Logger.LogTrace($"Group NOT FOUND, going to add it. {group.Key}");
                        readyToAddOrReplace = true;
                    }
                    else
                    {
                        // Any other result leaves the group queued, to be tried again next cycle.
                        m_Logger.LogError($"AddOrReplaceGroupsOrGraphsAfterFinish problem with Group: {group.Key}; Result: {result}");
                    }

                    if (readyToAddOrReplace)
                    {
                        // The result is not checked, so a queued group whose immediate add fails
                        // is dropped from the queue as well.
                        await AddOrReplaceGroupImmediately_Internal(group.Value);
                        groupToRemove.Add(group.Key);
                    }
                }

                // Entries are removed after the enumeration, because a Dictionary cannot be
                // changed while it is being enumerated.
                if (groupToRemove.Count > 0)
                {
                    foreach (var removable in groupToRemove)
                    {
                        m_GroupsAddOrReplaceAfterFinish.Remove(removable);
                    }
                }

                //---- graphs ----

                var graphToRemove = new List<Tuple<Guid, Guid>>();

                // Uses the same readiness rules per graph. A graph whose group is not found is
                // dropped with an error log instead of being applied.
                foreach (var graph in m_GraphsAddOrReplaceAfterFinish)
                {
                    var readyToAddOrReplace = false;
                    var result = MakeChangeToGroupInUpgradableLock(graph.Key.Item1, true, (ReaderWriterLockSlim groupsLock, Group currentGroup, bool currentGroupGraphsReadyToRun, ConditionEvalCtx condEvalCtx, List<GraphState> actualGraphStates) =>
                    {
                        var graphState = actualGraphStates.FirstOrDefault(ags => ags.ParentGraph_ForReadOnly.Id == graph.Key.Item2);
                        // A graph without a running state, including a brand-new graph, has
                        // nothing active to wait for and is applied from the queue.
                        if (graphState != null)
                        {
                            readyToAddOrReplace = !graphState.IsActive;
                            return new Result(ResultCodeType.Ok);
                        }

                        readyToAddOrReplace = true;
                        return new Result(ResultCodeType.Ok);
                    });

                    // Ok here includes graphs still active. Those keep readyToAddOrReplace false
                    // and stay queued.
                    if (result.ResultCodeType == ResultCodeType.Ok)
                    {
                        m_Logger.LogTrace($"Graph is inactive, going to replace it. group:{graph.Key.Item1}, graph:{graph.Key.Item2}");
                    }
                    else if (result.ResultCodeType == ResultCodeType.LibraryGraphNotFound)
                    {
                        m_Logger.LogError($"Group NOT FOUND, record is giong to remove from memory. {graph.Key.Item1}");
                        graphToRemove.Add(graph.Key);
                    }
                    else
                    {
                        m_Logger.LogError($"AddOrReplaceGroupsOrGraphsAfterFinish problem with Group or Graph: group:{graph.Key.Item1}; graph:{graph.Key.Item2}; Result: {result}");
                    }

                    if (readyToAddOrReplace)
                    {
                        // As with groups, the result is not checked and the entry is removed
                        // either way.
                        await AddOrReplaceGraphImmediately_Internal(graph.Key.Item1, graph.Value);
                        graphToRemove.Add(graph.Key);
                    }
                }

                if (graphToRemove.Count > 0)
                {
                    foreach (var removable in graphToRemove)
                    {
                        m_GraphsAddOrReplaceAfterFinish.Remove(removable);
                    }
                }

                return new Result(ResultCodeType.Ok);
            }
            finally
            {
                m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Release();
            }
        }

        /// <summary>
        /// Validates graph prototypes, stores them, and looks up every group and graph that uses
        /// them. Each affected group or graph is then added again so its instances take up the new
        /// content. Action prototypes, or any other type, throw and yield LibraryInternalError.
        /// </summary>
        public async Task<Result> AddOrReplacePrototypes<T>(IEnumerable<PrototypeDefinition<T>> prototypes, bool evaluateImmediately) where T : IPrototypeImpl
        {
            if (!m_IsInitialized)
            {
                return new Result(ResultCodeType.LibraryNotInitialized);
            }

            try
            {
                var errorMessages = new List<String>();

                if (typeof(T) == typeof(Graph))
                {
                    foreach (var prot in prototypes.OfType<PrototypeDefinition<Graph>>())
                    {
                        // Each prototype object is validated on its own with a null parent and the
                        // prototype flag set. All messages are collected, so one failure refuses
                        // the whole batch before anything is stored.
                        if (!prot.PrototypeObject.ValidateAndExtend(null, true, out var localMess))
                        {
                            errorMessages.Add(String.Format("Prototype {0} ERROR: {1}", prot.PrototypeId, localMess));
                        }
                    }
                }
                else if (typeof(T) == typeof(Actions))
                {
                    throw new Exception("Actions prototypes is not supported yet!");
                }
                else
                {
                    throw new Exception(String.Format("Unsupported type of prototype: {0}", typeof(T)));
                }

                if (errorMessages.Count > 0)
                {
                    return new Result(ResultCodeType.LibraryValidationFailed, String.Join("; ", errorMessages));
                }

                // Group id mapped to the graph ids that must be refreshed, merged across all
                // prototypes in the batch.
                var dataToRefresh = new Dictionary<Guid, List<Guid>>();

                Action<Dictionary<Guid, List<Guid>>> mergeDataToRefresh = (Dictionary<Guid, List<Guid>> dicToMerge) =>
                {
                    foreach (var toMerge in dicToMerge)
                    {
                        if (!dataToRefresh.ContainsKey(toMerge.Key))
                        {
                            dataToRefresh.Add(toMerge.Key, new List<Guid>());
                        }

                        // Merging leaves out graph ids that are already listed. For example,
                        // {g1:[A]} merged with {g1:[A,B]} gives {g1:[A,B]}.
                        dataToRefresh[toMerge.Key].AddRange(toMerge.Value.Where(x => !dataToRefresh[toMerge.Key].Contains(x)).ToArray());
                    }
                };

                // Taken in this order: usage index for reading, then prototypes for writing.
                // RemovePrototype also takes m_GroupPrototypesLock first and m_PrototypesLock only
                // after releasing it.
                m_GroupPrototypesLock.EnterReadLock();
                m_PrototypesLock.EnterWriteLock();
                try
                {
                    if (typeof(T) == typeof(Graph))
                    {
                        foreach (var prot in prototypes.OfType<PrototypeDefinition<Graph>>())
                        {
                            m_PrototypwelriRen[prot.PrototypeId] = prot;
                            mergeDataToRefresh(GetGroupAndGraphContainPrototype_InternalHelper_NeedToLock(Graph.PrototypeType, prot.PrototypeId));
                        }
                    }
                    else if (typeof(T) == typeof(Actions))
                    {
                        foreach (var prot in prototypes.OfType<PrototypeDefinition<Actions>>())
                        {
                            m_PrototypesActions[prot.PrototypeId] = prot;
                            mergeDataToRefresh(GetGroupAndGraphContainPrototype_InternalHelper_NeedToLock(Actions.PrototypeType, prot.PrototypeId));
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Unsupported type of prototype: {0}", typeof(T)));
                    }
                }
                finally
                {
                    m_GroupPrototypesLock.ExitReadLock();
                    m_PrototypesLock.ExitWriteLock();
                }

                var groupToRefresh = new List<Group>();
                var graphToRefresh = new List<Tuple<Guid, Graph>>();

                GroupsLock.EnterReadLock();
                try
                {
                    foreach (var toRefresh in dataToRefresh)
                    {
                        if (m_Groups.ContainsKey(toRefresh.Key))
                        {
                            // If every graph of the group uses an updated prototype, the whole
                            // group is re-added. Otherwise only the affected graphs are. For
                            // example, a group with graphs A and B and refresh list [A] re-adds
                            // only A.
                            if (m_Groups[toRefresh.Key].NotificationGraphs.All(ng => toRefresh.Value.Contains(ng.Id)))
                            {
                                // Copies are taken under the read lock. Re-adding goes through
                                // AddOrReplaceGroup, which fills references again from the updated
                                // prototypes.
                                groupToRefresh.Add(m_Groups[toRefresh.Key].Copy());
                            }
                            else
                            {
                                foreach (var graph in m_Groups[toRefresh.Key].NotificationGraphs)
                                {
                                    if (toRefresh.Value.Contains(graph.Id))
                                    {
                                        graphToRefresh.Add(new Tuple<Guid, Graph>(toRefresh.Key, graph.Copy()));
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    GroupsLock.ExitReadLock();
                }

                var errorResults = new List<String>();

                foreach (var group in groupToRefresh)
                {
                    // evaluateImmediately becomes doItImmediately. When it is false, the refresh
                    // is queued and applied in a later cycle, once the affected graphs are
                    // inactive.
                    var result = await AddOrReplaceGroup(group, evaluateImmediately);
                    if (result.ResultCodeType != ResultCodeType.Ok)
                    {
                        m_Logger.LogError($"Refresh group {group.Id} with new prototype error result: {result}");
                        errorResults.Add($"Refresh group {group.Id} with new prototype ERROR: {result}");
                    }
                    else
                    {
                        m_Logger.LogTrace($"Refresh group {group.Id} with new prototype OK");
                    }
                }

                foreach (var graph in graphToRefresh)
                {
                    var result = await AddOrReplaceGraph(graph.Item1, graph.Item2, evaluateImmediately);
                    if (result.ResultCodeType != ResultCodeType.Ok)
                    {
                        m_Logger.LogError($"Refresh graph {graph.Item2.Id} in group {graph.Item1} with new prototype error result: {result}");
                        errorResults.Add($"Refresh graph {graph.Item2.Id} in group {graph.Item1} with new prototyp ERROR: {result}");
                    }
                    else
                    {
                        m_Logger.LogTrace($"Refresh graph {graph.Item2.Id} in group {graph.Item1} with new prototype OK");
                    }
                }

                if (errorResults.Count == 0)
                {
                    return new Result(ResultCodeType.Ok);
                }
                else
                {
                    return new Result(ResultCodeType.LibraryValidationFailedButContinue, String.Join("; ", errorResults));
                }
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.AddOrReplacePrototypes");
                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Refuses removal while any group held in memory or queued still records usage of the prototype. An unknown
        /// prototype type throws and is reported as LibraryInternalError.
        /// </summary>
        public Result RemovePrototype(string prototypeType, Guid prototypeId)
        {
            // Usage entries are not removed when a group is removed, so ids are first filtered
            // against the groups held in memory and those still queued. The prototype is deleted
            // only after that check has released its locks.
            if (!m_IsInitialized)
            {
                return new Result(ResultCodeType.LibraryNotInitialized);
            }

            try
            {
                m_GroupPrototypesLock.EnterReadLock();
                try
                {
                    var groupsAndGraphsUsingPrototype = GetGroupAndGraphContainPrototype_InternalHelper_NeedToLock(prototypeType, prototypeId);

                    // Wait is synchronous because this method is not async. The locks are taken in
                    // this order: usage index, queue semaphore, GroupsLock.
                    m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Wait();
                    try
                    {
                        GroupsLock.EnterReadLock();
                        try
                        {
                            // Keys are copied with ToArray, so entries can be removed from the
                            // dictionary inside the loop.
                            foreach (var usingGroupId in groupsAndGraphsUsingPrototype.Keys.ToArray())
                            {
                                if (!m_Groups.ContainsKey(usingGroupId)
                                    && !m_GroupsAddOrReplaceAfterFinish.ContainsKey(usingGroupId)
                                    && !m_GraphsAddOrReplaceAfterFinish.Keys.Any(k => k.Item1 == usingGroupId))
                                {
                                    groupsAndGraphsUsingPrototype.Remove(usingGroupId);
                                }
                            }
                        }
                        finally
                        {
                            GroupsLock.ExitReadLock();
                        }
                    }
                    finally
                    {
                        m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Release();
                    }

                    if (groupsAndGraphsUsingPrototype.Count > 0)
                    {
                        return new Result(ResultCodeType.LibraryValidationFailed, $"Prototype is not possible to delete. Prototype is using in groups {String.Join(";", groupsAndGraphsUsingPrototype.Keys.Select(x => x.ToString()))}");
                    }
                }
                finally
                {
                    m_GroupPrototypesLock.ExitReadLock();
                }

                // When removal is allowed, the prototype is deleted under the prototype write
                // lock. Removing an id that is not stored leaves the dictionary unchanged.
                m_PrototypesLock.EnterWriteLock();
                try
                {
                    if (prototypeType == Graph.PrototypeType)
                    {
                        m_PrototypwelriRen.Remove(prototypeId);
                    }
                    else if (prototypeType == Actions.PrototypeType)
                    {
                        m_PrototypesActions.Remove(prototypeId);
                    }
                    else
                    {
                        throw new Exception(String.Format("Unsupported type of prototype: {0}", prototypeType));
                    }
                }
                finally
                {
                    m_PrototypesLock.ExitWriteLock();
                }

                return new Result(ResultCodeType.Ok);
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "NotificationLibraryBase.RemovePrototype");
                return new Result(ResultCodeType.LibraryInternalError, ex);
            }
        }

        /// <summary>
        /// Records usage for every graph under the usage write lock. It stops at the first graph
        /// with an empty prototype id, and usage recorded for earlier graphs stays. A null group or
        /// graph list gives Ok.
        /// </summary>
        private Result UpdateGroupPrototypesList(Group group)
        {
            if ((group != null) && (group.NotificationGraphs != null))
            {
                m_GroupPrototypesLock.EnterWriteLock();
                try
                {
                    foreach (var graph in group.NotificationGraphs)
                    {
                        var res = CheckAndUpdateGraphPrototypesList_NeedToLock(group.Id, graph);
                        if (res.ResultCodeType != ResultCodeType.Ok)
                        {
                            return res;
                        }
                    }
                }
                finally
                {
                    m_GroupPrototypesLock.ExitWriteLock();
                }
            }

            return new Result(ResultCodeType.Ok);
        }

        /// <summary>
        /// The caller must hold the usage write lock. A graph that references a prototype must have
        /// a non-empty PrototypeId. Action prototypes are then collected from the boot and restart
        /// transition trees.
        /// </summary>
        private Result CheckAndUpdateGraphPrototypesList_NeedToLock(Guid groupId, Graph graph)
        {
            if (graph != null)
            {
                if ((graph.IsPrototyped == true) && (graph.IsReferenced == true))
                {
                    if (graph.PrototypeId == Guid.Empty)
                    {
                        return new Result(ResultCodeType.LibraryValidationFailed, String.Format("Prototype id is emty for Graph = {0}", graph.Id));
                    }

                    UpdateGroupPrototypes_InternalHelper_NeedToLock(groupId, graph.Id, Graph.PrototypeType, graph.PrototypeId);
                }

                var graphItemPassed = new List<Guid>();
                if (graph.BootTransitions != null)
                {
                    foreach (var transition in graph.BootTransitions)
                    {
                        var res = CheckAndUpdateGraphPrototypesList_NeedToLock(groupId, graph.Id, transition, graphItemPassed);
                        if (res.ResultCodeType != ResultCodeType.Ok)
                        {
                            return res;
                        }
                    }
                }

                // The visited set is cleared between the two trees, so items reachable from both
                // are walked in each.
                graphItemPassed.Clear();
                if (graph.RestartTransitions != null)
                {
                    foreach (var transition in graph.RestartTransitions)
                    {
                        var res = CheckAndUpdateGraphPrototypesList_NeedToLock(groupId, graph.Id, transition, graphItemPassed);
                        if (res.ResultCodeType != ResultCodeType.Ok)
                        {
                            return res;
                        }
                    }
                }
            }

            return new Result(ResultCodeType.Ok);
        }

        /// <summary>
        /// Depth-first walk over graph items. The visited list, keyed by item id, stops the walk
        /// from going round cyclic graphs forever and visits each item once per tree.
        /// </summary>
        private Result CheckAndUpdateGraphPrototypesList_NeedToLock(Guid groupId, Guid graphId, Transition transition, List<Guid> graphItemPassed)
        {
            var item = transition?.Item;

            if (item != null && !graphItemPassed.Contains(item.Id))
            {
                graphItemPassed.Add(item.Id);

                var action = item.Action;
                var subTransitions = item.Transitions;

                // Only referenced, prototyped actions are recorded, and each one needs a non-empty
                // prototype id.
                if ((action != null) && (action.IsPrototyped == true) && (action.IsReferenced == true))
                {
                    if (action.PrototypeId == Guid.Empty)
                    {
                        return new Result(ResultCodeType.LibraryValidationFailed, String.Format("Prototype id is emty for Actions = {0}", action.Id));
                    }

                    UpdateGroupPrototypes_InternalHelper_NeedToLock(groupId, graphId, Actions.PrototypeType, action.PrototypeId);
                }

                if (subTransitions != null)
                {
                    foreach (var t in subTransitions)
                    {
                        var res = CheckAndUpdateGraphPrototypesList_NeedToLock(groupId, graphId, t, graphItemPassed);
                        if (res.ResultCodeType != ResultCodeType.Ok)
                        {
                            return res;
                        }
                    }
                }
            }

            return new Result(ResultCodeType.Ok);
        }

        /// <summary>
        /// Holds the prototype read lock for the whole group. It stops at the first graph whose
        /// prototype, or one of whose action prototypes, is missing.
        /// </summary>
        private Result EvaluatePrototypeReferences(Group group)
        {
            m_PrototypesLock.EnterReadLock();
            try
            {
                if (group.NotificationGraphs != null)
                {
                    foreach (var graph in group.NotificationGraphs)
                    {
                        var res = EvaluatePrototypeReferences_NeedToLock(graph);
                        if (res.ResultCodeType != ResultCodeType.Ok)
                        {
                            return res;
                        }
                    }
                }
            }
            finally
            {
                m_PrototypesLock.ExitReadLock();
            }

            return new Result(ResultCodeType.Ok);
        }

        private Result EvaluatePrototypeReferences(Graph graph)
        {
            m_PrototypesLock.EnterReadLock();
            try
            {
                return EvaluatePrototypeReferences_NeedToLock(graph);
            }
            finally
            {
                m_PrototypesLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The caller must hold the prototype read lock. The graph's own prototype is applied
        /// first, then action prototypes along the boot and restart transitions. A missing
        /// prototype yields LibraryGraphNotFound.
        /// </summary>
        private Result EvaluatePrototypeReferences_NeedToLock(Graph graph)
        {
            if (graph != null)
            {
                if ((graph.IsPrototyped == true) && (graph.IsReferenced == true))
                {
                    if (m_PrototypwelriRen.ContainsKey(graph.PrototypeId))
                    {
                        graph.UpdateInstanceFromPrototype(m_PrototypwelriRen[graph.PrototypeId]);
                    }
                    else
                    {
                        return new Result(ResultCodeType.LibraryGraphNotFound, String.Format("Graph {0} -> prototype {1} not found", graph.Id, graph.PrototypeId));
                    }
                }

                // Each root transition is walked with a fresh visited list, so items shared
                // between roots are updated again for each root.
                if (graph.BootTransitions != null)
                {
                    foreach (var transition in graph.BootTransitions)
                    {
                        var res = EvaluatePrototypeReferences_NeedToLock(transition);
                        if (res.ResultCodeType != ResultCodeType.Ok)
                        {
                            return res;
                        }
                    }
                }

                if (graph.RestartTransitions != null)
                {
                    foreach (var transition in graph.RestartTransitions)
                    {
                        var res = EvaluatePrototypeReferences_NeedToLock(transition);
                        if (res.ResultCodeType != ResultCodeType.Ok)
                        {
                            return res;
                        }
                    }
                }
            }

            return new Result(ResultCodeType.Ok);
        }

        private Result EvaluatePrototypeReferences_NeedToLock(Transition transition)
        {
            var checkedTransitions = new List<Guid>();
            return EvaluatePrototypeReferences_NeedToLock(transition, checkedTransitions);
        }

        /// <summary>
        /// Visited transitions are tracked by transition id here, while the usage walk tracks item
        /// ids. A transition without an item is skipped entirely, including anything beyond it.
        /// </summary>
        private Result EvaluatePrototypeReferences_NeedToLock(Transition transition, List<Guid> checkedTransitions)
        {
            if (transition != null && transition.Item != null && !checkedTransitions.Contains(transition.Id))
            {
                checkedTransitions.Add(transition.Id);

                // Prototype content is copied into the action instance only when the action both
                // is prototyped and is referenced.
                if ((transition.Item.Action != null) && (transition.Item.Action.IsPrototyped == true) && (transition.Item.Action.IsReferenced == true))
                {
                    if (m_PrototypesActions.ContainsKey(transition.Item.Action.PrototypeId))
                    {
                        transition.Item.Action.UpdateInstanceFromPrototype(m_PrototypesActions[transition.Item.Action.PrototypeId]);
                    }
                    else
                    {
                        return new Result(ResultCodeType.LibraryGraphNotFound, String.Format("Action {0} in GraphItem {1} -> prototype {2} not found", transition.Item.Action.Id, transition.Item.Id, transition.Item.Action.PrototypeId));
                    }
                }

                if (transition.Item.Transitions != null)
                {
                    foreach (var subTransition in transition.Item.Transitions)
                    {
                        var res = EvaluatePrototypeReferences_NeedToLock(subTransition, checkedTransitions);
                        if (res.ResultCodeType != ResultCodeType.Ok)
                        {
                            return res;
                        }
                    }
                }
            }

            return new Result(ResultCodeType.Ok);
        }

        /// <summary>
        /// Creates the nested entries on demand. Tuple compares by value, so the same (type, id)
        /// pair is stored once per graph.
        /// </summary>
        private void UpdateGroupPrototypes_InternalHelper_NeedToLock(Guid groupId, Guid graphId, String prototypeType, Guid prototypeId)
        {
            if (!m_GroupPrototypes.ContainsKey(groupId))
            {
                m_GroupPrototypes.Add(groupId, new Dictionary<Guid, List<Tuple<String, Guid>>>());
            }

            if (!m_GroupPrototypes[groupId].ContainsKey(graphId))
            {
                m_GroupPrototypes[groupId].Add(graphId, new List<Tuple<String, Guid>>());
            }

            var protTuple = new Tuple<String, Guid>(prototypeType, prototypeId);

            var coll = m_GroupPrototypes[groupId][graphId];
            if (!coll.Contains(protTuple))
            {
                coll.Add(protTuple);
            }
        }

        /// <summary>
        /// The caller must hold the usage lock. Scans every group and graph. Because Tuple compares
        /// by component, a newly built tuple matches the stored pairs.
        /// </summary>
        private Dictionary<Guid, List<Guid>> GetGroupAndGraphContainPrototype_InternalHelper_NeedToLock(String prototypeType, Guid prototypeId)
        {
            var retval = new Dictionary<Guid, List<Guid>>();

            foreach (var group in m_GroupPrototypes)
            {
                foreach (var graph in group.Value)
                {
                    if (graph.Value.Contains(new Tuple<String, Guid>(prototypeType, prototypeId)))
                    {
                        if (!retval.ContainsKey(group.Key))
                        {
                            retval.Add(group.Key, new List<Guid>());
                        }

                        if (!retval[group.Key].Contains(graph.Key))
                            retval[group.Key].Add(graph.Key);
                    }
                }
            }

            return retval;
        }

        #endregion NotificationLibraryBase - internal functions

        #region NotificationLibraryBase - ratings

        /// <summary>
        /// Stats are enabled only with a client and a non-empty id. The interval is given in
        /// seconds and converted, so 60 becomes 60000 ms. With AutoReset the event repeats until
        /// the timer is stopped.
        /// </summary>
        private void InitializeRatingsStore(StatServerClient statServerClient, String statServerId, ContextData[] contextData, Double statServerPassiveDataInterval)
        {
            m_StatServerClient = statServerClient;
            m_StatServerId = statServerId;
            m_ContextData = contextData;

            m_StatServerEnabled = ((m_StatServerClient != null) && (!String.IsNullOrEmpty(m_StatServerId)));
            if (m_StatServerEnabled == true)
            {
                m_RatingSaveTimer = new System.Timers.Timer();
                m_RatingSaveTimer.Elapsed += RatePassiveData;
                m_RatingSaveTimer.Interval = statServerPassiveDataInterval * 1000;  // In milliseconds
                m_RatingSaveTimer.AutoReset = true;
                m_RatingSaveTimer.Start();
            }
        }

        /// <summary>
        /// Runs on timer threads alongside API calls and processing cycles. Each lock is taken and
        /// released in turn, not nested, so the counts from different sections can come from
        /// slightly different moments. Any exception is logged and the tick is skipped.
        /// </summary>
        private void RatePassiveData(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (m_StatServerEnabled == true)
                {
                    var statMessage = new Message(m_StatServerId);

                    // The read lock runs alongside other readers but waits for writers and for an
                    // upgrade in progress.
                    GroupsLock.EnterReadLock();
                    try
                    {
                        var groupsTotalCount = (Double)m_Groups.Count;

                        var states = m_GraphStates.SelectMany(x => x.Value).ToArray();

                        var graphsTotalCount = (Double)states.Length;
                        var graphsNonActiveCount = (Double)states.Where(g => g.IsActive == false).Count();
                        var graphsActiveCount = (Double)states.Where(g => g.IsActive == true).Count();
                        var graphsInPassiveEnd = (Double)states.Where(g => g.IsInPassiveEnd == true).Count();
                        // DefaultIfEmpty(0) gives 0 when no graph is running, instead of Max
                        // throwing on an empty sequence.
                        var graphActionsLoopMaxCount = (Double)states.Select(g => g.GraphActionsLoopCount).DefaultIfEmpty(0).Max();
                        var graphRepetitionMaxCount = (Double)states.Select(g => g.GraphRepetitionCount).DefaultIfEmpty(0).Max();

                        var groupsCtxDataTotalCount = (double)0;

                        // All is used as a loop here: every lambda returns true, so every context
                        // and all of its data are visited and their items summed.
                        ConditionEvalCtx.Values.All(x =>
                        {
                            x.EnumerateAllContextDataInUpgradableLock((ReaderWriterLockSlim slimLock, IConditionEvalCtxData ctxData) =>
                            {
                                groupsCtxDataTotalCount += ctxData.GetDataItemsAllInUpgradableLock(slimLock).Count();
                                return true;
                            });

                            return true;
                        });

                        // Replace makes each metric a gauge that holds the latest value.
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "groupsCount", groupsTotalCount, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsTotalCount", graphsTotalCount, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsNonActiveCount", graphsNonActiveCount, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsActiveCount", graphsActiveCount, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsInPassiveEndCount", graphsInPassiveEnd, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsActionsLoopMaxCount", graphActionsLoopMaxCount, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "groupsCtxDataTotalCount", groupsCtxDataTotalCount, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsRepetitionMaxCount", graphRepetitionMaxCount, MessageOperation.Replace));
                    }
                    finally
                    {
                        GroupsLock.ExitReadLock();
                    }

                    // Queue sizes are read under the queue semaphore, with a blocking Wait because
                    // timer callbacks are synchronous.
                    m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Wait();
                    try
                    {
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "groupsInWaitTimeCount", (double)m_GroupsAddOrReplaceAfterFinish.Count, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsInWaitTimeCount", (double)m_GraphsAddOrReplaceAfterFinish.Count, MessageOperation.Replace));
                    }
                    finally
                    {
                        m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Release();
                    }

                    m_PrototypesLock.EnterReadLock();
                    try
                    {
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsPrototypesCount", (double)m_PrototypwelriRen.Count, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "actionsPrototypesCount", (double)m_PrototypesActions.Count, MessageOperation.Replace));
                    }
                    finally
                    {
                        m_PrototypesLock.ExitReadLock();
                    }

                    m_GroupPrototypesLock.EnterReadLock();
                    try
                    {
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "groupsUsingPrototypesCount", (double)m_GroupPrototypes.Count, MessageOperation.Replace));
                        statMessage.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsUsingPrototypesCount", (double)m_GroupPrototypes.Sum(x => x.Value.Count), MessageOperation.Replace));
                    }
                    finally
                    {
                        m_GroupPrototypesLock.ExitReadLock();
                    }

                    //action controllers
                    var rateControllersData = ActionControllerManager.GetPassiveRateControllerDataCallToAllControllers();
                    // Each controller entry becomes the key "{PassiveStats path}{Item1}/{Item2}"
                    // with Item3 as the value.
                    if (rateControllersData != null)
                    {
                        foreach (var rateControllerData in rateControllersData)
                        {
                            statMessage.MessageData.Add(new MessageData(String.Format("{0}{1}/{2}", ServerMonitoringNotifLibBasePassiveStatsPath, rateControllerData.Item1, rateControllerData.Item2), rateControllerData.Item3, MessageOperation.Replace));
                        }
                    }

                    //ack code
                    var ackCodeManagerRate = AckCodeManager.GetPassiveRateData();
                    // Ack-code entries are filed under "AckManager/" followed by their own key.
                    if (ackCodeManagerRate != null)
                    {
                        foreach (var ackCodeManagerRateItem in ackCodeManagerRate)
                        {
                            statMessage.MessageData.Add(new MessageData(String.Format("{0}{1}/{2}", ServerMonitoringNotifLibBasePassiveStatsPath, "AckManager", ackCodeManagerRateItem.Key), ackCodeManagerRateItem.Value, MessageOperation.Replace));
                        }
                    }

                    // One message carries every passive metric gathered in this tick.
                    SendRatingMessage(statMessage);
                }
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "RatePassiveData ERROR");
            }
        }

        /// <summary>
        /// Both metrics are durations in milliseconds and are reported as a running maximum and a
        /// running average.
        /// </summary>
        public enum RateActiveDataType
        {
            TimeToResetGraph = 0,
            TimeToProcessAllGraphs = 1,
        }

        /// <summary>
        /// Does nothing when stats are disabled. For example, a cycle of 250 ms sends 250 to
        /// "/NotificationLibraryBase/ActiveStats/RateMax/TimeToProcessAllGraphs" and to the
        /// matching RateAverage key.
        /// </summary>
        public void RateActiveData(RateActiveDataType type, double value)
        {
            if (m_StatServerEnabled == true)
            {
                var statMessage = new Message(m_StatServerId);

                switch (type)
                {
                    case RateActiveDataType.TimeToProcessAllGraphs:
                    case RateActiveDataType.TimeToResetGraph:

                        statMessage.MessageData.Add(new MessageData(String.Format("{0}RateMax/{1}", ServerMonitoringNotifLibBaseActiveStatsPath, type.ToString()), value, MessageOperation.RateMaxInt));
                        statMessage.MessageData.Add(new MessageData(String.Format("{0}RateAverage/{1}", ServerMonitoringNotifLibBaseActiveStatsPath, type.ToString()), value, MessageOperation.RateAverage));
                        break;
                }

                SendRatingMessage(statMessage);
            }
        }

        /// <summary>
        /// Sends three entries per call under the controller's key: a Rate entry with value 1 that
        /// counts calls, and the maximum and average of value. Does nothing when stats are
        /// disabled.
        /// </summary>
        public void RateActiveControllerData(string controllerKey, string rateVariableKey, double value)
        {
            if (m_StatServerEnabled == true)
            {
                var statMessage = new Message(m_StatServerId);

                statMessage.MessageData.Add(new MessageData(String.Format("{0}{1}/Rate/{2}", ServerMonitoringNotifLibBaseActiveStatsPath, controllerKey, rateVariableKey), 1, MessageOperation.Rate));
                statMessage.MessageData.Add(new MessageData(String.Format("{0}{1}/RateMax/{2}", ServerMonitoringNotifLibBaseActiveStatsPath, controllerKey, rateVariableKey), value, MessageOperation.RateMaxInt));
                statMessage.MessageData.Add(new MessageData(String.Format("{0}{1}/RateAverage/{2}", ServerMonitoringNotifLibBaseActiveStatsPath, controllerKey, rateVariableKey), value, MessageOperation.RateAverage));

                SendRatingMessage(statMessage);
            }
        }

        /// <summary>
        /// Throws when stats are disabled, so callers check the flag first. The configured context
        /// data is appended to each message before it is sent.
        /// </summary>
        private void SendRatingMessage(Message message)
        {
            if (!m_StatServerEnabled)
            {
                throw new Exception("StatServer is not enabled.");
            }

            if (m_ContextData != null)
            {
                message.ContextData.AddRange(m_ContextData);
            }
            m_StatServerClient.SendMessage(message, null);
        }

        /// <summary>
        /// The timer exists only when stats were enabled. It is stopped and unsubscribed before
        /// disposal, so RatePassiveData no longer runs after that.
        /// </summary>
        private void DisposeRatingsStore()
        {
            if (m_RatingSaveTimer != null)
            {
                m_RatingSaveTimer.Stop();
                m_RatingSaveTimer.Elapsed -= RatePassiveData;
                m_RatingSaveTimer.Dispose();
            }
        }
        #endregion NotificationLibraryBase - ratings
    }
}
