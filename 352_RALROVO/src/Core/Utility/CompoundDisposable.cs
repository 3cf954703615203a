/*
 * Groups disposables so that one Dispose call releases them all, and supplies small factories that
 * build comparers from delegates. A compound collects its non-null parts when it is built or
 * through Add. Dispose swaps the list for an empty one before disposing, so a second Dispose does
 * nothing and parts added afterwards wait for the next call. The comparer factories only wrap the
 * given delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Utility
{
    /// <summary>Disposes all its parts (null parts are skipped), once, in the order they were given.</summary>
    public class CompoundDisposable<T> : IDisposable where T : IDisposable
    {
        private List<T> m_Parts;

        public CompoundDisposable() : this(Enumerable.Empty<T>()) { }

        public CompoundDisposable(params T[] parts) : this((IEnumerable<T>)parts) { }

        public CompoundDisposable(IEnumerable<T> parts)
        {
            // Nulls are filtered here as in Add, so Dispose never has to check for them. The
            // sequence is copied, so later changes to the caller's collection don't reach the
            // parts.
            m_Parts = parts.Where(x => x != null).ToList();
        }

        public void Add(T part)
        {
            if (part != null) m_Parts.Add(part);
        }

        /// <summary>Several parts at once (156's history profile view adds its subscriptions so).</summary>
        public void Add(T part, params T[] parts)
        {
            Add(part);
            foreach (var other in parts) Add(other);
        }

        public void Dispose()
        {
            var parts = m_Parts;
            // The list is replaced before any part is disposed, so a part whose Dispose reaches
            // back into this object finds an empty list and is not disposed twice.
            m_Parts = new List<T>();
            foreach (var part in parts) part.Dispose();
        }
    }

    public class CompoundDisposable : CompoundDisposable<IDisposable>
    {
        public CompoundDisposable() { }

        public CompoundDisposable(IEnumerable<IDisposable> parts) : base(parts) { }

        /// <summary>A scope over the given parts, disposed last first.</summary>
        public static CompoundDisposable CreateLocal(params IDisposable[] parts)
        {
            // Reversing the arguments gives last-in, first-out release: CreateLocal(a, b, c)
            // disposes c, then b, then a.
            return new CompoundDisposable(Enumerable.Reverse(parts));
        }

        public static CompoundDisposable<T> Create<T>(IEnumerable<T> parts) where T : IDisposable
        {
            return new CompoundDisposable<T>(parts);
        }

        public static CompoundDisposable<IDisposable> Create(params IDisposable[] parts)
        {
            return new CompoundDisposable<IDisposable>(parts);
        }
    }

    /// <summary>(369's ladder ordering): a comparer from a comparison.</summary>
    public static class ComparerFactory
    {
        public static IComparer<T> Create<T>(Func<T, T, int> compare)
        {
            return Comparer<T>.Create(new Comparison<T>(compare));
        }
    }

    public static class EqualityComparerFactory
    {
        public static IEqualityComparer<T> Create<T>(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            return new DelegateComparer<T>(equals, getHashCode);
        }

        /// <summary>(369's code generator): T taken from a sequence of it (an anonymous type).</summary>
        public static IEqualityComparer<T> Create<T>(IEnumerable<T> sample, Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            // The sample is never enumerated; it only lets the compiler infer T when T is an
            // anonymous type.
            return Create(equals, getHashCode);
        }

        private sealed class DelegateComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> m_Equals;
            private readonly Func<T, int> m_GetHashCode;

            public DelegateComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
            {
                m_Equals = equals;
                m_GetHashCode = getHashCode;
            }

            public bool Equals(T x, T y) { return m_Equals(x, y); }
            public int GetHashCode(T obj) { return m_GetHashCode(obj); }
        }
    }
}
