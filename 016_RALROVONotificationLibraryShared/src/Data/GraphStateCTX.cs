/*
 * Keeps a history of context snapshots for one graph, at most one per condition, and tracks which
 * condition wrote the newest one. Public mutators take the single ReaderWriterLockSlim for writing
 * and read the newest snapshot. They skip the write when a Replace would change nothing, and
 * otherwise store a new GraphStateCtxItem built from that snapshot. Methods ending in
 * _NeedToReadLock or _NeedToWriteLock take no lock and assume the caller holds it.
 * IncreaseGraphLoopCounter lets the first write of each loop be flagged apart from later ones, and
 * the history can be saved to and restored from one string.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Persistence;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    public class GraphStateCtx
    {
        #region members

        /// <summary>
        /// Keyed by condition id; each value pairs the UTC time of storing with the snapshot, and a
        /// later write by the same condition overwrites its entry.
        /// </summary>
        private Dictionary<Guid, Tuple<DateTime, GraphStateCtxItem>> m_GraphStateCtxItems = new Dictionary<Guid, Tuple<DateTime, GraphStateCtxItem>>();
        /// <summary>
        /// Condition that wrote the newest snapshot; Guid.Empty means nothing is stored yet, and
        /// otherwise it must be a key of m_GraphStateCtxItems.
        /// </summary>
        private Guid m_LastConditionId;
        /// <summary>
        /// Guards the history, the last condition id and both loop counters.
        /// </summary>
        private ReaderWriterLockSlim m_GraphStateCtxItemsLock = new ReaderWriterLockSlim();
        private ILogger m_Logger;

        /// <summary>
        /// Both counters start at zero, so a write made before any increment is not flagged as the
        /// first of a loop.
        /// </summary>
        private uint m_GraphLoopCounter_Actual;
        private uint m_GraphLoopCounter_Previous;


        #endregion

        #region properties

        public Guid GroupId { get; }
        public ResolverData GroupResolverData { get; }
        public Guid GraphId { get; }
        public ResolverData GraphResolverData { get; }
        
        public IActionMessageResolver ActionMessageResolver { get; }
        #endregion

        #region ctor
        /// <summary>
        /// A null logger factory disables logging; a null group or graph leaves its id as
        /// Guid.Empty and its resolver data or message resolver null.
        /// </summary>
        public GraphStateCtx(ILoggerFactory loggerFactory, Group group, Graph graph)
        {
            this.m_Logger = loggerFactory?.CreateLogger<GraphStateCtx>();
            this.GroupResolverData = group?.GetResolverData();
            this.GroupId = group?.Id ?? Guid.Empty;
            this.GraphResolverData = graph?.GetResolverData();
            this.GraphId = graph?.Id ?? Guid.Empty;
            this.ActionMessageResolver = graph?.GetActionMessageResolver();
        }
        #endregion

        /// <summary>
        /// At UInt32.MaxValue the counter goes back to zero, which still differs from the previous
        /// value and so still starts a new loop.
        /// </summary>
        public void IncreaseGraphLoopCounter()
        {
            m_GraphStateCtxItemsLock.EnterWriteLock();

            try
            {
                if (this.m_GraphLoopCounter_Actual == UInt32.MaxValue)
                {
                    this.m_GraphLoopCounter_Actual = 0;
                }
                else
                {
                    this.m_GraphLoopCounter_Actual++;
                }
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Any operation type other than Replace is always stored; Replace is stored only when a
        /// change is found, so repeating the same Replace does nothing. The last constructor
        /// argument is false only for the first stored write since the loop counter changed.
        /// </summary>
        public void AddOrReplaceContextFromCondition( ICondition condition, Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>> newItemsFromConditionToContex, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType)
        {
            m_GraphStateCtxItemsLock.EnterWriteLock();

            try
            {
                
                var lastCtxItem = this.GetLastGraphStateCtxItem_NeedToReadLock();
                if (graphStateCtxItemsOperationType != GraphStateCtxItemsOperationType.Replace ||
                    this.IsAnyChangeInContext_NeedToReadLock(condition, lastCtxItem, newItemsFromConditionToContex))
                {
                    var ctxItem = new GraphStateCtxItem(newItemsFromConditionToContex, graphStateCtxItemsOperationType, lastCtxItem, !GetAndFix_IsItFirstMergeInGraphLoopCheck_NeedToLock());
                                        
                    this.AddNewCtxItem_NeedToWriteLock(condition, ctxItem);
                }
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Nothing is stored when the other context has no snapshot; otherwise a copy of its newest
        /// snapshot is stored as a Merge. The other context's read lock is taken while this write
        /// lock is held.
        /// </summary>
        public void MergeAnotherContext(ICondition condition, GraphStateCtx anotherContext)
        {
            m_GraphStateCtxItemsLock.EnterWriteLock();

            try
            {
                var lastCtxItem = this.GetLastGraphStateCtxItem_NeedToReadLock();
                if (this.IsAnyChangeInContext_NeedToReadLock(condition, lastCtxItem, anotherContext))
                {
                    var ctxItem = new GraphStateCtxItem(anotherContext.GetLastGraphStateCtxItem(), GraphStateCtxItemsOperationType.Merge, lastCtxItem, !GetAndFix_IsItFirstMergeInGraphLoopCheck_NeedToLock());

                    this.AddNewCtxItem_NeedToWriteLock(condition, ctxItem);
                }
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Example: actual=3 and previous=2 returns true and sets previous to 3, so the next call
        /// in the same loop returns false; call it only when an item is actually stored.
        /// </summary>
        private bool GetAndFix_IsItFirstMergeInGraphLoopCheck_NeedToLock()
        {
            var ret = this.m_GraphLoopCounter_Actual != this.m_GraphLoopCounter_Previous;

            if (ret)
            {
                this.m_GraphLoopCounter_Previous = this.m_GraphLoopCounter_Actual;
            }

            return ret;
        }

        /// <summary>
        /// A condition other than the newest writer always counts as a change; for the same
        /// condition the items become a map of data key to item ids, and two entries with equal
        /// GetKey() make ToDictionary throw ArgumentException.
        /// </summary>
        private bool IsAnyChangeInContext_NeedToReadLock(ICondition condition, GraphStateCtxItem previousCtxItem, Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>> newItemsFromConditionToContex)
        {
            if (m_LastConditionId == condition.GetId())
            {
                return this.IsAnyChangeInContext_NeedToReadLock(previousCtxItem, newItemsFromConditionToContex.ToDictionary(x => x.Key.GetKey(), x => x.Value.Select(y => y.GetId()).ToList()));
            }

            return true;
        }

        /// <summary>
        /// Builds the same key-to-ids map from the other snapshot's actual items for every
        /// available key.
        /// </summary>
        private bool IsAnyChangeInContext_NeedToReadLock(ICondition condition, GraphStateCtxItem previousCtxItem, GraphStateCtx anotherContext)
        {
            var anotherContextItem = anotherContext.GetLastGraphStateCtxItem();
            if (anotherContextItem != null)
            {
                if (m_LastConditionId == condition.GetId())
                {
                    Dictionary<String, List<String>> aggrDataItems = new Dictionary<String, List<String>>();
                    foreach (var key in anotherContextItem.GetAvailableKeys())
                    {
                        aggrDataItems.Add(key, anotherContextItem.GetCtxDataItems_Actual(key).ToList());
                    }

                    return this.IsAnyChangeInContext_NeedToReadLock(previousCtxItem, aggrDataItems);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A key differs when the previous snapshot has no last-operation items for it, a different
        /// count, an id missing from the new list, or any added or removed items. Only keys in the
        /// new map are checked, so an empty map reports no change. Example: previous [a,b] against
        /// new [b,a], with nothing added or removed, is no change; new [a] differs by count.
        /// </summary>
        private bool IsAnyChangeInContext_NeedToReadLock(GraphStateCtxItem previousCtxItem, Dictionary<String, List<String>> newItemsFromConditionToContex)
        {
            if (previousCtxItem == null)
            {
                return true;
            }

            foreach (var newItemsFromConditionToContexKV in newItemsFromConditionToContex)
            {
                var prevItms = previousCtxItem.GetCtxDataItems_LastOper(newItemsFromConditionToContexKV.Key);
                if (prevItms == null ||
                    prevItms.Count() != newItemsFromConditionToContexKV.Value.Count ||
                    (prevItms.Any(x => !newItemsFromConditionToContexKV.Value.Contains(x))) ||
                    (previousCtxItem.GetCtxDataItems_Added(newItemsFromConditionToContexKV.Key).Count() > 0) ||
                    (previousCtxItem.GetCtxDataItems_Removed(newItemsFromConditionToContexKV.Key).Count() > 0))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// The UTC stamp is what GetHistoricalStateCtxItem orders by.
        /// </summary>
        private void AddNewCtxItem_NeedToWriteLock(ICondition condition, GraphStateCtxItem newCtxItem)
        {
            var newConditionId = condition.GetId();
            m_GraphStateCtxItems[newConditionId] = new Tuple<DateTime, GraphStateCtxItem>(DateTime.UtcNow, newCtxItem);
            this.m_LastConditionId = newConditionId;
            return;
        }

        private GraphStateCtxItem GetLastGraphStateCtxItem_NeedToReadLock()
        {
            GraphStateCtxItem retCtxItem = null;
            if (this.m_LastConditionId != Guid.Empty)
            {
                retCtxItem = this.m_GraphStateCtxItems[this.m_LastConditionId].Item2;
            }

            return retCtxItem;
        }

        /// <summary>
        /// Returns the result of Copy() on the stored snapshot, or null when none exists, not the
        /// instance held in the history.
        /// </summary>
        public GraphStateCtxItem GetLastGraphStateCtxItem()
        {
            m_GraphStateCtxItemsLock.EnterReadLock();

            try
            {
                return this.GetLastGraphStateCtxItem_NeedToReadLock()?.Copy();
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Counts the distinct conditions that have written, not the number of writes.
        /// </summary>
        public int GetGrapStateHistoryDepth()
        {
            m_GraphStateCtxItemsLock.EnterReadLock();

            try
            {
                return this.m_GraphStateCtxItems.Count;
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Depth 0 is the newest entry by timestamp. Example: with three entries, depth 2 returns
        /// the oldest and depth 3 returns null.
        /// </summary>
        public GraphStateCtxItem GetHistoricalStateCtxItem(int depth)
        {
            GraphStateCtxItem ctxItem = null;

            m_GraphStateCtxItemsLock.EnterReadLock();

            try
            {
                if (this.m_GraphStateCtxItems.Count > depth)
                {
                    ctxItem = this.m_GraphStateCtxItems.OrderByDescending(x => x.Value.Item1).ElementAt(depth).Value.Item2.Copy();
                }
            }
            finally
            {
                m_GraphStateCtxItemsLock.ExitReadLock();
            }

            return ctxItem;
        }

        #region GraphContext persistence
        /// <summary>
        /// InitializeFromStore splits this string on ';' and reads each part by its prefix.
        /// </summary>
        public string GetSerializedObjectForStore()
        {
            return string.Format("LastConditionId:{0};GraphStateCtxItems:{1}",
                                    this.m_LastConditionId.ToString(),
                                    Json.SerializeCustomObject(m_GraphStateCtxItems));

        }

        /// <summary>
        /// Null or empty input leaves the state unchanged. Unknown parts are logged, and a failed
        /// GUID parse throws into the catch below, which only logs, so parts applied earlier stay
        /// applied. Loop counters are not restored.
        /// </summary>
        public void InitializeFromStore(String serializedObjectFromStore)
        {
            if (!String.IsNullOrEmpty(serializedObjectFromStore))
            {
                try
                {
                    var serParts = serializedObjectFromStore.Split(';');
                    foreach (var serPart in serParts)
                    {
                        if (serPart.StartsWith("LastConditionId:"))
                        {
                            // A failed TryParse sets m_LastConditionId to Guid.Empty before the
                            // throw.
                            if (!Guid.TryParse(serPart.Replace("LastConditionId:", ""), out m_LastConditionId))
                            {
                                throw new Exception(String.Format("Error during deserialize {0}", serPart));
                            }
                        }
                        else if (serPart.StartsWith("GraphStateCtxItems:"))
                        {
                            // Replaces the whole history, dropping entries held before restoring.
                            this.m_GraphStateCtxItems = Json.DeserializeCustomObject<Dictionary<Guid, Tuple<DateTime, GraphStateCtxItem>>>(serPart.Replace("GraphStateCtxItems:", ""));
                        }
                        else
                        {
                            this.m_Logger?.LogError("Not found part to deserialize: " + serPart);
                        }
                    }
                }
                catch (Exception E)
                {
                    this.m_Logger?.LogError(String.Format("Error during deserialize string {0}; Error:{1}", serializedObjectFromStore, E.ToString()));
                }

            }
            return;
        }

        #endregion
    }
}
