using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Written from its callers (419's hardware-editor ribbon group, 240's simple-mode
    /// context items): the hardware editor, or one of its rows, is among the current menu contexts;
    /// a group or data point, or a device, is among them.
    /// </summary>
    public static class HwEditorMenuPredicates
    {
        public static readonly MenuEnumerablePredicate HwEditorPresent = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<Views.HwEditor.HwEditor>.All | Extends<HwEditorItemView>.All);

        public static readonly MenuEnumerablePredicate GroupOrDataPointPresent = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Group | IsItem.DataPoint);

        public static readonly MenuEnumerablePredicate DevicePresent = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Device);
    }
}
