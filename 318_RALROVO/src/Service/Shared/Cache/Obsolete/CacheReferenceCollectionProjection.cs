/*
 * Builds a lazily evaluated, keyed view over one or more CacheReferenceCollections at a fixed
 * version. Each item is projected with a translate function, and ids found in any exclusion
 * collection are left out. The From factories only store their inputs; the first query runs
 * EvaluateItemsIfNeeded, which fills a dictionary that later queries reuse. Because this is a
 * struct, that cached dictionary lives in the copy the query ran on, so copies taken before the
 * first query each evaluate on their own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RALROVO.Service.Shared.Cache.Obsolete
{
    [DebuggerDisplay("{DebuggerDisplay(),nq}")]
    public struct CacheReferenceCollectionProjection<TID, T, TProjection>
        where T : CacheNodeWithId<TID>
    {
        int? m_Version;
        IEnumerable<CacheReferenceCollection<TID, T>> m_ItemsToInclude;
        IEnumerable<CacheReferenceCollection<TID, T>>? m_ItemsToExclude;
        Func<T, int?, TProjection> m_Translate;
        Dictionary<TID, TProjection>? m_Items;
        
        public static CacheReferenceCollectionProjection<TID, T, TProjection> From(CacheReferenceCollection<TID, T> collection, int? version, Func<T, int?, TProjection> translate)
        {
            return new CacheReferenceCollectionProjection<TID, T, TProjection>()
            {
                m_ItemsToInclude = new[] { collection },
                m_Version = version,
                m_Translate = translate
            };
        }

        public static CacheReferenceCollectionProjection<TID, T, TProjection> From(IEnumerable<CacheReferenceCollection<TID, T>> collections, int? version, Func<T, int?, TProjection> translate)
        {
            return new CacheReferenceCollectionProjection<TID, T, TProjection>()
            {
                m_ItemsToInclude = collections,
                m_Version = version,
                m_Translate = translate
            };
        }

        public static CacheReferenceCollectionProjection<TID, T, TProjection> From(IEnumerable<CacheReferenceCollection<TID, T>> collectionsToInclude, IEnumerable<CacheReferenceCollection<TID, T>>? collectionsToExclude, int? version, Func<T, int?, TProjection> translate)
        {
            return new CacheReferenceCollectionProjection<TID, T, TProjection>()
            {
                m_ItemsToInclude = collectionsToInclude,
                m_ItemsToExclude = collectionsToExclude,                
                m_Version = version,
                m_Translate = translate
            };
        }

        /// <summary>
        /// Walks the include collections in order, and when an id appears in several, the
        /// projection from the first one is kept. Example: A holds {1,2}, B holds {2,3} and the
        /// exclusions hold {3}, giving keys 1 and 2, with 2 projected from A's item.
        /// </summary>
        void EvaluateItemsIfNeeded()
        {
            if(m_Items is null)
            {
                m_Items = new Dictionary<TID, TProjection>();    
                foreach(var col in m_ItemsToInclude)
                {
                    foreach(var item in col.GetItems(m_Version))
                    {
                        if (!IsItemToExclude(item.Key))
                        {
                            var projection = m_Translate(item.Value, m_Version);
                            if (!m_Items.ContainsKey(item.Key))
                                m_Items.Add(item.Key, projection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An id is excluded when any exclusion collection's set at the same version contains it. A
        /// collection with no set at that version excludes nothing.
        /// </summary>
        bool IsItemToExclude(TID id)
        {
            if (m_ItemsToExclude is not null)
            {
                foreach (var col in m_ItemsToExclude)
                {
                    if (col.GetIds_AsReadOnlySet(m_Version, default)?.Contains(id) ?? false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string DebuggerDisplay()
        {
            EvaluateItemsIfNeeded();
            return DebuggerUtils.DebuggerDisplay_CollectionItemsToString(m_Items!.Keys, 20);
        }

        public int Count()
        {
            EvaluateItemsIfNeeded();
            return m_Items!.Count;
        }

        public bool Contains(TID id)
        {
            EvaluateItemsIfNeeded();
            return m_Items!.ContainsKey(id);
        }

        public bool TryGetValue(TID id, out TProjection value)
        {
            EvaluateItemsIfNeeded();
            return m_Items!.TryGetValue(id, out value);
        }


        public IEnumerable<KeyValuePair<TID, TProjection>> GetItems()
        {
            EvaluateItemsIfNeeded();
            return m_Items!;
        }

        public IEnumerable<TProjection> GetValues()
        {
            EvaluateItemsIfNeeded();
            return m_Items!.Values;
        }

        /// <summary>
        /// Combines this view's values with the others through LINQ Union, which is deferred and
        /// drops duplicates by TProjection's default equality. Each other projection evaluates on
        /// its own copy.
        /// </summary>
        public IEnumerable<TProjection> GetValuesUnion(params CacheReferenceCollectionProjection<TID, T, TProjection>[] collections)
        {
            EvaluateItemsIfNeeded();
            IEnumerable<TProjection> result = m_Items!.Values;
            foreach(var col in collections)
                result = result.Union(col.GetValues());

            return result;
        }

    }
}
