/*
 * Keeps the runtime state of one graph inside a group: which transitions are current, how often
 * action sets have repeated, and a history of context data recorded per condition. GraphState
 * holds the transition and repetition counters and owns a GraphStateCtx, which can be shared with
 * the state that replaced it so context survives transitions. GraphStateCtx keeps one timestamped
 * GraphStateCtxItem per condition id, remembers which condition wrote last, and tracks per-key
 * data hashes to flag unchanged data. It guards all of this with one reader-writer lock and can
 * flatten it to a string and rebuild it from one. GraphStateCtxCustomValues holds the graph's
 * named custom values behind a monitor lock, looked up by name or id and read, computed or
 * compared in place.
 */
using Microsoft.Extensions.Logging;
using RALROVO.NotificationLibrary.Shared.Const;
using RALROVO.NotificationLibrary.Shared.Persistence;
using RALROVO.NotificationLibrary.Shared.CustomValue;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Action;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static RALROVO.NotificationLibrary.Shared.Condition.ConditionEvalCtx;

namespace RALROVO.NotificationLibrary.Shared.Data
{

    /// <summary>
    /// Per-graph runtime state; a new instance built from a previous one shares that one's
    /// GraphStateCtx, while the transition list and repetition counters start empty each time.
    /// </summary>
    public class GraphState
    {
        /// <summary>
        /// Latch for IsPossibleExecuteActions: once it becomes true it is never reset, so the clock
        /// is not consulted again.
        /// </summary>
        private bool m_TimeForEnableExecuteActionsPassed = false;

        /// <summary>
        /// Actions are suppressed until DateTime.UtcNow passes this instant; DateTime.MinValue,
        /// used when no border is given, lets actions run from the first check.
        /// </summary>
        public DateTime UtcTimeBorderForSkippingActions { get; private set; }

        /// <summary>
        /// ParentGraph - Readonly data, NOTICE: DO NOT USE ParentGraph.States.
        /// </summary>
        public Graph ParentGraph_ForReadOnly { get; }

        /// <summary>
        /// ParentGroup - Readonly data, NOTICE: DO NOT USE ParentGraph.States.
        /// </summary>
        public Group ParentGroup_ForReadOnly { get; }

        /// <summary>
        /// Shared by reference with every GraphState built from this one through the
        /// previousGraphState constructor, so context history outlives individual states.
        /// </summary>
        public GraphStateCtx GraphStateInnerCtx { get; }

        /// <summary>
        /// Transitions currently reachable; IsActive treats this being the parent graph's
        /// BootTransitions as not active.
        /// </summary>
        public List<Transition> GraphActualItems { get; set; }


        /// <summary>
        /// Per action set, how many times it has been counted; keys come from the Actions instances
        /// passed to IncreaseRepetitionCount.
        /// </summary>
        public Dictionary<Actions, int> ActionsRepetitionCount { get; set; }

        public bool IsInPassiveEnd { get; set; }


        public DateTime ActiveStartTime { get; set; }

        public int GraphRepetitionCount { get; set; }

        /// <summary>
        /// Creates empty transition and repetition data, then either reuses the previous state's
        /// context and border (when it has a context) or makes a new context and takes the given
        /// border, defaulting to DateTime.MinValue when none is given.
        /// </summary>
        private GraphState(ILoggerFactory loggerFactory, Graph parentGraph, Group parentGroup, GraphState previousGraphState, DateTime? utcTimeBorderForSkippingActions)
        {
            GraphActualItems = new List<Transition>();
            ActionsRepetitionCount = new Dictionary<Actions, int>();
            ParentGraph_ForReadOnly = parentGraph;
            ParentGroup_ForReadOnly = parentGroup;
            if (previousGraphState != null && previousGraphState.GraphStateInnerCtx != null)
            {
                GraphStateInnerCtx = previousGraphState.GraphStateInnerCtx;
                UtcTimeBorderForSkippingActions = previousGraphState.UtcTimeBorderForSkippingActions;
            }
            else
            {
                GraphStateInnerCtx = new GraphStateCtx(loggerFactory, parentGroup, parentGraph);
                UtcTimeBorderForSkippingActions = utcTimeBorderForSkippingActions ?? DateTime.MinValue;
            }
        }

