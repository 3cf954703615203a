/*
 * Context-menu paths for the variable browser: filter presets, history and export, each under the
 * item-specific context menu, with 0, 1 and 2 leading their segment names.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class VariableBrowserMenuPaths
    {
        public static readonly MenuPath CM_FilterPresets = MenuPath.Create(BaseMenuPaths.CM_Specific, "0 FilterPresets");
        public static readonly MenuPath CM_History = MenuPath.Create(BaseMenuPaths.CM_Specific, "1 History");
        public static readonly MenuPath CM_Export = MenuPath.Create(BaseMenuPaths.CM_Specific, "2 Export");
    }
}
