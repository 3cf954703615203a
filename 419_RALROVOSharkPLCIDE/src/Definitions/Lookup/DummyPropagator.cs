/*
 * A shared propagator whose Attach and Detach do nothing, for places that need an
 * ILookupPropagator but must not link lookups anywhere.
 */
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.SharkPLC.IDE.Definitions.Lookup
{
    public sealed class DummyPropagator : ILookupPropagator
    {
        public static DummyPropagator Instance { get; } = new DummyPropagator();

        private DummyPropagator() { }

        public void Attach(LookupBase lookup)
        {
            // Do nothing.
        }

        public void Detach(LookupBase lookup)
        {
            // Do nothing.
        }
    }
}
