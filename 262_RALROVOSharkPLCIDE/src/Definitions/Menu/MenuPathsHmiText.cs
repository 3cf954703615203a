/*
 * Menu paths for HMI text commands: an Add entry under the context-specific menu, and the
 * main-menu HMI editor path taken from BaseMenuPaths.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Help constants for invoking commands
    /// </summary>
    public static class MenuPathsHmiText
    {
        #region Contextual

        public static readonly MenuPath CM_HmiEditor_AddEntryPath = MenuPath.Create(BaseMenuPaths.CM_Specific, "0Add");
        #endregion

        #region Main Menu 

        /// <summary>
        /// Alias of BaseMenuPaths.RM_HmiEditor, read once when the type is initialized.
        /// </summary>
        public static readonly MenuPath RM_HmiEditor = BaseMenuPaths.RM_HmiEditor;
        #endregion


    }
}
