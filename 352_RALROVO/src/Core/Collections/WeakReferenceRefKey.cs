using System;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// Equality follows the target while it is alive; the hash is captured at construction so it
    /// stays stable after the target is collected.
    /// </summary>
    public sealed class WeakReferenceRefKey<T> : IEquatable<WeakReferenceRefKey<T>>, IEquatable<WeakReferenceKey<T>>, IWeakReferenceProvider
        where T: class
    {
        readonly int m_Hashcode;

        readonly WeakReference m_Reference;

        public T Target
        {
            get
            {
                return m_Reference != null ? (T)m_Reference.Target : null;
            }
        }

        /// <summary>
        /// A null target leaves a zero hash and no reference, so Target is always null and only the
        /// same instance compares equal.
        /// </summary>
        public WeakReferenceRefKey(T target)
        {
            if (target != null)
            {
                // Taken once from the target; if the target's hash changes later, lookups by this
                // key will miss.
                m_Hashcode = target.GetHashCode();
                m_Reference = new WeakReference(target);
            }
        }

        public WeakReferenceRefKey(int hashcode, WeakReference reference)
        {
            m_Hashcode = hashcode;
            m_Reference = reference;
        }

        public bool IsAlive
        {
            get { return m_Reference != null && m_Reference.IsAlive; }
        }

        public WeakReferenceKey<T> AsKey()
        {
            return new WeakReferenceKey<T>(m_Hashcode, m_Reference);
        }


        #region Equality members

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable
        /// for use in hashing algorithms and data structures like a hash table. </summary>
        /// <returns>
        /// A hash code for the current key.
        /// </returns>
        public override int GetHashCode()
        {
            return m_Hashcode;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        public override bool Equals(object obj)
        {
            bool ret = false;
            object target = Target;

            // Comparing with a raw object checks it against the live target, so the key can equal
            // the object it wraps, but not the other way round.
            if (obj is WeakReferenceRefKey<T>)
                ret = Equals((WeakReferenceRefKey<T>)obj);
            else if (obj is WeakReferenceKey<T>)
                ret = Equals((WeakReferenceKey<T>)obj);
            else
                ret = Object.Equals(target, obj);

            return ret;
        }

        #endregion

        #region IEquatable<WeakReferenceKey<T>> Members

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(WeakReferenceRefKey<T> other)
        {
            if (other == null)
                return false;

            T target = Target;
            T othertarget = other.Target;

            // A shared WeakReference keeps two keys equal after collection; otherwise two keys
            // with dead targets are never equal.
            return ReferenceEquals(this, other)
                   || ReferenceEquals(m_Reference, other.m_Reference)
                   || (target != null && othertarget != null && target.Equals(othertarget));
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(WeakReferenceKey<T> other)
        {
            // Throws NullReferenceException when other is null.
            T target = Target;
            T othertarget = other.Target;

            // No same-instance shortcut here, so a key whose target is dead is unequal even to a
            // key built from the same reference.
            return (target != null && othertarget != null && target.Equals(othertarget));
        }

        #endregion
    }
}
