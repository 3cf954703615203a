using System;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// A dictionary key that holds its object weakly. Its hash is the object's, taken when the key is
    /// made, and it equals another key of the same object or the object itself, so a dictionary of
    /// these keys is searched with the plain object. A collected key equals only itself.
    /// </summary>
    public class WeakReferenceKey<T> : IWeakReferenceProvider, IEquatable<WeakReferenceKey<T>> where T : class
    {
        private readonly WeakReference m_Reference;
        private readonly int m_Hashcode;

        public WeakReferenceKey(T target)
            : this(target == null ? 0 : target.GetHashCode(), new WeakReference(target))
        {
        }

        public WeakReferenceKey(int hashcode, WeakReference reference)
        {
            m_Hashcode = hashcode;
            m_Reference = reference;
        }

        public T Target { get { return (T)m_Reference.Target; } }

        public bool IsAlive { get { return m_Reference.IsAlive; } }

        public override int GetHashCode() { return m_Hashcode; }

        public bool Equals(WeakReferenceKey<T> other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            object target = m_Reference.Target;
            return target != null && m_Hashcode == other.m_Hashcode && Equals(target, other.m_Reference.Target);
        }

        public override bool Equals(object obj)
        {
            var key = obj as WeakReferenceKey<T>;
            if (key != null) return Equals(key);
            object target = m_Reference.Target;
            return obj != null && target != null && Equals(target, obj);
        }
    }
}
