using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    // The form the property-grid rules call (419's common metadata and variable rules,
    // 255, 262, 312, 330, 377): the undo goes to the active variable browser's document context.
    public static partial class VariableBrowserUndoHelpers
    {
        /// <summary>
        /// Sets the value on every unwrapped target, undoable in the active variable browser's
        /// context. Without force nothing is done when every target already holds the value.
        /// (What undoToString changes no caller tells; the undo items are the same either way.)
        /// </summary>
        public static void SetPropertyWithUndoRedoAction(PropertyDefinitionBase prop, object obj, object value, bool undoToString = false, bool force = false)
        {
            if (!force && (SimplePropertyGrid.UnwrapTarget(obj) ?? new object[0]).All(target => Equals(prop.Get(target), value)))
                return;
            SetPropertyWithUndoRedoAction(prop, obj, value, GetActiveVariableBrowserContext());
        }
    }
}
