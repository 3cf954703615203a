/*
 * Defines the menu predicates used to show or hide context and ribbon entries. Each one applies
 * Any over PredicateSources.Contexts with the Extends<T>.All test for a single view type.
 * ControllerEditor combines several of them with | in its menu definitions and adds itself to its
 * contexts list. Adding a view type means adding a field here and using it in a MenuPart
 * definition.
 */
using System.Windows.Controls;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
   public class ControllerEditorMenuPredicates
   {
      public static readonly MenuEnumerablePredicate ControllerTasksViewPresent =
         PredicateSources.Contexts.Any(Extends<ControllerTasksView>.All);
      public static readonly MenuEnumerablePredicate ControllerTaskViewPresent =
         PredicateSources.Contexts.Any(Extends<ControllerTaskView>.All);
      public static readonly MenuEnumerablePredicate ControllerEditorPresent =
         PredicateSources.Contexts.Any(Extends<ControllerEditor>.All);
      public static readonly MenuEnumerablePredicate AlarmChannelsViewPresent =
         PredicateSources.Contexts.Any(Extends<AlarmChannelsView>.All);
      public static readonly MenuEnumerablePredicate AlarmChannelViewPresent =
         PredicateSources.Contexts.Any(Extends<AlarmChannelView>.All);
      public static readonly MenuEnumerablePredicate MappingEditorViewPresent =
         PredicateSources.Contexts.Any(Extends<MappingEditor>.All);
      public static readonly MenuEnumerablePredicate MappingEditorItemViewPresent =
         PredicateSources.Contexts.Any(Extends<MappingEditorItemView>.All);
      public static readonly MenuEnumerablePredicate MappingValueViewPresent =
         PredicateSources.Contexts.Any(Extends<MappingValueView>.All);
   }
}
