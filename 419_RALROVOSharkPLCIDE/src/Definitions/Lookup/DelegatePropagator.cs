/*
 * Adapts two caller-supplied delegates to the lookup propagator interface: attaching or detaching
 * a lookup just invokes the matching delegate.
 */
using RALROVO.ApplicationModel.Lookup;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Lookup
{
    public sealed class DelegatePropagator : ILookupPropagator
    {
        private readonly Action<LookupBase> m_Attach;
        private readonly Action<LookupBase> m_Detach;
        /// <summary>
        /// Both delegates are required; a null for either throws at construction instead of at
        /// first use.
        /// </summary>
        public DelegatePropagator(Action<LookupBase> attach, Action<LookupBase> detach)
        {
            m_Attach = attach ?? throw new ArgumentNullException(nameof(attach));
            m_Detach = detach ?? throw new ArgumentNullException(nameof(detach));
        }

        public void Attach(LookupBase lookup) => m_Attach(lookup);
        public void Detach(LookupBase lookup) => m_Detach(lookup);
    }
}
