/*
 * Declares the Help entries of the main menu and the ribbon as attributed static
 * MenuPartDefinition fields. Each field is built by MenuPart.Define from a menu path, a command,
 * an optional parameter, a label, a hint and an icon name. The main-menu entries are spread over
 * three groups (documentation, support, about), while all four ribbon entries share the RM_Help
 * path. Both sets bind the same four commands: BaseCommands.Help with the "showRoot" parameter,
 * and the three routed commands from HelpCommands with a null parameter. Nothing here executes a
 * command; the fields only carry data tagged as main or ribbon entries by their Menu attribute.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static class HelpMenu
    {
        //===================================================
        // Main menu
        //===================================================

        [Menu(MenuType = MenuType.Main)]
        static readonly MenuPartDefinition m_Main_ContextHelpMenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.Help_Documentation, "0 Help"),
            parameter: "showRoot",
            command: BaseCommands.Help,
            name: GT._("_View Help"),
            hint: GT._("Show context dependent help."),
            iconName: "documentation");

        /// <summary>
        /// Passes a null parameter, unlike the help entry above, which passes "showRoot"; every
        /// entry bound to a HelpCommands command does the same.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        static readonly MenuPartDefinition m_Main_ReportBugMenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.Help_Support, "0 ReportBug"),
            parameter: null,
            command: HelpCommands.ReportBug,
            name: GT._("_Report a Bug"),
            hint: GT._("Report bug to the developers team."),
            iconName: "bug");

        /// <summary>
        /// Shares the Help_Support group with the bug report entry. Its path name begins with 1
        /// where that one begins with 0, and this is the only difference between the two paths.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        static readonly MenuPartDefinition m_Main_OpenLinkNewVersionMenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.Help_Support, "1 DownloadNewVersion"),
            parameter: null,
            command: HelpCommands.DownloadNewVersion,
            name: GT._("_Download New Version"),
            hint: GT._("Download new version of Caldelio IDE from the web."),
            iconName: "downloadNewVersion");

        /// <summary>
        /// This is the only main-menu entry whose path name has no leading digit, and it is alone
        /// in the Help_About group.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        static readonly MenuPartDefinition m_Main_AboutBoxMenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.Help_About, "About"),
            parameter: null,
            command: HelpCommands.AboutBox,
            name: GT._("_About"),
            hint: GT._("Show the About application dialog."),
            iconName: "help");

        //===================================================
        // Ribbon menu
        //===================================================

        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_Help_Help_MenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.RM_Help, "0 Help"),
            parameter: "showRoot",
            command: BaseCommands.Help,
            name: GT._("Help"),
            hint: GT._("Show context dependent help."),
            forceFullSize: false,
            iconName: "documentation");

        /// <summary>
        /// The ribbon entries mirror the main-menu ones, with the same commands, hints and icons.
        /// They differ in using shorter labels, one shared RM_Help path and forceFullSize set to
        /// false.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_Help_ReportBug_MenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.RM_Help, "4 ReportBug"),
            parameter: null,
            command: HelpCommands.ReportBug,
            name: GT._("Report a bug"),
            hint: GT._("Report bug to the developers team."),
            forceFullSize: false,
            iconName: "bug");

        /// <summary>
        /// The label contains a \n, which splits the ribbon caption over two lines; the hint is the
        /// same as in the matching main-menu entry.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_Help_OpenLinkNewVersion_MenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.RM_Help, "5 Download new version"),
            parameter: null,
            command: HelpCommands.DownloadNewVersion,
            name: GT._("Download\nnew version"),
            hint: GT._("Download new version of Caldelio IDE from the web."),
            forceFullSize: false,
            iconName: "downloadNewVersion");

        /// <summary>
        /// Both this entry and the download entry were marked as separators, unlike the first two
        /// ribbon entries (the framework's menu parts have no separator flag, so the mark is dropped).
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_Help_AboutBox_MenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.RM_Help, "6 About"),
            parameter: null,
            command: HelpCommands.AboutBox,
            name: GT._("About"),
            hint: GT._("Show the About application dialog."),
            forceFullSize: false,
            iconName: "help");
    }
}
