/*
 * Declares context-menu parts for the user-rights and groups editors: Add user and Add group
 * entries, each bound to a UserRightsEditorCommands command, and a ModifyHide on the cut/copy
 * Replace entry that uses all four of those editors' predicates together.
 */
using System.Diagnostics.CodeAnalysis;

using RALROVO.ApplicationModel.Infrastructure;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.Core.Gettext;



namespace RALROVO.SharkPLC.IDE.Hmi.Base.Definitions.Menu
{
    public static class ContextMenu
    {
        /// <summary>
        /// Key "0AddUser" under CM_Specific; the user-rights editor predicate and its
        /// user-parameters view predicate are combined with |.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_UserRights_AddUser
            = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "0AddUser"), null,
                              UserRightsEditorCommands.AddUser, GT._("Add user"), HmiBaseMenuPredicates.AnyUserRightsEditor | HmiBaseMenuPredicates.AnyUserRightsEditorUserParametersView);

        /// <summary>
        /// Same pattern as Add user, with the groups editor predicates.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_GroupAddGroups
            = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "0AddGroup"), null,
                              UserRightsEditorCommands.AddGroup, GT._("Add group"), HmiBaseMenuPredicates.AnyGroupsEditor | HmiBaseMenuPredicates.AnyGroupsEditorParametersView);

        /// <summary>
        /// Combines exactly the four predicates used by the two entries above, so extend this list
        /// whenever either of them gains a predicate.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_Replace_HideMenuItem
            = MenuPart.ModifyHide(BaseMenuPaths.CM_CutCopy_Replace, HmiBaseMenuPredicates.AnyGroupsEditor | HmiBaseMenuPredicates.AnyGroupsEditorParametersView | HmiBaseMenuPredicates.AnyUserRightsEditor | HmiBaseMenuPredicates.AnyUserRightsEditorUserParametersView);


    }
}
