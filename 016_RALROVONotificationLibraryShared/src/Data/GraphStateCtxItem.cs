/*
 * Keeps, for each context-data key, five lists of item ids: the current set (Actual), the
 * unchanged ones (Old), newly appeared (Added), dropped (Removed) and the raw input of the last
 * operation (LastOper). Both data constructors feed each key through MergeDataToInternalDicts,
 * which diffs the incoming ids against a previous item's Actual list. Depending on the flag, that
 * previous item's Added, Removed and Old lists are also carried forward. Getters return either
 * copies of the id lists, or the matching data items resolved from a ConditionEvalCtx. Copy
 * produces an independent set of dictionaries and lists.
 */
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Core;
using RALROVO.NotificationLibrary.Shared.Core.Eval;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    /// <summary>
    /// Контекст графа, сохраняемый для каждого объекта, к которому применен граф
    /// </summary>
    public class GraphStateCtxItem
    {
        /// <summary>
        /// The private dictionaries carry JsonProperty, so Json.NET serializes and restores them
        /// although they are not public.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, List<string>> m_CtxDataItems_Actual;

        [JsonProperty]
        private Dictionary<string, List<string>> m_CtxDataItems_Old;

        [JsonProperty]
        private Dictionary<string, List<string>> m_CtxDataItems_Added;

        [JsonProperty]
        private Dictionary<string, List<string>> m_CtxDataItems_Removed;

        [JsonProperty]
        private Dictionary<string, List<string>> m_CtxDataItems_LastOper;

        public GraphStateCtxItem()
        {
            m_CtxDataItems_Actual = new Dictionary<string, List<string>>();
            m_CtxDataItems_Old = new Dictionary<string, List<string>>();
            m_CtxDataItems_Added = new Dictionary<string, List<string>>();
            m_CtxDataItems_Removed = new Dictionary<string, List<string>>();
            m_CtxDataItems_LastOper = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Builds from a condition's output, using each data object's GetKey as the dictionary key
        /// and each item's GetId as the stored id.
        /// </summary>
        public GraphStateCtxItem(Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>> newItemsFromConditionToContex, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType, GraphStateCtxItem previousCtxItem, bool usePreviousCtxItemAsBase)
            : this()
        {
            foreach (var d1 in newItemsFromConditionToContex)
            {
                MergeDataToInternalDicts(d1.Key.GetKey(), d1.Value.Select(x => x.GetId()).ToArray(), graphStateCtxItemsOperationType, previousCtxItem, usePreviousCtxItemAsBase);
            }
        }

        /// <summary>
        /// Builds from another item's Actual lists only; its Old, Added, Removed and LastOper lists
        /// are not read.
        /// </summary>
        public GraphStateCtxItem(GraphStateCtxItem anotherContextItem, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType, GraphStateCtxItem previousCtxItem, bool usePreviousCtxItemAsBase)
            : this()
        {
            foreach (var d1 in anotherContextItem.m_CtxDataItems_Actual)
            {
                MergeDataToInternalDicts(d1.Key, d1.Value, graphStateCtxItemsOperationType, previousCtxItem, usePreviousCtxItemAsBase);
            }
        }

        /// <summary>
        /// Works on one key. It ensures all five lists exist, replaces LastOper, seeds Actual (and,
        /// when asked, Added, Removed and Old) from previousCtxItem, then applies the Merge or
        /// RemoveOnly rules. Any other operation type throws.
        /// </summary>
        private void MergeDataToInternalDicts(string ctxDataKey, IEnumerable<string> itemsToMerge, GraphStateCtxItemsOperationType graphStateCtxItemsOperationType, GraphStateCtxItem previousCtxItem, bool usePreviousCtxItemAsBase)
        {
            #region Common drop loaded or create new lists
            // Every key that passes through here gets an entry in all five dictionaries, even when
            // its lists stay empty.
            if (!m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
            {
                m_CtxDataItems_Actual.Add(ctxDataKey, new List<string>());
            }
            if (!m_CtxDataItems_Old.ContainsKey(ctxDataKey))
            {
                m_CtxDataItems_Old.Add(ctxDataKey, new List<string>());
            }
            if (!m_CtxDataItems_Added.ContainsKey(ctxDataKey))
            {
                m_CtxDataItems_Added.Add(ctxDataKey, new List<string>());
            }
            if (!m_CtxDataItems_Removed.ContainsKey(ctxDataKey))
            {
                m_CtxDataItems_Removed.Add(ctxDataKey, new List<string>());
            }
            if (!m_CtxDataItems_LastOper.ContainsKey(ctxDataKey))
            {
                m_CtxDataItems_LastOper.Add(ctxDataKey, new List<string>());
            }

            // LastOper is replaced, not appended. ToList snapshots the input, so later changes to
            // the source collection do not show through.
            m_CtxDataItems_LastOper[ctxDataKey] = itemsToMerge.ToList();

            //low with resoreted lists
            if (previousCtxItem != null)
            {
                if (previousCtxItem.m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
                {
                    // Actual always starts as the previous item's Actual for this key, whatever
                    // usePreviousCtxItemAsBase says.
                    m_CtxDataItems_Actual[ctxDataKey].AddRange(previousCtxItem.m_CtxDataItems_Actual[ctxDataKey]);
                }
            }

            // With this flag set, the previous Removed, Added and Old lists are carried over. The
            // later AddRange calls then skip ids already present, so history accumulates without
            // duplicates.
            if (usePreviousCtxItemAsBase)
            {
                if (previousCtxItem != null)
                {
                    if (previousCtxItem.m_CtxDataItems_Removed.ContainsKey(ctxDataKey))
                    {
                        m_CtxDataItems_Removed[ctxDataKey].AddRange(previousCtxItem.m_CtxDataItems_Removed[ctxDataKey]);
                    }
                    if (previousCtxItem.m_CtxDataItems_Added.ContainsKey(ctxDataKey))
                    {
                        m_CtxDataItems_Added[ctxDataKey].AddRange(previousCtxItem.m_CtxDataItems_Added[ctxDataKey]);
                    }
                    if (previousCtxItem.m_CtxDataItems_Old.ContainsKey(ctxDataKey))
                    {
                        m_CtxDataItems_Old[ctxDataKey].AddRange(previousCtxItem.m_CtxDataItems_Old[ctxDataKey]);
                    }
                }
            }

            #endregion Common drop loaded or create new lists

            switch (graphStateCtxItemsOperationType)
            {
                case GraphStateCtxItemsOperationType.Merge:
                    {
                        #region without restored lists

                        // With no previous Actual for the key, Actual was not seeded, so both
                        // Actual and Added receive the incoming ids exactly as given, duplicates
                        // included.
                        if (previousCtxItem == null || !previousCtxItem.m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
                        {
                            m_CtxDataItems_Added[ctxDataKey].AddRange(itemsToMerge);
                            m_CtxDataItems_Actual[ctxDataKey].AddRange(itemsToMerge);
                        }
                        else
                        #endregion
                        {
                            #region with restored lists

                            // Diff against the previous Actual list. If previous Actual is [a,b]
                            // and the input is [b,c], then removed is [a] and added is [c].
                            List<string> removed = previousCtxItem.m_CtxDataItems_Actual[ctxDataKey].Where(item => !itemsToMerge.Contains(item)).ToList();

                            List<string> added = itemsToMerge.Where(item => !previousCtxItem.m_CtxDataItems_Actual[ctxDataKey].Contains(item)).ToList();

                            // Continuing the example: Removed is [a], Added is [c], Actual goes
                            // from [a,b] to [b,c], and Old is [b], the ids in Actual that were not
                            // just added.
                            if (!usePreviousCtxItemAsBase)
                            {
                                #region use only new items

                                m_CtxDataItems_Removed[ctxDataKey].AddRange(removed);
                                m_CtxDataItems_Added[ctxDataKey].AddRange(added);

                                m_CtxDataItems_Actual[ctxDataKey].RemoveAll(x => removed.Contains(x));
                                m_CtxDataItems_Actual[ctxDataKey].AddRange(added);

                                m_CtxDataItems_Old[ctxDataKey].AddRange(m_CtxDataItems_Actual[ctxDataKey].Where(item => !m_CtxDataItems_Added[ctxDataKey].Contains(item)));

                                #endregion
                            }
                            else
                            {
                                #region use previous control items as base

                                // Same diff, but every list already holds carried-over ids, so
                                // only ids not yet present are appended. With a carried Added of
                                // [c], a new added id d gives [c,d].
                                m_CtxDataItems_Removed[ctxDataKey].AddRange(removed.Where(x => !m_CtxDataItems_Removed[ctxDataKey].Contains(x)));
                                m_CtxDataItems_Added[ctxDataKey].AddRange(added.Where(x => !m_CtxDataItems_Added[ctxDataKey].Contains(x)));

                                m_CtxDataItems_Actual[ctxDataKey].RemoveAll(x => removed.Contains(x));
                                m_CtxDataItems_Actual[ctxDataKey].AddRange(added.Where(x => !m_CtxDataItems_Actual[ctxDataKey].Contains(x)));

                                // Old gains the current ids that are neither newly added nor
                                // already recorded as old.
                                m_CtxDataItems_Old[ctxDataKey].AddRange(m_CtxDataItems_Actual[ctxDataKey].Where(item => !m_CtxDataItems_Added[ctxDataKey].Contains(item) && !m_CtxDataItems_Old[ctxDataKey].Contains(item)));

                                #endregion use previous control items as base
                            }
                        }
                        #endregion
                        break;
                    }
                // In RemoveOnly the input lists ids to drop. Nothing is recorded when there is no
                // previous Actual for the key, and Actual then stays empty.
                case GraphStateCtxItemsOperationType.RemoveOnly:
                    {
                        #region without restored lists
                        if (previousCtxItem != null)
                        {
                            if (previousCtxItem.m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
                            {
                                // Only ids that were actually present count as removed. If
                                // previous Actual is [a,b,c] and the input is [b,x], removed is
                                // [b], Actual becomes [a,c] and Old gains [a,c].
                                List<string> removed = itemsToMerge.Where(item => previousCtxItem.m_CtxDataItems_Actual[ctxDataKey].Contains(item)).ToList();

                                if (!usePreviousCtxItemAsBase)
                                {
                                    m_CtxDataItems_Removed[ctxDataKey].AddRange(removed);

                                    m_CtxDataItems_Actual[ctxDataKey].RemoveAll(x => removed.Contains(x));

                                    m_CtxDataItems_Old[ctxDataKey].AddRange(m_CtxDataItems_Actual[ctxDataKey]);
                                }
                                else
                                {
                                    m_CtxDataItems_Removed[ctxDataKey].AddRange(removed.Where(x => !m_CtxDataItems_Removed[ctxDataKey].Contains(x)));

                                    m_CtxDataItems_Actual[ctxDataKey].RemoveAll(x => removed.Contains(x));

                                    m_CtxDataItems_Old[ctxDataKey].AddRange(m_CtxDataItems_Actual[ctxDataKey].Where(item => !m_CtxDataItems_Old[ctxDataKey].Contains(item)));
                                }
                            }
                        }
                        #endregion
                        break;
                    }
                default:
                    // The lists for this key were already created above, but the exception aborts
                    // the constructor, so no partially built object is returned.
                    throw new Exception("Unsupported GraphStateCtxItemsOperationType in GraphStateCtxItem constructor: " + graphStateCtxItemsOperationType.ToString());
            }
        }

        /// <summary>
        /// Returns an array copy, so callers cannot change the internal list. An unknown key yields
        /// null rather than an empty sequence.
        /// </summary>
        private IEnumerable<string> GetCtxDataItems_Internal(string ctxDataKey, Dictionary<string, List<string>> sourceDict)
        {
            if (sourceDict.ContainsKey(ctxDataKey))
            {
                return sourceDict[ctxDataKey].ToArray();
            }

            return null;
        }

        /// <summary>
        /// Resolves stored ids to data items held in the evaluation context. It returns an empty
        /// list, never null, when the key is missing from Actual or the chosen list is empty.
        /// </summary>
        private IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Internal(ConditionEvalCtx ctxEvalData, string ctxDataKey, Dictionary<string, List<string>> sourceDict)
        {
            var result = new List<IConditionEvalCtxDataItem>();

            if (m_CtxDataItems_Actual.ContainsKey(ctxDataKey))
            {
                // Presence is checked in Actual, but the value is read from sourceDict. This
                // relies on the merge step creating the key in all five dictionaries together.
                List<string> sourceDictValues = sourceDict[ctxDataKey];

                if (sourceDictValues != null && sourceDictValues.Count > 0)
                {
                    var res = ctxEvalData.EnumerateContextDataInUpgradableLock(ctxDataKey, (slimLock, ctxData) =>
                    {
                        // Runs inside the context's upgradable-lock callback. It keeps items whose
                        // GetId is in the chosen list and adds copies of them, not the context's
                        // own instances.
                        result.AddRange(ctxData.GetDataItemsAllInUpgradableLock(slimLock).Where(x => sourceDictValues.Contains(x.GetId())).Select(x => x.Copy()));
                    });
                    if (res.ResultCodeType != ResultType.Success)
                    {
                        // Any result other than Success is turned into an exception that carries
                        // the key and the result text.
                        throw new Exception(string.Format("GetCtxDataItems_Internal for key={0} ERROR: {1}", ctxDataKey, res));
                    }
                }
            }

            return result;
        }

        #region Getters

        public IEnumerable<string> GetCtxDataItems_Actual(string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_Actual);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Actual(ConditionEvalCtx ctxEvalData, string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_Actual);
        }

        public IEnumerable<string> GetCtxDataItems_Old(string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_Old);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Old(ConditionEvalCtx ctxEvalData, string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_Old);
        }

        public IEnumerable<string> GetCtxDataItems_Added(string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_Added);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Added(ConditionEvalCtx ctxEvalData, string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_Added);
        }

        public IEnumerable<string> GetCtxDataItems_Removed(string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_Removed);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_Removed(ConditionEvalCtx ctxEvalData, string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_Removed);
        }

        public IEnumerable<string> GetCtxDataItems_LastOper(string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxDataKey, m_CtxDataItems_LastOper);
        }

        public IEnumerable<IConditionEvalCtxDataItem> GetCtxDataItems_LastOper(ConditionEvalCtx ctxEvalData, string ctxDataKey)
        {
            return GetCtxDataItems_Internal(ctxEvalData, ctxDataKey, m_CtxDataItems_LastOper);
        }   

        #endregion

        #region Key getter

        internal IEnumerable<string> GetAvailableKeys()
        {
            // Collects every key known to any of the five dictionaries, each key listed once.
            return m_CtxDataItems_Actual.Keys.Union(m_CtxDataItems_Old.Keys).Union(m_CtxDataItems_Added.Keys).Union(m_CtxDataItems_Removed.Keys).Union(m_CtxDataItems_LastOper.Keys).Distinct();
        }

        #endregion

        /// <summary>
        /// Builds new dictionaries and new lists for every key, so changing the copy leaves this
        /// instance untouched. The id strings themselves are immutable and shared.
        /// </summary>
        public GraphStateCtxItem Copy()
        {
            return new GraphStateCtxItem()
            {
                m_CtxDataItems_Actual = this.m_CtxDataItems_Actual.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList()),
                m_CtxDataItems_Old = this.m_CtxDataItems_Old.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList()),
                m_CtxDataItems_Added = this.m_CtxDataItems_Added.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList()),
                m_CtxDataItems_Removed = this.m_CtxDataItems_Removed.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList()),
                m_CtxDataItems_LastOper = this.m_CtxDataItems_LastOper.ToDictionary(x => x.Key, x => x.Value.Select(y => y).ToList())
            };
        }
    }
}
