/*
 * Keeps a versioned set of IDs that point into a CacheOriginCollection: the items live in the
 * source, and this node only tracks which IDs belong to it. The ID set sits in a child
 * CacheVersionedObject. Reads take an optional version and look up each ID in the source for that
 * same version, skipping IDs the source has no item for. Writes are copy-on-write: a pending set
 * is changed in place, otherwise a new set is built and passed to Set, so older versions keep
 * their sets. Commit, rollback and history clearing are forwarded to the ID set.
 */
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Cache
{
    [DebuggerDisplay("{DebuggerDisplay(),nq}")]
    public class CacheReferenceCollection<TID, T> : CacheNode where T : CacheNodeWithId<TID>
    {
        readonly CacheOriginCollection<TID, T> m_Source;
        readonly CacheVersionedObject<HashSet<TID>> m_Ids;

        public CacheReferenceCollection(CacheOriginCollection<TID, T> source)
        {
            if (source == null)
                throw new System.ArgumentNullException("Source for CacheReferenceCollection cannot be null!");
            m_Source = source;
            // The ref argument lets the helper fill the readonly m_Ids field from inside the
            // constructor.
            CreateAndAddChild(ref m_Ids, true);
        }

        /// <summary>
        /// Shows up to 20 IDs of the requested version's set in the debugger.
        /// </summary>
        public string DebuggerDisplay(int? version = null) => DebuggerUtils.DebuggerDisplay_CollectionItemsToString(m_Ids.Get(version), 20);

        public int Clear()
        {
            int oldCount = 0;

            var ids_version = m_Ids.GetVersionInfo();
            var ids = m_Ids.Get();
            // A pending set belongs only to the uncommitted change, so it is emptied in place and
            // needs no Set; oldCount stays 0 on this path.
            if (ids_version.IsPending == true)
            {
                ids.Clear();
            }
            else
            {
                oldCount = ids?.Count ?? 0;
                // For a committed set, the old count is recorded and a fresh empty set takes its
                // place, so the committed version keeps its members.
                ids = new HashSet<TID>();
            }

            if (ids_version.IsPending == false)
            {
                m_Ids.Set(ids);
            }

            return oldCount;
        }



        public void Set(HashSet<TID> newIds)
        {
            m_Ids.Set(newIds);
        }

        protected override bool CommitSelf(int version)
        {
            return m_Ids.Commit(version);
        }

        protected override void RollbackSelf()
        {
            m_Ids.Rollback();
        }

        protected override int ClearSelf(int firstVersionToKeep)
        {
            return m_Ids.Clear(firstVersionToKeep);
        }

        protected override int ClearKeepOnlyLastVersionAndResetSelf(int resetToVersion)
        {
            return m_Ids.ClearKeepOnlyLastVersionAndReset(resetToVersion);
        }

        /// <summary>
        /// Returns false without writing when the ID is already present; otherwise adds it and
        /// returns true.
        /// </summary>
        public bool Add(in TID id)
        {
            var ids_version = m_Ids.GetVersionInfo();
            var ids = m_Ids.Get();
            if (ids?.Contains(id) == true)
                return false;

            // Pending data can be changed in place because no committed version shares this set.
            if (ids_version.IsPending == true)
            {
                ids.Add(id);
            }
            else
            {
                // With no set yet, a new one is started, so the first Add turns a null set into a
                // one-element set.
                if (ids == null)
                    ids = new HashSet<TID>();
                else
                    ids = new HashSet<TID>(ids); // Important to copy to new set so that we don't touch the HashSet in the old version!

                ids.Add(id);
                m_Ids.Set(ids);
            }
            return true;
        }

        public bool Remove(in TID id)
        {
            var ids_version = m_Ids.GetVersionInfo();
            var ids = m_Ids.Get();
            // A null set or a missing ID returns false, so nothing is written and no new set is
            // stored.
            if (ids?.Contains(id) != true)
                return false;

            if (ids_version.IsPending == true)
            {
                ids.Remove(id);
            }
            else
            {
                if (ids == null)
                    ids = new HashSet<TID>();
                else
                    ids = new HashSet<TID>(ids); // Important to copy to new set so that we don't touch the HashSet in the old version!

                ids.Remove(id);
                m_Ids.Set(ids);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the set, keeping only IDs whose source item exists and fails the predicate, so
        /// IDs with no source item are dropped too. A new set is always built, so a pending set is
        /// not mutated here. Set is called only when at least one ID went away. Example: IDs
        /// {1,2,3}, item 2 missing, predicate true for 3, result {1}, Set is called.
        /// </summary>
        public void RemoveAll(System.Func<T, bool> predicate)
        {
            var ids = m_Ids.Get();
            if (ids != null)
            {
                HashSet<TID> result = new HashSet<TID>();
                foreach (var id in ids)
                {
                    var item = m_Source.GetItemVersion(id, null);
                    if (item != null && !predicate(item))
                    {
                        result.Add(id);
                    }
                }

                if (ids.Count != result.Count)
                {
                    m_Ids.Set(result);
                }
            }
        }

        public bool Contains(in TID id, int? version)
        {
            return m_Ids.Get(version)?.Contains(id) ?? false;
        }

        public bool ContainsAny(HashSet<TID> ids, int? version)
        {
            if (ids == null || ids.Count == 0)
                return false;

            var localIds = m_Ids.Get(version);
            if (localIds == null || localIds.Count == 0)
                return false;

            // Scans the smaller set and probes the other: with 3 local IDs and 100 given IDs, only
            // the 3 local IDs are looked up.
            if (localIds.Count < ids.Count)
                return localIds.Count(o => ids.Contains(o)) > 0;

            return ids.Count(o => localIds.Contains(o)) > 0;
        }

        /// <summary>
        /// Succeeds only when the ID is in this set for the version and the source also has an item
        /// for it at that version; otherwise item stays null.
        /// </summary>
        public bool TryGet(TID id, int? version, out T item)
        {
            item = null;
            if (Contains(id, version))
            {
                item = m_Source.GetItemVersion(id, version);
            }
            return item != null;
        }

        /// <summary>
        /// Uses the same checks as TryGet, then runs translate on the found item with the version.
        /// Translate is not called when the lookup fails, and item is then default.
        /// </summary>
        public bool TryGetTranslated<R>(in TID id, int? version, System.Func<T, int?, R> translate, out R item)
        {
            if (Contains(id, version))
            {
                var orig = m_Source.GetItemVersion(id, version);
                if (orig != null)
                {
                    item = translate(orig, version);
                    return true;
                }
            }
            item = default;
            return false;
        }

        public bool IsEmpty(int? version)
        {
            var ids = m_Ids.Get(version);
            return ids == null || ids.Count == 0;
        }

        /// <summary>
        /// Returns defaultValue only when there is no set at all; an empty set still gives a
        /// wrapper.
        /// </summary>
        public RalrovoReadOnlyHashSet<TID> GetIds_AsReadOnlySet(int? version, RalrovoReadOnlyHashSet<TID> defaultValue)
        {
            var ids = m_Ids.Get(version);
            if (ids != null)
            {
                return new RalrovoReadOnlyHashSet<TID>(ids);
            }
            return defaultValue;
        }

        /// <summary>
        /// The copy lets callers change the result without touching any version's set; defaultValue
        /// is returned only when there is no set.
        /// </summary>
        public HashSet<TID> GetIds_AsCopy(int? version, HashSet<TID> defaultValue)
        {
            var ids = m_Ids.Get(version);
            if (ids != null)
            {
                return new HashSet<TID>(ids);
            }
            return defaultValue;
        }

        /// <summary>
        /// The iterator is lazy, so the ID set is read when enumeration begins, not when the method
        /// is called. IDs in ignoreIds are skipped, and so are IDs with no source item for the
        /// version.
        /// </summary>
        public IEnumerable<KeyValuePair<TID, T>> GetItems(int? version, HashSet<TID> ignoreIds = null)
        {
            var ids = m_Ids.Get(version);
            if (ids != null)
            {
                foreach (TID id in (ignoreIds != null ? ids.Except(ignoreIds) : ids))
                {
                    var item = m_Source.GetItemVersion(id, version);
                    if (item != null)
                    {
                        yield return new KeyValuePair<TID, T>(id, item);
                    }
                }
            }
        }

        public IEnumerable<T> GetValues(int? version)
        {
            var ids = m_Ids.Get(version);
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    var item = m_Source.GetItemVersion(id, version);
                    if (item != null)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// This expects that all items have a type that is castable to given type. Use this only in cases when you are sure.
        /// </summary>
        public IEnumerable<TBase> GetValuesAs<TBase>(int? version)
        {
            var ids = m_Ids.Get(version);
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    var item = m_Source.GetItemVersion(id, version);
                    if (item != null)
                    {
                        // The cast goes through object, so an item that is not a TBase throws
                        // InvalidCastException during enumeration.
                        yield return (TBase)(object)item;
                    }
                }
            }
        }

        /// <summary>
        /// The source does lookup and translation in one call; IDs for which it returns false are
        /// skipped.
        /// </summary>
        public IEnumerable<KeyValuePair<TID, R>> GetItemsTranslated<R>(int? version, System.Func<T, int?, R> translate, IRalrovoReadOnlySet<TID> ignoreIds = null)
        {
            var ids = m_Ids.Get(version);
            if (ids != null)
            {
                foreach (TID id in (ignoreIds != null ? ids.Except(ignoreIds) : ids))
                {
                    if (m_Source.GetItemVersionTranslated(id, version, translate, out R item))
                    {
                        yield return new KeyValuePair<TID, R>(id, item);
                    }
                }
            }
        }
    }
}
