/*
 * Provides two menu visibility predicates, each true only when the context list is non-empty and
 * at least one context is of the named type.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public class HwToolsMenuPredicates
    {
        public static readonly MenuEnumerablePredicate AnyAlarmLogView =
            MenuPredicateExtensions.NotEmpty( PredicateSources.Contexts ) &
            (MenuPredicateExtensions.Any( PredicateSources.Contexts, (x => x is AlarmLogView) ));

        /// <summary>
        /// Used by the time setup entry in ContextMenu.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyStateModel =
            MenuPredicateExtensions.NotEmpty( PredicateSources.Contexts ) &
            (MenuPredicateExtensions.Any( PredicateSources.Contexts, (x => x is StateModel) ));

    }
}
