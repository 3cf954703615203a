/*
 * Defines three routed commands for the help actions (report a bug, about box, download a new
 * version) and exports each one through MEF so that other parts can import them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class HelpCommands
    {
        #region Help

        /// <summary>
        /// The name string gives each command its own identity, and typeof(HelpCommands) is
        /// recorded as its owner type.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ReportBug = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Help.ReportBug", typeof(HelpCommands));

        [Export]
        public static readonly RoutedCommand AboutBox = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Help.AboutBox", typeof(HelpCommands));

        [Export]
        public static readonly RoutedCommand DownloadNewVersion = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Help.DownloadNewVersion", typeof(HelpCommands));
        #endregion
    }
}
