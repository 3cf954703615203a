/*
 * Defines menu predicates that hold when any current context extends a given HMI editor or view
 * type. The predicates cover the user-rights editor and its user-parameters view, the groups
 * editor and its parameters view, and the HMI libraries and HMI projects views.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public class HmiBaseMenuPredicates
    {
        /// <summary>
        /// The editor types are written with global-qualified names, which set them apart from the
        /// view types imported from the Hmi.Base.Views namespace.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyUserRightsEditor =
           PredicateSources.Contexts.Any(
                Extends<global::RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.UserRightsEditor>.All);

        public static readonly MenuEnumerablePredicate AnyUserRightsEditorUserParametersView =
            PredicateSources.Contexts.Any(
                Extends<UserRightsEditorUserParametersView>.All);

        public static readonly MenuEnumerablePredicate AnyGroupsEditor =
           PredicateSources.Contexts.Any(
                Extends<global::RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.GroupsEditor>.All);

        public static readonly MenuEnumerablePredicate AnyGroupsEditorParametersView =
            PredicateSources.Contexts.Any(
                Extends<GroupsEditorParametersView>.All);

        public static readonly MenuEnumerablePredicate AnyHmiLibrariesView =
            PredicateSources.Contexts.Any(
                Extends<HmiLibrariesView>.All);

        public static readonly MenuEnumerablePredicate AnyHmiProjectsView =
            PredicateSources.Contexts.Any(
                Extends<HmiProjectsView>.All);
    }

}
