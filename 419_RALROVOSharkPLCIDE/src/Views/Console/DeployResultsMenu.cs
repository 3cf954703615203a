/*
 * Changes the menus for the results view: it hides the cut, copy, paste, delete, replace,
 * properties, help, search, rename and select-all entries in the context menu, and the cut/copy
 * and properties groups under Edit in the main menu. It also adds a "Go to .." context item bound
 * to ResultsViewCommands.GoTo. Each definition carries MenuPredicates.AllResultsView, and the Menu
 * attribute's MenuType names the menu it targets. The fields are static readonly and never read
 * inside the class.
 */
namespace RALROVO.SharkPLC.IDE.Views.Console {
    #region using

    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions.Menu;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;
    using static RALROVO.Core.Gettext.GT;

    #endregion

    #region DeployResultsMenu CompositionContainer

    static class DeployResultsMenu {

        #region Menu definitions

        /// <summary>
        /// Lists both group paths and their leaf paths, such as CM_Search with CM_Search_Find, so
        /// each listed group and item is hidden.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_CutCopy_Properties_Help_Search_Selection_HideMenuItem =
            MenuPart.ModifyHide(BaseMenuPaths.CM_CutCopy_Delete, BaseMenuPaths.CM_CutCopy_Paste, BaseMenuPaths.CM_CutCopy_Cut, BaseMenuPaths.CM_CutCopy_Replace,
                BaseMenuPaths.CM_Properties, BaseMenuPaths.CM_Properties_Properties,
                BaseMenuPaths.CM_Help, BaseMenuPaths.CM_Help_Help,
                BaseMenuPaths.CM_Search, BaseMenuPaths.CM_Search_Find, BaseMenuPaths.CM_Search_Search,
                BaseMenuPaths.CM_Specific_Rename,
                BaseMenuPaths.CM_Selection, BaseMenuPaths.CM_Selection_SelectAll,
                MenuPredicates.AllResultsView);

        /// <summary>
        /// Only the two Edit groups are named here, not their individual items.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_CutCopy_Properties_HideMenuItem =
            MenuPart.ModifyHide(BaseMenuPaths.Edit_CutCopy, BaseMenuPaths.Edit_Properties, MenuPredicates.AllResultsView);

        /// <summary>
        /// Placed under CM_Specific with the key "ResultsView_GoTo". Both text arguments go through
        /// the gettext _ function, so they are translated when the field is initialised.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_GoToMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "ResultsView_GoTo"),
                null, ResultsViewCommands.GoTo, _("Go to .."), _("Go to .."), "",
                MenuPredicates.AllResultsView);

        #endregion
    }

    #endregion
}
