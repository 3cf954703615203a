namespace RALROVO.ApplicationModel.Definitions
{
    /// <summary>
    /// Application module regions you can assign your visual elements
    /// to.
    /// </summary>
    public static class RegionNames
    {
        /// <summary>
        /// Regions are matched by these strings. Changing a value leaves views registered under the
        /// old name without a region.
        /// </summary>
        public const string AnchorablesRegion = "Anchorables"; // all anchorables
        public const string DocumentsRegion = "Documents"; // all documents
        public const string PropertyViewRegion = "PropertyView"; // property view control
        public const string MainMenuRegion = "MainMenu"; // main menu control
        public const string RibbonMenuRegion = "RibbonMenu"; // menu control, implemented as ribbon for example
        public const string ContextMenuRegion = "ContextMenu"; // context menu where menu items appear on right mouse button click
        public const string StatusRegion = "Status"; // status bar region
    }
}
