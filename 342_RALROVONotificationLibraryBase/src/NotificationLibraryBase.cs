/*
 * Keeps notification groups and their graphs in memory, advances each graph's state machine on
 * every ProcessAllGraphs pass, and reports runtime statistics to a stat server. Initialize wires
 * the store, action-controller, acknowledgement-code and message-template services, and most
 * public calls answer NotInitialized or false until it has run. Groups, graphs and prototypes
 * arrive through AddOrReplace methods that record prototype usage, expand prototype references and
 * validate. They then either apply the change at once or queue it, and each processing pass first
 * applies the queued items whose graphs are inactive. Per-group state sits in dictionaries behind
 * GroupsLock, reached mostly through MakeChangeToGroupInUpgradableLock and
 * MakeChangeToGroupInWriteLock. Prototypes, prototype usage and the deferred queue each have their
 * own lock.
 */
using RALROVO.NotificationLibrary.Base.Action.Service;
using RALROVO.NotificationLibrary.Base.Store.Service;
using RALROVO.NotificationLibrary.Base.Service;
using RALROVO.NotificationLibrary.Shared;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Prototype;
using RALROVO.NotificationLibrary.Shared.Store;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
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
  /// Expected order of calls is the constructor, then Initialize, then Start; Dispose calls Stop
  /// itself. Subclasses supply the library type, the restart hook and the inputs for message
  /// preview.
  /// </summary>
  public abstract class NotificationLibraryBase : INotificationLibrary, IDisposable
  {
    /// <summary>
    /// Set at the end of Dispose(bool) so that a second Dispose call returns without stopping or
    /// disposing anything again.
    /// </summary>
    private bool m_Disposed;
    /// <summary>
    /// Set only as the last statement of Initialize, so an exception partway through Initialize
    /// leaves the instance reporting NotInitialized.
    /// </summary>
    private bool m_IsInitialized;

    /// <summary>
    /// Copies of the groups keyed by group id; both add paths copy the caller's object first, so
    /// later changes by the caller do not reach this map. Read and written only under GroupsLock.
    /// </summary>
    private Dictionary<Guid, Group> m_Groups;
    /// <summary>
    /// Per-group readiness flag. It is true only after context data has been refreshed from paths
    /// following the latest add. A missing or false entry makes ProcessAllGraphs skip the group and
    /// MessagePreview refuse it.
    /// </summary>
    private Dictionary<Guid, bool> m_GroupCtxDataRefereshedFromPaths;
    /// <summary>
    /// Running graph states per group. GraphStart_NeedToLock refuses a second state for the same
    /// Graph object, so each started graph has at most one entry here.
    /// </summary>
    private Dictionary<Guid, List<GraphState>> m_GraphStates;

    /// <summary>
    /// Passed unchanged to action execution and to ActionControllerManager; Ping uses it only when
    /// asked to ping clients created outside.
    /// </summary>
    private Domain2Client m_Domain2Client;
    private AuthRequest m_Domain2Credentials;

    private NotificationGateClient m_NotificationGateClient;

    /// <summary>
    /// Per-group evaluation context, created by RegisterCtxData_NeedToLock and removed by
    /// ClearGroup_NeedToLock. It is read under GroupsLock everywhere in this class, including the
    /// callback given to AckCodeManager.
    /// </summary>
    protected Dictionary<Guid, ConditionEvalCtx> ConditionEvalCtx;

    /// <summary>
    /// Guards m_Groups, the readiness flags, m_GraphStates and ConditionEvalCtx together. It is
    /// created with the default constructor, which does not allow recursion. For that reason the
    /// *_NeedToLock helpers never take it and rely on the caller to hold it.
    /// </summary>
    protected ReaderWriterLockSlim GroupsLock;

    protected ActionControllerManager ActionControllerManager;
    protected StoreManager StoreManager;
    protected Action.Service.AckCodeManager AckCodeManager;

    protected ILoggerFactory m_LoggerFactory;
    protected ILogger m_Logger;
    protected IAudit m_Audit;

    /// <summary>
    /// Starts at the default DateTime value, so the first ProcessAllGraphs pass always writes the
    /// timed logs. After that they are written at most once per m_LogMessageDivisor_Interval.
    /// </summary>
    private DateTime m_LogMessageDivisor_NextTimeToWrite;

    /// <summary>
    /// Built in Initialize. It narrows the path and item types to the generic arguments given
    /// there, so RefreshContextDataFromPaths can call it without knowing them.
    /// </summary>
    private Func<IEnumerable<IConditionEvalCtxDataItemPaths>, Task<IEnumerable<IConditionEvalCtxDataItem>>> m_ResolverItemPathToItems;

    /// <summary>
    /// Deferred groups keyed by group id, each paired with the border time to use when it is
    /// finally added. A later deferred request for the same group overwrites the earlier one.
    /// </summary>
    private Dictionary<Guid, Tuple<Group, DateTime>> m_GroupsAddOrReplaceAfterFinish;
    /// <summary>
    /// Deferred single graphs keyed by (group id, graph id). It only holds graphs whose group was
    /// not itself pending when they were queued.
    /// </summary>
    private Dictionary<Tuple<Guid, Guid>, Tuple<Graph, DateTime>> m_GraphsAddOrReplaceAfterFinish;
    /// <summary>
    /// A SemaphoreSlim(1, 1) used as an async mutex over both deferred maps. It is not reentrant,
    /// so code holding it must not call back into a method that waits on it again.
    /// </summary>
    private SemaphoreSlim m_GroupsOrGraphsAddOrReplaceAfterFinishLock;

    /// <summary>
    /// Maps a prototype id to its graph prototype definition. Together with m_PrototypesActions it
    /// is guarded by m_PrototypesLock.
    /// </summary>
    private Dictionary<Guid, PrototypeDefinition<Graph>> m_PrototypwelriRen;
    private Dictionary<Guid, PrototypeDefinition<Actions>> m_PrototypesActions;
    private ReaderWriterLockSlim m_PrototypesLock;
    /// <summary>
    /// Usage index of group id, then graph id, then the (prototype type, prototype id) pairs that
    /// graph refers to. Guarded by m_GroupPrototypesLock.
    /// </summary>
    private Dictionary<Guid, Dictionary<Guid, List<Tuple<string, Guid>>>> m_GroupPrototypes;
    private ReaderWriterLockSlim m_GroupPrototypesLock;

    /// <summary>
    /// Stored by Initialize and read only by IsProcessGraphsEnabled.
    /// </summary>
    private bool m_ProcessGraphsEnabled = true;
    /// <summary>
    /// Five minutes between timed log writes in ProcessAllGraphs.
    /// </summary>
    private readonly TimeSpan m_LogMessageDivisor_Interval = new TimeSpan(0, 5, 0);

    /// <summary>
    /// Called from GraphRestart_NeedToLock while the GroupsLock write lock is held, so an
    /// implementation must not enter GroupsLock again: the lock does not allow recursion.
    /// </summary>
    public abstract void GraphRestarted(Graph graph, ConditionEvalCtx conditionEvalCtx);
    public abstract string GetLibraryType();
    /// <summary>
    /// Used by MessagePreview: the condition under which sample items are merged into the preview
    /// graph state, and the key that selects which context data feeds the preview.
    /// </summary>
    public abstract ICondition MessagePreviewGetDummyCondition();
    public abstract string MessagePreviewGetCtxDataKey();

    /// <summary>
    /// Only allocates the collections and locks; clients, loggers and services arrive later through
    /// Initialize.
    /// </summary>
    public NotificationLibraryBase()
    {
      m_Groups = new Dictionary<Guid, Group>();
      m_GroupCtxDataRefereshedFromPaths = new Dictionary<Guid, bool>();
      m_GraphStates = new Dictionary<Guid, List<GraphState>>();
      GroupsLock = new ReaderWriterLockSlim();
      ConditionEvalCtx = new Dictionary<Guid, ConditionEvalCtx>();
      m_GroupsAddOrReplaceAfterFinish = new Dictionary<Guid, Tuple<Group, DateTime>>();
      m_GraphsAddOrReplaceAfterFinish = new Dictionary<Tuple<Guid, Guid>, Tuple<Graph, DateTime>>();
      m_GroupsOrGraphsAddOrReplaceAfterFinishLock = new SemaphoreSlim(1, 1);
      m_PrototypwelriRen = new Dictionary<Guid, PrototypeDefinition<Graph>>();
      m_PrototypesActions = new Dictionary<Guid, PrototypeDefinition<Actions>>();
      m_PrototypesLock = new ReaderWriterLockSlim();
      m_GroupPrototypes = new Dictionary<Guid, Dictionary<Guid, List<Tuple<string, Guid>>>>();
      m_GroupPrototypesLock = new ReaderWriterLockSlim();
    }

    /// <summary>
    /// Returns false without contacting anything until Initialize has run. Otherwise the result is
    /// the AND of every ping performed, and each failing remote ping is logged with its result
    /// details.
    /// </summary>
    public async Task<bool> Ping(bool pingToClientsInstantitedOutside)
    {
      bool ret = m_IsInitialized;

      if (ret)
      {
        if (pingToClientsInstantitedOutside)
        {
          // The Domain2 client is pinged only when the caller asks for clients created outside the
          // library. The notification gate below is pinged on every call.
          var pingResponse = await m_Domain2Client.PingAsync(new PingRequest());
          var pingCheck = (pingResponse != null && pingResponse.IsOk);
          ret = ret && pingCheck;
          if (!pingCheck)
          {
            m_Logger.LogError($"m_Domain2Client.PingAsync ERROR: {pingResponse?.GlobalResult?.Result} ({pingResponse?.GlobalResult?.ResultStr})");
          }
        }

        var pingGateResponse = await m_NotificationGateClient.Ping(new RALROVO.Core.Rest.RemoteData.GlobalRequest<NotificationGate.Shared.RemoteData.PingRequest>(null, new NotificationGate.Shared.RemoteData.PingRequest()));
        // The gate counts as healthy only when the response, its Result and its Data are all
        // present, the result code is 0, and Data.IsOk is set.
        var pingGateCheck = (pingGateResponse != null &&
          pingGateResponse.Result != null &&
          pingGateResponse.Result.Code == 0 &&
          pingGateResponse.Data != null &&
          pingGateResponse.Data.IsOk);
        ret = ret && pingGateCheck;
        if (!pingGateCheck)
        {
          m_Logger.LogError($"m_NotificationGateClient.Ping ERROR: {pingGateResponse?.Result?.Code} ({pingGateResponse?.Result?.Desc})");
        }

        // The non-short-circuit & still awaits the store and controller pings after an earlier
        // failure. For example, a failed gate ping with a healthy store still pings the store, and
        // the result stays false.
        ret = ret & await StoreManager.Ping();
        ret = ret & await ActionControllerManager.Ping(pingToClientsInstantitedOutside);
      }

      return ret;
    }

    /// <summary>
    /// Stores the clients and callbacks, then builds StoreManager, Controller, AckCodeManager and
    /// ActionControllerManager in dependency order. AckCodeManager needs the store's ack-code
    /// managers, and ActionControllerManager needs AckCodeManager and the store's controllers.
    /// Intervals are passed on unchanged, except statServerPassiveDataInterval, which
    /// InitializeRatingsStore treats as seconds.
    /// </summary>
    public virtual void Initialize<TItem, TItemPath>(
      Domain2Client domain2Client,
      AuthRequest domain2Credentials,
      NotificationGateClient notificationGateClient,
      ILoggerFactory loggerFactory,
      IAudit audit,
      double refreshControllerInterval,
      double readMessageInterval,
      double storeSynchroInterval,
      Func<IEnumerable<TItem>, string, Task<bool>> requestToChangeCtxDataStateCallback,
      Func<IEnumerable<TItemPath>, Task<IEnumerable<TItem>>> resolverItemPathToItems,
      StoreInitializer[] storeInitializers,
      bool storesWriteStatesHistory,
      StatServerClient statServerClient,
      string statServerId,
      ContextData[] statServerContextData,
      double statServerPassiveDataInterval,
      bool statServerStoreExtraStats,
      string statServerDataSource,
      CancellationToken applicationStoppingToken,
      TimeSpan ackCodeValidTo_WhenCreateNew,
      ActionControllerInitializer[] actionControllerInitializers,
      bool processGraphsEnabled = true)
      where TItem : IConditionEvalCtxDataItem
      where TItemPath : IConditionEvalCtxDataItemPaths
    {
      // The message template manager is a process-wide singleton, so every library instance
      // initializes the same object with its own logger factory and audit.
      MessageTemplateManager.GetInstance().Initialize(loggerFactory, audit);
      m_ProcessGraphsEnabled = processGraphsEnabled;
      m_Domain2Client = domain2Client;
      m_Domain2Credentials = domain2Credentials;

      m_NotificationGateClient = notificationGateClient;

      m_LoggerFactory = loggerFactory;
      m_Logger = loggerFactory.CreateLogger<NotificationLibraryBase>();
      m_Audit = audit;
      Action.ActionMessageResolverBase.SetLogger(loggerFactory);
      // Paths not of type TItemPath are dropped by OfType before the caller's resolver sees them.
      // Results are narrowed back to IConditionEvalCtxDataItem.
      m_ResolverItemPathToItems = async (itemPath) =>
      {
        var resolvedItems = await resolverItemPathToItems(itemPath.OfType<TItemPath>());
        return resolvedItems.OfType<IConditionEvalCtxDataItem>();
      };

      // Ratings are set up before StoreManager. The store gets stat-server details only when
      // statServerStoreExtraStats is set.
      InitializeRatingsStore(statServerClient, statServerId, statServerContextData, statServerDataSource, statServerPassiveDataInterval);
      StoreManager = new StoreManager(loggerFactory, storeInitializers, storesWriteStatesHistory, applicationStoppingToken);
      if (statServerStoreExtraStats)
      {
        StoreManager.SetStatServer(statServerClient, statServerId, statServerContextData, statServerDataSource);
      }
      Controller.Instance.Initialize(loggerFactory, refreshControllerInterval);

      // The group lookup given to AckCodeManager returns the group's evaluation context, or null
      // for an unknown group id.
      AckCodeManager = new Action.Service.AckCodeManager(loggerFactory, audit, m_NotificationGateClient, StoreManager.GetAckCodeManagers(), applicationStoppingToken,
        ackCodeValidTo_WhenCreateNew, (Guid groupId) =>
        {
          // An upgradeable read lock is taken rather than a plain read lock. Since only one thread
          // holds upgradeable mode at a time, this lookup serializes with the MakeChangeToGroup*
          // helpers while plain readers still proceed.
          GroupsLock.EnterUpgradeableReadLock();
          try
          {
            if (ConditionEvalCtx.ContainsKey(groupId))
            {
              return ConditionEvalCtx[groupId];
            }
            return null;
          }
          finally
          {
            GroupsLock.ExitUpgradeableReadLock();
          }
        });
      ActionControllerManager = new ActionControllerManager();
      ActionControllerManager.Initialize(
        loggerFactory, audit, readMessageInterval, storeSynchroInterval, m_NotificationGateClient, m_Domain2Client, m_Domain2Credentials,
        async (dataItem, user) =>
        {
          var result = await requestToChangeCtxDataStateCallback(dataItem.OfType<TItem>(), user);
          return result;
        },
        StoreManager.GetActionControllers(),
        (string controllerKey, string rateVariableKey, double value) => RateActiveControllerData(controllerKey, rateVariableKey, value),
        AckCodeManager,
        actionControllerInitializers);

      m_IsInitialized = true;
    }

    public bool IsProcessGraphsEnabled()
    {
      return m_ProcessGraphsEnabled;
    }

    public IMessageTemplateManager GetMessageTemplateManager()
    {
      return MessageTemplateManager.GetInstance();
    }

    #region Public methods


    #region Start, stop

    /// <summary>
    /// Registers this instance with the shared Controller and starts every action controller. The
    /// registration result is both logged and returned. Any exception is logged and returned as an
    /// Error result instead of propagating.
    /// </summary>
    public async Task<Result> Start()
    {
      Result register = null;

      try
      {
        if (!m_IsInitialized)
        {
          register = new Result(ResultCodeType.NotInitialized);
        }
        else
        {
          register = Controller.Instance.RegisterNotificationLibraryInstance(this);

          ActionControllerManager.StartAllControllers();

          LogMessageWithAudit("Register and START instance: {0}: {1}", new object[] { GetLibraryType(), register.ToString() },
            LibraryCoreAuditCategory.Core_Implementation, register, false);
        }
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.Start");
        register = new Result(ResultCodeType.Error, ex);
      }

      return await Task.FromResult(register);
    }

    /// <summary>
    /// Mirror of Start: deregisters from the shared Controller, stops all action controllers, and
    /// returns the deregistration result. Dispose calls this, and before Initialize it only returns
    /// NotInitialized.
    /// </summary>
    public async Task<Result> Stop()
    {
      Result unregister = null;

      try
      {
        if (!m_IsInitialized)
        {
          unregister = new Result(ResultCodeType.NotInitialized);
        }
        else
        {
          unregister = Controller.Instance.DeregisterNotificationLibraryInstance(this);

          ActionControllerManager.StopAllControllers();

          LogMessageWithAudit("Deregister and STOP instance: {0}: {1}", new object[] { GetLibraryType(), unregister.ToString() },
            LibraryCoreAuditCategory.Core_Implementation, unregister, false);
        }
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.Stop");
        unregister = new Result(ResultCodeType.Error, ex);
      }

      return await Task.FromResult(unregister);
    }

    #endregion


    #region Groups

    /// <summary>
    /// Prepares an incoming group in a fixed order: record its prototype usage, expand prototype
    /// references into it, then validate and extend it. It is then applied now or queued. The usage
    /// record stays in place even when a later step rejects the group.
    /// </summary>
    public virtual async Task<Result> AddOrReplaceGroup(Group groupFromOutside, bool doItImmediately, DateTime utcTimeBorderForSkippingActions)
    {
      if (!m_IsInitialized)
      {
        return new Result(ResultCodeType.NotInitialized);
      }

      try
      {
        // Usage is recorded before expansion so that RemovePrototype sees this group as a user
        // even while the group is still queued.
        Result resultUpdatePrototypes = UpdateGroupPrototypesList(groupFromOutside);
        if (resultUpdatePrototypes.ResultCodeType != ResultCodeType.Ok)
        {
          return resultUpdatePrototypes;
        }

        Result resultEvaluatePrototypes = EvaluatePrototypeReferences(groupFromOutside);
        if (resultEvaluatePrototypes.ResultCodeType != ResultCodeType.Ok)
        {
          return resultEvaluatePrototypes;
        }

        string errorMessage;
        // A group with some invalid items still runs when it is runnable. The caller then gets
        // ValidationButValidObjectsRunning with the error text. A group that is both invalid and
        // not runnable is rejected with Validation.
        bool cleanResult = GroupValidateAndGraphExtend(groupFromOutside, out errorMessage);
        Result result;
        if (!cleanResult && !groupFromOutside.IsRunnable)
        {
          result = new Result(ResultCodeType.Validation, errorMessage);
          return result;
        }
        else if (!cleanResult)
        {
          m_Logger.LogError($"Group contains some valid items, but some are invalid. Continue in proccessing. Error message: {errorMessage}");
          result = new Result(ResultCodeType.ValidationButValidObjectsRunning, errorMessage);
        }
        else
        {
          result = new Result(ResultCodeType.Ok);
        }

        if (doItImmediately)
        {
          // On success the validation result is returned rather than Ok, so a partly invalid group
          // still reports ValidationButValidObjectsRunning. A failed add returns the add result.
          var addResult = await AddOrReplaceGroupImmediately_Internal(groupFromOutside, utcTimeBorderForSkippingActions);
          if (addResult.ResultCodeType == ResultCodeType.Ok)
          {
            return result;
          }
          return addResult;
        }
        else
        {
          // The deferred path stores a full copy, so changes the caller makes afterwards do not
          // alter what is applied later.
          Group group = groupFromOutside.Copy(Group.CopyType.FullObjectWithGraphsAndContextData);

          await m_GroupsOrGraphsAddOrReplaceAfterFinishLock.WaitAsync();
          try
          {
            m_GroupsAddOrReplaceAfterFinish[group.Id] = new Tuple<Group, DateTime>(group, utcTimeBorderForSkippingActions);
            // A queued whole group supersedes any single graphs queued earlier for the same group,
            // so those entries are dropped. ToArray takes the keys first because removing while
            // enumerating the dictionary would throw.
            foreach (var graphD in m_GraphsAddOrReplaceAfterFinish.Select(x => x.Key).Where(x => x.Item1 == group.Id).ToArray())
            {
              m_GraphsAddOrReplaceAfterFinish.Remove(graphD);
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
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Replaces a group in stages between separate lock sections. First it reads the current
    /// version, then removes the old group, registers graphs with the store, installs the group and
    /// starts its graphs. Last it refreshes context data from paths and marks the group ready. The
    /// lock callbacks are synchronous, so the store registration and path refresh are awaited
    /// between them.
    /// </summary>
    protected virtual async Task<Result> AddOrReplaceGroupImmediately_Internal(Group groupFromOutside, DateTime utcTimeBorderForSkippingActions)
    {
      Group group = groupFromOutside.Copy(Group.CopyType.FullObjectWithGraphsAndContextData);

      string groupCurrentVersion = null;
      // needToExists is false, so a group that is not yet present reaches the callback as null;
      // groupCurrentVersion then stays null and no removal happens.
      var result = MakeChangeToGroupInUpgradableLock(group.Id, false, (groupsLock, currentGroup, currentGroupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
      {
        if (currentGroup != null)
        {
          groupCurrentVersion = currentGroup.Version;

          // Clearing the readiness flag of the old version under the write lock makes
          // ProcessAllGraphs skip the group during the replace.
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

        // remove old version of the group
        return new Result(ResultCodeType.Ok);
      });
      if (groupCurrentVersion != null)
      {
        m_Logger.LogInformation($"Group exists. Will be removed first: {group.Id}({groupCurrentVersion} -> {group.Version})");
        // RemoveGroup takes its own locks and clears the group's maps, controller state and store
        // registrations. Its failure ends the replace before anything new is registered.
        result = RemoveGroup(group.Id);
      }
      if (result.ResultCodeType != ResultCodeType.Ok)
      {
        m_Logger.LogError($"Replace group ERROR: {result}");
        return result;
      }

      // Only runnable graphs are registered with the store; see RegisterGroupToStore.
      await RegisterGroupToStore(group);

      result = MakeChangeToGroupInWriteLock(group.Id, false, (g, ggrr, c, a) =>
      {
        // Stays true on every early return and on any exception, so the finally calls
        // ClearGroup_NeedToLock and removes the partly installed group from all maps and from the
        // store.
        bool removeThisResultInCaseOfError = true;
        try
        {
          // add a new version of the group
          m_Groups[group.Id] = group;
          m_GroupCtxDataRefereshedFromPaths[group.Id] = false;
          if (group.IsRunnable)
          {
            // A group without context data still registers once with null. That only creates its
            // ConditionEvalCtx, which GraphStart_NeedToLock needs through the lookup below.
            if (group.ContextData == null || group.ContextData.Count == 0)
            {
              var regCtxDataResult = RegisterCtxData_NeedToLock(group.Id, group.Version, null);
              if (regCtxDataResult.ResultCodeType != ResultCodeType.Ok)
              {
                return regCtxDataResult;
              }
            }
            else
            {
              foreach (var ctxData in group.ContextData)
              {
                // Each context data item registers under the group's version. If one fails, for
                // example because of a version mismatch, the whole add is rolled back by the
                // finally.
                var regCtxDataResult = RegisterCtxData_NeedToLock(group.Id, group.Version, ctxData);
                if (regCtxDataResult.ResultCodeType != ResultCodeType.Ok)
                {
                  return regCtxDataResult;
                }
              }
            }

            // Graphs are started with loadOldState true, so each new state is overwritten from the
            // store after the boot transitions are applied. Non-runnable graphs get no state at
            // all.
            foreach (var transI in group.NotificationGraphs.Where(ng => ng.IsRunnable))
            {
              var graphStartResult = GraphStart_NeedToLock(transI, group, ConditionEvalCtx[group.Id], true, null, utcTimeBorderForSkippingActions);
              if (graphStartResult.ResultCodeType != ResultCodeType.Ok)
              {
                return graphStartResult;
              }
            }
          }

          removeThisResultInCaseOfError = false;
          return new Result(ResultCodeType.Ok);
        }
        finally
        {
          if (removeThisResultInCaseOfError)
          {
            ClearGroup_NeedToLock(group);
          }
        }
      });

      // A non-runnable group is kept in memory without a refresh, so its readiness flag stays
      // false and ProcessAllGraphs never reaches it. GetRunnableGroupIds would skip it anyway.
      if (group.IsRunnable)
      {
        if (result.ResultCodeType == ResultCodeType.Ok)
        {
          // Paths are resolved outside the group lock. Only when this succeeds does the group
          // become ready, so graphs are never evaluated against unresolved context data.
          result = await RefreshContextDataFromPaths(group.Id);
        }
        if (result.ResultCodeType == ResultCodeType.Ok)
        {
          result = MakeChangeToGroupInWriteLock(group.Id, true, (g, ggrr, c, a) =>
          {
            // Sets the flag only if it is still false. A failed refresh leaves the group installed
            // but not ready, and the failing result is returned.
            if (!ggrr)
            {
              m_GroupCtxDataRefereshedFromPaths[group.Id] = true;
            }
            return new Result(ResultCodeType.Ok);
          });
        }
      }

      LogMessageWithAudit("Group ADDED{4}: {0}, {1}({2}), {3}", new object[] { GetLibraryType(), group.Id, group.Version, result.ToString(), group.IsRunnable ? string.Empty : " (but not in runnable state)" },
        LibraryCoreAuditCategory.Core_Group, result, false);

      return result;
    }

    /// <summary>
    /// Removes a group with everything attached to it: state map entries, evaluation context,
    /// controller state and store registrations. An unknown id yields NotExists, and the outcome is
    /// logged either way.
    /// </summary>
    public virtual Result RemoveGroup(Guid groupId)
    {
      string groupVersion;

      try
      {
        if (!m_IsInitialized)
        {
          return new Result(ResultCodeType.NotInitialized);
        }

        groupVersion = null;

        // needToExists is false so that the callback itself handles a missing group. This also
        // lets removal go through for a group whose context or state entry is missing.
        Result result = MakeChangeToGroupInWriteLock(groupId, false, (group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
        {
          if (group == null)
          {
            return new Result(ResultCodeType.NotExists, "Internal critical error: Group does not exist: " + groupId.ToString());
          }

          groupVersion = group.Version;
          ClearGroup_NeedToLock(group);

          return new Result(ResultCodeType.Ok);
        });

        LogMessageWithAudit("Group REMOVED: {0}, {1}({2}), {3}", new object[] { GetLibraryType(), groupId, groupVersion, result.ToString() },
          LibraryCoreAuditCategory.Core_Group, result, false);

        return result;
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.RemoveGroup");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    #endregion


    #region Context data

    /// <summary>
    /// Applies a caller-supplied change to one context data object of an existing group under the
    /// write lock. The change itself is done by the group's ConditionEvalCtx, and its result is
    /// returned unchanged.
    /// </summary>
    public virtual Result ChangeContextDataCustom<T>(Guid groupId, T data, ChangeContextDataType changeType) where T : IConditionEvalCtxData
    {
      try
      {
        if (!m_IsInitialized)
        {
          return new Result(ResultCodeType.NotInitialized);
        }

        // Works on a copy, so the caller can reuse or modify the object after the call without
        // affecting the stored context.
        data = (T)data.Copy();

        Result result = MakeChangeToGroupInWriteLock(groupId, true, (group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
        {
          return condEvalCtx.ChangeContextDataCustom(data, changeType);
        });

        m_Logger.LogInformation($"ChangeContextData({GetLibraryType()}): {groupId}/{changeType}: {result.ToString()}");

        return result;
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.ChangeContextData");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Resolves the group's data item paths in three steps. Paths are collected under the lock,
    /// resolved without any group lock, then applied under the lock again. The group must exist at
    /// both locked steps; if it was removed in between, the second step returns NotExists.
    /// </summary>
    public virtual async Task<Result> RefreshContextDataFromPaths(Guid groupId)
    {
      try
      {
        Result result = await RefreshContextDataFromPaths(pathsToProcess =>
        {
          return MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
          {
            foreach (var ctxData in group.ContextData)
            {
              // Dictionary.Add throws if two context data objects of the group return the same
              // key; the exception ends up in the catch below as an Error result.
              pathsToProcess.Add(ctxData.GetKey(), ctxData.GetDataItemPathsInReadLock());
            }
            return new Result(ResultCodeType.Ok);
          });
        },
        newCtxDataFromPaths =>
        {
          return MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
          {
            foreach (var ctxData in group.ContextData)
            {
              var key = ctxData.GetKey();
              // Keys missing from the resolved set or mapped to null are skipped, so that context
              // data keeps its previous items.
              if (newCtxDataFromPaths.ContainsKey(key) && newCtxDataFromPaths[key] != null)
              {
                condEvalCtx.RefreshContextDataFromPaths(key, newCtxDataFromPaths[key]);
              }
            }
            return new Result(ResultCodeType.Ok);
          });
        });
        return result;
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, $"NotificationLibraryBase.RefreshContextDataFromPaths (id={groupId})");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Same refresh for a group object held outside the library's maps. No GroupsLock is taken;
    /// each context data object applies the new items itself through
    /// RefreshContextDataFromPathsInLock.
    /// </summary>
    public virtual async Task<Result> RefreshContextDataFromPaths(Group group)
    {
      try
      {
        Result result = await RefreshContextDataFromPaths(pathsToProcess =>
        {
          foreach (var ctxData in group.ContextData)
          {
            pathsToProcess.Add(ctxData.GetKey(), ctxData.GetDataItemPathsInReadLock());
          }
          return new Result(ResultCodeType.Ok);
        },
        newCtxDataFromPaths =>
        {
          foreach (var ctxData in group.ContextData)
          {
            var key = ctxData.GetKey();
            if (newCtxDataFromPaths.ContainsKey(key) && newCtxDataFromPaths[key] != null)
            {
              ctxData.RefreshContextDataFromPathsInLock(newCtxDataFromPaths[key]);
            }
          }
          return new Result(ResultCodeType.Ok);
        });
        return result;
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, $"NotificationLibraryBase.RefreshContextDataFromPaths (Group id={group.Id})");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    #endregion


    #region Graphs

    /// <summary>
    /// Records prototype usage and expands references first. It then validates the graph against
    /// the group currently in memory, and applies it now or queues it. Because validation needs the
    /// group in memory, a graph for a group that is only queued returns NotExists.
    /// </summary>
    public virtual async Task<Result> AddOrReplaceGraph(Guid groupId, Graph graphFromOutside, bool doItImmediately, DateTime utcTimeBorderForSkippingActions)
    {
      if (!m_IsInitialized)
      {
        return new Result(ResultCodeType.NotInitialized);
      }

      try
      {
        Result resultPrototypeList;
        // The usage index is written under its own write lock, released before m_PrototypesLock is
        // taken for expansion.
        m_GroupPrototypesLock.EnterWriteLock();
        try
        {
          resultPrototypeList = CheckAndUpdateGraphPrototypesList_NeedToLock(groupId, graphFromOutside);
          if (resultPrototypeList.ResultCodeType != ResultCodeType.Ok)
          {
            return resultPrototypeList;
          }
        }
        finally
        {
          m_GroupPrototypesLock.ExitWriteLock();
        }

        Result resultPrototypeEvaluate = EvaluatePrototypeReferences(graphFromOutside);
        if (resultPrototypeEvaluate.ResultCodeType != ResultCodeType.Ok)
        {
          return resultPrototypeEvaluate;
        }

        Result result = MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
        {
          string errorMessage = null;
          if (!GraphValidateAndExtend(graphFromOutside, group, out errorMessage))
          {
            return new Result(ResultCodeType.Validation, errorMessage);
          }

          return new Result(ResultCodeType.Ok);
        });
        if (result.ResultCodeType != ResultCodeType.Ok)
        {
          return result;
        }

        if (doItImmediately)
        {
          var graphImmediatelyAddOrReplaceResult = await AddOrReplaceGraphImmediately_Internal(groupId, graphFromOutside, utcTimeBorderForSkippingActions);
          return graphImmediatelyAddOrReplaceResult;
        }
        else
        {
          // The deferred path queues a copy, so the caller's object can change without altering
          // the queued graph.
          Graph graph = graphFromOutside.Copy();

          await m_GroupsOrGraphsAddOrReplaceAfterFinishLock.WaitAsync();
          try
          {
            // When the whole group is already queued, the graph is merged into that queued group
            // copy, replacing any graph with the same id. This way it is applied together with the
            // group instead of separately.
            if (m_GroupsAddOrReplaceAfterFinish.ContainsKey(groupId))
            {
              var groupInSave = m_GroupsAddOrReplaceAfterFinish[groupId].Item1;
              var graphD = groupInSave.NotificationGraphs.FirstOrDefault(g => g.Id == graph.Id);
              if (graphD != null)
              {
                groupInSave.NotificationGraphs.Remove(graphD);
              }
              groupInSave.NotificationGraphs.Add(graph);
            }
            else
            {
              // Otherwise it is queued by (group id, graph id), and a later request for the same
              // pair overwrites the earlier one.
              m_GraphsAddOrReplaceAfterFinish[new Tuple<Guid, Guid>(groupId, graph.Id)] = new Tuple<Graph, DateTime>(graph, utcTimeBorderForSkippingActions);
            }
            return new Result(ResultCodeType.Ok);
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
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Replaces one graph in an existing group: read the current versions, remove the old graph if
    /// present, register with the store, then add and start the new state under the write lock.
    /// </summary>
    protected virtual async Task<Result> AddOrReplaceGraphImmediately_Internal(Guid groupId, Graph graphFromOutside, DateTime utcTimeBorderForSkippingActions)
    {
      string groupCurrentVersion;
      Graph graph;
      string graphCurrentVersion;

      try
      {
        graph = graphFromOutside.Copy();
        groupCurrentVersion = null;
        graphCurrentVersion = null;
        // If the group is missing, the result is NotExists and graphCurrentVersion stays null, so
        // the check after the removal step returns that NotExists.
        var result = MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
        {
          groupCurrentVersion = group.Version;

          var graphD = group.NotificationGraphs.FirstOrDefault(g => g.Id == graph.Id);
          if (graphD != null)
          {
            graphCurrentVersion = graphD.Version;
          }

          return new Result(ResultCodeType.Ok);
        });

        //  Remove and then replace
        if (graphCurrentVersion != null)
        {
          m_Logger.LogInformation($"Graph exists. Will be removed first: {groupId}/{graph.Id}({graphCurrentVersion} -> {graph.Version})");
          result = RemoveGraph(groupId, graph.Id);
        }
        if (result.ResultCodeType != ResultCodeType.Ok)
        {
          m_Logger.LogError($"Replace graph ERROR: {result}");
          return result;
        }

        // The store registration uses the group version read above, and is awaited outside the
        // group lock.
        await RegisterGraphToStore(groupId, groupCurrentVersion, graph);

        result = MakeChangeToGroupInWriteLock(groupId, true, (group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
        {
          // Every early return, including AlreadyExists, and any exception leave this true. The
          // finally then removes this graph object from the group, drops the states that point to
          // it, and unregisters the graph id from the store.
          bool removeThisResultInCaseOfError = true;
          try
          {
            // Checked again under the write lock because another thread can add the same graph id
            // between the removal above and this point.
            if (group.NotificationGraphs.FirstOrDefault(g => g.Id == graph.Id) != null)
            {
              return new Result(ResultCodeType.AlreadyExists, "Graph exists");
            }
            group.NotificationGraphs.Add(graph);

            // New graphs start with loadOldState true, so their stored state is reloaded after the
            // boot transitions.
            var graphStartResult = GraphStart_NeedToLock(graph, group, condEvalCtx, true, null, utcTimeBorderForSkippingActions);
            if (graphStartResult.ResultCodeType != ResultCodeType.Ok)
            {
              return graphStartResult;
            }

            removeThisResultInCaseOfError = false;
            return new Result(ResultCodeType.Ok);
          }
          finally
          {
            if (removeThisResultInCaseOfError)
            {
              group.NotificationGraphs.Remove(graph);
              m_GraphStates[groupId].RemoveAll(gs => gs.ParentGraph_ForReadOnly == graph);
              UnregisterGraphFromStore(group.Id, graph);
            }
          }
        });

        LogMessageWithAudit("Graph ADDED: {0}, {1}/{2}, {3}", new object[] { GetLibraryType(), groupId, graph.Id, result.ToString() },
          LibraryCoreAuditCategory.Core_Graph, result, false);

        return result;
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.AddOrReplaceGraph");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Removes the graph definition, its running states and its store registration in one
    /// write-locked step; an unknown graph id returns NotExists.
    /// </summary>
    public virtual Result RemoveGraph(Guid groupId, Guid graphId)
    {
      string graphVersion;

      try
      {
        if (!m_IsInitialized)
        {
          return new Result(ResultCodeType.NotInitialized);
        }

        graphVersion = null;

        Result result = MakeChangeToGroupInWriteLock(groupId, true, (group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
        {
          var graph = group.NotificationGraphs.FirstOrDefault(g => g.Id == graphId);
          if (graph == null)
          {
            return new Result(ResultCodeType.NotExists, "Graph does not exist");
          }
          graphVersion = graph.Version;

          group.NotificationGraphs.Remove(graph);

          // States are matched by graph id here, not by object reference as in
          // GraphRestart_NeedToLock, so a state left from an older copy of the graph is removed
          // too.
          actualGraphStates.RemoveAll(gs => gs.ParentGraph_ForReadOnly.Id == graphId);

          UnregisterGraphFromStore(group.Id, graph);

          return new Result(ResultCodeType.Ok);
        });

        LogMessageWithAudit("Graph REMOVED: {0}, {1}/{2}({3}), {4}", new object[] { GetLibraryType(), groupId, graphId, graphVersion, result.ToString() },
          LibraryCoreAuditCategory.Core_Graph, result, false);

        return result;
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.RemoveGraph");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Returns false before Initialize, for an unknown group, or on an exception.
    /// </summary>
    public virtual bool IsGraphActive(Guid groupId, Guid graphId)
    {
      try
      {
        if (!m_IsInitialized)
        {
          return false;
        }

        bool result = false;
        var r = MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
        {
          // All over an empty sequence is true, so an existing group with no state for this graph
          // id reports true. With several states, every one of them must be active.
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
    /// Restarts one graph under the write lock through GraphRestart_NeedToLock and logs the
    /// outcome. A graph that has no running state gives NotExists.
    /// </summary>
    public virtual async Task<Result> RestartGraph(Guid groupId, Guid graphId)
    {
      try
      {
        if (!m_IsInitialized)
        {
          return new Result(ResultCodeType.NotInitialized);
        }

        string graphVersion = null;
        Result result = MakeChangeToGroupInWriteLock(groupId, true, (group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
        {
          var graph = group.NotificationGraphs.FirstOrDefault(g => g.Id == graphId);
          if (graph == null)
          {
            return new Result(ResultCodeType.NotExists, "Graph not found");
          }
          graphVersion = graph.Version;
          return GraphRestart_NeedToLock(graph, group, condEvalCtx);
        });

        LogMessageWithAudit("Graph RESTARTED: {0}, {1}/{2}({3}), {4}", new object[] { GetLibraryType(), groupId, graphId, graphVersion, result.ToString() },
          LibraryCoreAuditCategory.Core_Graph, result, false);

        return await Task.FromResult(result);
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.RestartGraph");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    #endregion


    #region Process graphs

    /// <summary>
    /// Kinds of timing sent by RateActiveData: TimeToResetGraph comes from
    /// ChangeGraphState_NeedToLock when a graph leaves the active state, and TimeToProcessAllGraphs
    /// comes from each full processing pass.
    /// </summary>
    public enum RateActiveDataType
    {
      TimeToResetGraph,
      TimeToProcessAllGraphs
    }

    /// <summary>
    /// One processing pass. It first applies the deferred queue, then evaluates every runnable,
    /// ready group under that group's upgradeable lock. Within each group it classifies every graph
    /// state first, then performs the restarts, then the level changes. Its duration in
    /// milliseconds is rated at the end.
    /// </summary>
    public async Task<Result> ProcessAllGraphs()
    {
      try
      {
        DateTime startTime = DateTime.Now;

        if (!m_IsInitialized)
        {
          return new Result(ResultCodeType.NotInitialized);
        }

        m_Logger.LogTrace($"ProcessAllGraphs ({GetLibraryType()}) START");

        // The deferred queue is applied first so that groups and graphs that became inactive since
        // the last pass are replaced before evaluation.
        await AddOrReplaceGroupsOrGraphsBeforeProcessStart();

        bool everythingOk = true;
        string results = "";

        bool writeTimedLogs = false;
        // Timed logs only cover groups skipped for not being ready, and are limited to once per
        // interval. For example, with the five-minute interval, one pass every second writes them
        // on one pass in three hundred.
        if (m_LogMessageDivisor_NextTimeToWrite <= DateTime.Now)
        {
          writeTimedLogs = true;
          m_LogMessageDivisor_NextTimeToWrite = DateTime.Now.Add(m_LogMessageDivisor_Interval);
        }

        // The id list is a snapshot taken under a read lock. A group removed afterwards gets
        // NotExists from the lock helper and is counted as an error, and a group added afterwards
        // waits for the next pass.
        foreach (Guid groupId in GetRunnableGroupIds())
        {
          m_Logger.LogTrace($"ProcessAllGraphs started: Group={groupId}", $"ProcessAllGraphs ({GetLibraryType()})");
          try
          {
            Result groupProcessResult = MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
            {
              if (!groupGraphsReadyToRun)
              {
                Result r = new Result(ResultCodeType.Ok, "Groups graphs are not INTERNAL enabled");
                if (writeTimedLogs)
                {
                  m_Logger.LogInformation($"ProcessAllGraphs (timed log) ({GetLibraryType()})/{groupId}: {r.ToString()}");
                }
                return r;
              }

              bool returnResult = true;
              string errorResult = "";

              // Each graph state lands in at most one of the two collections: a global or restart
              // condition result decides first, and only the remaining states are considered for a
              // level change.
              List<GraphState> graphsToRestart = new List<GraphState>();
              Dictionary<GraphState, List<Transition>> graphsToLevelChange = new Dictionary<GraphState, List<Transition>>();
              Dictionary<GraphState, ConditionEvalResult> graphStateDictionary_ConditionEvalResult = new Dictionary<GraphState, ConditionEvalResult>();

              foreach (var actGraphStateI in actualGraphStates)
              {
                // Graphs that are not runnable are skipped before the loop counter is raised, so
                // their counters stay unchanged.
                if (!actGraphStateI.ParentGraph_ForReadOnly.IsRunnable)
                {
                  m_Logger.LogTrace($"Graph is not in runnable state: Group={group.Id}, Graph={actGraphStateI.ParentGraph_ForReadOnly.Id}");
                  continue;
                }
                actGraphStateI.GraphStateInnerCtx.IncreaseGraphLoopCounter();

                ConditionEvalResult gcondResult;
                // A graph without a global condition counts as permanently satisfied.
                if (actGraphStateI.ParentGraph_ForReadOnly.GlobalCondition == null)
                {
                  gcondResult = new ConditionEvalResult(true);
                }
                else
                {
                  m_Logger.LogTrace("GlobalCondition eval start; group={0}, graph={1}", group.Id, actGraphStateI.ParentGraph_ForReadOnly.Id);
                  gcondResult = actGraphStateI.ParentGraph_ForReadOnly.GlobalCondition.Evaluate(condEvalCtx, actGraphStateI.GraphStateInnerCtx);
                  m_Logger.LogTrace("GlobalCondition eval result={0}; group={1}, graph={2}", gcondResult?.Result, group.Id, actGraphStateI.ParentGraph_ForReadOnly.Id);
                }
                graphStateDictionary_ConditionEvalResult.Add(actGraphStateI, gcondResult);
                // When the global condition fails, only active states or states in passive end are
                // restarted; an idle state is left as it is.
                if (!gcondResult.Result)
                {
                  if (actGraphStateI.IsActive || actGraphStateI.IsInPassiveEnd) // pokud je sirena aktivni, tak ji nastavim v kazdem pripade do neaktivniho stavu
                  {
                    m_Logger.LogTrace("GlobalCondition -> graphsToRestart; group={0}, graph={1}", group.Id, actGraphStateI.ParentGraph_ForReadOnly.Id);
                    graphsToRestart.Add(actGraphStateI);
                  }
                  else
                  {
                    m_Logger.LogTrace("GlobalCondition -> do nothing (graph is not active); group={0}, graph={1}", group.Id, actGraphStateI.ParentGraph_ForReadOnly.Id);
                  }
                  continue;
                }

                bool restart = false;
                if (actGraphStateI.ParentGraph_ForReadOnly.RestartCondition != null)
                {
                  m_Logger.LogTrace("RestartCondition eval start; group={0}, graph={1}", group.Id, actGraphStateI.ParentGraph_ForReadOnly.Id);
                  ConditionEvalResult rcondResult = actGraphStateI.ParentGraph_ForReadOnly.RestartCondition.Evaluate(condEvalCtx, actGraphStateI.GraphStateInnerCtx);
                  m_Logger.LogTrace("RestartCondition eval result={0}; group={1}, graph={2}", rcondResult?.Result, group.Id, actGraphStateI.ParentGraph_ForReadOnly.Id);
                  if (rcondResult.Result)
                  {
                    restart = true;
                    m_Logger.LogTrace("RestartCondition -> graphsToRestart; group={0}, graph={1}", group.Id, actGraphStateI.ParentGraph_ForReadOnly.Id);
                    graphsToRestart.Add(actGraphStateI);
                  }
                }
                if (!restart)
                {
                  // A state in passive end is not moved further; it only leaves that state through
                  // a restart.
                  if (!actGraphStateI.IsInPassiveEnd)      // Jestli je v pasivnim konci, tak uz posouvat jeho nove zacatky NEMUZU
                  {
                    m_Logger.LogTrace("GlobalCondition -> graphsToLevelChange; group={0}, graph={1}", group.Id, actGraphStateI.ParentGraph_ForReadOnly.Id);
                    graphsToLevelChange.Add(actGraphStateI, new List<Transition>());
                    // The current level is copied into a separate list because a level change
                    // replaces GraphActualItems while these transitions are being walked.
                    foreach (var item in actGraphStateI.GraphActualItems)
                    {
                      graphsToLevelChange[actGraphStateI].Add(item);
                    }
                  }
                }
              }

              // Restarts run the graph's restart-transition actions first, then replace the state
              // through GraphRestart_NeedToLock.
              foreach (var graphI in graphsToRestart)
              {
                var gparent = graphI.ParentGraph_ForReadOnly;
                if (gparent.RestartTransitions != null)
                {
                  foreach (var trstart in gparent.RestartTransitions)
                  {
                    if (trstart.Item == null)
                    {
                      throw new Exception("Internal critical error: restast transition is invalid - Item is missing: " + trstart.Id.ToString());
                    }
                    ConditionEvalResult cond = null;
                    if (trstart.Condition != null)
                    {
                      cond = trstart.Condition.Evaluate(condEvalCtx, graphI.GraphStateInnerCtx);
                    }
                    else
                    {
                      cond = new ConditionEvalResult(true);
                    }
                    if (trstart.Item.Action != null && cond.Result)
                    {
                      // Actions are skipped, with a warning, when the state does not allow
                      // executing actions, which depends on its UtcTimeBorderForSkippingActions.
                      // The restart itself still happens.
                      if (graphI.IsPossibleExecuteActions)
                      {
                        // The lock callback is synchronous, so the asynchronous action is waited
                        // on in place; a failure surfaces wrapped in an AggregateException and
                        // ends the pass through the catch below.
                        trstart.Item.Action.Execute(m_LoggerFactory, ActionControllerManager, m_Domain2Client, m_Domain2Credentials, condEvalCtx, graphI.GraphStateInnerCtx, AckCodeManager,
                          gparent.Id, gparent.Version).Wait();
                        m_Logger.LogTrace($"Restart action registered: Group={group.Id}, Graph={gparent.Id}");
                      }
                      else
                      {
                        m_Logger.LogWarning($"Restart action skipped because IsPossibleExecuteActions is set to false, Group={group.Id}, Graph={gparent.Id}, UtcTimeBorderForSkippingActions={graphI.UtcTimeBorderForSkippingActions}");
                      }
                    }
                  }
                }

                Result grRestart = null;
                // The upgradeable read lock held for this group is upgraded to a write lock just
                // for the restart.
                groupsLock.EnterWriteLock();
                try
                {
                  m_Logger.LogTrace($"Before restart: Group={group.Id}, Graph={gparent.Id}");
                  grRestart = GraphRestart_NeedToLock(gparent, group, condEvalCtx);
                }
                finally
                {
                  groupsLock.ExitWriteLock();
                }
                string message = "Graph RESTART in process: ";
                List<KeyValuePair<LibraryCoreAuditDeailItemKey, string>> logKeyProperties
                  = new List<KeyValuePair<LibraryCoreAuditDeailItemKey, string>>();
                // A failed restart does not stop the other restarts or the level changes; it marks
                // the group result as Error and adds the graph id and reason to the error text.
                if (grRestart.ResultCodeType != ResultCodeType.Ok)
                {
                  returnResult = false;
                  errorResult += string.Format("Restart graph({0}) -> {1}: {2}; ", gparent.Id, grRestart.ResultCode, grRestart.ResultMessage);

                  message += "ERROR.";
                  logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.groupId, group.Id.ToString()));
                  logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.graphId, gparent.Id.ToString()));

                  m_Logger.LogError($"{message}ERROR: Group=\"{group.Id}\", Graph=\"{gparent.Id}\"");
                }
                else
                {
                  message += "SUCCESS.";
                  logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.groupId, group.Id.ToString()));
                  logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.graphId, gparent.Id.ToString()));
                }
                m_Audit.WriteAudit(new AuditRecord(LibraryCoreAuditCategory.CoreRuntime_Graph, logKeyProperties, message));
              }

              // For each state, the transitions of its current level are tested in order, and only
              // the first whose condition holds fires, because of the break further down.
              foreach (var graphTransValue in graphsToLevelChange)
              {
                var gstate = graphTransValue.Key;
                var gparent = gstate.ParentGraph_ForReadOnly;

                foreach (var transition in graphTransValue.Value)
                {
                  ConditionEvalResult cond;
                  // A transition without a condition always fires. Listed before other
                  // transitions, it makes every later transition unreachable.
                  if (transition.Condition == null)
                  {
                    cond = new ConditionEvalResult(true);
                  }
                  else
                  {
                    cond = transition.Condition.Evaluate(condEvalCtx, gstate.GraphStateInnerCtx);
                  }
                  if (cond.Result)
                  {
                    if (transition.Item == null)
                    {
                      throw new Exception("Internal critical error: transition is invalid - Item is missing: " + transition.Id.ToString());
                    }
                    // The write lock is taken only once a transition has been chosen. The break
                    // inside the try still passes through the finally, so the lock is always
                    // released.
                    groupsLock.EnterWriteLock();
                    try
                    {
                      bool isInPassiveEnd = false;
                      string logMessage = string.Empty;
                      List<object> logParams = new List<object>();
                      List<KeyValuePair<LibraryCoreAuditDeailItemKey, string>> logKeyProperties
                        = new List<KeyValuePair<LibraryCoreAuditDeailItemKey, string>>();

                      // Counters are raised before the limits are checked, so the values compared
                      // below already include this transition.
                      gstate.IncreaseRepetitionCount(transition.Item.Action);
                      var actionCount = gstate.GraphActionsLoopCount;
                      var repetitionCount = gstate.GraphRepetitionCount;
                      // A limit is exceeded only when the count is strictly greater. For example,
                      // with ActionLoopLimit 3, counts 1 to 3 proceed and count 4 sends the graph
                      // to passive end without running the action.
                      if (actionCount > gstate.ParentGraph_ForReadOnly.ActionLoopLimit)
                      {
                        isInPassiveEnd = true;
                        logMessage = "Graph going to PASSIVE END - Action loop count is bigger than limit ({0}).";
                        logParams.AddRange(new object[] { actionCount });
                        logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.groupId, group.Id.ToString()));
                        logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.graphId, gparent.Id.ToString()));
                        m_Logger.LogWarning($"Graph going to PASSIVE END - Action loop count is bigger than limit ({actionCount}): Group=\"{group.Id}\", Graph=\"{gparent.Id}\"");
                      }

                      if (repetitionCount > gstate.ParentGraph_ForReadOnly.GraphRepetitionLimit)
                      {
                        isInPassiveEnd = true;
                        logMessage = "Graph going to PASSIVE END - Graph repetition loop count is bigger than limit ({0}).";
                        logParams.AddRange(new object[] { repetitionCount });
                        logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.groupId, group.Id.ToString()));
                        logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.graphId, gparent.Id.ToString()));
                        m_Logger.LogWarning($"Graph going to PASSIVE END - Graph repetition loop count is bigger than limit ({repetitionCount}): Group=\"{group.Id}\", Graph=\"{gparent.Id}\"");
                      }

                      // Within the limits, the action runs first. Then, for graphs without an
                      // internal loop, reaching an End item, or a Repeat item with no outgoing
                      // transitions, also counts as passive end.
                      if (!isInPassiveEnd)
                      {
                        if (transition.Item.Action != null)
                        {
                          if (gstate.IsPossibleExecuteActions)
                          {
                            try
                            {
                              transition.Item.Action.Execute(m_LoggerFactory, ActionControllerManager, m_Domain2Client, m_Domain2Credentials, condEvalCtx, gstate.GraphStateInnerCtx, AckCodeManager,
                                gparent.Id, gparent.Version).Wait();
                              m_Logger.LogTrace($"Change action registered: Group={group.Id}, Graph={gparent.Id}");
                            }
                            catch
                            {
                              // If the action throws, the counter raised above is lowered again
                              // before rethrowing, so a failed attempt does not count toward the
                              // limits.
                              gstate.DecreaseRepetitionCount(transition.Item.Action);
                              throw;
                            }
                          }
                          else
                          {
                            m_Logger.LogWarning($"Graph change action skipped because IsPossibleExecuteActions is set to false, Group={group.Id}, Graph={gparent.Id}, UtcTimeBorderForSkippingActions={gstate.UtcTimeBorderForSkippingActions}");
                          }
                        }

                        if (!gparent.GraphContainsInternalLoop)
                        {
                          if (transition.Item.ItemType == GraphItemType.End ||
                            transition.Item.ItemType == GraphItemType.Repeat && (transition.Item.Transitions == null || transition.Item.Transitions.Count == 0))
                          {
                            isInPassiveEnd = true;
                          }
                        }
                      }

                      // Passive end keeps the current level, sets the flag and stores the state.
                      // Otherwise the state moves to the chosen item's transitions, and the change
                      // is written to the store.
                      if (isInPassiveEnd)
                      {
                        gstate.IsInPassiveEnd = true;
                        StoreManager.SetState_NeedToLock(condEvalCtx.GroupId, gstate.ParentGraph_ForReadOnly.Id, gstate);
                        logMessage = "Graph has gone to PASSIVE END: GraphActionsLoopLimitCountActual=\"{0}\"/GraphRepetitionCountActual=\"{1}\".";
                        logParams.AddRange(new object[] { actionCount, repetitionCount });
                        logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.groupId, group.Id.ToString()));
                        logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.graphId, gparent.Id.ToString()));
                      }
                      else
                      {
                        // Posunout sirenu na novy Level
                        ChangeGraphState_NeedToLock(gstate, transition.Item.Transitions, condEvalCtx, true);   // Na zacatku priradim $Condition
                        logMessage = "Graph LEVEL changed.";
                        logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.groupId, group.Id.ToString()));
                        logKeyProperties.Add(new KeyValuePair<LibraryCoreAuditDeailItemKey, string>(LibraryCoreAuditDeailItemKey.graphId, gparent.Id.ToString()));
                      }

                      m_Audit.WriteAudit(new AuditRecord(LibraryCoreAuditCategory.CoreRuntime_Graph, logKeyProperties, logMessage, logParams.ToArray()));

                      break;
                    }
                    finally
                    {
                      groupsLock.ExitWriteLock();
                    }
                  }
                }
              }

              Result processResult = new Result(returnResult ? ResultCodeType.Ok : ResultCodeType.Error, errorResult);
              m_Logger.LogTrace($"ProcessAllGraphs ({GetLibraryType()})/{groupId}: {processResult.ToString()}");
              return processResult;
            });
            // A failing group does not stop the loop; its code and message are appended to the
            // pass result, which becomes Error.
            if (groupProcessResult.ResultCodeType != ResultCodeType.Ok)
            {
              everythingOk = false;
              results += string.Format(" Group ({0}) process graph error -> {1}: {2}; ", groupId, groupProcessResult.ResultCode, groupProcessResult.ResultMessage);
            }
          }
          catch (Exception ex)
          {
            m_Logger.LogError(ex, $"ProcessAllGraphs ({GetLibraryType()})/{groupId} Exception ({ex.Message})");
            // Rethrowing hands the exception to the outer catch, so the pass returns Error
            // immediately: groups later in the snapshot are not processed and no duration is
            // rated.
            throw ex;
          }
        }
        Result result = new Result(everythingOk ? ResultCodeType.Ok : ResultCodeType.Error, results);
        m_Logger.LogTrace($"ProcessAllGraphs ({GetLibraryType()}) END: {result.ToString()}");

        // Only completed passes are rated, measured in milliseconds of local clock time.
        RateActiveData(RateActiveDataType.TimeToProcessAllGraphs, (DateTime.Now - startTime).TotalMilliseconds);
        return result;
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.ProcessAllGraphs");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Caller must hold GroupsLock at least for reading. An unknown group id counts as not ready.
    /// </summary>
    protected virtual bool IsGroupGraphsReadyToRun_NeedToReadLock(Guid groupId)
    {
      if (!m_GroupCtxDataRefereshedFromPaths.ContainsKey(groupId))
      {
        return false;
      }
      else
      {
        return m_GroupCtxDataRefereshedFromPaths[groupId];
      }
    }

    /// <summary>
    /// Builds a reduced copy of the group under a read lock, then releases the lock before awaiting
    /// the preview. ReaderWriterLockSlim is bound to the thread that entered it, and an await may
    /// resume on another thread.
    /// </summary>
    public async Task<string> MessagePreview(string message, Guid groupId)
    {
      Group group = null;

      GroupsLock.EnterReadLock();
      try
      {
        if (!m_Groups.ContainsKey(groupId))
        {
          throw new Exception($"MessagePreview: group {groupId} not found in NotificationLibraryBase memory");
        }
        // The preview needs context data already resolved from paths; a group that is missing or
        // not yet ready throws instead of returning an error text.
        if (!m_GroupCtxDataRefereshedFromPaths.ContainsKey(groupId) || m_GroupCtxDataRefereshedFromPaths[groupId] == false)
        {
          throw new Exception($"MessagePreview: group {groupId} in NotificationLibraryBase memory has not refreshed path data");
        }

        var groupD = m_Groups[groupId];

        // Only base properties are copied. The context data with the preview key and the first
        // graph are added below as copies, so the preview never changes live group state.
        group = groupD.Copy(Group.CopyType.BasePropertiesOnly);

        if (groupD.ContextData != null)
        {
          group.ContextData = groupD.ContextData.Where(x => x.GetKey() == MessagePreviewGetCtxDataKey()).Select(x => x.Copy()).ToList();
        }

        if (groupD.NotificationGraphs != null && groupD.NotificationGraphs.Count > 0)
        {
          group.NotificationGraphs = new List<Graph>()
          {
            groupD.NotificationGraphs[0].Copy()
          };
        }
      }
      finally
      {
        GroupsLock.ExitReadLock();
      }

      return await MessagePreview(message, group);
    }

    /// <summary>
    /// Renders a message template against sample data from the group's preview context data. It
    /// uses a standalone evaluation context and a graph state built from the first graph, and never
    /// touches GroupsLock or the running states.
    /// </summary>
    public async Task<string> MessagePreview(string message, Group group)
    {
      // A template rejected by the first graph's message resolver returns the validation error as
      // text rather than throwing.
      if (!group.NotificationGraphs[0].GetActionMessageResolver().ValidateMessageToResolve(message, out string errorDescription))
      {
        return "Message is not valid. Error: " + errorDescription;
      }

      var ctxDataKey = MessagePreviewGetCtxDataKey();
      var ctxData = group.ContextData.FirstOrDefault(x => x.GetKey() == ctxDataKey);
      if (ctxData == null)
      {
        throw new Exception("NotificationLibraryBase.MessagePreview internal error, context data for key=" + ctxDataKey + " not found");
      }

      // A fresh context holding only the preview data, so nothing registered for the real group is
      // affected.
      ConditionEvalCtx condEvalCtx = new ConditionEvalCtx(group.Id, group.Version);
      condEvalCtx.RegisterNewContextData(ctxData);
      ICondition dummyCondition = MessagePreviewGetDummyCondition();
      GraphStateCtx gs = new GraphStateCtx(m_LoggerFactory, group, group.NotificationGraphs[0]);

      // Jen pro potreby ziskani dat do testoveho prikladu, zatim tam je cekani na 6 variabilnich dat
      List<IConditionEvalCtxDataItem> test = new List<IConditionEvalCtxDataItem>();
      // A local lock object, shared with nothing else, satisfies the locking signature of the data
      // item accessor.
      ReaderWriterLockSlim lockObject = new ReaderWriterLockSlim();
      if (ctxData.GetDataItemsAllInUpgradableLock(lockObject).Count() == 0)
      {
        return "Data for message preview not found";
      }
      // Six items are gathered by repeating the sequence when it is shorter. For example, two
      // items a and b give a, b, a, b, a, b. An empty sequence was already answered above, so this
      // loop ends.
      while (test.Count < 6)
      {
        test.AddRange(ctxData.GetDataItemsAllInUpgradableLock(lockObject).Take(6 - test.Count));
      }

      gs.IncreaseGraphLoopCounter();
      // Two loop iterations are simulated: items 0 to 3 are merged in the first and items 2 to 5
      // in the second, so the resolver sees two overlapping sets of items under the dummy
      // condition.
      gs.AddOrReplaceContextFromCondition(dummyCondition, new Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>>()
      {
        { ctxData, new List<IConditionEvalCtxDataItem>() { test[0], test[1], test[2], test[3] } }
      }, GraphStateCtxItemsOperationType.Merge);
      gs.IncreaseGraphLoopCounter();
      gs.AddOrReplaceContextFromCondition(dummyCondition, new Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>>()
      {
        { ctxData, new List<IConditionEvalCtxDataItem>() { test[2], test[3], test[4], test[5] } }
      }, GraphStateCtxItemsOperationType.Merge);

      return await Action.ActionMessageResolverBase.ResolveBaseString(message, condEvalCtx, gs, AckCodeManager, false, true);
    }

    #endregion


    #region Prototypes

    /// <summary>
    /// Replaces prototype definitions and then re-applies every group or graph recorded as using
    /// them. At present only graph prototypes are accepted; other types throw and come back as
    /// Error.
    /// </summary>
    public async Task<Result> AddOrReplacePrototypes<T>(IEnumerable<PrototypeDefinition<T>> prototypes, bool evaluateImmediately, DateTime utcTimeBorderForSkippingActions)
      where T : IPrototypeImpl
    {
      if (!m_IsInitialized)
      {
        return new Result(ResultCodeType.NotInitialized);
      }

      try
      {
        // validate a prototypes data
        string validateResult;
        List<string> validateResultAll = new List<string>();
        // All prototypes are validated before any is stored, so a single invalid one rejects the
        // whole batch with the joined errors.
        if (typeof(T) == typeof(Graph))
        {
          foreach (var prototypeI in prototypes.OfType<PrototypeDefinition<Graph>>())
          {
            if (!prototypeI.PrototypeObject.ValidateAndExtend(null, true, out validateResult))
            {
              validateResultAll.Add(string.Format("Prototype {0} ERROR: {1}", prototypeI.PrototypeId, validateResult));
            }
          }
        }
        else if (typeof(T) == typeof(Actions))
        {
          throw new Exception("Actions prototypes is not supported yet!");
        }
        else
        {
          throw new Exception($"Unsupported type of prototype: {typeof(T)}");
        }

        if (validateResultAll.Count > 0)
        {
          return new Result(ResultCodeType.Validation, string.Join("; ", validateResultAll));
        }

        Dictionary<Guid, List<Guid>> dataToRefresh = new Dictionary<Guid, List<Guid>>();
        // Collects the graph ids to refresh per group, adding each graph id only once even when
        // several prototypes in the batch point to it.
        Action<Dictionary<Guid, List<Guid>>> MergeToRefreshDataCleanly = (dicToMerge) =>
        {

          foreach (var toMerge in dicToMerge)
          {
            if (!dataToRefresh.ContainsKey(toMerge.Key))
            {
              dataToRefresh.Add(toMerge.Key, new List<Guid>());
            }
            dataToRefresh[toMerge.Key].AddRange(toMerge.Value.Where(x => !dataToRefresh[toMerge.Key].Contains(x)).ToArray());
          }
        };

        // Update prototypes
        m_GroupPrototypesLock.EnterReadLock();
        // Locks are taken in the order m_GroupPrototypesLock, then m_PrototypesLock. The
        // definitions are replaced and the users looked up in one step, so the users found match
        // the stored definitions.
        m_PrototypesLock.EnterWriteLock();
        try
        {
          if (typeof(T) == typeof(Graph))
          {
            foreach (var prototypeI in prototypes.OfType<PrototypeDefinition<Graph>>())
            {
              m_PrototypwelriRen[prototypeI.PrototypeId] = prototypeI;
              MergeToRefreshDataCleanly(GetGroupAndGraphContainPrototype_InternalHelper_NeedToLock(Graph.PrototypeType, prototypeI.PrototypeId));
            }
          }
          else if (typeof(T) == typeof(Actions))
          {
            foreach (var prototypeI in prototypes.OfType<PrototypeDefinition<Actions>>())
            {
              m_PrototypesActions[prototypeI.PrototypeId] = prototypeI;
              MergeToRefreshDataCleanly(GetGroupAndGraphContainPrototype_InternalHelper_NeedToLock(Actions.PrototypeType, prototypeI.PrototypeId));
            }
          }
          else
          {
            throw new Exception($"Unsupported type of prototype: {typeof(T)}");
          }
        }
        finally
        {
          m_GroupPrototypesLock.ExitReadLock();
          m_PrototypesLock.ExitWriteLock();
        }

        // replace - refresh groups and individual graphs
        List<Group> groupsToRefresh = new List<Group>();
        List<Tuple<Guid, Graph>> graphToRefresh = new List<Tuple<Guid, Graph>>();
        // Groups that are only queued or already removed are not in m_Groups, so they are not
        // refreshed here. A queued group is expanded against the stored definitions when it is
        // applied.
        GroupsLock.EnterReadLock();
        try
        {
          foreach (var toRefresh in dataToRefresh)
          {
            if (m_Groups.ContainsKey(toRefresh.Key))
            {
              // If every graph of the group uses a changed prototype, the whole group is re-added.
              // Otherwise only the affected graphs are copied and re-added one by one.
              if (m_Groups[toRefresh.Key].NotificationGraphs.All(ng => toRefresh.Value.Contains(ng.Id)))
              {
                groupsToRefresh.Add(m_Groups[toRefresh.Key].Copy(Group.CopyType.FullObjectWithGraphsAndContextData));
              }
              else
              {
                foreach (var graphI in m_Groups[toRefresh.Key].NotificationGraphs)
                {
                  if (toRefresh.Value.Contains(graphI.Id))
                  {
                    graphToRefresh.Add(new Tuple<Guid, Graph>(toRefresh.Key, graphI.Copy()));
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

        List<string> errorResults = new List<string>();
        // Each refresh goes through the public add methods, so it repeats usage recording,
        // expansion and validation, and follows the same now-or-deferred choice as the caller.
        foreach (var group in groupsToRefresh)
        {
          var result = await AddOrReplaceGroup(group, evaluateImmediately, utcTimeBorderForSkippingActions);
          if (result.ResultCodeType != ResultCodeType.Ok)
          {
            m_Logger.LogError($"Refresh group {group.Id} with new prototype error result: {result}");
            errorResults.Add(string.Format("Refresh group {0} with new prototype ERROR: {1}", group.Id, result));
          }
          else
          {
            m_Logger.LogTrace($"Refresh group {group.Id} with new prototype OK");
          }
        }

        foreach (var graph in graphToRefresh)
        {
          var result = await AddOrReplaceGraph(graph.Item1, graph.Item2, evaluateImmediately, utcTimeBorderForSkippingActions);
          if (result.ResultCodeType != ResultCodeType.Ok)
          {
            m_Logger.LogError($"Refresh graph {graph.Item2.Id} in group {graph.Item1} with new prototype error result: {result}");
            errorResults.Add(string.Format("Refresh graph {0} in group {1} with new prototyp ERROR: {2}",  graph.Item2.Id, graph.Item1, result));
          }
          else
          {
            m_Logger.LogTrace($"Refresh graph {graph.Item2.Id} in group {graph.Item1} with new prototype OK");
          }
        }

        // Failed refreshes do not undo the stored prototypes; they are reported together as
        // ValidationButValidObjectsRunning.
        if (errorResults.Count == 0)
        {
          return new Result(ResultCodeType.Ok);
        }
        else
        {
          return new Result(ResultCodeType.ValidationButValidObjectsRunning, string.Join("; ", errorResults));
        }
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "NotificationLibraryBase.AddOrReplacePrototypes");
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Removal is refused while any group held in memory or queued still references the prototype
    /// according to m_GroupPrototypes.
    /// </summary>
    public Result RemovePrototype(string prototypeType, Guid prototypeId)
    {
      if (!m_IsInitialized)
      {
        return new Result(ResultCodeType.NotInitialized);
      }

      try
      {
        // Check if prototype is using in some group
        bool removeCleanly = false;

        // Lock order here is m_GroupPrototypesLock, then the deferred-queue semaphore, then
        // GroupsLock. The semaphore is waited on synchronously because this method is not async.
        m_GroupPrototypesLock.EnterReadLock();
        try
        {
          Dictionary<Guid, List<Guid>> usingGroupsGraphs = GetGroupAndGraphContainPrototype_InternalHelper_NeedToLock(prototypeType, prototypeId);

          // Usage entries of removed groups stay recorded; only groups still held or queued count.
          m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Wait();
          try
          {
            GroupsLock.EnterReadLock();
            try
            {
              foreach (Guid usingGroupId in usingGroupsGraphs.Keys.ToArray())
              {
                if (!m_Groups.ContainsKey(usingGroupId)
                    && !m_GroupsAddOrReplaceAfterFinish.ContainsKey(usingGroupId)
                    && !m_GraphsAddOrReplaceAfterFinish.Keys.Any(k => k.Item1 == usingGroupId))
                {
                  usingGroupsGraphs.Remove(usingGroupId);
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

          // For example, a prototype used only by one group that was removed and is not queued
          // ends with an empty map and may be deleted; one still held group blocks deletion and is
          // named in the message.
          removeCleanly = usingGroupsGraphs.Count == 0;
          if (!removeCleanly)
          {
            return new Result(ResultCodeType.Validation, $"Prototype is not possible to delete. Prototype is using in groups {string.Join(";", usingGroupsGraphs.Keys.Select(x => x.ToString()))}");
          }
        }
        finally
        {
          m_GroupPrototypesLock.ExitReadLock();
        }

        // Remove
        m_PrototypesLock.EnterWriteLock();
        try
        {
          // An unknown prototype type throws and is returned as an Error result; removing an id
          // that is not stored still returns Ok.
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
            throw new Exception($"Unsupported type of prototype: {prototypeType}");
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
        return new Result(ResultCodeType.Error, ex);
      }
    }

    /// <summary>
    /// Records the prototypes used by every graph of the group under the usage write lock and stops
    /// at the first invalid reference. A group without graphs records nothing and returns Ok.
    /// </summary>
    private Result UpdateGroupPrototypesList(Group group)
    {
      if (group != null && group.NotificationGraphs != null)
      {
        m_GroupPrototypesLock.EnterWriteLock();
        try
        {
          foreach (var graphI in group.NotificationGraphs)
          {
            Result checkPrototypesListResult = CheckAndUpdateGraphPrototypesList_NeedToLock(group.Id, graphI);
            if (checkPrototypesListResult.ResultCodeType != ResultCodeType.Ok)
            {
              return checkPrototypesListResult;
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
    /// Caller must hold the m_GroupPrototypesLock write lock. Records the graph's own prototype,
    /// then walks the item tree reachable from its boot transitions and from its restart
    /// transitions.
    /// </summary>
    private Result CheckAndUpdateGraphPrototypesList_NeedToLock(Guid groupId, Graph graph)
    {
      if (graph != null)
      {
        // A graph that is prototyped and referenced must carry a non-empty prototype id, or the
        // whole add is rejected with Validation.
        if (graph.IsPrototyped && graph.IsReferenced)
        {
          if (graph.PrototypeId == Guid.Empty)
          {
            return new Result(ResultCodeType.Validation, string.Format("Prototype id is empty for Graph = {0}", graph.Id));
          }

          UpdateGroupPrototypes_InternalHelper_NeedToLock(groupId, graph.Id, Graph.PrototypeType, graph.PrototypeId);
        }

        List<Guid> graphItemPassed = new List<Guid>();

        if (graph.BootTransitions != null)
        {
          foreach (Transition transitionI in graph.BootTransitions)
          {
            Result checkPrototypesListResult = CheckAndUpdateGraphPrototypesList_NeedToLock(groupId, graph.Id, transitionI, graphItemPassed);
            if (checkPrototypesListResult.ResultCodeType != ResultCodeType.Ok)
            {
              return checkPrototypesListResult;
            }
          }
        }

        // The visited list is cleared between the two walks, so an item reachable from both boot
        // and restart transitions is visited in each.
        graphItemPassed.Clear();
        if (graph.RestartTransitions != null)
        {
          foreach (Transition transitionI in graph.RestartTransitions)
          {
            Result checkPrototypesListResult = CheckAndUpdateGraphPrototypesList_NeedToLock(groupId, graph.Id, transitionI, graphItemPassed);
            if (checkPrototypesListResult.ResultCodeType != ResultCodeType.Ok)
            {
              return checkPrototypesListResult;
            }
          }
        }
      }
      return new Result(ResultCodeType.Ok);
    }

    /// <summary>
    /// Depth-first walk over the item graph. Visited item ids stop the recursion on graphs whose
    /// transitions loop back to earlier items.
    /// </summary>
    private Result CheckAndUpdateGraphPrototypesList_NeedToLock(Guid groupId, Guid graphId, Transition transition, List<Guid> graphItemPassed)
    {
      GraphItem graphItem = transition?.Item;
      if (graphItem != null)
      {
        if (!graphItemPassed.Contains(graphItem.Id))
        {
          graphItemPassed.Add(graphItem.Id);

          Actions actions = graphItem.Action;
          List<Transition> transitions = graphItem.Transitions;

          // validate and update Prototype features
          if (actions != null && actions.IsPrototyped && actions.IsReferenced)
          {
            if (actions.PrototypeId == Guid.Empty)
            {
              return new Result(ResultCodeType.Validation, string.Format("Prototype id is empty for Actions = {0}", actions.Id));
            }

            UpdateGroupPrototypes_InternalHelper_NeedToLock(groupId, graphId, Actions.PrototypeType, actions.PrototypeId);
          }

          if (transitions != null)
          {
            foreach (var transitionI in transitions)
            {
              Result checkPrototypesListResult = CheckAndUpdateGraphPrototypesList_NeedToLock(groupId, graphId, transitionI, graphItemPassed);
              if (checkPrototypesListResult.ResultCodeType != ResultCodeType.Ok)
              {
                return checkPrototypesListResult;
              }
            }
          }
        }
      }
      return new Result(ResultCodeType.Ok);
    }

    /// <summary>
    /// Expands prototype references of every graph of the group under the prototypes read lock. The
    /// first missing prototype stops the walk and returns NotExists, and graphs handled before it
    /// keep their expanded content.
    /// </summary>
    private Result EvaluatePrototypeReferences(Group group)
    {
      m_PrototypesLock.EnterReadLock();
      try
      {
        if (group.NotificationGraphs != null)
        {
          foreach (Graph graphI in group.NotificationGraphs)
          {
            Result graphRefResult = EvaluatePrototypeReferences_NeedToLock(graphI);
            if (graphRefResult.ResultCodeType != ResultCodeType.Ok)
            {
              return graphRefResult;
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
    /// Caller must hold m_PrototypesLock. The graph's own prototype is applied first, then action
    /// prototypes reachable from its boot and restart transitions.
    /// </summary>
    private Result EvaluatePrototypeReferences_NeedToLock(Graph graph)
    {
      if (graph != null)
      {
        // evaluate graph prototype
        if (graph.IsPrototyped && graph.IsReferenced)
        {
          // A referenced prototype that is not stored yields NotExists naming the graph and the
          // prototype id.
          if (m_PrototypwelriRen.ContainsKey(graph.PrototypeId))
          {
            graph.UpdateInstanceFromPrototype(m_PrototypwelriRen[graph.PrototypeId]);
          }
          else
          {
            return new Result(ResultCodeType.NotExists, $"Graph {graph.Id} -> prototype {graph.PrototypeId} not found");
          }
        }

        // evaluate items prototype
        if (graph.BootTransitions != null)
        {
          foreach (Transition transitionI in graph.BootTransitions)
          {
            Result graphRefResult = EvaluatePrototypeReferences_NeedToLock(transitionI);
            if (graphRefResult.ResultCodeType != ResultCodeType.Ok)
            {
              return graphRefResult;
            }
          }
        }

        if (graph.RestartTransitions != null)
        {
          foreach (Transition transitionI in graph.RestartTransitions)
          {
            Result graphRefResult = EvaluatePrototypeReferences_NeedToLock(transitionI);
            if (graphRefResult.ResultCodeType != ResultCodeType.Ok)
            {
              return graphRefResult;
            }
          }
        }
      }

      return new Result(ResultCodeType.Ok);
    }

    /// <summary>
    /// Each top-level transition gets its own visited list, so items shared by several boot or
    /// restart transitions are expanded once per top-level transition.
    /// </summary>
    private Result EvaluatePrototypeReferences_NeedToLock(Transition transition)
    {
      List<Guid> checkedTransitions = new List<Guid>();
      return EvaluatePrototypeReferences_NeedToLock(transition, checkedTransitions);
    }

    /// <summary>
    /// Visited transition ids stop the recursion on looping graphs. Actions are expanded from
    /// m_PrototypesActions, and a missing one yields NotExists naming the action, item and
    /// prototype.
    /// </summary>
    private Result EvaluatePrototypeReferences_NeedToLock(Transition transition, List<Guid> checkedTransitions)
    {
      if (!checkedTransitions.Contains(transition.Id))
      {
        if (transition != null && transition.Item != null)
        {
          checkedTransitions.Add(transition.Id);

          if (transition.Item.Action != null && transition.Item.Action.IsPrototyped && transition.Item.Action.IsReferenced)
          {
            if (m_PrototypesActions.ContainsKey(transition.Item.Action.PrototypeId))
            {
              transition.Item.Action.UpdateInstanceFromPrototype(m_PrototypesActions[transition.Item.Action.PrototypeId]);
            }
            else
            {
              return new Result(ResultCodeType.NotExists,
                string.Format("Action {0} in GraphItem {1} -> prototype {2} not found",
                transition.Item.Action.Id, transition.Item.Id, transition.Item.Action.PrototypeId));
            }
          }

          if (transition.Item.Transitions != null)
          {
            foreach (var transitionI in transition.Item.Transitions)
            {
              Result evaluatePrototypeReferencesResult = EvaluatePrototypeReferences_NeedToLock(transitionI, checkedTransitions);
              if (evaluatePrototypeReferencesResult.ResultCodeType != ResultCodeType.Ok)
              {
                return evaluatePrototypeReferencesResult;
              }
            }
          }
        }
      }

      return new Result(ResultCodeType.Ok);
    }

    /// <summary>
    /// Caller must hold the m_GroupPrototypesLock write lock. Creates the nested entries on first
    /// use; Tuple compares by value, so the same prototype recorded twice for one graph is stored
    /// once.
    /// </summary>
    private void UpdateGroupPrototypes_InternalHelper_NeedToLock(Guid groupId, Guid graphId, string prototypeType, Guid prototypeId)
    {
      if (!m_GroupPrototypes.ContainsKey(groupId))
      {
        m_GroupPrototypes.Add(groupId, new Dictionary<Guid, List<Tuple<string, Guid>>>());
      }
      if (!m_GroupPrototypes[groupId].ContainsKey(graphId))
      {
        m_GroupPrototypes[groupId].Add(graphId, new List<Tuple<string, Guid>>());
      }

      Tuple<string, Guid> record = new Tuple<string, Guid>(prototypeType, prototypeId);
      List<Tuple<string, Guid>> prototypesList = m_GroupPrototypes[groupId][graphId];
      if (!prototypesList.Contains(record))
      {
        prototypesList.Add(record);
      }
    }

    /// <summary>
    /// Caller must hold m_GroupPrototypesLock. Scans the whole usage index and returns group id to
    /// graph ids for every graph recorded as using the given prototype, each graph id listed once
    /// per group.
    /// </summary>
    private Dictionary<Guid, List<Guid>> GetGroupAndGraphContainPrototype_InternalHelper_NeedToLock(string prototypeType, Guid prototypeId)
    {
      Dictionary<Guid, List<Guid>> usingGroupsGraphs = new Dictionary<Guid, List<Guid>>();
      foreach (var groupPrototypeI in m_GroupPrototypes)
      {
        foreach (var graphPrototypeI in groupPrototypeI.Value)
        {
          if (graphPrototypeI.Value.Contains(new Tuple<string, Guid>(prototypeType, prototypeId)))
          {
            var newResultItem = new Tuple<Guid, Guid>(groupPrototypeI.Key, graphPrototypeI.Key);
            if (!usingGroupsGraphs.ContainsKey(groupPrototypeI.Key))
            {
              usingGroupsGraphs.Add(groupPrototypeI.Key, new List<Guid>());
            }
            if (!usingGroupsGraphs[groupPrototypeI.Key].Contains(graphPrototypeI.Key))
            {
              usingGroupsGraphs[groupPrototypeI.Key].Add(graphPrototypeI.Key);
            }
          }
        }
      }
      return usingGroupsGraphs;
    }

    #endregion


    /// <summary>
    /// Runs the disposal path once and suppresses finalization.
    /// </summary>
    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Stops the instance first and blocks until that finishes, then stops the rating timer, then
    /// disposes the store. Before Initialize, Stop only returns NotInitialized and the store is
    /// null, so just the flag is set.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (m_Disposed)
      {
        return;
      }

      if (disposing)
      {
        Stop().Wait();
        DisposeRatingsStore();

        if (StoreManager != null)
        {
          StoreManager.Dispose();
        }
      }

      m_Disposed = true;
    }

    #endregion


    #region Private

    /// <summary>
    /// Finds the running state of a graph by id inside the group's upgradeable lock and passes it
    /// to lockAction together with the lock, which lockAction can upgrade to write. A missing group
    /// or graph is logged and lockAction is not called.
    /// </summary>
    protected void GraphStateInLockGetter(Guid groupId, Guid graphId, Action<ReaderWriterLockSlim, GraphState> lockAction)
    {
      var resultSet = MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, g, ggrr, c, s) =>
      {
        var resultGraphState = s.FirstOrDefault(gs => gs.ParentGraph_ForReadOnly != null && gs.ParentGraph_ForReadOnly.Id == graphId);
        if (resultGraphState != null)
        {
          lockAction(groupsLock, resultGraphState);
        }
        else
        {
          return new Result(ResultCodeType.NotExists, "graphId not found: " + graphId.ToString());
        }

        return new Result(ResultCodeType.Ok);
      });

      if (resultSet.ResultCodeType != ResultCodeType.Ok)
      {
        m_Logger.LogError("GraphStateInLockGetter() " + graphId.ToString() + "; " + resultSet.ToString());
      }
    }

    /// <summary>
    /// Wraps MakeChangeToGroupInUpgradableLock and upgrades to the write lock around the callback.
    /// The write lock is released before the upgradeable lock, and both are released even when the
    /// callback throws.
    /// </summary>
    protected Result MakeChangeToGroupInWriteLock(Guid groupId, bool needToExists, Func<Group, bool, ConditionEvalCtx, List<GraphState>, Result> lockFun)
    {
      return MakeChangeToGroupInUpgradableLock(groupId, needToExists, (groupsLock, g, ggrr, c, s) =>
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
    /// Common entry for group operations: takes the upgradeable read lock, looks up the group's
    /// entries, and passes them to lockFun with the lock so it can upgrade. Only one thread holds
    /// upgradeable mode at a time, so these calls serialize with each other while plain readers
    /// still proceed.
    /// </summary>
    protected Result MakeChangeToGroupInUpgradableLock(Guid groupId, bool needToExists, Func<ReaderWriterLockSlim, Group, bool, ConditionEvalCtx, List<GraphState>, Result> lockFun)
    {
      GroupsLock.EnterUpgradeableReadLock();
      try
      {
        Group group = null;
        ConditionEvalCtx condEvalCtx = null;
        List<GraphState> actualGraphStates = null;
        // With needToExists false, a missing group passes nulls to lockFun, and lockFun must
        // handle them; so does a group that exists without a context or state entry.
        if (needToExists)
        {
          // With needToExists true, a missing group, context or state list returns NotExists
          // before lockFun runs, so lockFun may assume all three are non-null.
          if (!m_Groups.ContainsKey(groupId))
          {
            return new Result(ResultCodeType.NotExists, "Internal critical error: Group does not exist: " + groupId.ToString());
          }
          if (!ConditionEvalCtx.ContainsKey(groupId))
          {
            return new Result(ResultCodeType.NotExists, "Internal critical error: ConditionEvalCtx does not exist: " + groupId.ToString());
          }
          if (!m_GraphStates.ContainsKey(groupId))
          {
            return new Result(ResultCodeType.NotExists, "Internal critical error: actualGraphStates does not exist: " + groupId.ToString());
          }
          group = m_Groups[groupId];
          condEvalCtx = ConditionEvalCtx[groupId];
          actualGraphStates = m_GraphStates[groupId];
        }
        else
        {
          if (m_Groups.ContainsKey(groupId))
          {
            group = m_Groups[groupId];
            condEvalCtx = ConditionEvalCtx.ContainsKey(groupId) ? ConditionEvalCtx[groupId] : null;
            actualGraphStates = m_GraphStates.ContainsKey(groupId) ? m_GraphStates[groupId] : null;
          }
        }

        // The readiness flag is computed on every call, and is false for a group that is missing.
        bool gropsGraphsReadyToRun = IsGroupGraphsReadyToRun_NeedToReadLock(groupId);
        return lockFun(GroupsLock, group, gropsGraphsReadyToRun, condEvalCtx, actualGraphStates);
      }
      finally
      {
        GroupsLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// Returns a snapshot under a read lock, so the caller can iterate it without holding
    /// GroupsLock.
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

    private bool GroupValidateAndGraphExtend(Group group, out string errorMessage)
    {
      return group.ValidateAndExtend(out errorMessage);
    }

    private bool GraphValidateAndExtend(Graph graph, Group parentGroup, out string errorMessage)
    {
      return graph.ValidateAndExtend(parentGroup, false, out errorMessage);
    }

    /// <summary>
    /// Caller must hold the GroupsLock write lock. Creates the group's context on first use and
    /// refuses data from another group version. For example, a context registered for version "2"
    /// rejects data for version "3" with Error. Null data only makes sure the context exists.
    /// </summary>
    private Result RegisterCtxData_NeedToLock(Guid groupId, string groupVersion, IConditionEvalCtxData ctxData)
    {
      if (!ConditionEvalCtx.ContainsKey(groupId))
      {
        ConditionEvalCtx.Add(groupId, new ConditionEvalCtx(groupId, groupVersion));
      }
      else if (ConditionEvalCtx[groupId].GroupVersion != groupVersion)
      {
        return new Result(ResultCodeType.Error,
          string.Format("Internal error: system can not register ctxData of group with diferent version of group. Registered version:{0}. Version of ctxData group: {1}.",
          ConditionEvalCtx[groupId].GroupVersion, groupVersion));
      }

      if (ctxData != null)
      {
        return ConditionEvalCtx[groupId].RegisterNewContextData(ctxData);
      }
      return new Result(ResultCodeType.Ok);
    }

    /// <summary>
    /// Caller must hold the GroupsLock write lock. Creates the state list on demand, then builds a
    /// state either from a previous state or from a border time. The new state is placed on the
    /// boot transitions without writing to the store, then optionally overwritten from the store,
    /// and the global condition is initialized.
    /// </summary>
    private Result GraphStart_NeedToLock(Graph graph, Group group, ConditionEvalCtx condEvalCtx, bool loadOldState, GraphState previousGraphState, DateTime? utcTimeBorderForSkippingActions)
    {
      m_Logger.LogTrace("GraphStart; group={0}, graph={1}", group, graph);

      if (!m_GraphStates.ContainsKey(condEvalCtx.GroupId))
      {
        m_GraphStates.Add(condEvalCtx.GroupId, new List<GraphState>());
      }
      var actualGraphStates = m_GraphStates[condEvalCtx.GroupId];
      // States are matched by object reference, so starting the same Graph object twice returns
      // AlreadyExists.
      if (actualGraphStates.FirstOrDefault(gs => gs.ParentGraph_ForReadOnly == graph) != null)
      {
        return new Result(ResultCodeType.AlreadyExists, "Internal critical error: graph is already started");
      }

      GraphState actualGraph = null;
      // A previous state takes precedence over a border time. With neither given, the start fails
      // and no state is added.
      if (previousGraphState != null)
      {
        actualGraph = new GraphState(m_LoggerFactory, graph, group, previousGraphState);
      }
      else if (utcTimeBorderForSkippingActions != null)
      {
        actualGraph = new GraphState(m_LoggerFactory, graph, group, utcTimeBorderForSkippingActions.Value);
      }
      else
      {
        return new Result(ResultCodeType.Error, "Internal critical error: previousGraphState and utcTimeBorderForSkippingActions is no tset");
      }
      actualGraphStates.Add(actualGraph);
      ChangeGraphState_NeedToLock(actualGraph, graph.BootTransitions, condEvalCtx, false);   // Na zacatku priradim $Condition

      if (loadOldState)
      {
        m_Logger.LogTrace("GraphStart.LoadOldState; group={0}, graph={1}", group, graph);
        StoreManager.LoadState_NeedToLock(actualGraph, condEvalCtx);
      }

      if (graph.GlobalCondition != null)
      {
        m_Logger.LogTrace("GlobalCondition Initialize; group={0}, graph={1}", actualGraph.ParentGroup_ForReadOnly.Id, actualGraph.ParentGraph_ForReadOnly.Id);
        graph.GlobalCondition.Initialize(condEvalCtx, m_LoggerFactory);
      }

      return new Result(ResultCodeType.Ok);
    }

    private Result GraphRestart_NeedToLock(Graph graph, Group group, ConditionEvalCtx condEvalCtx)
    {
      m_Logger.LogTrace("GraphRestart; group={0}, graph={1}", group, graph);

      var actualGraphStates = m_GraphStates[condEvalCtx.GroupId];
      var prevState = actualGraphStates.FirstOrDefault(gs => gs.ParentGraph_ForReadOnly == graph);
      if (prevState == null)
      {
        return new Result(ResultCodeType.NotExists, "Error: graph is not started");
      }
      // The old state is removed before the new one is started; otherwise GraphStart_NeedToLock
      // would find it and return AlreadyExists.
      actualGraphStates.RemoveAll(gs => gs.ParentGraph_ForReadOnly == graph);

      // The restart builds on the previous state and does not reload from the store. The store and
      // the subclass are told only after the new state exists.
      var gsRes = GraphStart_NeedToLock(graph, group, condEvalCtx, false, prevState, null);
      if (gsRes.ResultCodeType != ResultCodeType.Ok)
      {
        return gsRes;
      }

      StoreManager.GraphRestarted_NeedToLock(condEvalCtx.GroupId, graph.Id);
      GraphRestarted(graph, condEvalCtx);

      return new Result(ResultCodeType.Ok);
    }

    /// <summary>
    /// Caller must hold the GroupsLock write lock. Controllers are told about the cleared group
    /// before its context is removed, since they receive that context. Store registrations are
    /// removed for every graph, runnable or not.
    /// </summary>
    private void ClearGroup_NeedToLock(Group group)
    {
      Guid groupId = group.Id;
      m_Groups.Remove(groupId);
      m_GroupCtxDataRefereshedFromPaths.Remove(groupId);
      if (ConditionEvalCtx.ContainsKey(groupId))
      {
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
    /// Caller must hold the GroupsLock write lock. Moves a state to a new level, initializes the
    /// conditions of that level, tracks active-time statistics, optionally stores the state, and
    /// re-initializes the graph's restart condition.
    /// </summary>
    private void ChangeGraphState_NeedToLock(GraphState graphState, List<Transition> newLevelOfGraph, ConditionEvalCtx condEvalCtx, bool writeChangeToStore)
    {
      m_Logger.LogTrace("ChangeGraphState; group={0}, graph={1}, currentState={2}, newState={3}",
        graphState.ParentGroup_ForReadOnly.Id, graphState.ParentGraph_ForReadOnly.Id, string.Join(";", graphState.GraphActualItems.Select(x => x.Id)), string.Join(";", newLevelOfGraph.Select(x => x.Id)));

      // IsActive is read before and after the level is replaced, so changing the level can switch
      // it.
      bool oldSubgraphIsActiveState = graphState.IsActive;
      graphState.GraphActualItems = newLevelOfGraph;
      if (newLevelOfGraph != null)
      {
        foreach (var actualGraphI in newLevelOfGraph)
        {
          if (actualGraphI.Condition != null)
          {
            actualGraphI.Condition.Initialize(condEvalCtx, m_LoggerFactory);
          }
        }

        // Entering the active state stamps the UTC start time. Leaving it rates the elapsed
        // milliseconds; for example, leaving 2.5 seconds after the stamp sends 2500 as
        // TimeToResetGraph.
        if (oldSubgraphIsActiveState == false && graphState.IsActive == true) // pokud mam zmenu stavu na Active
        {
          graphState.ActiveStartTime = DateTime.UtcNow;
        }
        if (oldSubgraphIsActiveState == true && graphState.IsActive == false)
        {
          RateActiveData(RateActiveDataType.TimeToResetGraph, (DateTime.UtcNow - graphState.ActiveStartTime).TotalMilliseconds);
        }
      }

      // Level changes during processing are stored; the boot placement done at graph start is not,
      // because that state may still be overwritten from the store.
      if (writeChangeToStore)
      {
        m_Logger.LogTrace("ChangeGraphState.SetState; group={0}, graph={1}", graphState.ParentGroup_ForReadOnly.Id, graphState.ParentGraph_ForReadOnly.Id);
        StoreManager.SetState_NeedToLock(condEvalCtx.GroupId, graphState.ParentGraph_ForReadOnly.Id, graphState);
      }

      if (graphState.ParentGraph_ForReadOnly.RestartCondition != null)
      {
        m_Logger.LogTrace("RestartCondition Initialize; group={0}, graph={1}", graphState.ParentGroup_ForReadOnly.Id, graphState.ParentGraph_ForReadOnly.Id);
        graphState.ParentGraph_ForReadOnly.RestartCondition.Initialize(condEvalCtx, m_LoggerFactory);
      }
    }

    /// <summary>
    /// Only runnable graphs are registered, while UnregisterGroupFromStore removes every graph of
    /// the group.
    /// </summary>
    private async Task RegisterGroupToStore(Group group)
    {
      if (group != null && group.NotificationGraphs != null)
      {
        foreach (var graphI in group.NotificationGraphs.Where(ng => ng.IsRunnable))
        {
          await RegisterGraphToStore(group.Id, group.Version, graphI);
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

    private void UnregisterGroupFromStore(Group group)
    {
      if (group != null && group.NotificationGraphs != null)
      {
        foreach (var graphI in group.NotificationGraphs)
        {
          UnregisterGraphFromStore(group.Id, graphI);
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

    /// <summary>
    /// Ok results are logged at information level and any other result at error level, with the
    /// template extended by an ERROR suffix. The template's placeholders must match messageParams,
    /// or string.Format throws.
    /// </summary>
    private void LogMessageWithAudit(string message, object[] messageParams, LibraryCoreAuditCategory category, Result result, bool auditIfNotOk)
    {
      if (result.ResultCodeType == ResultCodeType.Ok)
      {
        m_Logger.LogInformation(string.Format(message, messageParams));
      }
      else
      {
        message = message + "; ERROR: " + message;
        m_Logger.LogError(string.Format(message, messageParams));
      }
    }

    /// <summary>
    /// Applies deferred items whose graphs are no longer active, holding the queue semaphore
    /// throughout so no new deferral can interleave. Applied or abandoned entries are removed after
    /// each loop, since a dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private async Task<Result> AddOrReplaceGroupsOrGraphsBeforeProcessStart()
    {
      await m_GroupsOrGraphsAddOrReplaceAfterFinishLock.WaitAsync();
      try
      {
        List<Guid> groupToRemove = new List<Guid>();
        foreach (var group in m_GroupsAddOrReplaceAfterFinish)
        {
          bool readyToAddOrReplace = false;
          Result r = MakeChangeToGroupInUpgradableLock(group.Key, true, (groupsLock, currentGroup, currentGroupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
          {
            // A group already in memory is replaced only when none of its states is active. An
            // empty state list passes, because All over nothing is true.
            readyToAddOrReplace = actualGraphStates.All(ags => !ags.IsActive);
            return new Result(ResultCodeType.Ok);
          });

          if (r.ResultCodeType == ResultCodeType.Ok)
          {
            m_Logger.LogTrace($"Group is inactive, going to replace it. {group.Key}");
          }
          else if (r.ResultCodeType == ResultCodeType.NotExists)
          {
            m_Logger.LogTrace($"Group NOT FOUND, going to add it. {group.Key}");
            readyToAddOrReplace = true;
          }
          else
          {
            m_Logger.LogError($"AddOrReplaceGroupsOrGraphsAfterFinish problem with Group: {group.Key}; Result: {r}");
          }

          if (readyToAddOrReplace)
          {
            // The add result is not checked, so a failing deferred group is still removed from the
            // queue.
            await AddOrReplaceGroupImmediately_Internal(group.Value.Item1, group.Value.Item2);
            groupToRemove.Add(group.Key);
          }
        }

        if (groupToRemove.Count > 0)
        {
          foreach (var groupD in groupToRemove)
          {
            m_GroupsAddOrReplaceAfterFinish.Remove(groupD);
          }
        }

        List<Tuple<Guid, Guid>> graphToRemove = new List<Tuple<Guid, Guid>>();
        foreach (var graph in m_GraphsAddOrReplaceAfterFinish)
        {
          bool readyToAddOrReplace = false;
          Result r = MakeChangeToGroupInUpgradableLock(graph.Key.Item1, true, (groupsLock, currentGroup, currentGroupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
          {
            // Graphs are looked up by id in the group in memory; queued graphs of a missing group
            // are dropped instead of added.
            var gs = actualGraphStates.FirstOrDefault(ags => ags.ParentGraph_ForReadOnly.Id == graph.Key.Item2);
            // A graph without a running state, a new one included, has nothing active to wait for.
            readyToAddOrReplace = gs == null || !gs.IsActive;
            return new Result(ResultCodeType.Ok);
          });

          if (r.ResultCodeType == ResultCodeType.Ok)
          {
            m_Logger.LogTrace($"Graph is inactive, going to replace it. group:{graph.Key.Item1}, graph:{graph.Key.Item2}");
          }
          else if (r.ResultCodeType == ResultCodeType.NotExists)
          {
            // A deferred graph whose group is gone is dropped, not added.
            m_Logger.LogError($"Group NOT FOUND, record is giong to remove from memory. {graph.Key.Item1}");
            graphToRemove.Add(graph.Key);
          }
          else
          {
            m_Logger.LogError($"AddOrReplaceGroupsOrGraphsAfterFinish problem with Group or Graph: group:{graph.Key.Item1}; graph:{graph.Key.Item2}; Result: {r}");
          }

          if (readyToAddOrReplace)
          {
            // As with groups, the entry leaves the queue whatever the add returns.
            await AddOrReplaceGraphImmediately_Internal(graph.Key.Item1, graph.Value.Item1, graph.Value.Item2);
            graphToRemove.Add(graph.Key);
          }
        }

        if (graphToRemove.Count > 0)
        {
          foreach (var graphD in graphToRemove)
          {
            m_GraphsAddOrReplaceAfterFinish.Remove(graphD);
          }
        }

        return new Result(ResultCodeType.Ok);
      }
      finally
      {
        m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Release();
      }
    }



    #region MessagePreview

    /// <summary>
    /// Shared refresh logic. The first callback fills a key-to-paths map, the resolver turns each
    /// key's paths into items, and the second callback applies them. Keys are resolved one after
    /// another, and each is awaited before the next.
    /// </summary>
    private async Task<Result> RefreshContextDataFromPaths(
      Func<Dictionary<string, IEnumerable<IConditionEvalCtxDataItemPaths>>, Result> pathToProcessCreator,
      Func<Dictionary<string, List<IConditionEvalCtxDataItem>>, Result> resultCtxDataFinalizer)
    {
      if (!m_IsInitialized)
      {
        return new Result(ResultCodeType.NotInitialized);
      }

      // The resolver is set by Initialize, which precedes every call that gets past the check
      // above.
      if (m_ResolverItemPathToItems != null)
      {
        Dictionary<string, IEnumerable<IConditionEvalCtxDataItemPaths>> pathsToProcess = new Dictionary<string, IEnumerable<IConditionEvalCtxDataItemPaths>>();

        Result r = pathToProcessCreator(pathsToProcess);
        if (r.ResultCodeType != ResultCodeType.Ok)
        {
          return r;
        }

        Dictionary<string, List<IConditionEvalCtxDataItem>> newCtxDataFromPaths = new Dictionary<string, List<IConditionEvalCtxDataItem>>();
        foreach (var pathI in pathsToProcess)
        {
          if (!newCtxDataFromPaths.ContainsKey(pathI.Key))
          {
            newCtxDataFromPaths.Add(pathI.Key, new List<IConditionEvalCtxDataItem>());
          }
          List<IConditionEvalCtxDataItem> newCtxDataFromPathsI = newCtxDataFromPaths[pathI.Key];
          var data = await m_ResolverItemPathToItems(pathI.Value);
          newCtxDataFromPathsI.AddRange(data);
        }

        return resultCtxDataFinalizer(newCtxDataFromPaths);
      }

      return new Result(ResultCodeType.Ok);
    }
    #endregion

    #endregion


    #region Ratings

    /// <summary>
    /// Stat-server paths are built from these prefixes, for example
    /// "/NotificationLibraryBase/PassiveStats/" followed by "groupsCount" for the number of groups.
    /// </summary>
    public const string ServerMonitoringPath = "/";

    internal const string ServerMonitoringNotifLibBasePath = "/NotificationLibraryBase/";
    internal const string ServerMonitoringNotifLibBaseActiveStatsPath = "/NotificationLibraryBase/ActiveStats/";
    internal const string ServerMonitoringNotifLibBasePassiveStatsPath = "/NotificationLibraryBase/PassiveStats/";
    internal const string ServerMonitoringServerApiCallPath = "/apiCall/";
    internal const string ServerMonitoringRequestsTotalCountPath = ServerMonitoringServerApiCallPath + "requestsTotalCount";
    internal const string ServerMonitoringRequestsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "requestsPerMinute";
    internal const string ServerMonitoringBytesReceivedTotalCountPath = ServerMonitoringServerApiCallPath + "kilobytesReceivedTotalCount";
    internal const string ServerMonitoringBytesTransmittedTotalCountPath = ServerMonitoringServerApiCallPath + "kilobytesTransmittedTotalCount";
    internal const string ServerMonitoringBytesReceivedPerMinuteRatePath = ServerMonitoringServerApiCallPath + "kilobytesReceivedPerMinute";
    internal const string ServerMonitoringBytesTransmittedPerMinuteRatePath = ServerMonitoringServerApiCallPath + "kilobytesTransmittedPerMinute";
    internal const string ServerMonitoringMaxRequestTimeRatePath = ServerMonitoringServerApiCallPath + "maxRequestTime";
    internal const string ServerMonitoringAverageRequestTimeRatePath = ServerMonitoringServerApiCallPath + "averageRequestTime";

    private StatServerClient m_StatServerClient;
    private ContextData[] m_ContextData;

    private string m_StatServerId;
    private string m_DataSource;
    private System.Timers.Timer m_RatingSaveTimer;
    private bool m_StatServerEnabled;

    /// <summary>
    /// Statistics are enabled only with a client and a non-empty server id. In that case a
    /// repeating timer sends passive statistics.
    /// </summary>
    private void InitializeRatingsStore(
      StatServerClient statServerClient,
      string statServerId,
      ContextData[] contextData,
      string dataSource,
      double statServerPassiveDataInterval)
    {
      m_StatServerClient = statServerClient;
      m_StatServerId = statServerId;
      m_ContextData = contextData;
      m_DataSource = dataSource;

      m_StatServerEnabled = m_StatServerClient != null && !string.IsNullOrEmpty(m_StatServerId);

      if (m_StatServerEnabled)
      {
        m_RatingSaveTimer = new System.Timers.Timer();
        m_RatingSaveTimer.Elapsed += RatePassiveData;
        // The interval is given in seconds and the timer takes milliseconds; for example, 30
        // becomes 30000.
        m_RatingSaveTimer.Interval = statServerPassiveDataInterval * 1000;
        m_RatingSaveTimer.AutoReset = true;
        m_RatingSaveTimer.Start();
      }
    }

    /// <summary>
    /// Timer handler, running on a timer thread. Each lock is taken and released separately, so the
    /// figures do not come from one consistent moment. Any exception is logged rather than thrown.
    /// </summary>
    private void RatePassiveData(Object sender, System.Timers.ElapsedEventArgs e)
    {
      try
      {
        if (m_StatServerEnabled)
        {
          var messagePassiveStats = new Message(m_StatServerId, m_DataSource);

          GroupsLock.EnterReadLock();
          try
          {
            double groupsTotalCount = m_Groups.Count;
            var actualGraphStatesArray = m_GraphStates.SelectMany(x => x.Value).ToArray();
            double graphsTotalCount = actualGraphStatesArray.Length;
            // Non-active and active counts are taken over all graph states of all groups, so
            // together they equal graphsTotalCount.
            double groupNonActiveCount = actualGraphStatesArray.Where(g => g.IsActive == false).Count();
            double graphsActiveCount = actualGraphStatesArray.Where(g => g.IsActive == true).Count();
            double graphsInPassiveCount = actualGraphStatesArray.Where(g => g.IsInPassiveEnd == true).Count();
            // Max throws on an empty sequence, so with no running states both maxima are reported
            // as 0.
            double graphsActionsMaxLoopCount = actualGraphStatesArray.Length == 0 ? 0 : actualGraphStatesArray.Max(g => g.GraphActionsLoopCount);
            double graphsRepetitionMaxLoopCount = actualGraphStatesArray.Length == 0 ? 0 : actualGraphStatesArray.Max(g => g.GraphRepetitionCount);
            double groupsCtxDataTotalCount = 0;
            // All is used as a loop here: both lambdas return true, so every context is visited
            // and every data item is counted.
            ConditionEvalCtx.Values.All(x =>
            {
              x.EnumerateAllContextDataInUpgradableLock((slimLock, ctxData) =>
              {
                groupsCtxDataTotalCount += ctxData.GetDataItemsAllInUpgradableLock(slimLock).Count();
                return true;
              });
              return true;
            });

            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "groupsCount", groupsTotalCount, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsTotalCount", graphsTotalCount, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsNonActiveCount", groupNonActiveCount, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsActiveCount", graphsActiveCount, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsInPassiveEndCount", graphsInPassiveCount, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsActionsLoopMaxCount", graphsActionsMaxLoopCount, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "groupsCtxDataTotalCount", groupsCtxDataTotalCount, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsRepetitionMaxCount", graphsRepetitionMaxLoopCount, MessageOperation.SET_ACTUAL));
          }
          finally
          {
            GroupsLock.ExitReadLock();
          }

          m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Wait();
          try
          {
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "groupsInWaitTimeCount", m_GroupsAddOrReplaceAfterFinish.Count, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsInWaitTimeCount", m_GraphsAddOrReplaceAfterFinish.Count, MessageOperation.SET_ACTUAL));
          }
          finally
          {
            m_GroupsOrGraphsAddOrReplaceAfterFinishLock.Release();
          }

          m_PrototypesLock.EnterReadLock();
          try
          {
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsPrototypesCount", m_PrototypwelriRen.Count, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "actionsPrototypesCount", m_PrototypesActions.Count, MessageOperation.SET_ACTUAL));
          }
          finally
          {
            m_PrototypesLock.ExitReadLock();
          }

          m_GroupPrototypesLock.EnterReadLock();
          try
          {
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "groupsUsingPrototypesCount", m_GroupPrototypes.Count, MessageOperation.SET_ACTUAL));
            messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "graphsUsingPrototypesCount", m_GroupPrototypes.Sum(x => x.Value.Count), MessageOperation.SET_ACTUAL));
          }
          finally
          {
            m_GroupPrototypesLock.ExitReadLock();
          }

          // Write actual Controller data apiCall stats
          var controllerData = ActionControllerManager.GetPassiveRateControllerDataCallToAllControllers();
          // Controller figures are sent under PassiveStats with the controller and variable names
          // as the last two path segments.
          if (controllerData != null)
          {
            foreach (var dataI in controllerData)
            {
              messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + dataI.Item1 + "/" + dataI.Item2, dataI.Item3, MessageOperation.SET_ACTUAL));
            }
          }

          var ackManData = AckCodeManager.GetPassiveRateData();
          if (ackManData != null)
          {
            foreach (var dataI in ackManData)
            {
              messagePassiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBasePassiveStatsPath + "AckManager" + "/" + dataI.Key, dataI.Value, MessageOperation.SET_ACTUAL));
            }
          }


          SendRatingMessage(messagePassiveStats);
        }
      }
      catch (Exception ex)
      {
        m_Logger.LogError(ex, "RatePassiveData ERROR");
      }
    }

    /// <summary>
    /// Sends one timing under both a maximum and an average path for the given type. Nothing is
    /// sent while the stat server is disabled.
    /// </summary>
    public void RateActiveData(RateActiveDataType type, double value)
    {
      if (m_StatServerEnabled)
      {
        var messageActiveStats = new Message(m_StatServerId, m_DataSource);
        if (type == RateActiveDataType.TimeToResetGraph || type == RateActiveDataType.TimeToProcessAllGraphs)
        {
          messageActiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBaseActiveStatsPath + "RateMax" + "/" + type.ToString(), value, MessageOperation.RATE_MAX));
          messageActiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBaseActiveStatsPath + "RateAverage" + "/" + type.ToString(), value, MessageOperation.RATE_AVERAGE));
        }

        SendRatingMessage(messageActiveStats);
      }
    }

    /// <summary>
    /// Each controller event sends a count increment of 1 plus its value under maximum and average
    /// paths. For example, controller key "C" and variable "T" give ".../ActiveStats/C/Rate/T".
    /// </summary>
    public void RateActiveControllerData(string controllerKey, string rateVariableKey, double value)
    {
      if (m_StatServerEnabled)
      {
        var messageActiveStats = new Message(m_StatServerId, m_DataSource);
        messageActiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBaseActiveStatsPath + controllerKey + "/" + "Rate" + "/" + rateVariableKey, 1, MessageOperation.INCREMENT));
        messageActiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBaseActiveStatsPath + controllerKey + "/" + "RateMax" + "/" + rateVariableKey, value, MessageOperation.RATE_MAX));
        messageActiveStats.MessageData.Add(new MessageData(ServerMonitoringNotifLibBaseActiveStatsPath + controllerKey + "/" + "RateAverage" + "/" + rateVariableKey, value, MessageOperation.RATE_AVERAGE));

        SendRatingMessage(messageActiveStats);
      }
    }

    /// <summary>
    /// Callers check m_StatServerEnabled first, so the exception below only fires if a message is
    /// sent without that check. The configured context data is added to every message before
    /// sending.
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

      m_StatServerClient.SendMessage(message);
    }

    /// <summary>
    /// Stops the timer, detaches the handler and disposes the timer; when the stat server was
    /// disabled no timer exists and nothing happens.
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

    #endregion
  }
}
