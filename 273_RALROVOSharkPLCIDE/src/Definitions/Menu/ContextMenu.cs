/*
 * Adds the licensing entries to the controller context menu: a folder, and one item inside it that
 * fires the Licensing command.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    static class ContextMenu
    {

        /// <summary>
        /// Folder at the licensing path, titled with the localized "Licensing" text; the item below
        /// is created under this same path.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_Specific_PlcOperation_Licensing_MenuFolder =
        MenuPart.Define(
                 LicensingMenuPaths.CM_Specific_PlcOperation_Licensing,
                 GT._("Licensing"),
                 "",
                 null,
                 true,
                 true);

        /// <summary>
        /// Shown only where MenuPredicates.AnyController holds, and clicking it raises
        /// ControllerCommands.Licensing.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition
        m_Context_LicensingMenuItem = MenuPart.Define(
            MenuPath.Create(LicensingMenuPaths.CM_Specific_PlcOperation_Licensing, "1 Licensing"),
            null,
            ControllerCommands.Licensing,
            GT._("Licensing"),
            GT._("Licensing"),
            "",
            MenuPredicates.AnyController);
    }
}
