/*
 * Defines the hardware editor's ribbon. A group at path "4 HwEditor" is tied to the
 * HwEditorPresent predicate and holds two buttons: one adds a group, the other adds an I/O data
 * point. Both button paths are built under RM_HwEditor, which places them inside that group.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static class HwEditor
    {
        /// <summary>
        /// Public and not readonly. The item paths below are built from it during static
        /// initialization, which runs in declaration order, so it must stay declared first or they
        /// would receive null.
        /// </summary>
        public static ApplicationModel.Infrastructure.MenuPath RM_HwEditor = ApplicationModel.Infrastructure.MenuPath.Create("4 HwEditor");

        /// <summary>
        /// The group has an empty description and no command, and starts collapsed (expanded:
        /// false).
        /// </summary>
        [Menu(MenuType = ApplicationModel.Infrastructure.MenuType.RibbonMenu)]
        private static readonly ApplicationModel.Infrastructure.MenuPartDefinition m_Ribbon_HwEditor_MenuGroup = ApplicationModel.Infrastructure.MenuPart.Define(RM_HwEditor, GT._("HW Editor"), string.Empty, null, false,
            expanded: false, HwEditorMenuPredicates.HwEditorPresent);

        [Menu(MenuType = ApplicationModel.Infrastructure.MenuType.RibbonMenu)]
        private static readonly ApplicationModel.Infrastructure.MenuPartDefinition m_Ribbon_HwEditor_AddGroup_MenuItem = ApplicationModel.Infrastructure.MenuPart.Define(ApplicationModel.Infrastructure.MenuPath.Create(RM_HwEditor, "1 Add group"),
            null,
            SolutionItemCommands.AddGroup,
            GT._("Add group"),
            GT._("Add new group."),
            "addGroup");

        /// <summary>
        /// The label says I/O while the tooltip speaks of a data point; both belong to the
        /// SolutionItemCommands.AddDataPoint command.
        /// </summary>
        [Menu(MenuType = ApplicationModel.Infrastructure.MenuType.RibbonMenu)]
        private static readonly ApplicationModel.Infrastructure.MenuPartDefinition m_Ribbon_HwEditor_AddIo_MenuItem = ApplicationModel.Infrastructure.MenuPart.Define(ApplicationModel.Infrastructure.MenuPath.Create(RM_HwEditor, "2 Add I/O"),
            null,
            SolutionItemCommands.AddDataPoint,
            GT._("Add I/O"),
            GT._("Add new data point."),
            "addIO");
    }
}
