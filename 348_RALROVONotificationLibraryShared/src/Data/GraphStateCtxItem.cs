/*
 * Tracks, for each context-data key, the string ids of condition context items across successive
 * graph states, deriving the current set plus the ids added, removed and kept compared with a
 * previous state. Each non-default constructor runs MergeDataToInternalDicts once per key, seeding
 * from an optional previous item and then applying a Merge, RemoveOnly or AddOnly step. The
 * getters return either copies of the stored id lists or, given a ConditionEvalCtx, copies of the
 * matching live data items read under an upgradable lock. The five dictionaries are the only
 * state, and they are what Newtonsoft.Json reads and writes.
 */
using RALROVO.NotificationLibrary.Shared.Condition;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    /// <summary>
    /// Each instance is built from its constructor arguments and is not changed afterwards by any
    /// public member; Copy produces an independent instance with the same contents.
    /// </summary>
    public class GraphStateCtxItem
    {
        #region Serialized/Deserialized data
        /// <summary>
        /// The current id list per key after the last merge step.
        /// </summary>
        [JsonProperty]
        private Dictionary<String, List<String>> m_CtxDataItems_Actual;

        /// <summary>
        /// Ids in Actual that were already present before the step, meaning kept rather than newly
        /// added; RemoveOnly fills it with whatever remains.
        /// </summary>
        [JsonProperty]
        private Dictionary<String, List<String>> m_CtxDataItems_Old;

        /// <summary>
        /// Ids that the merge step put into Actual which the previous Actual did not hold, or every
        /// id when there was no previous list for the key.
        /// </summary>
        [JsonProperty]
        private Dictionary<String, List<String>> m_CtxDataItems_Added;

        /// <summary>
        /// Ids dropped from the previous Actual by a Merge or RemoveOnly step.
        /// </summary>
        [JsonProperty]
        private Dictionary<String, List<String>> m_CtxDataItems_Removed;

        /// <summary>
        /// The raw ids passed to the latest merge for the key, stored exactly as given and whatever
        /// the outcome.
        /// </summary>
        [JsonProperty]
        private Dictionary<String, List<String>> m_CtxDataItems_LastOper;
        #endregion Serialized/Deserialized data

        /// <summary>
        /// Sets up all five dictionaries empty, so getters and merges never meet a null dictionary;
        /// the other constructors chain to it.
        /// </summary>
        public GraphStateCtxItem()
        {
            m_CtxDataItems_Actual = new Dictionary<string, List<string>>();
            m_CtxDataItems_Old = new Dictionary<string, List<string>>();
            m_CtxDataItems_Added = new Dictionary<string, List<string>>();
            m_CtxDataItems_Removed = new Dictionary<string, List<string>>();
            m_CtxDataItems_LastOper = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Builds a state from freshly evaluated condition items, grouped by their context-data
        /// object.
        /// </summary>
        public GraphStateCtxItem(Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>> newItemsFromConditionToContex, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType, GraphStateCtxItem previousCtxItem, Boolean usePreviousCtxItemAsBase)
            : this()
        {
            foreach (var newItemsForCondition in newItemsFromConditionToContex)
            {
                // The dictionary key comes from GetKey() and each item is reduced to its GetId().
                // The ids are copied into an array so the repeated Contains and AddRange passes
                // over them do not re-run the projection.
                MergeDataToInternalDicts(newItemsForCondition.Key.GetKey(), newItemsForCondition.Value.Select(x => x.GetId()).ToArray(), graphStateCtxItemsOperationType, previousCtxItem, usePreviousCtxItemAsBase);
            }
        }

        /// <summary>
        /// Builds a state from another item's Actual ids only; its Old, Added, Removed and LastOper
        /// lists are ignored.
        /// </summary>
        public GraphStateCtxItem(GraphStateCtxItem anotherContextItem, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType, GraphStateCtxItem previousCtxItem, Boolean usePreviousCtxItemAsBase)
            : this()
        {
            foreach (var ctxItemFromAnotherItem in anotherContextItem.m_CtxDataItems_Actual)
            {
                MergeDataToInternalDicts(ctxItemFromAnotherItem.Key, ctxItemFromAnotherItem.Value, graphStateCtxItemsOperationType, previousCtxItem, usePreviousCtxItemAsBase);
            }
        }

        /// <summary>
        /// Applies one operation for one key. When usePreviousCtxItemAsBase is false, Added,
        /// Removed and Old describe only this step's difference from previousCtxItem. When it is
        /// true, they start as copies of the previous lists and are extended without repeats. A
        /// null previousCtxItem is treated like one lacking the key.
        /// </summary>
        private void MergeDataToInternalDicts(String ctxDataKey, IEnumerable<String> itemsToMerge, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType, GraphStateCtxItem previousCtxItem, Boolean usePreviousCtxItemAsBase)
        {
            // Every key touched gets a list in all five dictionaries, so the indexers below never
            // throw and getters return an empty list rather than null.
            if (!m_CtxDataItems_Actual.ContainsKey(ctxDataKey)) m_CtxDataItems_Actual.Add(ctxDataKey, new List<String>());
            if (!m_CtxDataItems_Old.ContainsKey(ctxDataKey)) m_CtxDataItems_Old.Add(ctxDataKey, new List<String>());
            if (!m_CtxDataItems_Added.ContainsKey(ctxDataKey)) m_CtxDataItems_Added.Add(ctxDataKey, new List<String>());
            if (!m_CtxDataItems_Removed.ContainsKey(ctxDataKey)) m_CtxDataItems_Removed.Add(ctxDataKey, new List<String>());
            if (!m_CtxDataItems_LastOper.ContainsKey(ctxDataKey)) m_CtxDataItems_LastOper.Add(ctxDataKey, new List<String>());

            // The list is replaced, not appended to, so only the most recent ids are kept.
            m_CtxDataItems_LastOper[ctxDataKey] = itemsToMerge.ToList();

            //Preload previous contact state, if exists
            if (previousCtxItem != null && previousCtxItem.m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
                m_CtxDataItems_Actual[ctxDataKey].AddRange(previousCtxItem.m_CtxDataItems_Actual[ctxDataKey]);

            // Carries forward the accumulated differences so they build up over several steps.
            if (usePreviousCtxItemAsBase && previousCtxItem != null)
            {
                if (previousCtxItem.m_CtxDataItems_Removed.ContainsKey(ctxDataKey)) m_CtxDataItems_Removed[ctxDataKey].AddRange(previousCtxItem.m_CtxDataItems_Removed[ctxDataKey]);
                if (previousCtxItem.m_CtxDataItems_Added.ContainsKey(ctxDataKey)) m_CtxDataItems_Added[ctxDataKey].AddRange(previousCtxItem.m_CtxDataItems_Added[ctxDataKey]);
                if (previousCtxItem.m_CtxDataItems_Old.ContainsKey(ctxDataKey)) m_CtxDataItems_Old[ctxDataKey].AddRange(previousCtxItem.m_CtxDataItems_Old[ctxDataKey]);
            }

            // Actual already holds the previous ids at this point whenever previousCtxItem has the
            // key, so each case edits that copy.
            switch (graphStateCtxItemsOperationType)
            {
                // Makes Actual equal the incoming ids, with kept ids first and then new ones in
                // incoming order.
                case GraphStateCtxItemsOperationType.Merge:
                    //Just copy it
                    if (previousCtxItem == null || !previousCtxItem.m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
                    {
                        m_CtxDataItems_Added[ctxDataKey].AddRange(itemsToMerge);
                        m_CtxDataItems_Actual[ctxDataKey].AddRange(itemsToMerge);
                    }
                    else //Do merging
                    {
                        // Example: previous [a,b,c] and incoming [b,c,d] give removed [a] and
                        // added [d].
                        var removed = previousCtxItem.m_CtxDataItems_Actual[ctxDataKey].Where(item => !itemsToMerge.Contains(item)).ToList();
                        var added = itemsToMerge.Where(item => !previousCtxItem.m_CtxDataItems_Actual[ctxDataKey].Contains(item)).ToList();

                        // With that example, Actual becomes [b,c,d], Removed [a], Added [d] and
                        // Old [b,c].
                        if (!usePreviousCtxItemAsBase)
                        {
                            m_CtxDataItems_Removed[ctxDataKey].AddRange(removed);
                            m_CtxDataItems_Added[ctxDataKey].AddRange(added);

                            m_CtxDataItems_Actual[ctxDataKey].RemoveAll(x => removed.Contains(x));
                            m_CtxDataItems_Actual[ctxDataKey].AddRange(added);

                            // Old is whatever survived from the previous state, found as Actual
                            // minus this step's additions.
                            m_CtxDataItems_Old[ctxDataKey].AddRange(m_CtxDataItems_Actual[ctxDataKey].Where(item => !m_CtxDataItems_Added[ctxDataKey].Contains(item)));
                        }
                        else
                        {
                            //Check duplicates
                            m_CtxDataItems_Removed[ctxDataKey].AddRange(removed.Where(x => !m_CtxDataItems_Removed[ctxDataKey].Contains(x)));
                            // Filtering against the carried-over lists keeps an id that was added
                            // in an earlier step from being listed twice.
                            m_CtxDataItems_Added[ctxDataKey].AddRange(added.Where(x => !m_CtxDataItems_Added[ctxDataKey].Contains(x)));

                            //Use updates against previous state
                            m_CtxDataItems_Actual[ctxDataKey].RemoveAll(x => removed.Contains(x));
                            // The preloaded Actual may already contain an added id, so it is
                            // skipped to avoid a duplicate.
                            m_CtxDataItems_Actual[ctxDataKey].AddRange(added.Where(x => !m_CtxDataItems_Actual[ctxDataKey].Contains(x)));

                            //Next calculate from new "Old" state
                            m_CtxDataItems_Old[ctxDataKey].AddRange(m_CtxDataItems_Actual[ctxDataKey].Where(item => !m_CtxDataItems_Added[ctxDataKey].Contains(item) && !m_CtxDataItems_Old[ctxDataKey].Contains(item)));
                        }
                    }
                    break;
                // Takes ids out of the previous set and never adds any. If previousCtxItem lacks
                // the key, Actual stays empty and only LastOper records the ids.
                case GraphStateCtxItemsOperationType.RemoveOnly:
                    if (previousCtxItem != null && previousCtxItem.m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
                    {
                        // Incoming ids that the previous state never had are ignored, so previous
                        // [a,b,c] with incoming [b,z] removes only b.
                        var removed = itemsToMerge.Where(item => previousCtxItem.m_CtxDataItems_Actual[ctxDataKey].Contains(item)).ToList();

                        if (!usePreviousCtxItemAsBase)
                        {
                            m_CtxDataItems_Removed[ctxDataKey].AddRange(removed);

                            m_CtxDataItems_Actual[ctxDataKey].RemoveAll(x => removed.Contains(x));

                            // With that example, Actual becomes [a,c] and all of it counts as Old,
                            // because nothing was added.
                            m_CtxDataItems_Old[ctxDataKey].AddRange(m_CtxDataItems_Actual[ctxDataKey]);
                        }
                        else
                        {
                            //Check duplicates
                            m_CtxDataItems_Removed[ctxDataKey].AddRange(removed.Where(x => !m_CtxDataItems_Removed[ctxDataKey].Contains(x)));

                            //Use updates against previous state
                            m_CtxDataItems_Actual[ctxDataKey].RemoveAll(x => removed.Contains(x));

                            //Next calculate from new "Old" state
                            m_CtxDataItems_Old[ctxDataKey].AddRange(m_CtxDataItems_Actual[ctxDataKey].Where(item => !m_CtxDataItems_Old[ctxDataKey].Contains(item)));
                        }
                    }
                    break;
                // Unions the incoming ids into the previous set and never removes any. Old is not
                // updated in this case, so with usePreviousCtxItemAsBase false it stays empty.
                case GraphStateCtxItemsOperationType.AddOnly:
                    //Just copy it
                    if (previousCtxItem == null || !previousCtxItem.m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
                    {
                        m_CtxDataItems_Added[ctxDataKey].AddRange(itemsToMerge);
                        m_CtxDataItems_Actual[ctxDataKey].AddRange(itemsToMerge);
                    }
                    else //Do merging
                    {
                        // Example: previous [a,b] and incoming [b,c] give added [c], so Actual
                        // becomes [a,b,c] and Added [c].
                        var added = itemsToMerge.Where(item => !previousCtxItem.m_CtxDataItems_Actual[ctxDataKey].Contains(item)).ToList();

                        if (!usePreviousCtxItemAsBase)
                        {
                            m_CtxDataItems_Added[ctxDataKey].AddRange(added);
                            m_CtxDataItems_Actual[ctxDataKey].AddRange(added);
                        }
                        else
                        {
                            //Check duplicates
                            m_CtxDataItems_Added[ctxDataKey].AddRange(added.Where(x => !m_CtxDataItems_Added[ctxDataKey].Contains(x)));

                            //Use updates against previous state
                            m_CtxDataItems_Actual[ctxDataKey].AddRange(added.Where(x => !m_CtxDataItems_Actual[ctxDataKey].Contains(x)));
                        }
                    }
                    break;
                // Any enum value not handled above throws a plain Exception naming that value.
                default:
                    throw new Exception("Unsupported GraphStateCtxItemsOperationType in GraphStateCtxItem constructor: " + graphStateCtxItemsOperationType.ToString());
            }
        }

        /// <summary>
        /// Returns a new array copied from the stored list, so callers cannot change internal
        /// state. Returns null when the key was never stored in that dictionary.
        /// </summary>
        private IEnumerable<String> GetCtxDataItems_Internal(String ctxDataKey, Dictionary<String, List<String>> sourceDict)
        {
            if (sourceDict.ContainsKey(ctxDataKey)) return sourceDict[ctxDataKey].ToArray();
            else return null;
        }

        /// <summary>
        /// Turns stored ids back into item objects by scanning the context data for the key under
        /// the ConditionEvalCtx upgradable lock. It returns an empty list, not null, when the key
        /// is absent or its id list is empty, and it makes no lock call in those cases.
        /// </summary>
        private IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Internal(ConditionEvalCtx ctxEvalData, String ctxDataKey, Dictionary<String, List<String>> sourceDict)
        {
            List<IConditionEvalCtxDataItem> result = new List<IConditionEvalCtxDataItem>();

            if (sourceDict.ContainsKey(ctxDataKey))
            {
                var sourceDictValues = sourceDict[ctxDataKey];
                if (sourceDictValues != null && sourceDictValues.Count > 0)
                {
                    // Each matching item is copied inside the callback, so the caller gets no live
                    // reference once the lock is released. Ids with no matching item are simply
                    // missing, and the order follows the context data's enumeration rather than
                    // the stored list.
                    var lockResult = ctxEvalData.EnumerateContextDataInUpgradableLock(ctxDataKey, (slimLock, ctxData) =>
                    {
                        result.AddRange(ctxData.GetDataItemsAllInUpgradableLock(slimLock).Where(x => sourceDictValues.Contains(x.GetId())).Select(x => x.Copy()));
                    });

                    // A lock result other than Ok becomes an exception carrying the key and the
                    // result, instead of returning a partial list.
                    if (lockResult.ResultCodeType != ResultCodeType.Ok)
                    {
                        throw new Exception(String.Format("GetCtxDataItems_Internal for key={0} ERROR: {1}", ctxDataKey, lockResult));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The public getters come in pairs per dictionary: the id-only overload needs no
        /// evaluation context and can return null, while the ConditionEvalCtx overload resolves
        /// items under the lock.
        /// </summary>
        public IEnumerable<String> GetCtxDataItems_Actual(String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_Actual);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Actual(ConditionEvalCtx ctxEvalData, String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_Actual);
        }

        public IEnumerable<String> GetCtxDataItems_Old(String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_Old);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Old(ConditionEvalCtx ctxEvalData, String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_Old);
        }

        public IEnumerable<String> GetCtxDataItems_Added(String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_Added);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Added(ConditionEvalCtx ctxEvalData, String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_Added);
        }

        public IEnumerable<String> GetCtxDataItems_Removed(String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_Removed);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Removed(ConditionEvalCtx ctxEvalData, String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_Removed);
        }

        public IEnumerable<String> GetCtxDataItems_LastOper(String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_LastOper);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_LastOper(ConditionEvalCtx ctxEvalData, String ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_LastOper);
        }

        /// <summary>
        /// Every key present in any of the five dictionaries, each listed once.
        /// </summary>
        internal IEnumerable<String> GetAvailableKeys()
        {
            return m_CtxDataItems_Actual.Keys
                .Union(m_CtxDataItems_Old.Keys)
                .Union(m_CtxDataItems_Added.Keys)
                .Union(m_CtxDataItems_Removed.Keys)
                .Union(m_CtxDataItems_LastOper.Keys)
                .Distinct();
        }

        /// <summary>
        /// Makes a copy with new dictionaries and new lists per key; the strings themselves are
        /// shared, which is harmless because strings are immutable.
        /// </summary>
        public GraphStateCtxItem Copy()
        {
            GraphStateCtxItem result = new GraphStateCtxItem();

            // Select(y => y).ToList() builds a new list, so later edits to either copy's lists do
            // not affect the other.
            result.m_CtxDataItems_Actual = m_CtxDataItems_Actual.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList());
            result.m_CtxDataItems_Old = m_CtxDataItems_Old.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList());
            result.m_CtxDataItems_Added = m_CtxDataItems_Added.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList());
            result.m_CtxDataItems_Removed = m_CtxDataItems_Removed.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList());
            result.m_CtxDataItems_LastOper = m_CtxDataItems_LastOper.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList());

            return result;
        }
    }
}
