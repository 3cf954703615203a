/*
 * Supplies a menu predicate that checks the current contexts for a terminal editor.
 */
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.TerminalEditor
{
    public class TerminalEditorMenuPredicates
    {
        public TerminalEditorMenuPredicates()
        {
        }

        /// <summary>
        /// A context matches only if it is a TerminalEditor with no null view; an empty view set
        /// also passes.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyTerminalEditorOrSubEditor =
            PredicateSources.Contexts.Any(obj => (obj is TerminalEditor) && (obj as TerminalEditor).AllViews.All(x => x != null));
    }
}
