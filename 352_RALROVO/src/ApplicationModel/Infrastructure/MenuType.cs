namespace RALROVO.ApplicationModel.Infrastructure
{
    public enum MenuType
    {
        /// <summary>
        /// Check IExportMenuItemMetadata.Parent for topmost menu item ("" for default)
        /// </summary>
        Main,

        /// <summary>
        /// Checks whole export path.
        /// </summary>
        Context,

        Ribbon,

        // Names the modules use: aliases of the three menus, and menus the base module does not
        // place (it ignores types other than Main, Context and Ribbon).
        MainMenu = Main,
        ContextMenu = Context,
        CONTEXT = Context,
        ContextContextMenu = Context,
        RibbonMenu = Ribbon,
        Bar,
        File,
        Application,
        Subelement
    }
}
