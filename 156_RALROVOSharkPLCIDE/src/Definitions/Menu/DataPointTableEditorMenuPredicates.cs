/*
 * Four menu predicates, each true when any entry in the menu's contexts passes Extends<T>.All for
 * one type: data point views, group views, table editor item views or the table editor itself.
 */
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure;

using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class DataPointTableEditorMenuPredicates
    {
        public static readonly MenuEnumerablePredicate AnyDataPointView = PredicateSources.Contexts.Any(Extends<DataPointView>.All);
        public static readonly MenuEnumerablePredicate AnyGroupView = PredicateSources.Contexts.Any(Extends<GroupView>.All);
        public static readonly MenuEnumerablePredicate AnyDataPointTableEditorItemView = PredicateSources.Contexts.Any(Extends<DataPointTableEditorItemView>.All);
        public static readonly MenuEnumerablePredicate AnyDataPointTableEditor = PredicateSources.Contexts.Any(Extends<DataPointTableEditor>.All);
    }
}
