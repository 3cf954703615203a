/*
 * Maps a target object and an index to a key or record object, kept in one process-wide weak
 * dictionary. TupleKey holds its target strongly until the entry is added to the map. It then
 * switches to a WeakReference, so the map does not keep the target alive. Its hash is fixed at
 * construction, so the hash stays the same after the target is collected. GetCreate and
 * GetCreateRecord both look up, call a factory on a miss, and fall back to the stored entry when
 * another thread adds the same key first. Each call may trigger a purge of collected entries, at
 * most about once per 15 seconds.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using RALROVO.Core.Collections;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    #region Tuple key

    // klúče pre KeyManager, klúčom je dvojica ScopeScopeObject -> hash(Target) s indexom ktorý je objektom implementujúcim Equals a GetHashCode
    public class TupleKey : IEquatable<TupleKey>, IWeakReferenceProvider
    {
        /// <summary>
        /// Holds either the target itself or a WeakReference to it, never both.
        /// </summary>
        private object m_TargetOrWeakTarget;
        /// <summary>
        /// Computed once, so the key can still be found by hash after its target has died.
        /// </summary>
        private readonly int m_Hashcode;
        public readonly object Index;

        protected object TargetOrWeakTarget
        {
            get
            {
                return m_TargetOrWeakTarget;
            }
        }

        /// <summary>
        /// Reading this property converts the key to hold its target weakly, as a side effect.
        /// </summary>
        public WeakReference WeakTarget
        {
            get
            {
                return SetWeakTarget();
            }
        }

        /// <summary>
        /// Returns null once a weakly held target has been collected.
        /// </summary>
        public object Target
        {
            get
            {
                var x = m_TargetOrWeakTarget;
                return x is WeakReference ? (x as WeakReference).Target : x;
            }
        }

        protected internal TupleKey(object target, object keyindex)
        {
            if (target == null)
            {
                throw new ArgumentNullException();
            }

            if (keyindex == null)
            {
                throw new ArgumentNullException();
            }

            m_TargetOrWeakTarget = target;
            // The hash is the XOR of both hashes. For example, a target hash of 6 and an index
            // hash of 3 give 5.
            m_Hashcode = target.GetHashCode() ^ keyindex.GetHashCode();
            Index = keyindex;
        }

        protected internal TupleKey(TupleKey tk)
        {
            if (tk == null)
            {
                throw new ArgumentNullException();
            }

            // Copies the current holder, so a copy made after the switch shares the same
            // WeakReference.
            m_TargetOrWeakTarget = tk.m_TargetOrWeakTarget;
            m_Hashcode = tk.m_Hashcode;
            Index = tk.Index;
        }

        /// <summary>
        /// The CompareExchange swaps the holder only if it still holds the original target. If
        /// another thread swapped it first, its WeakReference stays in the field, and this call
        /// returns a separate WeakReference to the same target.
        /// </summary>
        protected internal WeakReference SetWeakTarget()
        {
            var target = m_TargetOrWeakTarget;
            if (target is WeakReference)
            {
                return target as WeakReference;
            }

            var weakRef = new WeakReference(target);
            Interlocked.CompareExchange(
                ref m_TargetOrWeakTarget,
                weakRef,
                target);
            return weakRef;
        }

        /// <summary>
        /// Vrátí hashovací kód aktuální instance TupleKey objektu
        /// </summary>
        /// <returns>Hashovací kód</returns>
        public sealed override int GetHashCode()
        {
            return m_Hashcode;
        }

        /// <summary>
        /// Testuje zda je boxovaný TupleKey roven této intanci
        /// </summary>
        /// <param name="obj">Objekt k otestování</param>
        /// <returns>true pokud se rovnají, false pokud se nerovnají</returns>
        public sealed override bool Equals(object obj)
        {
            return obj is TupleKey && Equals((TupleKey)obj);
        }

        /// <summary>
        /// Testuje zda je zadaný TupleKey objekt roven této intanci
        /// </summary>
        /// <param name="other">Objekt k otestování</param>
        /// <returns>true pokud se rovnají, false pokud se nerovnají</returns>
        public bool Equals(TupleKey other)
        {
            if (other == null)
            {
                return false;
            }

            var target = Target;
            var otarget = other.Target;

            var ttw = m_TargetOrWeakTarget;
            var otw = other.m_TargetOrWeakTarget;
            // Keys are equal when they share a hash and an equal Index, and either share the same
            // holder or both have live targets that are Equal. Two keys with collected targets
            // therefore match only if they share a holder.
            return ReferenceEquals(other, this) || (other.GetHashCode() == GetHashCode() && Equals(other.Index, Index) && (ttw == otw || (target != null && otarget != null && Equals(otarget, target))));
        }

        /// <summary>
        /// A strongly held target counts as alive whenever it is non-null.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                var x = m_TargetOrWeakTarget;
                return x is WeakReference ? (x as WeakReference).IsAlive : x != null;
            }
        }
    }

    #endregion

    #region Base record for Manager

    /// <summary>
    /// Key is assigned by GetCreateRecord after the record factory returns and before the record is
    /// stored.
    /// </summary>
    public abstract class KeyManagerRecord<Tkey>
    {
        public Tkey Key { get; internal set; }

        protected KeyManagerRecord() { }
    }

    internal class KeyManagerPropertyRecord : KeyManagerRecord<PropertyKey>
    {
        public object StateCache;
        /// <summary>
        /// Starts as UnsetValue, so an unassigned record can be told apart from one holding null.
        /// </summary>
        public object Value = PropertyDefinitionBase.UnsetValue;
    }

    #endregion

    [DebuggerDisplay("keymanager, Stat = {Statistics}")]
    public static class KeyManager
    {
        internal static readonly WeakReclaimableDictionary<TupleKey, object> m_KeyMap = new WeakReclaimableDictionary<TupleKey, object>();
        private static long m_LastPurgeTime = 0;
        private static long m_LastPurgeKey = 0;
        private static long m_PurgeKey = 0;
        /// <summary>
        /// Purge interval of 15 seconds, expressed in ticks.
        /// </summary>
        private static long m_PurgeTimeDelta = TimeSpan.FromSeconds(15).Ticks;

        /// <summary>
        /// Once the interval has passed, each caller bumps m_PurgeKey and tries to move
        /// m_LastPurgeKey from the value it read. A caller that finds it unchanged records the time
        /// and purges; a caller that loses that race skips the purge.
        /// </summary>
        private static void TryPurgeCollected()
        {
            var llptime = Interlocked.Read(ref m_LastPurgeTime);
            var timestamp = DateTime.UtcNow.Ticks;
            if (timestamp > llptime + m_PurgeTimeDelta)
            {
                var purgekey = Interlocked.Increment(ref m_PurgeKey);
                var llpkey = Interlocked.Read(ref m_LastPurgeKey);
                if (Interlocked.CompareExchange(ref m_LastPurgeKey, purgekey, llpkey) == llpkey)
                {
                    Interlocked.Exchange(ref m_LastPurgeTime, timestamp);
                    m_KeyMap.PurgeCollected();
                }
            }
        }

        /// <summary>
        /// Purges right away, ignoring the interval and its argument, and returns true only if the
        /// entry count dropped.
        /// </summary>
        public static bool TryPurgeCollected(object nothing)
        {
            var memtotl = m_KeyMap.Count;
            m_KeyMap.PurgeCollected();
            var memtotln = m_KeyMap.Count;
            return memtotl > memtotln;
        }

        /// <summary>
        /// Counts the entries per Index and returns the groups in ascending order of count.
        /// </summary>
        public static object Statistics
        {
            get
            {
                var stats = from k in m_KeyMap.ToArray()
                            group k by k.Key.Index into r
                            select new
                            {
                                key = r.Key,
                                count = r.Count()
                            };

                return stats.OrderBy(x => x.count).ToArray();
            }
        }

        /// <summary>
        /// weak reference strong key
        /// </summary>
        public static WeakReferenceKey<T> GetCreateWeakRefKey<T>(T target)
           where T : class
        {
            return new WeakReferenceKey<T>(target);
        }

        public static WeakReference GetCreateWeakRef(object target)
        {
            return new WeakReference(target);
        }

        /// <summary>
        /// A lookup hit returns the stored key, unwrapping the Key of a stored record. On a miss,
        /// the factory runs. If it returns a TupleKey, that object becomes the map key itself.
        /// </summary>
        public static Tkey GetCreate<Tkey>(object o, object keyindex, Func<TupleKey, Tkey> keyfactory)
            where Tkey : class
        {
            TryPurgeCollected();
            object record;
            var tk = new TupleKey(o, keyindex);
            if (!m_KeyMap.TryGetValue(tk, out record))
            {
                record = keyfactory(tk);
                if (record is TupleKey)
                {
                    tk = record as TupleKey;
                }

                // TryAdd fails when another thread stored the same key first; that stored entry is
                // then returned instead of the new one.
                if (!m_KeyMap.TryAdd(tk, record))
                {
                    record = m_KeyMap[tk];
                    if (record is KeyManagerRecord<Tkey>)
                    {
                        record = (record as KeyManagerRecord<Tkey>).Key;
                    }
                }
                else
                {
                    // set weakpointer
                    tk.SetWeakTarget();
                }

                return (Tkey)record;
            }

            if (record is KeyManagerRecord<Tkey>)
            {
                record = (record as KeyManagerRecord<Tkey>).Key;
            }

            return (Tkey)record;
        }

        /// <summary>
        /// Works like GetCreate, but stores a record built by recordFactory with its Key already
        /// set. A record that loses an insert race is discarded.
        /// </summary>
        public static Trecord GetCreateRecord<Tkey, Trecord>(object o, object keyindex, Func<TupleKey, Tkey> keyfactory, Func<TupleKey, Tkey, Trecord> recordFactory)
            where Tkey : class
            where Trecord : KeyManagerRecord<Tkey>
        {
            TryPurgeCollected();
            object record;
            var tk = new TupleKey(o, keyindex);
            if (!m_KeyMap.TryGetValue(tk, out record))
            {
                var k = keyfactory(tk);
                if (k is TupleKey)
                {
                    tk = k as TupleKey;
                }

                var r = recordFactory(tk, k);
                r.Key = k;

                if (!m_KeyMap.TryAdd(tk, r))
                {
                    r = (Trecord)m_KeyMap[tk];
                }
                else
                {
                    // set weakpointer
                    tk.SetWeakTarget();
                }

                return r;
            }

            // The cast requires the stored entry to be a Trecord, so each target and index pair
            // must be used with a single record type.
            return (Trecord)record;
        }
    }
}
