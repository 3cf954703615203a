/*
 * Defines menu visibility predicates, each true when any entry of the current menu contexts
 * extends one view type. The editor's ribbon and context menu entries combine the editor predicate
 * with the item view predicate.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.ExportImport.Scada.Definitions
{
  /// <summary>
  /// Data point table editor predicates.
  /// </summary>
  public static class DataPointTableEditorPredicates
  {
    public static readonly MenuEnumerablePredicate DataPointViewPredicate =
      MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataPointView>.All);

    public static readonly MenuEnumerablePredicate GroupViewPredicate =
      MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<GroupView>.All);

    /// <summary>
    /// Every editor menu entry shown pairs this with DataPointTableEditorPredicate.
    /// </summary>
    public static readonly MenuEnumerablePredicate DataPointTableEditorItemViewPredicate =
      MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataPointTableEditorItemView>.All);

    public static readonly MenuEnumerablePredicate DataPointTableEditorPredicate =
      MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<DataPointTableEditor>.All);
  }
}
