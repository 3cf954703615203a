using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Keyed by Registration, so entries hold referrers only weakly.
    /// </summary>
    class ReferenceHolder : WeakCacheBase<IDeferredReference, Registration>
    {
        protected override Registration CreateKey(IDeferredReference value, Int32 hash)
        {
            return new Registration(value, hash);
        }
    }

    class ReferenceUpdater
    {
        public Func<Object> Initializer;
        public Action<Object, Object, IEnumerable<Object> /*resolvedReferences*/> Updater;

        public ReferenceUpdater(Func<Object> initializer, Action<Object, Object, IEnumerable<Object>> updater)
        {
            this.Initializer = initializer;
            this.Updater = updater;
        }
    }

    /// <summary>
    /// Slot 0 holds the referred object; later slots hold weak refs to referrers. The hash is fixed
    /// at creation so the entry stays in its bucket after targets die.
    /// </summary>
    class Registration : IWeakReferenceComparable<IDeferredReference>, IWeakReferenceProvider
    {
        public Registration(IDeferredReference value, Int32 hash)
        {
            this.m_Items = new WeakReference[2];
            this.m_Items[m_Count++] = value.AsWeakRef();
            this.m_Hash = hash;
        }

        private WeakReference[] m_Items;

        /// <summary>
        /// Number of weak refs in this registration
        /// </summary>
        private Int32 m_Count;

        /// <summary>
        /// Hash value of the referred object.
        /// </summary>
        private Int32 m_Hash;

        bool IWeakReferenceProvider.IsAlive
        {
            get
            {
                lock (this)
                {
                    for (var i = 0; i < m_Count; i++)
                    {
                        // A live entry found past slot 0 is moved into slot 0, because Add checks
                        // slot 0 against the expected target.
                        if (m_Items[i]?.IsAlive == true)
                        {
                            if (i > 0)
                            {
                                m_Items[0] = m_Items[i];
                                m_Items[i] = null;
                            }
                            return true;
                        }
                    }
                    // With no live reference left, the count drops to zero so Recycle can reuse
                    // the entry.
                    m_Count = 0;
                    return false;
                }
            }
        }

        public Object GetTarget()
        {
            IDeferredReference instance;
            TryGetTarget(out instance);
            return instance;
        }

        public Boolean TryGetTarget(out IDeferredReference result)
        {
            lock (this)
            {
                result = null;
                for (var i = 0; i < m_Count; i++)
                {
                    if (m_Items[i] != null)
                    {
                        result = (IDeferredReference)m_Items[i].Target;
                        if (result != null)
                        {
                            if (i > 0)
                            {
                                m_Items[0] = m_Items[i];
                                m_Items[i] = null;
                            }
                            return true;
                        }
                    }
                }
                m_Count = 0;
                return false;
            }
        }

        Boolean IWeakReferenceComparable<IDeferredReference>.TryEquals(IDeferredReference target, out IDeferredReference ownTarget)
        {
            lock (this)
            {
                // A dead entry is reused for the new target, which then becomes the owner the
                // caller receives.
                if (!TryGetTarget(out ownTarget))
                {
                    // the old object is dead, recycle the entry
                    Recycle_NeedsLock(target);
                    ownTarget = target;
                    return true;
                }
                if (target.Equals(ownTarget)) // reference equals is already implicitly done by TryEquals, but not 100% obvious and we should stick to .Equals contract anyway
                    return true;
            }
            ownTarget = null;
            return false;
        }

        private void Recycle_NeedsLock(IDeferredReference newTarget)
        {
            // all other items should be dead. sanity check:
            if (m_Count != 0) ThrowHelper_SanityCheck();
            // After recycling, the count is exactly one and the new target sits in slot 0.
            m_Items[m_Count++] = newTarget.AsWeakRef();
        }

        /// <summary>
        /// Add a referrer
        /// </summary>
        /// <param name="item">Item to add as a referrer</param>
        /// <param name="sanityCheck">Item to add as a referrer will be checked against this parameter</param>
        public void Add(IDeferredReference item, IDeferredReference sanityCheck)
        {
            lock (this)
            {
                // Slot 0 must still refer to sanityCheck, otherwise the entry belongs to another
                // object and an exception is thrown.
                if (m_Items[0].Target != sanityCheck)
                    ThrowHelper_SanityCheck();

                // When the array is full, a dead referrer slot is reused before growing; slot 0 is
                // never replaced.
                if (m_Count == m_Items.Length)
                {
                    for (var i = 1; i < m_Count; i++)
                    {
                        if (m_Items[i] != null && !m_Items[i].IsAlive)
                        {
                            m_Items[i] = item.AsWeakRef();
                            return;
                        }
                    }
                    Grow_NeedsLock();
                }
                m_Items[m_Count++] = item.AsWeakRef();
            }
        }

        private static void ThrowHelper_SanityCheck()
        {
            throw new NullReferenceException();
        }

        private void Grow_NeedsLock()
        {
            // Doubles the capacity: 2 becomes 4, then 8. It is capped below the array limit but
            // always leaves room for at least one more item.
            var newCapacity = m_Items.Length == 0 ? 2 : (int)m_Items.Length * 2;

            if ((uint)newCapacity > 0x7fefffff)
                newCapacity = 0x7fefffff;

            if (newCapacity < m_Count + 1)
                newCapacity = m_Count + 1;

            if (m_Items.Length != newCapacity)
            {
                var newItems = new WeakReference[newCapacity];
                if (m_Count > 0)
                    Array.Copy(m_Items, 0, newItems, 0, m_Count);
                m_Items = newItems;
            }
        }

        /// <summary>
        /// Returns the hash stored at creation, not one computed from the target, so it stays
        /// stable when the target dies.
        /// </summary>
        public override int GetHashCode()
        {
            return m_Hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            // hashing & GetHashCode contract says that we only get here if
            // 1) we are in the same bucket, and
            // 2) other.GetHashCode() == this.GetHashCode()

            if (obj is IDeferredReference otherRef)
            {
                // do the full comparison only if we can get reference to an alive object
                if (TryGetTarget(out var thisRef) && thisRef.Equals(otherRef))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds live targets to the buffer in slot order and compacts dead or null slots out. For
        /// example, with four slots where slots 1 and 2 are dead, slot 3 moves to slot 1 and the
        /// count becomes 2.
        /// </summary>
        internal void SnapshotToBuffer(IList<Object> buffer)
        {
            lock (this)
            {
                if (m_Count > 0)
                {
                    int dead = 0;

                    for (int i = 0; i < m_Count; i++)
                    {
                        if (m_Items[i] == null || !m_Items[i].TryGetTarget(out Object instance))
                        {
                            // object is dead, remember how many dead objects we have
                            dead++;
                        }
                        else
                        {
                            // if we have some dead objects, we need to shift the remaining ones to the left
                            // i=dead -> we have filled a hole
                            // i>dead -> we did so ^ and we are going to fill another hole
                            // i<dead -> problem does not occur
                            Int32 toPosition = i - dead;
                            m_Items[toPosition] = m_Items[i];
                            buffer.Add(instance);
                        }
                    }

                    if (dead > 0)
                    {
                        Int32 newLength = m_Count - dead;
                        // Clears the trailing slots so released WeakReference objects are not kept
                        // alive by stale copies.
                        Array.Clear(m_Items, newLength, dead);
                        m_Count = newLength;
                    }
                }

            }
        }
    }
}
