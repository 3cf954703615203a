/*
 * Three static menu predicates that hold when the context source contains a view extending, in
 * turn, ModbusServerEditor, RegistersView or CoilsView.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    public class ModbusServerEditorMenuPredicates
    {
        #region View Paths And Menus

        /// <summary>
        /// Built once at type load and shared, so each menu check reuses the same predicate object.
        /// </summary>
        public static readonly MenuEnumerablePredicate ModbusServerEditorPresent =
            PredicateSources.Contexts.Any(Extends<ModbusServerEditor>.All);

        public static readonly MenuEnumerablePredicate ModbusServerEditorRegisterPresent =
            PredicateSources.Contexts.Any(Extends<RegistersView>.All);

        public static readonly MenuEnumerablePredicate ModbusServerEditorCoilPresent =
            PredicateSources.Contexts.Any(Extends<CoilsView>.All);

        #endregion
    }
}
