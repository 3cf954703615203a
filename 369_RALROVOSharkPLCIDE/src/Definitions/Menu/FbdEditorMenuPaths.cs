/*
 * Defines the FBD editor's context-menu folder paths, each made by MenuPath.Create from a parent
 * path plus one segment; the ContextMenu entries are placed under these.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class FbdEditorMenuPaths
    {
        public static readonly MenuPath CM_AddLibraryBoxFolder = MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "0AddLibraryBox" });
        /// <summary>
        /// Built from CM_AddLibraryBoxFolder, which static initializers set first because they run
        /// in textual order.
        /// </summary>
        public static readonly MenuPath CM_AddRecentBoxFolder = MenuPath.Create(CM_AddLibraryBoxFolder, new[] { "1AddRecent" });

        public static readonly MenuPath CM_AddRecentVarFolder = MenuPath.Create(BaseMenuPaths.CM_Specific_GlobalVariables, new[] { "2AddRecent" });

        public static readonly MenuPath CM_AddExistingFolder = MenuPath.Create(BaseMenuPaths.CM_Specific_Variables, new[] { "9AddExistingStuff" });
        public static readonly MenuPath CM_AddNewFolder = MenuPath.Create(BaseMenuPaths.CM_Specific_Variables, new[] { "0AddNewStuff" });

    }
}
