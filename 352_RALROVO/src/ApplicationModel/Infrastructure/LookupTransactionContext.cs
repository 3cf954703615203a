using System;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Holds a lookup's change notifications back while it lasts (StartTransaction on creation,
    /// StopTransaction on dispose), so a batch of changes reaches subscribers merged.
    /// </summary>
    public sealed class LookupTransactionContext : IDisposable
    {
        private LookupBase m_Lookup;

        public LookupTransactionContext(LookupBase lookup)
        {
            m_Lookup = lookup;
            m_Lookup.StartTransaction();
        }

        public void Dispose()
        {
            var lookup = m_Lookup;
            m_Lookup = null;
            if (lookup != null)
                lookup.StopTransaction();
        }
    }
}