        /// <summary>
        /// Starts a fresh state: after the chained constructor runs, the body sets the same members
        /// again, creating another GraphStateCtx and using the given border.
        /// </summary>
        public GraphState(ILoggerFactory loggerFactory, Graph parentGraph, Group parentGroup, DateTime utcTimeBorderForSkippingActions) : this(loggerFactory, parentGraph, parentGroup, null, utcTimeBorderForSkippingActions)
        {
            GraphActualItems = new List<Transition>();
            ActionsRepetitionCount = new Dictionary<Actions, int>();
            ParentGraph_ForReadOnly = parentGraph;
            ParentGroup_ForReadOnly = parentGroup;
            GraphStateInnerCtx = new GraphStateCtx(loggerFactory, parentGroup, parentGraph);
            UtcTimeBorderForSkippingActions = utcTimeBorderForSkippingActions;
        }

        /// <summary>
        /// Continues from a previous state: the context object and skip border are carried over by
        /// the chained constructor, while the transitions and counters start empty.
        /// </summary>
        public GraphState(ILoggerFactory loggerFactory, Graph parentGraph, Group parentGroup, GraphState previousGraphState) : this(loggerFactory, parentGraph, parentGroup, previousGraphState, null)
        {

        }

        /// <summary>
        /// Adds one to the count for this action set, creating the entry at 0 first; the action set
        /// with the reserved graph-repetition id also bumps GraphRepetitionCount. A null argument
        /// is ignored.
        /// </summary>
        public void IncreaseRepetitionCount(Actions actions)
        {
            if (actions != null)
            {
                if(!ActionsRepetitionCount.ContainsKey(actions))
                {
                    ActionsRepetitionCount.Add(actions, 0);
                }
                ActionsRepetitionCount[actions]++;
                if (actions.Id == ReservedIds.GraphRepetitionActionDefaultId)
                {
                    GraphRepetitionCount++;
                }
            }
        }
        /// <summary>
        /// Mirror of IncreaseRepetitionCount that never goes below zero: an entry at 0 or missing
        /// stays as it is, and the key is never removed. Null is ignored.
        /// </summary>
        public void DecreaseRepetitionCount(Actions actions)
        {
            if (actions != null)
            {
                if (ActionsRepetitionCount.ContainsKey(actions) && ActionsRepetitionCount[actions] > 0)
                {
                    ActionsRepetitionCount[actions]--;
                }
                if (actions.Id == ReservedIds.GraphRepetitionActionDefaultId && GraphRepetitionCount > 0)
                {
                    GraphRepetitionCount--;
                }
            }
        }

