/*
 * Constant names for the tab items of a tab control, covering licence, requirements check,
 * installation, repair, uninstall, progress, upgrade and backup. Keeping them together lets code
 * refer to a tab without repeating its literal string.
 */
namespace WpfSetup.Helpers
{
    public static class StaticControlNames
    {
        public const string TabControl_TabItem_License = "License";
        public const string TabControl_TabItem_RequirementsCheck = "RequirementsCheck";
        public const string TabControl_TabItem_Installation = "Installation";
        public const string TabControl_TabItem_Repair = "Repair";
        public const string TabControl_TabItem_Uninstall = "Uninstall";
        public const string TabControl_TabItem_Progress = "Progress";
        public const string TabControl_TabItem_Upgrade = "Upgrade";
        public const string TabControl_TabItem_Backup = "Backup";
    }
}
