/*
 * Defines shared menu predicates. Each is built by MenuPredicateExtensions.Any over
 * PredicateSources.Contexts with a different item test, so menu definitions can reuse one static
 * instance for each kind of context.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class SolutionMenuPredicates
    {
        /// <summary>
        /// Combines the Project and Directory flags into a single item test.
        /// </summary>
        public static readonly MenuEnumerablePredicate ProjectOrDir = MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.Project | IsItem.Directory);
        public static readonly MenuEnumerablePredicate CodeUnit = MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.CodeUnit);
        public static readonly MenuEnumerablePredicate Controller = MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.Controller);
        public static readonly MenuEnumerablePredicate PropertyGrid = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<RALROVO.SharkPLC.IDE.Views.PropertyView>.All);
        public static readonly MenuEnumerablePredicate Dialog = MenuPredicateExtensions.Any(PredicateSources.Contexts, Implements<IDialogLogic>.All);
    }
}
