/*
 * Declares context-menu parts for solution items of type hmi_text_template: it extends the shared
 * open-editor entry to them and adds two item-specific entries, one re-importing HMI variables and
 * one re-assigning the HMI template.
 */
using System.Linq;

using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views.SolutionExplorer
{
    public static class HmiTextTemplateItemView
    {
        #region Open Editor

        /// <summary>
        /// Unlike the other parts, this passes no command or label; it targets the existing
        /// open-editor path and supplies only a show condition.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_OpenEditorMenuItem = MenuPart.ModifyShow(
            SolutionMenuPaths.CM_OpenEditor,
            PredicateSources.Contexts.Any(IsItem.OfType("hmi_text_template"))
            );

        #endregion
        #region Re-import hmi variables

        /// <summary>
        /// Uses an HmiEditor command, while the re-assign entry below uses a solution-item command.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_ReImportHmiVariablesMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.CM_Specific, "ReImportHmiVariables"),
            HmiEditorCommands.ReImportHmiVariables, GT._("Re-Import HMI variables"),
            PredicateSources.Contexts.Any(IsItem.OfType("hmi_text_template"))
            );

        #endregion
        #region Re-assign HMI template

        /// <summary>
        /// Shares the same predicate as the two parts above.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_ReAssignHmiTempalteMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.CM_Specific, "ReAssignHmiTemplate_Text"),
            SolutionItemCommandsHmiText.ReAssignHmiTemplate, GT._("Re-Assign HMI template"),
            PredicateSources.Contexts.Any(IsItem.OfType("hmi_text_template"))
            );
        #endregion
    }
}
