/*
 * Builds the shared predicates that the simple-mode menu definitions combine with & and |. Each
 * predicate tests the current menu contexts.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    // Define grouped helper enumerable predicates
    internal static class SimpleModeMenuPredicates
    {
        /// <summary>
        /// This looks in AllContexts, not Contexts, for the simple-mode GUI marker.
        /// </summary>
        public static readonly MenuEnumerablePredicate SimpleModePredicate = PredicateSources.AllContexts.Any(x => x.Equals(GuiModesSimpleMode.SimpleMode));
        public static readonly MenuEnumerablePredicate NotSimpleModePredicate = SimpleModePredicate.Not();
        /// <summary>
        /// The as-check skips contexts that are not Items before the casts run. A datapoint matches
        /// only when its GenerateVariables property is true.
        /// </summary>
        public static readonly MenuEnumerablePredicate PredicateDataPointWithAutogen = PredicateSources.Contexts.Any(
            x => (x as Item != null) && ((Item)x).IsItem("datapoint") && ((Item)x).Get(DataPointPropertiesSimpleMode.GenerateVariables));
        public static readonly MenuEnumerablePredicate PredicateDataPointCouple = PredicateSources.Contexts.Any(
            x => (x as Item != null) && ((Item)x).IsItem("dpcouple"));

        /// <summary>
        /// This matches configurations whose GetNotRemovable returns true.
        /// </summary>
        public static readonly MenuEnumerablePredicate IsTopConfig = PredicateSources.Contexts.Any(IsItem.Configuration & (x => ((Item)x).GetNotRemovable()));
    }
}
