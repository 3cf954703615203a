/*
 * Builds a read-only, translated view of the items referenced by one or more
 * CacheReferenceCollections at a single version. The From factories only store their inputs. The
 * first query calls EvaluateItemsIfNeeded, which walks each included collection, drops IDs found
 * in any excluded collection, translates the rest and caches them by ID. Later queries read that
 * cache, so the view does not follow changes made after evaluation. Because this is a struct, the
 * cache lives in the copy a method runs on, and a copy taken before the first query evaluates
 * again on its own.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RALROVO.Service.Shared.Cache
{
    [DebuggerDisplay("{DebuggerDisplay(),nq}")]
    public struct CacheReferenceCollectionProjection<TID, T, TProjection> where T : CacheNodeWithId<TID>
    {
        int? m_Version;
        IEnumerable<CacheReferenceCollection<TID, T>> m_ItemsToInclude;
        IEnumerable<CacheReferenceCollection<TID, T>> m_ItemsToExclude;
        System.Func<T, int?, TProjection> m_Translate;
        /// <summary>
        /// Null until the first evaluation, and it also serves as the flag that evaluation has run.
        /// </summary>
        Dictionary<TID, TProjection> m_Items;

        public static CacheReferenceCollectionProjection<TID, T, TProjection> From(CacheReferenceCollection<TID, T> collection, int? version, System.Func<T, int?, TProjection> translate)
        {
            return new CacheReferenceCollectionProjection<TID, T, TProjection>
            {
                m_ItemsToInclude = new InIList<CacheReferenceCollection<TID, T>>(collection),
                m_Version = version,
                m_Translate = translate
            };
        }

        public static CacheReferenceCollectionProjection<TID, T, TProjection> From(IEnumerable<CacheReferenceCollection<TID, T>> collections, int? version, System.Func<T, int?, TProjection> translate)
        {
            return new CacheReferenceCollectionProjection<TID, T, TProjection>
            {
                m_ItemsToInclude = collections,
                m_Version = version,
                m_Translate = translate
            };
        }

        /// <summary>
        /// Exclusion is by ID: an item is left out when its ID is in any exclude collection's set
        /// at the same version, whether or not that collection's source has the item.
        /// </summary>
        public static CacheReferenceCollectionProjection<TID, T, TProjection> From(IEnumerable<CacheReferenceCollection<TID, T>> collectionsToInclude, IEnumerable<CacheReferenceCollection<TID, T>> collectionsToExclude, int? version, System.Func<T, int?, TProjection> translate)
        {
            return new CacheReferenceCollectionProjection<TID, T, TProjection>
            {
                m_ItemsToInclude = collectionsToInclude,
                m_ItemsToExclude = collectionsToExclude,
                m_Version = version,
                m_Translate = translate
            };
        }

        void EvaluateItemsIfNeeded()
        {
            if (m_Items == null)
            {
                m_Items = new Dictionary<TID, TProjection>();
                foreach (var itemsCollection in m_ItemsToInclude)
                {
                    foreach (var item in itemsCollection.GetItems(m_Version))
                    {
                        if (!IsItemToExclude(item.Key))
                        {
                            // Translate runs before the duplicate check, so it is also called for
                            // IDs already taken. When collections share an ID, the translation
                            // from the first included collection is the one kept.
                            var translatedItem = m_Translate(item.Value, m_Version);
                            if (!m_Items.ContainsKey(item.Key))
                            {
                                m_Items.Add(item.Key, translatedItem);
                            }
                        }
                    }
                }
            }
        }

        bool IsItemToExclude(TID id)
        {
            if (m_ItemsToExclude != null)
            {
                foreach (var itemsCollection in m_ItemsToExclude)
                {
                    // A collection with no ID set at this version excludes nothing.
                    if (itemsCollection.GetIds_AsReadOnlySet(m_Version, null)?.Contains(id) ?? false)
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
            return DebuggerUtils.DebuggerDisplay_CollectionItemsToString(m_Items.Keys, 20);
        }

        public int Count()
        {
            EvaluateItemsIfNeeded();
            return m_Items.Count;
        }

        public bool Contains(TID id)
        {
            EvaluateItemsIfNeeded();
            return m_Items.ContainsKey(id);
        }

        public bool TryGetValue(TID id, out TProjection value)
        {
            EvaluateItemsIfNeeded();
            return m_Items.TryGetValue(id, out value);
        }

        /// <summary>
        /// Returns the cached dictionary itself, not a copy.
        /// </summary>
        public IEnumerable<KeyValuePair<TID, TProjection>> GetItems()
        {
            EvaluateItemsIfNeeded();
            return m_Items;
        }

        public IEnumerable<TProjection> GetValues()
        {
            EvaluateItemsIfNeeded();
            return m_Items.Values;
        }

        /// <summary>
        /// Union is deferred and removes duplicates by the equality of TProjection, so equal
        /// projections from different IDs appear only once.
        /// </summary>
        public IEnumerable<TProjection> GetValuesUnion(params CacheReferenceCollectionProjection<TID, T, TProjection>[] collections)
        {
            EvaluateItemsIfNeeded();
            IEnumerable<TProjection> enumerable = m_Items.Values;
            foreach (var collection in collections)
            {
                enumerable = enumerable.Union(collection.GetValues());
            }
            return enumerable;
        }
    }
}
