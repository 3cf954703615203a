/*
 * Selects for a print layout view: each press replaces the selection with the object under the
 * pointer, then ends the tool.
 */
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public class PLCToolSelecting_PrintLayoutView : GoToolSelecting
    {
        public PLCToolSelecting_PrintLayoutView(GoView view)
            : base(view)
        {
        }

        public override void Start()
        {
            // Handles are removed before Clear and re-added after Add, so only the new pick shows
            // handles.
            View.Selection.RemoveAllSelectionHandles();
            View.Selection.Clear();
            View.Selection.Add(View.PickObject(true, true, LastInput.DocPoint, false));
            View.Selection.AddAllSelectionHandles();
            View.Tool = null;
        }
    }
}