        /// <summary>
        /// True only when there is at least one current transition and the current list is not the
        /// graph's BootTransitions, i.e. the graph has moved past its boot transitions.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return GraphActualItems.Count > 0 && ParentGraph_ForReadOnly.BootTransitions != GraphActualItems;
            }
        }

        /// <summary>
        /// Highest repetition count among all action sets minus one, floored at zero. Example:
        /// counts {A:1, B:3} give 3 - 1 = 2; a single count of 1 or an empty dictionary gives 0.
        /// </summary>
        public int GraphActionsLoopCount
        {
            get
            {
                return Math.Max(0, ActionsRepetitionCount.Count == 0 ? 0 : ActionsRepetitionCount.Max(ac => ac.Value) -1);
            }
        }

        /// <summary>
        /// Checks the border against the current UTC time only until it has passed once; afterwards
        /// the cached true is returned even if the border property were later different.
        /// </summary>
        public bool IsPossibleExecuteActions
        {
            get
            {
                if (!m_TimeForEnableExecuteActionsPassed)
                {
                    m_TimeForEnableExecuteActionsPassed = UtcTimeBorderForSkippingActions < DateTime.UtcNow;
                }

                return m_TimeForEnableExecuteActionsPassed;
            }
        }
    }

    /// <summary>
    /// Context history for one graph: the last item written by each condition, with a timestamp,
    /// plus the id of the condition that wrote most recently. The lock is created with the default
    /// no-recursion policy, so the *_NeedTo*Lock helpers must be called with the lock already held
    /// and must not take it again.
    /// </summary>
    public class GraphStateCtx
    {
        private Dictionary<Guid, Tuple<DateTime, GraphStateCtxItem>> m_GraphStateCtxItems; // hod se, ze kazda podminka bude mit jeden element, ostatni se budou muset skladat z Actual a ostatnich..
        /// <summary>
        /// Id of the condition whose item is the latest; Guid.Empty means no item has been written
        /// yet, and while non-empty it is expected to be a key of m_GraphStateCtxItems.
        /// </summary>
        private Guid m_LastConditionId;
        private ReaderWriterLockSlim m_GraphStateCtxItemsLock = new ReaderWriterLockSlim();
        private ILogger m_Logger;
        private uint m_GraphLoopCounter = 0;
        /// <summary>
        /// Last seen data hash per context-data key, used to tell whether newly supplied data
        /// differs from what was seen before.
        /// </summary>
        private Dictionary<string, string> m_LastContextDataHash;

        public Guid GroupId { get; }
        public ResolverData GroupResolverData { get; }
        public Guid GraphId { get; }
        public ResolverData GraphResolverData { get; }

        public IActionMessageResolver ActionMessageResolver { get; }

        public GraphStateCtxCustomValues GraphStateCtxCustomValues { get; private set; }

        /// <summary>
        /// Copies ids, resolver data and the message resolver from the group and graph (empty or
        /// null when they are null), builds the custom-value holder and starts with an empty
        /// history.
        /// </summary>
        public GraphStateCtx(ILoggerFactory loggerFactory, Group group, Graph graph)
        {
            m_Logger = loggerFactory?.CreateLogger<GraphStateCtx>();
            GroupResolverData = group?.GetResolverData();
            GroupId = group?.Id ?? Guid.Empty;
            GraphResolverData = graph?.GetResolverData();
            GraphId = graph?.Id ?? Guid.Empty;
            ActionMessageResolver = graph?.GetActionMessageResolver();

            GraphStateCtxCustomValues = new GraphStateCtxCustomValues(loggerFactory, group, graph);

            EraseContext();
        }
        /// <summary>
        /// Variant taking ids and an existing custom-value holder; resolver data and
        /// ActionMessageResolver remain null here.
        /// </summary>
        public GraphStateCtx(ILoggerFactory loggerFactory, Guid groupId, Guid graphId, GraphStateCtxCustomValues graphStateCtxCustomValues)
        {
            m_Logger = loggerFactory?.CreateLogger<GraphStateCtx>();
            GroupId = groupId;
            GraphId = graphId;
            GraphStateCtxCustomValues = graphStateCtxCustomValues;

            EraseContext();
        }

        /// <summary>
        /// Wraps explicitly to 0 after UInt32.MaxValue, so the increment cannot overflow even in a
        /// checked context.
        /// </summary>
        public void IncreaseGraphLoopCounter()
        {
            m_GraphStateCtxItemsLock.EnterWriteLock();
            try
            {
                 
                if(m_GraphLoopCounter == UInt32.MaxValue)
                {
                    m_GraphLoopCounter = 0;
                }
                else
                {
                    ++m_GraphLoopCounter;
                }
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Add new context
        /// </summary>
        public void AddOrReplaceContextFromCondition(ICondition condition, Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>> newItemsFromConditionToContex, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType)
        {
            // Everything below runs under the write lock, so reading the last item, comparing and
            // storing the new one happen as one step.
            m_GraphStateCtxItemsLock.EnterWriteLock();
            try
            {
                var prevCtx = GetLastGraphStateCtxItem_NeedToReadLock();

                // With the default operation type, a call from the same condition whose item ids
                // match the previous item's last-operation ids and whose previous item added or
                // removed nothing is dropped without touching the history.
                if (graphStateCtxItemsOperationType == default(GraphStateCtxItemsOperationType) &&
                    !IsAnyChangeInContext_NeedToReadLock(condition, prevCtx, newItemsFromConditionToContex))
                {
                    return;
                }

                // DoNothing stores the previous item under this condition's id, which makes this
                // condition the latest writer with a fresh timestamp without changing any data.
                if (graphStateCtxItemsOperationType == GraphStateCtxItemsOperationType.DoNothing)
                {
                    AddNewCtxItem_NeedToWriteLock(condition, prevCtx);
                    return;
                }

                // The last argument is true when none of the supplied data hashes differ from the
                // stored ones; computing it also records the new hashes, so it must run only once
                // per item.
                var newCtxItem = new GraphStateCtxItem(newItemsFromConditionToContex, graphStateCtxItemsOperationType, prevCtx,
                    // Information if for the same data the hash was not changed
                    !GetAndFix_IsChangedContextDataHash_NeedToLock(newItemsFromConditionToContex.Keys.ToDictionary(x => x.GetKey(), x => x.GetContextDataHash()))
                    );

                AddNewCtxItem_NeedToWriteLock(condition, newCtxItem);
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitWriteLock();
            }

        }

        /// <summary>
        /// Merge data from another context
        /// </summary>
        public void MergeAnotherContext(ICondition condition, ConditionEvalCtx ctxEvalData, GraphStateCtx anotherContext, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType)
        {
            // Takes this context's write lock, then reads the other context's latest item under
            // that context's own read lock.
            m_GraphStateCtxItemsLock.EnterWriteLock();
            try
            {
                var prevCtx = GetLastGraphStateCtxItem_NeedToReadLock();


                // Merges only when the other context has an item and either a different condition
                // wrote last here or its actual ids differ from the previous item here.
                if (IsAnyChangeInContext_NeedToReadLock(condition, prevCtx, anotherContext))
                {
                    Dictionary<string, string> ctxDataHashed = new Dictionary<string, string>();
                    // Collects key-to-hash pairs from every context data entry of the evaluation
                    // context, so the hash check covers the whole evaluation context rather than
                    // only the merged item.
                    ctxEvalData.EnumerateAllContextDataInUpgradableLock( (m_GraphStateCtxItemsLock, ctxData) =>
                    {
                        ctxDataHashed.Add(ctxData.GetKey(), ctxData.GetContextDataHash());
                        return true;
                    });
                    var newCtxItem = new GraphStateCtxItem(anotherContext.GetLastGraphStateCtxItem(), graphStateCtxItemsOperationType, prevCtx,
                    // Information if for the same data the hash was not changed
                    !GetAndFix_IsChangedContextDataHash_NeedToLock(ctxDataHashed));

                    AddNewCtxItem_NeedToWriteLock(condition, newCtxItem);
                }
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Resets history, hashes, last condition and loop counter together under the write lock;
        /// the custom values are left as they are.
        /// </summary>
        public void EraseContext()
        {
            m_GraphStateCtxItemsLock.EnterWriteLock();
            try
            {
                m_GraphStateCtxItems = new Dictionary<Guid, Tuple<DateTime, GraphStateCtxItem>>();
                m_LastContextDataHash = new Dictionary<string, string>();
                m_LastConditionId = Guid.Empty;
                m_GraphLoopCounter = 0;
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Method read (ctxDataHashes) parametre with infotmation about hash for "one key". 
        /// Then read data from m_LastContextDataHash for the "one key" and compare hashes.
        /// Then save hashes to the m_LastContextDataHash.
        /// </summary>
        /// <returns>FALSE when data in ctxDataHashes is same as last information found in <see cref="m_LastContextDataHash"/></returns>
        private bool GetAndFix_IsChangedContextDataHash_NeedToLock(Dictionary<string, string> ctxDataHashes)
        {
            // Null or empty input reports no change and stores nothing, so the caller marks the
            // item as having unchanged data.
            if (ctxDataHashes == null || ctxDataHashes.Count == 0)
            {
                return false;
            }

            // Reports true if any key is new or has a different hash, and stores each new or
            // changed hash so the next call compares against it. Example: stored {a:"h1"} with
            // input {a:"h1", b:"h2"} returns true and adds b; repeating the same input then
            // returns false.
            bool ret = false;
            foreach (var ctxDataHash in ctxDataHashes)
            {
                string key = ctxDataHash.Key;
                string hash = ctxDataHash.Value;


                bool saved = false;
                if (!m_LastContextDataHash.ContainsKey(key))
                {
                    saved = true;
                    ret |= true;
                }
                else if (m_LastContextDataHash[key] != hash)
                {
                    saved = true;
                    ret |= true;
                }

                if (saved)
                {
                    m_LastContextDataHash[key] = hash;
                }
            }

            return ret;
        }

        private bool IsAnyChangeInContext_NeedToReadLock(ICondition condition, GraphStateCtxItem previousCtxItem, Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>> newItemsFromConditionToContex)
        {
            // A different condition than the last writer always counts as a change; for the same
            // condition the data is reduced to key-to-item-id lists and compared against the
            // previous item.
            if (m_LastConditionId == condition.GetId())
            {

                return IsAnyChangeInContext_NeedToReadLock( previousCtxItem, newItemsFromConditionToContex.ToDictionary(x => x.Key.GetKey(), x => x.Value.Select(y => y.GetId()).ToList()));
            }
            else
            {
                return true;
            }
        }

        private bool IsAnyChangeInContext_NeedToReadLock(ICondition condition, GraphStateCtxItem previousCtxItem, GraphStateCtx anotherContext)
        {
            // No item in the other context means nothing to merge, so that case returns false
            // regardless of condition.
            var lastGraphStateCtxItem = anotherContext.GetLastGraphStateCtxItem();
            if (lastGraphStateCtxItem != null && m_LastConditionId == condition.GetId())
            {
                // Builds the same key-to-id-list shape from the other context's actual items so
                // the shared comparison below can be reused.
                Dictionary<string, List<string>> newItemsFromConditionToContex = new Dictionary<string, List<string>>();
                foreach (string key in lastGraphStateCtxItem.GetAvailableKeys())
                {
                    newItemsFromConditionToContex.Add(key, lastGraphStateCtxItem.GetCtxDataItems_Actual(key).ToList());
                }

                return IsAnyChangeInContext_NeedToReadLock(previousCtxItem, newItemsFromConditionToContex);
            }
            else
            {
                return lastGraphStateCtxItem != null;
            }
        }

        private bool IsAnyChangeInContext_NeedToReadLock(GraphStateCtxItem previousCtxItem, Dictionary<string, List<string>> newItemsFromConditionToContex)
        {
            // No previous item means the history is empty, so any data counts as a change.
            if (previousCtxItem == null)
            {
                return true;
            }

            // For each supplied key, a change is a missing previous list, a different count, a
            // previous id absent from the new list, or any added or removed ids on the previous
            // item. Keys only present in the previous item are not checked.
            foreach (var newItemsFromConditionToContexKV in newItemsFromConditionToContex)
            {
                var prevOperCtxDataItems = previousCtxItem.GetCtxDataItems_LastOper(newItemsFromConditionToContexKV.Key);

                // Example: previous last-operation ids [x, y] with no added or removed ids versus
                // new [y, x] count as unchanged; new [x] or [x, z] count as changed.
                if (prevOperCtxDataItems == null ||
                    prevOperCtxDataItems.Count() != newItemsFromConditionToContexKV.Value.Count ||
                    prevOperCtxDataItems.Any(x => !newItemsFromConditionToContexKV.Value.Contains(x)) ||
                    previousCtxItem.GetCtxDataItems_Added(newItemsFromConditionToContexKV.Key).Count() > 0 ||
                    previousCtxItem.GetCtxDataItems_Removed(newItemsFromConditionToContexKV.Key).Count() > 0
                )
                {
                    return true;
                }

            }
            return false;

        }


        /// <summary>
        /// One entry per condition id: a repeated condition overwrites its earlier entry, so
        /// history depth equals the number of distinct conditions that have written.
        /// </summary>
        private void AddNewCtxItem_NeedToWriteLock(ICondition condition, GraphStateCtxItem newCtxItem)
        {
            var conditionId = condition.GetId();
            m_GraphStateCtxItems[conditionId] = new Tuple<DateTime, GraphStateCtxItem>(DateTime.UtcNow, newCtxItem);
            m_LastConditionId = conditionId;
        }

        /// <summary>
        /// Relies on m_LastConditionId being a key of the dictionary whenever it is non-empty,
        /// which AddNewCtxItem_NeedToWriteLock keeps by setting both together.
        /// </summary>
        private GraphStateCtxItem GetLastGraphStateCtxItem_NeedToReadLock()
        {
            GraphStateCtxItem graphStateCtxItem = null;
            if (m_LastConditionId != Guid.Empty)
            {
                graphStateCtxItem = m_GraphStateCtxItems[m_LastConditionId].Item2;
            }

            return graphStateCtxItem;
        }

        /// <summary>
        /// Return copy of last GraphStateCtxItem
        /// </summary>
        /// <returns>Copy of last GraphStateCtxItem</returns>
        public GraphStateCtxItem GetLastGraphStateCtxItem()
        {
            // Returns a copy, so callers can read or change it without holding this lock.
            m_GraphStateCtxItemsLock.EnterReadLock();
            try
            {
                return GetLastGraphStateCtxItem_NeedToReadLock()?.Copy();
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Return count of all <see cref="GraphStateCtxItem"/>
        /// </summary>
        /// <returns>count of all <see cref="GraphStateCtxItem"/></returns>
        public int GetGrapStateHistoryDepth()
        {
            m_GraphStateCtxItemsLock.EnterReadLock();
            try
            {
                // Counts distinct condition entries, not every write, because writes from the same
                // condition replace each other.
                return m_GraphStateCtxItems.Count;
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Return copy of GraphStateCtxItem, it is the state in which was graph state {depth} ago.
        /// </summary>
        /// <param name="depth">Desired level of history. 0 - last state, 1 - last plus one state ago</param>
        /// <returns>Copy of "depth" GraphStateCtxItem.</returns>
        public GraphStateCtxItem GetHistoricalStateCtxItem(int depth)
        {
            GraphStateCtxItem graphStateCtxItem = null;
            m_GraphStateCtxItemsLock.EnterReadLock();
            try
            {
                // Entries are ranked by write timestamp, newest first, so depth 0 is the latest
                // item; a depth equal to or beyond the count returns null.
                if (m_GraphStateCtxItems.Count > depth)
                {
                    graphStateCtxItem = m_GraphStateCtxItems.OrderByDescending(x => x.Value.Item1).ElementAt(depth).Value.Item2.Copy();
                }
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitReadLock();
            }

            return graphStateCtxItem;
        }


        /// <summary>
        /// Produces three semicolon-separated parts tagged LastConditionId, GraphStateCtxItems and
        /// CustomValues; InitializeFromStore expects this same layout.
        /// </summary>
        public string GetSerializedObjectForStore()
        {
            return $"LastConditionId:{m_LastConditionId.ToString()};GraphStateCtxItems:{Json.SerializeCustomObject(m_GraphStateCtxItems)};CustomValues:{GraphStateCtxCustomValues.GetSerializedStringForStore()}";
        }

        /// <summary>
        /// Restores the last condition id, the history and the custom values from the string; data
        /// hashes and the loop counter keep their current values. Unknown parts are logged, and any
        /// exception is logged rather than rethrown, leaving parts already applied in place.
        /// </summary>
        public void InitializeFromStore(string serializedObjectFromStore)
        {
            if (!String.IsNullOrEmpty(serializedObjectFromStore))
            {
                try
                {
                    // Splits on every semicolon and identifies each part by its tag prefix, so
                    // parts may appear in any order.
                    var parts = serializedObjectFromStore.Split(';');
                    foreach (var part in parts)
                    {
                        if (part.StartsWith("LastConditionId:"))
                        {
                            if (!Guid.TryParse(part.Replace("LastConditionId:", ""), out m_LastConditionId))
                            {
                                throw new Exception($"Error during deserialize {part}");
                            }
                        }
                        else if (part.StartsWith("GraphStateCtxItems:"))
                        {
                            m_GraphStateCtxItems = Json.DeserializeCustomObject<Dictionary<Guid, Tuple<DateTime, GraphStateCtxItem>>>(part.Replace("GraphStateCtxItems:", ""));
                        }
                        else if (part.StartsWith("CustomValues:"))
                        {
                            GraphStateCtxCustomValues.InitCustomValuesFromStoreSerializedString(part.Replace("CustomValues:", ""));
                        }
                        else
                        {
                            m_Logger?.LogError($"Not found part to deserialize: {part}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Logger?.LogError($"Error during deserialize string {serializedObjectFromStore}; Error:{ex}");
                }
            }

        }


    }

    /// <summary>
    /// Named custom values of one graph, all reads and changes made under a monitor lock. The list
    /// is a new list of the graph's items; when the graph has no custom values it stays null until
    /// loaded from a store.
    /// </summary>
    public class GraphStateCtxCustomValues
    {
        private object m_GraphStateCtxCustomValuesLock = new object();
        private ILogger m_Logger;

        private List<ICustomValue> m_GraphCustomValues;

        public Guid GroupId { get; }
        public string GroupVersion { get; }
        public Guid GraphId { get; }
        public string GraphVersion { get; }

        public GraphStateCtxCustomValues(ILoggerFactory loggerFactory, Group group, Graph graph)
        {
            m_Logger = loggerFactory?.CreateLogger<GraphStateCtxCustomValues>();
            GroupId = group?.Id ?? Guid.Empty;
            GroupVersion = group?.Version;
            GraphId = graph?.Id ?? Guid.Empty;
            GraphVersion = graph?.Version;
            if (graph?.CustomValues != null)
            {
                m_GraphCustomValues = new List<ICustomValue>(graph.CustomValues);
            }
        }

        /// <summary>
        /// Replaces the whole list with the deserialized one, dropping values taken from the graph
        /// at construction.
        /// </summary>
        public void InitCustomValuesFromStoreSerializedString(string serialized)
        {
            lock (m_GraphStateCtxCustomValuesLock)
            {
                m_GraphCustomValues = Json.DeserializeCustomObject<List<ICustomValue>>(serialized);
            }
        }

        public string GetSerializedStringForStore()
        {
            lock (m_GraphStateCtxCustomValuesLock)
            {
                return Json.SerializeCustomObject(m_GraphCustomValues);
            }
        }

        public IEnumerable<ICustomValue> GetCustomValuesBaseSet()
        {
            return m_GraphCustomValues;
        }


        /// <summary>
        /// Finds the value by name or id as a typed value; a missing value throws when
        /// throwException is true, otherwise it is only logged. A value of a different type always
        /// throws.
        /// </summary>
        public T GetCurrentValueValue<T>(string name, Guid? id, bool throwException)
        {
            lock (m_GraphStateCtxCustomValuesLock)
            {
                if (!TryGetCurrentValueInLock<T>(name, id, out var value))
                {
                    var msg = $"Internal error, value not found for type {typeof(T)}. GroupId={GroupId}; GraphId={GraphId}; name={name}; id={id}";
                    if (throwException)
                    {
                        throw new Exception(msg);
                    }
                    else
                    {
                        m_Logger?.LogError(msg);
                    }
                }

                return value.Value;
            }
        }

        public object GetCurrentValueValue(string name, Guid? id, bool throwException)
        {
            lock (m_GraphStateCtxCustomValuesLock)
            {
                if (!TryGetCurrentValueInLock(name, id, out var value))
                {
                    var msg = $"Internal error, value not found for type object. GroupId={GroupId}; GraphId={GraphId}; name={name}; id={id}";
                    if (throwException)
                    {
                        throw new Exception(msg);
                    }
                    else
                    {
                        m_Logger?.LogError(msg);
                    }
                }

                return value.ValueAsObject;
            }
        }

        /// <summary>
        /// Finds the typed value and hands it to the operator by reference to a local; only changes
        /// made to the value object itself persist, since the list entry is not reassigned.
        /// </summary>
        public void DoOperationWithValue<TParam>(string name, Guid? id, TParam param, ICustomValueOperator<TParam> operation, bool throwException)
        {
            lock (m_GraphStateCtxCustomValuesLock)
            {
                if (!TryGetCurrentValueInLock<TParam>(name, id, out var value))
                {
                    var msg = $"Internal error, value not found for type {typeof(TParam)}. GroupId={GroupId}; GraphId={GraphId}; name={name}; id={id}";
                    if (throwException)
                    {
                        throw new Exception(msg);
                    }
                    else
                    {
                        m_Logger?.LogError(msg);
                    }
                }

                operation.Compute(ref value, param);
            }
        }

        /// <summary>
        /// Same lookup rules as DoOperationWithValue, then returns the comparator's result for the
        /// found value and the parameter.
        /// </summary>
        public bool DoComparationWithValue<TParam>(string name, Guid? id, TParam param, ICustomValueComparator<TParam> comparation, bool throwException)
        {
            lock (m_GraphStateCtxCustomValuesLock)
            {
                if (!TryGetCurrentValueInLock<TParam>(name, id, out var value))
                {
                    var msg = $"Internal error, value not found for type {typeof(TParam)}. GroupId={GroupId}; GraphId={GraphId}; name={name}; id={id}";
                    if (throwException)
                    {
                        throw new Exception(msg);
                    }
                    else
                    {
                        m_Logger?.LogError(msg);
                    }
                }

                return comparation.Compare(value, param);
            }
        }


        /// <summary>
        /// A non-empty name takes precedence and the id is ignored; with no name and no id it
        /// throws. When a given key is not found it logs and returns false.
        /// </summary>
        private bool TryGetCurrentValueInLock(string name, Guid? id, out ICustomValue value)
        {
            value = null;
            if (!String.IsNullOrEmpty(name))
            {
                value = m_GraphCustomValues.FirstOrDefault(x => x.Name == name);

                if (value == null)
                {
                    m_Logger?.LogError("Key of graph CustomValue not found. Key={0}; GroupId={1}; GraphId={2}", name, GroupId, GraphId);
                }
            }
            else if (id != null)
            {
                value = m_GraphCustomValues.FirstOrDefault(x => id != null && x.Id == id.Value);
                if (value == null)
                {
                    m_Logger?.LogError("Id of graph CustomValue not found. Id={0}; GroupId={1}; GraphId={2}", id, GroupId, GraphId);
                }
            }
            else
            {
                throw new Exception($"Internal error, parameters are missing. GroupId={GroupId}; GraphId={GraphId}");
            }

            return value != null;
        }

        /// <summary>
        /// Wraps the untyped lookup; a value found under the key but not of ICustomValue&lt;T&gt;
        /// throws, whereas a value not found just returns false.
        /// </summary>
        private bool TryGetCurrentValueInLock<T>(string name, Guid? id, out ICustomValue<T> value)
        {
            if (TryGetCurrentValueInLock(name, id, out var all_custom_values))
            {
                if (!(all_custom_values is ICustomValue<T> custom_values_T))
                {
                    throw new Exception($"Internal error, value can not be converted to {typeof(ICustomValue<T>)}. GroupId={GroupId}; GraphId={GraphId}");
                }
                value = custom_values_T;
                return true;
            }

            value = null;
            return false;
        }




    }
}
