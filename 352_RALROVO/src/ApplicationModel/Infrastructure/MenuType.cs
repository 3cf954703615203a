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

        Ribbon
    }
}
