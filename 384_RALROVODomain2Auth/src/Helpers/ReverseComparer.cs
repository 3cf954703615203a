using System.Collections.Generic;

namespace RALROVO.Domain2.Auth.Helpers
{
    /// <summary>
    /// Written from AuthProvider, its caller (no part declares it): orders by the given comparer, reversed,
    /// so the auth modules are tried from the highest auth type down.
    /// </summary>
    public class ReverseComparer<T> : IComparer<T>
    {
        private readonly IComparer<T> m_Comparer;

        public ReverseComparer(IComparer<T> comparer)
        {
            m_Comparer = comparer;
        }

        public int Compare(T x, T y)
        {
            return m_Comparer.Compare(y, x);
        }
    }
}
