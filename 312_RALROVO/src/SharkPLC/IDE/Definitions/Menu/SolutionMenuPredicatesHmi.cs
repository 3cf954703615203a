/*
 * Menu predicates that hold when any current context is an item of type 'hmi_project' or
 * 'hmi_directory'.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class SolutionMenuPredicatesHmi
    {
        public static readonly MenuEnumerablePredicate AnyHmiProject = PredicateSources.Contexts.Any(IsItem.OfType("hmi_project"));
        public static readonly MenuEnumerablePredicate AnyHmiDirectory = PredicateSources.Contexts.Any(IsItem.OfType("hmi_directory"));
    }
}
