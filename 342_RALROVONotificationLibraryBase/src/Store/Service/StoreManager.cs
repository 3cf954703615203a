/*
 * Keeps an in-memory cache of graph execution state per group and graph, backed by pluggable
 * stores loaded from assemblies at construction. AddGraph registers a graph and seeds its slot
 * with the newest matching state held by any store. SetState and GraphRestarted calls only queue
 * work. A 100 ms timer drains the queues, updates the cache under one lock, and then writes the
 * states or restart notices to every store in turn. LoadState merges a cached copy back into a
 * live graph state by resolving stored ids against the current graph. The cache lock guards the
 * cache and both queues, while a separate reader-writer lock guards the store list.
 */
using RALROVO.NotificationLibrary.Shared.Store;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Action;
using System.Threading.Tasks;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Extensions;
using System.Timers;

namespace RALROVO.NotificationLibrary.Base.Store.Service
{
    /// <summary>
    /// Owns the stores it keeps and disposes them. The drain timer starts in the constructor, so an
    /// instance keeps running background writes until it is disposed.
    /// </summary>
    public class StoreManager: IDisposable
    {
        #region Cache etc.

        /// <summary>
        /// Single lock for m_Cache, m_StatesToChange and m_StatesToRestart; every access to these
        /// three dictionaries in this class happens inside it.
        /// </summary>
        private object m_CacheLock = null;
        /// <summary>
        /// Maps group id to graph id to cached state. A null value means the graph is registered
        /// but has no usable state yet, because none was loaded or because a version change or
        /// restart cleared it.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, StoreGraphState>> m_Cache = null;
        /// <summary>
        /// Pending writes keyed by graph id. A later SetState for the same graph replaces the
        /// earlier entry, so several updates within one timer period are written once, with the
        /// latest value.
        /// </summary>
        private Dictionary<Guid, StoreGraphState> m_StatesToChange = null;
        /// <summary>
        /// Pending restarts keyed by graph id. The value can be null when the cached state was null
        /// at the time the restart was requested.
        /// </summary>
        private Dictionary<Guid, StoreGraphState> m_StatesToRestart = null;
        private System.Timers.Timer m_Timer = null;
        /// <summary>
        /// Set while a drain is running so that timer ticks arriving meanwhile skip instead of
        /// starting a second drain. It is volatile so a flag set on one thread-pool thread is seen
        /// by the next tick.
        /// </summary>
        private volatile bool m_IsInProcess = false;

        /// <summary>
        /// Creates the lock and collections before starting the timer, because Elapsed is raised on
        /// a thread-pool thread once the timer runs.
        /// </summary>
        private void InitCache()
        {
            m_CacheLock = new object();
            m_Cache = new Dictionary<Guid, Dictionary<Guid, StoreGraphState>>();
            m_StatesToChange = new Dictionary<Guid, StoreGraphState>();
            m_StatesToRestart = new Dictionary<Guid, StoreGraphState>();

            m_Timer = new System.Timers.Timer();
            // AutoReset keeps the timer firing every 100 ms until DisposeCache stops it.
            m_Timer.AutoReset = true;
            m_Timer.Interval = 100;
            m_Timer.Elapsed += new ElapsedEventHandler(CheckCacheChanges);
            m_Timer.Start();
        }

        /// <summary>
        /// Stops and releases the drain timer; the cache and queue dictionaries are left as they
        /// are.
        /// </summary>
        private void DisposeCache()
        {
            m_Timer.Stop();
            m_Timer.Elapsed -= new ElapsedEventHandler(CheckCacheChanges);
            m_Timer.Dispose();
            m_Timer = null;
        }

