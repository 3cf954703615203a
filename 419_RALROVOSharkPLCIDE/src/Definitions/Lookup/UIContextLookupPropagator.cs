/*
 * Propagates a lookup into the application's UI context. Attach adds it as a child of the global
 * UI context lookup, and Detach removes it; the single shared instance serves every caller.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.SharkPLC.IDE.Definitions.Lookup
{
    public sealed class UIContextLookupPropagator : ILookupPropagator
    {
        public static UIContextLookupPropagator Instance { get; } = new UIContextLookupPropagator();

        private UIContextLookupPropagator() { }

        public void Attach(LookupBase lookup) => GlobalContext.LookupManager.UIContextLookup.AddChild(lookup);

        public void Detach(LookupBase lookup) => GlobalContext.LookupManager.UIContextLookup.RemoveChild(lookup);
    }
}
