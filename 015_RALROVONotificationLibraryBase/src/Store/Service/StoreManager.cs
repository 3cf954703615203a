/*
 * Keeps graph runtime state in a per-group, per-graph in-memory cache and persists it to every
 * IStore implementation found in the DLLs next to the executing assembly. The constructor
 * discovers the stores, initializes those with a matching StoreInitializer, and starts a 100 ms
 * timer. AddGraph registers a graph and loads the newest matching state from the stores.
 * SetState_NeedToLock and GraphRestarted_NeedToLock only queue work under the cache lock; each
 * timer tick moves the queued states into the cache and then writes them to all stores.
 * LoadState_NeedToLock copies a cached state back into a live GraphState by resolving stored ids
 * against the graph. A graph must be registered through AddGraph before its state is queued,
 * otherwise the queueing methods throw.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Store;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace RALROVO.NotificationLibrary.Base.Store.Service
{
    public class StoreManager : IDisposable
    {
        #region Private data

        #region Cache
        /// <summary>
        /// Guards m_Cache, m_StatesToChange and m_StatesToRestart together, so a flush sees the
        /// queues and the cache in one consistent step.
        /// </summary>
        private object m_CacheLock;
        /// <summary>
        /// Group id -&gt; graph id -&gt; state. A registered graph may map to null, meaning no
        /// usable state: nothing was loaded, the versions differed, or the graph was restarted.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, StoreGraphState>> m_Cache;
        /// <summary>
        /// Keyed by graph id alone, so a second SetState for the same graph before the next tick
        /// replaces the first one.
        /// </summary>
        private Dictionary<Guid, StoreGraphState> m_StatesToChange;
        /// <summary>
        /// Values can be null when a restart is requested for a graph whose cache entry is null;
        /// the flush filters those out.
        /// </summary>
        private Dictionary<Guid, StoreGraphState> m_StatesToRestart;
        private System.Timers.Timer m_Timer;
        /// <summary>
        /// Set while a flush runs so that later timer ticks return at once instead of overlapping
        /// it.
        /// </summary>
        private volatile Boolean m_IsInProcess = false;

        private void InitCache()
        {
            m_CacheLock = new object();

            m_Cache = new Dictionary<Guid, Dictionary<Guid, StoreGraphState>>();
            m_StatesToChange = new Dictionary<Guid, StoreGraphState>();
            m_StatesToRestart = new Dictionary<Guid, StoreGraphState>();

            // AutoReset with a 100 ms interval makes CheckCacheChanges fire repeatedly on
            // thread-pool threads until DisposeCache stops the timer.
            m_Timer = new System.Timers.Timer();
            m_Timer.AutoReset = true;
            m_Timer.Interval = 100;
            m_Timer.Elapsed += CheckCacheChanges;
            m_Timer.Start();
        }

        /// <summary>
        /// Only the timer is stopped and released; the cache and the queues are left as they are.
        /// </summary>
        private void DisposeCache()
        {
            m_Timer.Stop();
            m_Timer.Elapsed -= CheckCacheChanges;
            m_Timer.Dispose();
            m_Timer = null;
        }

        public async Task AddGraph(Guid groupId, String groupVersion, Guid graphId, String graphVersion)
        {
            Boolean loadStateFromStore = false;

            #region Check internal store and inicialize loading from store
            // Under the lock, decides whether a store load is needed: a graph id seen for the
            // first time, or a cached state whose versions differ. Example: cached GroupVersion
            // "1" and a call with "2" clear the entry and trigger a reload. An existing null entry
            // does not trigger a load.
            lock (m_CacheLock)
            {
                if (!m_Cache.ContainsKey(groupId))
                {
                    m_Cache.Add(groupId, new Dictionary<Guid, StoreGraphState>());
                }

                if (!m_Cache[groupId].ContainsKey(graphId))
                {
                    m_Cache[groupId].Add(graphId, null);
                    loadStateFromStore = true;
                }
                else
                {
                    if (m_Cache[groupId][graphId] != null)
                    {
                        if (m_Cache[groupId][graphId].GroupVersion != groupVersion ||
                            m_Cache[groupId][graphId].ParentGraphVersion != graphVersion)
                        {
                            m_Logger.LogWarning($"GraphState was cleared because changed version: {groupId}({m_Cache[groupId][graphId].GroupVersion}->{groupVersion}) / {graphId}({m_Cache[groupId][graphId].ParentGraphVersion}->{graphVersion}))");
                            m_Cache[groupId][graphId] = null;
                            loadStateFromStore = true;
                        }
                    }
                }
            }
            #endregion

            #region Load state from store
            // The stores are awaited outside the cache lock, because a lock statement cannot
            // contain an await.
            if (loadStateFromStore)
            {
                StoreGraphState lastState = null;
                IStore lastStore = null;
                // Stores are queried one after another and the newest state by StoredTime wins.
                // Example: store A returns null and store B returns a state, so B is taken; A at
                // T2 and B at T1 keep A. While nothing has been found, each store, even one
                // returning null, becomes lastStore.
                await DoOperationOnStores(async (IStore store) =>
                {
                    StoreGraphState storeState = await ((IStore_GraphState)store).LoadState(groupId, graphId);

                    if (lastState == null || (storeState != null && lastState.StoredTime < storeState.StoredTime))
                    {
                        lastState = storeState;
                        lastStore = store;
                    }
                });

                // A stored state is used only when both its versions equal the requested ones;
                // otherwise the cache entry stays null.
                if (lastState != null)
                {
                    if (lastState.GroupVersion != groupVersion || lastState.ParentGraphVersion != graphVersion)
                    {
                        m_Logger.LogWarning($"GraphState from storage was ingnored because changed version: {groupId}({lastState.GroupVersion}->{groupVersion}) / {graphId}({lastState.ParentGraphVersion}->{graphVersion}))");
                    }
                    else
                    {
                        lock (m_CacheLock)
                        {
                            // The loaded state replaces whatever the entry holds at this moment.
                            m_Cache[groupId][graphId] = lastState;
                        }

                        m_Logger.LogTrace($"GraphState loaded from store: {lastStore.GetKey()}({groupId}({groupVersion})->{graphId}({graphVersion}))");
                    }
                }
                else
                {
                    // All stores returned null here, so lastStore is the last store that was
                    // queried.
                    m_Logger.LogInformation($"GraphState not loaded from stores because does not exist: {lastStore.GetKey()}({groupId}({groupVersion})->{graphId}({graphVersion}))");
                }
            }
            #endregion
        }
        /// <summary>
        /// Drops the graph entry, and the group entry too once it has no graphs. Queued changes for
        /// the graph stay queued; the flush skips them for the cache but still writes them to the
        /// stores.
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
        /// Returns a Copy, so callers cannot change the cached object. Unregistered graphs and null
        /// entries both give null.
        /// </summary>
        private StoreGraphState GetState(Guid groupId, Guid graphId)
        {
            lock (m_CacheLock)
            {
                if (m_Cache.ContainsKey(groupId) && m_Cache[groupId].ContainsKey(graphId))
                {
                    if (m_Cache[groupId][graphId] != null)
                    {
                        return m_Cache[groupId][graphId].Copy();
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Timer handler; being async void, it catches everything itself so no exception escapes to
        /// the timer thread.
        /// </summary>
        private async void CheckCacheChanges(Object sender, ElapsedEventArgs e)
        {
            if (!m_IsInProcess)
            {
                m_IsInProcess = true;
                try
                {
                    StoreGraphState[] statesToChange;
                    StoreGraphState[] statesToRestart;
                    lock (m_CacheLock)
                    {
                        // A graph queued for both change and restart keeps only the restart, so
                        // the two loops below never touch the same graph.
                        statesToChange = m_StatesToChange.Where((s) => { return !m_StatesToRestart.Keys.Contains(s.Key); }).Select(x => x.Value).ToArray();
                        statesToRestart = m_StatesToRestart.Values.Where(s => s != null).ToArray();
                        // Clearing the queues inside the lock sends requests that arrive during
                        // the awaited writes into the next tick.
                        m_StatesToChange.Clear();
                        m_StatesToRestart.Clear();

                        // The cache is updated before the stores are written, so GetState already
                        // returns the new state while persistence is still running.
                        foreach (StoreGraphState newState in statesToChange)
                        {
                            if (m_Cache.ContainsKey(newState.GroupId) && m_Cache[newState.GroupId].ContainsKey(newState.ParentGraph))
                            {
                                m_Cache[newState.GroupId][newState.ParentGraph] = newState;
                            }
                        }

                        foreach (StoreGraphState state in statesToRestart)
                        {
                            if (m_Cache.ContainsKey(state.GroupId) && m_Cache[state.GroupId].ContainsKey(state.ParentGraph))
                            {
                                m_Cache[state.GroupId][state.ParentGraph] = null;
                            }
                        }
                    }

                    // Each state goes to each store in turn. An exception ends this tick at the
                    // catch; the queues were already cleared, so the remaining items of this tick
                    // are not retried.
                    foreach (StoreGraphState state in statesToChange)
                    {
                        await DoOperationOnStores(async (IStore store) =>
                        {
                            await ((IStore_GraphState)store).SetState(state);
                        });
                    }
                    if (statesToChange.Length > 0)
                    {
                        m_Logger.LogTrace("GraphStates updated in all stores in count " + statesToChange.Length);
                    }

                    // Stores get only ids and versions for a restart; the cache entry was already
                    // set to null above.
                    foreach (StoreGraphState state in statesToRestart)
                    {
                        await DoOperationOnStores(async (IStore store) =>
                        {
                            await ((IStore_GraphState)store).GraphRestarted(state.GroupId, state.GroupVersion, state.ParentGraph, state.ParentGraphVersion);
                        });
                    }
                    if (statesToRestart.Length > 0)
                    {
                        m_Logger.LogTrace("GraphStates restarted in all stores in count" + statesToRestart.Length);
                    }
                }
                catch (Exception x)
                {
                    m_Logger.LogError(x, "CheckCacheChanges() -> New state was not saved to DB");
                }
                finally
                {
                    m_IsInProcess = false;
                }
            }
        }

        /// <summary>
        /// Requires the graph to be registered through AddGraph, otherwise it throws. A newer state
        /// for the same graph replaces the pending one.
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
                    throw new Exception($"Internal error - group ({state.GroupId}) and graph ({state.ParentGraph}) is not registered to StoreManager");
                }
            }
        }

        /// <summary>
        /// Queues a restart with an explicit state, under the same registration check as
        /// AddStateToChange.
        /// </summary>
        private void AddStateToRestart(StoreGraphState state)
        {
            lock (m_CacheLock)
            {
                if (m_Cache.ContainsKey(state.GroupId) && m_Cache[state.GroupId].ContainsKey(state.ParentGraph))
                {
                    m_StatesToRestart[state.ParentGraph] = state;
                }
                else
                {
                    throw new Exception($"Internal error - group ({state.GroupId}) and graph ({state.ParentGraph}) is not registered to StoreManager");
                }
            }
        }

        /// <summary>
        /// Queues the state currently cached for the graph. If that entry is null, the flush
        /// filters it out and the stores are not told about the restart.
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
                    throw new Exception($"Internal error - group ({groupId}) and graph ({graphId}) is not registered to StoreManager");
                }
            }
        }

        #endregion
        private Boolean m_Disposed = false;
        /// <summary>
        /// Keyed by IStore.GetKey(); filled once in the constructor.
        /// </summary>
        private Dictionary<String, IStore> m_Stores;
        /// <summary>
        /// Held only while snapshotting or enumerating m_Stores; the awaited store calls run after
        /// it is released.
        /// </summary>
        private ReaderWriterLockSlim m_StoresLock = new ReaderWriterLockSlim();
        private ILoggerFactory m_LoggerFactory;
        private ILogger m_Logger;

        #endregion
        #region Public methods

        /// <summary>
        /// Scans every DLL in the directory of the executing assembly and keeps each IStore class
        /// whose key matches one of the storeInitializers. Throws if no store ends up registered,
        /// and starts the cache timer only after that check.
        /// </summary>
        public StoreManager(ILoggerFactory loggerFactory, StoreInitializer[] storeInitializers, CancellationToken applicationStoppingToken)
        {
            m_Stores = new Dictionary<String, IStore>();
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory.CreateLogger<StoreManager>();

            String[] assemblies = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll");
            foreach (String assemblyPath in assemblies)
            {
                try
                {
                    // IsClass also admits abstract classes. Types that cannot be created, or whose
                    // Initialize throws, fail inside the inner try and are logged without stopping
                    // the scan.
                    Type[] imp = Assembly.LoadFile(assemblyPath).GetTypes()
                                     .Where(x => (typeof(IStore).IsAssignableFrom(x) && x.IsClass))
                                     .ToArray();
                    foreach (Type t in imp)
                    {
                        try
                        {
                            IStore store = (IStore)Activator.CreateInstance(t);
                            // Stores whose key has no initializer are created but not kept.
                            StoreInitializer storeInitializer = storeInitializers.FirstOrDefault(si => si.StoreKey == store.GetKey());
                            if (storeInitializer != null)
                            {
                                String tag = $"Central";
                                store.Initialize(tag, storeInitializer.ConnectionString, loggerFactory, applicationStoppingToken);
                                // Dictionary.Add throws on a second store with the same key; the
                                // inner catch logs it.
                                m_Stores.Add(store.GetKey(), store);
                                m_Logger.LogInformation("Store manager instantiated and initialized: " + t.Name);
                            }
                            else
                            {
                                m_Logger.LogWarning("Store manager instantiated wihout initialization : " + t.Name);
                            }
                        }
                        catch (Exception x)
                        {
                            m_Logger.LogError(x, "StoreManager() -> " + t.FullName);
                        }
                    }
                }
                catch { }
            }

            if (m_Stores.Count == 0)
            {
                throw new Exception("StoreManager not found assembly with IStore interface implementation");
            }

            InitCache();
        }

        /// <summary>
        /// The non-short-circuit &amp; still awaits Ping on every store after one returns false.
        /// The result is true only if every store answered true.
        /// </summary>
        public async Task<Boolean> Ping()
        {
            List<IStore> stores = new List<IStore>();
            m_StoresLock.EnterReadLock();
            try
            {
                stores.AddRange(m_Stores.Values);
            }
            finally
            {
                m_StoresLock.ExitReadLock();
            }

            Boolean result = true;
            foreach (IStore store in stores)
            {
                result = result & await store.Ping();
            }

            return result;
        }

        #region Cache
        /// <summary>
        /// Throws if the graph is not registered; the restart itself happens on a later timer tick.
        /// </summary>
        public void GraphRestarted_NeedToLock(Guid groupId, Guid graphId)
        {
            AddStateToRestart(groupId, graphId);
        }
        /// <summary>
        /// The live state is converted now, with StoredTime set to the current UTC time, and
        /// written to the cache and stores on the next tick.
        /// </summary>
        public void SetState_NeedToLock(Guid groupId, Guid graphId, GraphState graphState)
        {
            AddStateToChange(ConvertToStoreObject_NeedToLock(groupId, graphState));
        }
        /// <summary>
        /// Does nothing when no state is cached for the graph, so the live state keeps its current
        /// values.
        /// </summary>
        public void LoadState_NeedToLock(GraphState graphState, ConditionEvalCtx condEvalCtx)
        {
            StoreGraphState sgs = GetState(condEvalCtx.GroupId, graphState.ParentGraph_ForReadOnly.Id);
            if (sgs != null)
            {
                MergeToLiveState_NeedToLock(graphState, sgs, condEvalCtx);
            }
        }
        #endregion

        /// <summary>
        /// OfType is deferred, so the filtering runs when the caller enumerates, after the read
        /// lock has been released.
        /// </summary>
        public IEnumerable<IStore_ActionController> GetActionControllers()
        {
            m_StoresLock.EnterReadLock();
            try
            {
                return m_Stores.Values.OfType<IStore_ActionController>();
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
                return m_Stores.Values.OfType<IStore_AckCodeManager>();
            }
            finally
            {
                m_StoresLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Only stores that implement IStore_ActionController get the stat-server settings, through
        /// their IStore_Base interface.
        /// </summary>
        public void SetStatServer(StatServerClient statServerClient, String statServerId, ContextData[] statServerContextData)
        {
            foreach (IStore_ActionController store in GetActionControllers())
            {
                ((IStore_Base)store).SetStatServer(statServerClient, statServerId, statServerContextData);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The dispose pattern: a second call returns early. Disposing stops the timer and then
        /// disposes each store.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (m_Disposed)
            {
                return;
            }
            if (disposing)
            {
                DisposeCache();
                foreach (IStore store in m_Stores.Values)
                {
                    store.Dispose();
                }
            }
            m_Disposed = true;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Snapshots the stores under the read lock and awaits the action on each store afterwards,
        /// since ReaderWriterLockSlim is tied to a thread and cannot be held across an await.
        /// Stores run one at a time, and an exception stops the rest.
        /// </summary>
        public async Task DoOperationOnStores(Func<IStore, Task> action)
        {
            List<IStore> stores = new List<IStore>();
            m_StoresLock.EnterReadLock();
            try
            {
                stores.AddRange(m_Stores.Values);
            }
            finally
            {
                m_StoresLock.ExitReadLock();
            }

            foreach (IStore store in stores)
            {
                await action(store);
            }
        }

        /// <summary>
        /// Flattens a live GraphState into a StoreGraphState keyed by ids. Each current transition
        /// gets an entry even when it has no condition, so that LoadState can restore it.
        /// Transitions that share an id share one list.
        /// </summary>
        private StoreGraphState ConvertToStoreObject_NeedToLock(Guid groupId, GraphState graphState)
        {
            Dictionary<Guid, List<StorageGraphState_ConditionData>> graphActualItem = new Dictionary<Guid, List<StorageGraphState_ConditionData>>();
            foreach (Transition transition in graphState.GraphActualItems)
            {
                if (!graphActualItem.ContainsKey(transition.Id))
                {
                    graphActualItem.Add(transition.Id, new List<StorageGraphState_ConditionData>());
                }
                if (transition.Condition != null)
                {
                    graphActualItem[transition.Id].Add(new StorageGraphState_ConditionData()
                    { ConditionId= transition.Condition.GetId() , SerializedObject = transition.Condition.GetSerializedObjectForStore()});
                }
            }
            
            return new StoreGraphState()
            {
                ActionsRepetitionCount = graphState.ActionsRepetitionCount.ToDictionary(arc => arc.Key.Id, arc => arc.Value),
                GroupId = groupId,
                GraphActualItem = graphActualItem,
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
        /// Maps stored ids back to objects of the current graph and drops ids that no longer exist.
        /// Example: stored transitions t1 and t2 while the graph holds only t1 gives
        /// GraphActualItems = [t1]. Does nothing when the graph is null.
        /// </summary>
        private void MergeToLiveState_NeedToLock(GraphState graphState, StoreGraphState storeGraphState, ConditionEvalCtx condEvalCtx)
        {
            Graph graph = graphState.ParentGraph_ForReadOnly;
            if (graph != null)
            {
                if (storeGraphState.ActionsRepetitionCount != null)
                {
                    graphState.ActionsRepetitionCount = storeGraphState.ActionsRepetitionCount
                                                            .Select(arc => new Tuple<Actions, Int32>(GetGraphActionById(graph, arc.Key), arc.Value))
                                                            .Where(x => x.Item1 != null)
                                                            .ToDictionary(x => x.Item1, x => x.Item2);
                }
                if (storeGraphState.GraphActualItem != null)
                {
                    graphState.GraphActualItems = storeGraphState.GraphActualItem.Select(gai => GetGraphTransitionById(graph, gai.Key))
                                                              .Where(t => t != null)
                                                              .ToList();
                    foreach (Transition transition in graphState.GraphActualItems)
                    {
                        if (transition.Condition != null)
                        {
                            // Restores a condition from its serialized data only if its id matches
                            // the stored one; otherwise the condition starts fresh through
                            // Initialize.
                            StorageGraphState_ConditionData stored = storeGraphState.GraphActualItem[transition.Id].FirstOrDefault(x => x.ConditionId == transition.Condition.GetId());
                            if (stored != null)
                            {
                                transition.Condition.InitializeFromStore(condEvalCtx, m_LoggerFactory, stored.SerializedObject);
                            }
                            else
                            {
                                transition.Condition.Initialize(condEvalCtx, m_LoggerFactory);
                            }
                        }
                    }
                }
                // These scalar fields are copied even when the stored collections are null.
                graphState.IsInPassiveEnd = storeGraphState.IsInPassiveEnd;
                graphState.ActiveStartTime = storeGraphState.ActiveStartTime;
                graphState.GraphRepetitionCount = storeGraphState.GraphRepetitionCount;
                if (storeGraphState.StoreGraphStateInnerCtx != null)
                {
                    storeGraphState.StoreGraphStateInnerCtx.FillGraphStateCtxFromSerialized(graphState.GraphStateInnerCtx);
                }
            }
        }

        /// <summary>
        /// Depth-first search from each boot transition for an action with the given id. Each boot
        /// transition gets a new visited list, so items reachable from several boots can be walked
        /// again.
        /// </summary>
        private Actions GetGraphActionById(Graph graph, Guid id)
        {
            if (graph.BootTransitions != null)
            {
                foreach (Transition transition in graph.BootTransitions)
                {
                    Actions action = GetGraphActionById(transition.Item, id, new List<GraphItem>());
                    if (action != null)
                    {
                        return action;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// overflowCheck holds the items already visited, which stops the recursion on cyclic
        /// graphs; returns the first action found with a matching id.
        /// </summary>
        private Actions GetGraphActionById(GraphItem graphItem, Guid id, List<GraphItem> overflowCheck)
        {
            if (graphItem != null)
            {
                if (!overflowCheck.Contains(graphItem))
                {
                    overflowCheck.Add(graphItem);
                    if (graphItem.Action != null && graphItem.Action.Id == id)
                    {
                        return graphItem.Action;
                    }
                    if (graphItem.Transitions != null)
                    {
                        foreach (Transition transition in graphItem.Transitions)
                        {
                            Actions action = GetGraphActionById(transition.Item, id, overflowCheck);
                            if (action != null)
                            {
                                return action;
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Checks each boot transition's own id before searching the items it leads to.
        /// </summary>
        private Transition GetGraphTransitionById(Graph graph, Guid id)
        {
            if (graph.BootTransitions != null)
            {
                foreach (Transition transition in graph.BootTransitions)
                {
                    if (transition.Id == id)
                    {
                        return transition;
                    }
                    Transition transition1 = GetGraphTransitionById(transition.Item, id, new List<GraphItem>());
                    if (transition1 != null)
                    {
                        return transition1;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same walk as the action search, but it matches transition ids at each item before
        /// descending into the target item.
        /// </summary>
        private Transition GetGraphTransitionById(GraphItem graphItem, Guid id, List<GraphItem> overflowCheck)
        {
            if (graphItem != null)
            {
                if (!overflowCheck.Contains(graphItem))
                {
                    overflowCheck.Add(graphItem);
                    if (graphItem.Transitions != null)
                    {
                        foreach (Transition transition in graphItem.Transitions)
                        {
                            if (transition.Id == id)
                            {
                                return transition;
                            }
                            Transition transition1 = GetGraphTransitionById(transition.Item, id, overflowCheck);
                            if (transition1 != null)
                            {
                                return transition1;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
