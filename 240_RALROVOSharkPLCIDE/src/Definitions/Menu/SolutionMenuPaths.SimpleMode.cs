using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {

    /// <summary>
    /// Context-menu paths for simple-mode items, all created under BaseMenuPaths.CM_Specific so
    /// they are grouped with the other item-specific entries.
    /// </summary>
    public static class SolutionMenuPathsSimpleMode
    {
        // SimpleMode#
        // Context menus
        /// <summary>
        /// Context menu policy for &quot;Switch to full mode&quot; menu item&apos;s
        /// </summary>
        public static readonly MenuPath CM_SwitchToFullMode
                                 = MenuPath.Create(BaseMenuPaths.CM_Specific, new String[] { "SwitchToFullMode" });
        /// <summary>
        /// Context menu policy for &quot;Set autogeneration to off/on&quot; menu item&apos;s
        /// </summary>
        public static readonly MenuPath CM_SetAutogen
                                 = MenuPath.Create(BaseMenuPaths.CM_Specific, new String[] { "SetAutogen" });
        /// <summary>
        /// Context menu policy for &quot;Add coupling items&quot; menu item&apos;s
        /// </summary>
        public static readonly MenuPath CM_AddDataPointCouple
                                 = MenuPath.Create(BaseMenuPaths.CM_Specific, new String[] { "AddDataPointCouple" });

    }

    /// <summary>
    /// Ribbon entries shown in simple mode. The ribbon button below uses the same routed command as
    /// the "Add coupling items" context-menu entry.
    /// </summary>
    internal static class HwEditorSimpleMode
    {
        /// <summary>
        /// Root ribbon path that the button below is placed under. It is a mutable public static,
        /// so reassigning it after type initialization does not move the button.
        /// </summary>
        public static MenuPath RM_HwEditor = MenuPath.Create(new String[] { "4 HwEditor" });

        /// <summary>
        /// The Menu attribute registers this definition with the ribbon. The string arguments are
        /// the visible caption, the tooltip and the icon key.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_HwEditor_AddGroup_MenuItem = MenuPart.Define(
            MenuPath.Create(RM_HwEditor, new String[] { "1 Add couple" }),
            null,
            SolutionItemCommandsSimpleMode.AddDataPointCouple,
            GT._("Add couple"),
            GT._("Add new coupling item"),
            "addCouple"
        );
    } //end class definition
}
