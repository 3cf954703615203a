using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// The sequences the menu predicates test: Contexts, the contexts ("IContext") of the focused
    /// UI (the views in the UI context lookup and what they put among their contexts); AllContexts,
    /// the contexts of the whole application (modules, running commands, dialogs and the UI) with
    /// the current GUI and editing modes.
    /// </summary>
    public static class PredicateSources
    {
        public static readonly MenuEnumerableSource Contexts = MenuEnumerableSource.Create(() =>
            GlobalContext.LookupManager.UIContextLookup["IContext"].ToArray());

        public static readonly MenuEnumerableSource AllContexts = MenuEnumerableSource.Create(() =>
            GlobalContext.LookupManager.GlobalLookup["IContext"].Concat(CurrentModes()).ToArray());

        private static IEnumerable<object> CurrentModes()
        {
            var modes = GlobalContext.ModeManager;
            if (modes == null)
                yield break;
            var gui = modes.GetCurrent("gui");
            if (gui != null)
                yield return gui;
            var editing = modes.GetCurrent("editing");
            if (editing != null)
                yield return editing;
        }
    }
}