        /// <summary>
        /// Registers a graph and, when its slot is new or was just cleared by a version change,
        /// loads the newest stored state from all stores. Example: the slot holds group version "1"
        /// and the caller passes "2", so the cached state is dropped and a reload is triggered.
        /// </summary>
        public async Task AddGraph(Guid groupId, string groupVersion, Guid graphId, string graphVersion)
        {
            bool cacheCheckRequested = false;
            lock (m_CacheLock)
            {
                // The first graph of a group creates the inner dictionary; RemoveGraph deletes it
                // again when the last graph goes.
                if (!m_Cache.ContainsKey(groupId))
                {
                    m_Cache.Add(groupId, new Dictionary<Guid, StoreGraphState>());
                }
                if (!m_Cache[groupId].ContainsKey(graphId))
                {
                    // Null marks the graph as registered before any load, so AddStateToChange and
                    // AddStateToRestart accept it from now on.
                    m_Cache[groupId].Add(graphId, null);
                    cacheCheckRequested = true;
                }
                else
                {
                    // For an already registered graph, a null cached state is left as is with no
                    // reload; only a non-null state with a mismatching version is cleared and
                    // reloaded.
                    StoreGraphState ss = m_Cache[groupId][graphId];
                    if (ss != null)
                    {
                        if (ss.GroupVersion != groupVersion || ss.ParentGraphVersion != graphVersion)
                        {
                            m_Logger.LogWarning(string.Format("GraphState was cleared because changed version: {0}({1}->{2}) / {3}({4}->{5}))", groupId, ss.GroupVersion, groupVersion, graphId, ss.ParentGraphVersion, graphVersion));
                            m_Cache[groupId][graphId] = null;
                            cacheCheckRequested = true;
                        }
                    }
                }
            }
            // The store reads run outside the cache lock because they are awaited.
            if (cacheCheckRequested)
            {
                StoreGraphState lastState = null;
                IStore lastStore = null;
                // Reads each store in turn and keeps the state with the latest StoredTime.
                // Example: store A returns a state stored at 10:00 and store B one at 10:05, so
                // B's state wins. A store returning null never replaces a state already found.
                await DoOperationOnStores(async (store) =>
                {
                    StoreGraphState ss = await ((IStore_GraphState)store).LoadState(groupId, graphId);
                    if (lastState == null || (ss != null && lastState.StoredTime < ss.StoredTime))
                    {
                        lastState = ss;
                        lastStore = store;
                    }
                });
                if (lastState != null)
                {
                    // A stored state written under another group or graph version is not loaded,
                    // and the slot stays null.
                    if (lastState.GroupVersion != groupVersion || lastState.ParentGraphVersion != graphVersion)
                    {
                        m_Logger.LogWarning(string.Format("GraphState from storage was ignored because changed version: {0}({1}->{2}) / {3}({4}->{5}))", groupId, lastState.GroupVersion, groupVersion, graphId, lastState.ParentGraphVersion, graphVersion));
                    }
                    else
                    {
                        lock (m_CacheLock)
                        {
                            // StoredTime on this state was stamped by
                            // ConvertToStoreObject_NeedToLock when it was queued for saving.
                            m_Cache[groupId][graphId] = lastState;
                        }
                        m_Logger.LogTrace(string.Format("GraphState loaded from store: {0}({1}({2})->{3}({4}))", lastStore.GetKey(), groupId, groupVersion, graphId, graphVersion));
                    }
                }
                else
                {
                    m_Logger.LogInformation(string.Format("GraphState not loaded from stores because does not exist: {0}({1}({2})->{3}({4}))", lastStore.GetKey(), groupId, groupVersion, graphId, graphVersion));
                }
            }
        }

