/*
 * Keeps a versioned set of ids that point into a CacheOriginCollection, and resolves those ids to
 * items when they are read. The id set lives in a CacheVersionedObject, so writes stage a pending
 * set, and the commit, rollback and clear overrides forward to it. Writes follow copy-on-write:
 * with nothing pending, they copy the current set, change the copy and Set it, so sets already
 * committed stay unchanged. While a change is pending, they edit the pending set in place. Reads
 * take a version, where null means the newest data including anything pending, and items are
 * looked up in the source at that same version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RALROVO.Service.Shared.Cache.Obsolete
{
    [DebuggerDisplay("{DebuggerDisplay(),nq}")]
    public class CacheReferenceCollection<TID, T> : CacheNode where T : CacheNodeWithId<TID>
    {
        readonly CacheOriginCollection<TID, T> m_Source;
        readonly CacheVersionedObject<HashSet<TID>> m_Ids;

        public CacheReferenceCollection(CacheOriginCollection<TID, T> source)
        {
            source = source ?? throw new ArgumentNullException("Source for CacheReferenceCollection cannot be null!");
            m_Source = source;
            // Every other member calls m_Ids without a null check, so they rely on
            // CreateAndAddChild filling it here.
            CreateAndAddChild(ref m_Ids);
        }

        public string DebuggerDisplay(int? version = default)
        {
            return DebuggerUtils.DebuggerDisplay_CollectionItemsToString(m_Ids.Get(version, null), 20);
        }

        /// <summary>
        /// Empties the newest id set. With a change pending, it clears that set in place and
        /// returns 0. Otherwise it stages a fresh empty set and returns how many ids the previous
        /// newest set held, e.g. 3 for {1,2,3}.
        /// </summary>
        public int Clear()
        {
            int count = 0;
            var versionInfo = m_Ids.GetVersionInfo();
            var ids = m_Ids.Get(null, null);
            if (versionInfo.IsPending)
            {
                ids!.Clear();
            }
            else
            {
                count = ids?.Count ?? 0; 
                ids = new HashSet<TID>();
            }

            if (!versionInfo.IsPending)
                m_Ids.Set(ids);

            return count;
        }

        /// <summary>
        /// Stages newIds as the pending set without copying it, so later in-place edits by Add or
        /// Remove while still pending change this same instance.
        /// </summary>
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
        /// Returns false, staging nothing, when the id is already in the newest set. A null set
        /// counts as empty and is replaced by a new set holding just this id.
        /// </summary>
        public bool Add(in TID id)
        {
            var versionInfo = m_Ids.GetVersionInfo();
            var ids = m_Ids.Get(null, null);

            if (ids?.Contains(id) == true) return false;

            if (versionInfo.IsPending)
            {
                ids!.Add(id);
            }
            else
            {
                if (ids == null)
                    ids = new HashSet<TID>();
                else
                    ids = new HashSet<TID>(ids);
                ids.Add(id);
                m_Ids.Set(ids);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the id is absent or no set exists yet. Otherwise it removes the id
        /// from the pending set in place, or from a staged copy of the committed set.
        /// </summary>
        public bool Remove(in TID id)
        {
            var versionInfo = m_Ids.GetVersionInfo();
            var ids = m_Ids.Get(null, null);

            if (ids?.Contains(id) != true) return false;
            if (versionInfo.IsPending)
            {
                ids!.Remove(id);
            }
            else
            {
                if (ids == null)
                    ids = new HashSet<TID>();
                else
                    ids = new HashSet<TID>(ids);
                ids.Remove(id);
                m_Ids.Set(ids);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the newest set, keeping an id only when its item still resolves in the source
        /// and predicate returns false for it, so ids whose item is missing are dropped too. A new
        /// set is staged only when the count changed, e.g. {1,2,3} where item 2 matches becomes
        /// {1,3}.
        /// </summary>
        public void RemoveAll(Func<T, bool> predicate)
        {
            var ids = m_Ids.Get(null, null);
            if (ids != null)
            {
                var newIds = new HashSet<TID>();
                foreach (var id in ids)
                {
                    var obj = m_Source.GetItemVersion(id);
                    if (obj is not null && !predicate(obj))
                        newIds.Add(id);
                }

                if (ids.Count != newIds.Count)
                    m_Ids.Set(newIds);
            }
        }

        public bool Contains(in TID id, int? version)
        {
            return m_Ids.Get(version, null)?.Contains(id) ?? false;
        }

        /// <summary>
        /// Scans whichever set is smaller and probes the other, e.g. 2 local ids against 100
        /// requested ones costs 2 lookups. Null or empty input on either side gives false.
        /// </summary>
        public bool ContainsAny(HashSet<TID>? ids, int? version)
        {
            if (ids == null || ids.Count == 0) return false;

            var localIds = m_Ids.Get(version, null);
            if(localIds == null || localIds.Count == 0) return false;

            if (localIds.Count < ids.Count)
                return localIds.Count(o => ids.Contains(o)) > 0;
            else
                return ids.Count(o => localIds.Contains(o)) > 0;
        }

        public bool TryGet(TID id, int? version, out T? item)
        {
            item = default;
            if (Contains(in id, version))
                item = m_Source.GetItemVersion(id, version);

            return item is not null;
        }

        public bool TryGetTranslated<R>(in TID id, int? version, Func<T, int?, R> translate, out R? item)
        {
            if (Contains(in id, version))
            {
                var orig = m_Source.GetItemVersion(id, version);
                if(orig is not null) 
                {
                    item = translate(orig, version);
                    return true;
                }
            }
            item = default;
            return false;
        }

        public bool IsEmpty(int ?version) 
        {
            var ids = m_Ids.Get(version, null);
            return ids == null || ids.Count == 0;
        }

        /// <summary>
        /// Wraps the stored set itself rather than a copy, so the result shows later in-place edits
        /// of a pending set. defaultValue comes back when no set exists at that version.
        /// </summary>
        public RalrovoReadOnlyHashSet<TID> GetIds_AsReadOnlySet(int? version, RalrovoReadOnlyHashSet<TID> defaultValue)
        {
            var ids = m_Ids.Get(version, null);
            if(ids is not null)
            {
                return new RalrovoReadOnlyHashSet<TID>(ids);
            }
            return defaultValue;
        }

        public HashSet<TID> GetIds_AsCopy(int? version, HashSet<TID> defaultValue)
        {
            var ids = m_Ids.Get(version, null);
            if (ids is not null)
            {
                return new HashSet<TID>(ids);
            }
            return defaultValue;
        }

        /// <summary>
        /// Deferred: the id set is read when enumeration starts, ids in ignoreIds are skipped, and
        /// ids whose item does not resolve at that version are left out.
        /// </summary>
        public IEnumerable<KeyValuePair<TID, T>> GetItems(int? version, HashSet<TID>? ignoreIds = default)
        {
            var ids = m_Ids.Get(version, null);
            if (ids is not null)
            {
                IEnumerable<TID> items;
                if (ignoreIds is not null)
                    items = ids.Except(ignoreIds);
                else
                    items = ids;

                foreach (var id in items)
                {
                    var obj = m_Source.GetItemVersion(id, version);
                    if (obj is not null)
                        yield return new KeyValuePair<TID, T>(id, obj);
                }
            }
        }

        public IEnumerable<T> GetValues(int? version)
        {
            var ids = m_Ids.Get(version, null);
            if (ids is not null)
            {
                foreach (var id in ids)
                {
                    var obj = m_Source.GetItemVersion(id, version);
                    if (obj is not null)
                        yield return obj;
                }
            }
        }

        /// <summary>
        /// Each item is cast through object, so a T that is not a TBase throws InvalidCastException
        /// during enumeration.
        /// </summary>
        public IEnumerable<TBase> GetValuesAs<TBase>(int? version)
        {
            var ids = m_Ids.Get(version, null);
            if (ids is not null)
            {
                foreach (var id in ids)
                {
                    var obj = m_Source.GetItemVersion(id, version);
                    if (obj is not null)
                        yield return (TBase)(object)obj;
                }
            }
        }

        /// <summary>
        /// Yields only the ids for which the source's GetItemVersionTranslated reports success,
        /// each paired with its translated value.
        /// </summary>
        public IEnumerable<KeyValuePair<TID, R>> GetItemsTranslated<R>(int? version, Func<T, int?, R> translate, IRalrovoReadOnlySet<TID>? ignoreIds = default)
        {
            var ids = m_Ids.Get(version, null);
            if (ids is not null)
            {
                IEnumerable<TID> items;
                if (ignoreIds is not null)
                    items = ids.Except(ignoreIds);
                else
                    items = ids;

                foreach (var id in items)
                {
                    if (m_Source.GetItemVersionTranslated(id, version, translate, out R? result))
                        yield return new KeyValuePair<TID, R>(id, result!);
                }
            }
        }
    }
}
