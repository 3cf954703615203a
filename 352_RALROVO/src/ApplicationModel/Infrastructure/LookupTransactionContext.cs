using System.Diagnostics;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Holds a lookup in one transaction while current: the lookup's changes made meanwhile are
    /// told to its subscribers together when the context ends.
    /// </summary>
    [DebuggerDisplay("lookuptransaction, act = {m_ActivationCount}")]
    public class LookupTransactionContext : ActivityContextBase
    {
        private readonly LookupBase m_Lookup;

        public LookupTransactionContext(LookupBase lookup)
        {
            m_Lookup = lookup;
            m_Lookup.StartTransaction();
        }

        public override bool ExtendsLifetime => false;

        protected override void DisposeCore()
        {
            m_Lookup.StopTransaction();
        }

        public override string ToString()
        {
            return $"lookuptransaction, act = {m_ActivationCount}";
        }
    }
}