        /// <summary>
        /// Unregisters a graph and drops its group once the group is empty. Queued changes for the
        /// graph stay queued; the drain skips the cache update for graphs that are no longer
        /// registered.
        /// </summary>
        public void RemoveGraph(Guid groupId, Guid graphId)
        {
            lock (m_CacheLock)
            {
                if (m_Cache.ContainsKey(groupId))
                {
                    if (m_Cache[groupId].ContainsKey(graphId))
                    {
                        m_Cache[groupId].Remove(graphId);
                    }
                    if (m_Cache[groupId].Count == 0)
                    {
                        m_Cache.Remove(groupId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy so the caller does not hold the cached object. Returns null when the
        /// group or graph is unregistered or has no state.
        /// </summary>
        private StoreGraphState GetState(Guid groupId, Guid graphId)
        {
            lock (m_CacheLock)
            {
                if( m_Cache.ContainsKey(groupId) &&  m_Cache[groupId].ContainsKey(graphId) && m_Cache[groupId][graphId] != null)
                {
                    return m_Cache[groupId][graphId].Copy();
                }
            }
            return null;
        }

        /// <summary>
        /// Timer handler that moves queued states into the cache and then pushes them to every
        /// store. Because it is async void, the timer does not wait for it. The m_IsInProcess flag
        /// keeps ticks from overlapping, and exceptions are caught and logged here.
        /// </summary>
        private async void CheckCacheChanges(object sender, ElapsedEventArgs e)
        {
            if (!m_IsInProcess)
            {
                m_IsInProcess = true;
                try
                {
                    StoreGraphState[] stateToChange;
                    StoreGraphState[] stateToRestart;

                    lock (m_CacheLock)
                    {
                        // A graph with both a pending change and a pending restart is only
                        // restarted, and its change is dropped. Example: SetState then
                        // GraphRestarted for graph G within one tick yields no change entry for G
                        // and one restart.
                        stateToChange = m_StatesToChange.Where(s => !m_StatesToRestart.Keys.Contains(s.Key)).Select(x => x.Value).ToArray();
                        // Restart entries with a null state are discarded, so a restart requested
                        // while the cached state was null reaches no store.
                        stateToRestart = m_StatesToRestart.Values.Where(x => x != null).ToArray();
                        // The queues are emptied under the lock, so calls arriving during the
                        // store writes below go into the next tick.
                        m_StatesToChange.Clear();
                        m_StatesToRestart.Clear();

                        foreach (var state in stateToChange)
                        {
                            // Only graphs that are still registered get the cache update, but the
                            // store write below runs for every dequeued state.
                            if (m_Cache.ContainsKey(state.GroupId) && m_Cache[state.GroupId].ContainsKey(state.ParentGraph))
                            {
                                m_Cache[state.GroupId][state.ParentGraph] = state;
                            }
                        }
                        foreach (var state in stateToRestart)
                        {
                            if (m_Cache.ContainsKey(state.GroupId) && m_Cache[state.GroupId].ContainsKey(state.ParentGraph))
                            {
                                // Restarted graphs have their cached state cleared, so LoadState
                                // finds nothing until a new SetState is drained.
                                m_Cache[state.GroupId][state.ParentGraph] = null;
                            }
                        }
                    }

                    // Store writes happen after leaving the lock, state by state and store by
                    // store. Because the queues were already cleared, an exception ends this batch
                    // without re-queuing the remaining states or restarts.
                    foreach (var state in stateToChange)
                    {
                        await DoOperationOnStores(async (store) => { await ((IStore_GraphState)store).SetState(state); });
                    }
                    if (stateToChange.Length > 0)
                    {
                        m_Logger.LogTrace("GraphStates updated in all stores in count " + stateToChange.Length);
                    }

                    foreach (var state in stateToRestart)
                    {
                        // Restart notices carry the ids and versions from the state that was
                        // queued for the restart.
                        await DoOperationOnStores(async (store) => { await ((IStore_GraphState)store).GraphRestarted(state.GroupId, state.GroupVersion, state.ParentGraph, state.ParentGraphVersion); });
                    }
                    if (stateToRestart.Length > 0)
                    {
                        m_Logger.LogTrace("GraphStates restarted in all stores in count" + stateToRestart.Length);
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.LogError(ex, "CheckCacheChanges() -> New state was not saved to DB");
                }
                finally
                {
                    m_IsInProcess = false;
                }
            }
        }

        /// <summary>
        /// Queues a state for the next drain. Throws if the graph was never registered with
        /// AddGraph or has since been removed.
        /// </summary>
        private void AddStateToChange(StoreGraphState state)
        {
            lock (m_CacheLock)
            {
                if (m_Cache.ContainsKey(state.GroupId) && m_Cache[state.GroupId].ContainsKey(state.ParentGraph))
                {
                    m_StatesToChange[state.ParentGraph] = state;
                }
                else
                {
                    throw new Exception(string.Format("Internal error - group ({0}) and graph ({1}) is not registered to StoreManager", state.GroupId, state.ParentGraph));
                }
            }
        }

        /// <summary>
        /// Queues a restart using the given state as its payload, under the same registration rule
        /// as AddStateToChange.
        /// </summary>
        private void AddStateToRestart(StoreGraphState state)
        {
            lock (m_CacheLock)
            {
                if (m_Cache.ContainsKey(state.GroupId) && m_Cache[state.GroupId].ContainsKey(state.ParentGraph))
                {
                    m_StatesToRestart[state.ParentGraph] =  state;
                }
                else
                {
                    throw new Exception(string.Format("Internal error - group ({0}) and graph ({1}) is not registered to StoreManager", state.GroupId, state.ParentGraph));
                }
            }
        }

        /// <summary>
        /// Queues a restart carrying whatever is cached for the graph at this moment. If that is
        /// null, the drain discards the entry.
        /// </summary>
        private void AddStateToRestart(Guid groupId, Guid graphId)
        {
            lock (m_CacheLock)
            {
                if (m_Cache.ContainsKey(groupId) && m_Cache[groupId].ContainsKey(graphId))
                {
                    m_StatesToRestart[graphId] = m_Cache[groupId][graphId];
                }
                else
                {
                    throw new Exception(string.Format("Internal error - group ({0}) and graph ({1}) is not registered to StoreManager", groupId, graphId));
                }
            }
        }

        #endregion





        #region Singleton implementation, new and dispose 

        private bool m_Disposed = false;
        /// <summary>
        /// Stores keyed by the value of GetKey(). Filled in the constructor; Ping and
        /// DoOperationOnStores read them through snapshots taken under m_StoresLock.
        /// </summary>
        private Dictionary<string, IStore> m_Stores = new Dictionary<string, IStore>();
        private ReaderWriterLockSlim m_StoresLock = new ReaderWriterLockSlim();
        private ILoggerFactory m_LoggerFactory = null;
        private ILogger m_Logger = null;

        /// <summary>
        /// Loads every DLL from a Stores folder next to this assembly, instantiates each class
        /// implementing IStore, and keeps those that have a StoreInitializer with a matching key.
        /// Assemblies that fail to load or list their types are skipped silently. A store class
        /// that throws is logged and skipped, and a second store with an already used key fails on
        /// Add and is logged the same way.
        /// </summary>
        public StoreManager(ILoggerFactory loggerFactory, StoreInitializer[] storeInitializers, bool storesWriteStatesHistory, CancellationToken applicationStoppingToken)
        {
            this.m_LoggerFactory = loggerFactory;
            this.m_Logger = loggerFactory.CreateLogger<StoreManager>();

            // Stores
            var ll = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Stores");
            foreach (var dllFile in Directory.GetFiles(ll, "*.dll"))
            {
                try
                {
                    var asm = Assembly.LoadFrom(dllFile);
                    var types = asm.GetTypes().Where(x => typeof(IStore).IsAssignableFrom(x) && x.IsClass).ToArray();
                    foreach (var typeIStore in types)
                    {
                        try
                        {
                            var store = (IStore)Activator.CreateInstance(typeIStore);
                            var ssi = storeInitializers.FirstOrDefault(si => si.StoreKey == store.GetKey());
                            if (ssi != null)
                            {
                                // Every kept store is initialized with the fixed application name
                                // "Central".
                                string applicationName = "Central";
                                store.Initialize(applicationName, ssi.ConnectionString, loggerFactory, applicationStoppingToken, storesWriteStatesHistory);
                                m_Stores.Add(store.GetKey(), store);
                                m_Logger.LogInformation("Store manager instantiated and initialized: " + typeIStore.Name);
                            }
                            else
                            {
                                // A store without a matching initializer is created but neither
                                // kept nor disposed.
                                m_Logger.LogWarning("Store manager instantiated wihout initialization : " + typeIStore.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_Logger.LogError(ex, "StoreManager() -> " + typeIStore.FullName);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Construction fails when no store was kept, so every later store operation has at
            // least one store to act on.
            if (m_Stores.Count == 0)
            {
                throw new Exception("StoreManager not found assembly with IStore interface implementation");
            }

            // The timer starts last, after the store list is complete.
            InitCache();
        }

        /// <summary>
        /// Pings the stores one after another from a snapshot taken under the read lock. Returns
        /// true only if every store answered true. A store answering false is logged but does not
        /// stop the remaining pings; an exception from a store's Ping propagates to the caller.
        /// </summary>
        public async Task<bool> Ping()
        {
            List<IStore> storesToPing = new List<IStore>();
            m_StoresLock.EnterReadLock();
            try
            {
                storesToPing.AddRange(m_Stores.Values);
            }
            finally
            {
                m_StoresLock.ExitReadLock();
            }
            bool result = true;
            foreach (var store in storesToPing)
            {
                bool r;
                r = await store.Ping();
                result &= r;
                if (!r)
                {
                    m_Logger.LogError(string.Format("store.Ping() return ERROR, storeType = {0}", store.GetType()));
                }
            }
            return result;
        }

        /// <summary>
        /// Stops the drain timer before disposing the stores, and does its work only once because
        /// of m_Disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_Disposed)
            {
                if (disposing)
                {
                    // dispose managed objects...
                    DisposeCache();
                    foreach (IStore store in this.m_Stores.Values)
                    {
                        store.Dispose();
                    }
                }
                this.m_Disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Action asynchronously on single or all stores

        /// <summary>
        /// Runs the action on each store one after another, awaiting each before starting the next.
        /// The snapshot lets the loop run without holding the read lock across awaits. The first
        /// exception stops the loop and reaches the caller, so later stores are not touched.
        /// </summary>
        public async Task DoOperationOnStores(Func<IStore, Task> action)
        {
            List<IStore> storesSnapshot = new List<IStore>();
            m_StoresLock.EnterReadLock();
            try
            {
                storesSnapshot.AddRange(m_Stores.Values);
            }
            finally
            {
                m_StoresLock.ExitReadLock();
            }
            foreach (var store in storesSnapshot)
            {
                await action(store);
            }
        }

        #endregion







        #region Store operations implementation

        /// <summary>
        /// Queues a restart for the graph; nothing is written to the stores until the next timer
        /// tick.
        /// </summary>
        public void GraphRestarted_NeedToLock(Guid groupId, Guid graphId)
        {
            AddStateToRestart(groupId, graphId);
        }

        /// <summary>
        /// The conversion runs at call time, so StoredTime is the current UTC time of this call,
        /// not of the later store write.
        /// </summary>
        public void SetState_NeedToLock(Guid groupId, Guid graphId, GraphState graphState)
        {
            AddStateToChange(ConvertToStoreObject_NeedToLock(groupId, graphState));
        }

        /// <summary>
        /// Fills graphState from a copy of the cached state. When the graph has no cached state,
        /// graphState is left unchanged.
        /// </summary>
        public void LoadState_NeedToLock(GraphState graphState, ConditionEvalCtx condEvalCtx)
        {
            StoreGraphState sgs = GetState(condEvalCtx.GroupId, graphState.ParentGraph_ForReadOnly.Id);
            if (sgs != null)
            {
                MergeToLiveState_NeedToLock(graphState, sgs, condEvalCtx);
            }
        }

        /// <summary>
        /// Returns the stores that also implement IStore_ActionController as a deferred query over
        /// the store dictionary.
        /// </summary>
        public IEnumerable<IStore_ActionController> GetActionControllers()
        {
            m_StoresLock.EnterReadLock();
            try
            {
                return from store in m_Stores.Values where store is IStore_ActionController select store as IStore_ActionController;
            }
            finally
            {
                m_StoresLock.ExitReadLock();
            }
        }

        public IEnumerable<IStore_AckCodeManager> GetAckCodeManagers()
        {
            m_StoresLock.EnterReadLock();
            try
            {
                return from store in m_Stores.Values where store is IStore_AckCodeManager select store as IStore_AckCodeManager;
            }
            finally
            {
                m_StoresLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Passes the stat server settings to every store that implements IStore_ActionController.
        /// </summary>
        public void SetStatServer(StatServerClient statServerClient, string statServerId, ContextData[] statServerContextData, string dataSource)
        {
            foreach (var store in GetActionControllers())
            {
                store.SetStatServer(statServerClient, statServerId, statServerContextData, dataSource);
            }
        }

        #endregion

        /// <summary>
        /// Flattens a live graph state into ids: each actual transition maps to a list of its
        /// condition's stored data, and action repetition counts are keyed by action id. Example:
        /// transition T1 with a condition and T2 without give {T1: [one entry], T2: []}. A repeated
        /// transition id shares one list.
        /// </summary>
        private StoreGraphState ConvertToStoreObject_NeedToLock(Guid groupId, GraphState graphState)
        {
            Dictionary<Guid, List<StorageGraphState_ConditionData>> d = new Dictionary<Guid, List<StorageGraphState_ConditionData>>();
            foreach (var trans in graphState.GraphActualItems)
            {
                if (!d.ContainsKey(trans.Id))
                {
                    d.Add(trans.Id, new List<StorageGraphState_ConditionData>());
                }
                if (trans.Condition != null)
                {
                    d[trans.Id].Add(new StorageGraphState_ConditionData()
                    {
                        ConditionId = trans.Condition.GetId(),
                        SerializedObject = trans.Condition.GetSerializedObjectForStore()
                    });
                }
            }

            // StoredTime is the value AddGraph compares to pick the newest state across stores.
            return new StoreGraphState()
            {
                ActionsRepetitionCount = graphState.ActionsRepetitionCount.ToDictionary(arc => arc.Key.Id, arc => arc.Value),
                GroupId = groupId,
                GraphActualItem = d,
                IsInPassiveEnd = graphState.IsInPassiveEnd,
                ParentGraph = graphState.ParentGraph_ForReadOnly.Id,
                GroupVersion = graphState.ParentGroup_ForReadOnly.Version,
                ParentGraphVersion = graphState.ParentGraph_ForReadOnly.Version,
                StoredTime = DateTime.UtcNow,
                ActiveStartTime = graphState.ActiveStartTime,
                GraphRepetitionCount = graphState.GraphRepetitionCount,
                StoreGraphStateInnerCtx = new StoreGraphStateCtx(graphState.GraphStateInnerCtx)
            };
        }

        /// <summary>
        /// Rebuilds live objects from stored ids by searching the current graph, and drops ids no
        /// longer present in it. Nothing changes when the graph state has no parent graph.
        /// </summary>
        private void MergeToLiveState_NeedToLock(GraphState graphState, StoreGraphState storeGraphState, ConditionEvalCtx condEvalCtx)
        {
            Graph g = graphState.ParentGraph_ForReadOnly;
            if (g != null)
            {
                if (storeGraphState.ActionsRepetitionCount != null)
                {
                    // Action ids are resolved by a graph search; counts for actions that cannot be
                    // found are discarded.
                    graphState.ActionsRepetitionCount = storeGraphState.ActionsRepetitionCount.Select(arc => new Tuple<Actions, int>(GetGraphActionById(g, arc.Key), arc.Value)).Where(x => x.Item1 != null).ToDictionary(x => x.Item1, x => x.Item2);
                }
                if (storeGraphState.GraphActualItem != null)
                {
                    // Replaces the actual items with the transitions found. Each found
                    // transition's id is a key of GraphActualItem, so the lookup below always
                    // finds a list.
                    graphState.GraphActualItems = storeGraphState.GraphActualItem.Select(gai => GetGraphTransitionById(g, gai.Key)).Where(t => t != null).ToList();
                    foreach (var trans in graphState.GraphActualItems)
                    {
                        if (trans.Condition != null)
                        {
                            // Matches stored data by the condition's current id. When no entry
                            // matches, the condition is initialized fresh instead of from the
                            // store.
                            StorageGraphState_ConditionData cond = storeGraphState.GraphActualItem[trans.Id].FirstOrDefault(x => x.ConditionId == trans.Condition.GetId());
                            if (cond != null)
                            {
                                trans.Condition.InitializeFromStore(condEvalCtx, m_LoggerFactory, cond.SerializedObject);
                            }
                            else
                            {
                                trans.Condition.Initialize(condEvalCtx, m_LoggerFactory);
                            }
                        }
                    }
                }
                graphState.IsInPassiveEnd = storeGraphState.IsInPassiveEnd;
                graphState.ActiveStartTime = storeGraphState.ActiveStartTime;
                graphState.GraphRepetitionCount = storeGraphState.GraphRepetitionCount;
                if (storeGraphState.StoreGraphStateInnerCtx != null)
                {
                    // The stored inner context is applied to the graph state's existing
                    // GraphStateInnerCtx object.
                    storeGraphState.StoreGraphStateInnerCtx.FillGraphStateCtxFromSerialized(graphState.GraphStateInnerCtx);
                }
            }
        }

        /// <summary>
        /// Depth-first search for an action by id, starting from each boot transition's target
        /// item; the first match wins.
        /// </summary>
        private Actions GetGraphActionById(Graph graph, Guid id)
        {
            if (graph.BootTransitions != null)
            {
                foreach (var trans in graph.BootTransitions)
                {
                    // Each boot transition gets a fresh visited list, so items reachable from
                    // several boot transitions may be searched more than once.
                    Actions ret = GetGraphActionById(trans.Item, id, new List<GraphItem>());
                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The visited list stops recursion on cycles: an item already searched returns null
        /// instead of recursing forever. List.Contains is a linear scan, so cost grows with the
        /// number of items visited.
        /// </summary>
        private Actions GetGraphActionById(GraphItem graphItem, Guid id, List<GraphItem> overflowCheck)
        {
            if (graphItem != null && !overflowCheck.Contains(graphItem))
            {
                overflowCheck.Add(graphItem);
                if (graphItem.Action != null && graphItem.Action.Id == id)
                {
                    return graphItem.Action;
                }
                if (graphItem.Transitions != null)
                {
                    foreach (var trans in graphItem.Transitions)
                    {
                        Actions ret = GetGraphActionById(trans.Item, id, overflowCheck);
                        if (ret != null)
                        {
                            return ret;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Works like the action search but matches transition ids, checking each transition before
        /// descending into its target item.
        /// </summary>
        private Transition GetGraphTransitionById(Graph graph, Guid id)
        {
            if (graph.BootTransitions != null)
            {
                foreach (var trans in graph.BootTransitions)
                {
                    if (trans.Id == id)
                    {
                        return trans;
                    }
                    else
                    {
                        Transition ret = GetGraphTransitionById(trans.Item, id, new List<GraphItem>());
                        if (ret != null)
                        {
                            return ret;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Shares one visited list across the whole descent from a boot transition, so each item's
        /// outgoing transitions are checked at most once per boot transition.
        /// </summary>
        private Transition GetGraphTransitionById(GraphItem graphItem, Guid id, List<GraphItem> overflowCheck)
        {
            if (graphItem != null && !overflowCheck.Contains(graphItem))
            {
                overflowCheck.Add(graphItem);
                if (graphItem.Transitions != null)
                {
                    foreach (var trans in graphItem.Transitions)
                    {
                        if (trans.Id == id)
                        {
                            return trans;
                        }
                        else
                        {
                            Transition ret = GetGraphTransitionById(trans.Item, id, overflowCheck);
                            if (ret != null)
                            {
                                return ret;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
