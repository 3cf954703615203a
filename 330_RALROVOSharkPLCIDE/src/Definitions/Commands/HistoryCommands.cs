/*
 * Declares ten WPF routed commands named for history, metadata, state-map, duplicate-removal,
 * download, browse and import actions, each exported through MEF. The commands hold no logic; WPF
 * runs whichever CommandBinding handles them along the route from the command target.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class HistoryCommands
    {
        /// <summary>
        /// Each Export uses the field type as its contract, so these commands share the
        /// RoutedCommand contract with those in ChartToolCommands and importers receive several
        /// exports. RoutedCommand compares by reference, so the name string only labels a command.
        /// </summary>
        [Export] public static readonly RoutedCommand AddHistory = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.AddHistory", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand AddToHistory = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.AddToHistory", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand AddMetadata = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.AddMetadata", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand DelMetadata = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.DelMetadata", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand AddStateToMap = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.AddStateToMap", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand DelStateFromMap = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.DelStateFromMap", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand RemoveDuplicates = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.RemoveDuplicates", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand DownloadHistory = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.DownloadHistory", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand Browse = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.Browse", typeof(HistoryCommands));
        [Export] public static readonly RoutedCommand ImportVariables = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.ImportVariables", typeof(HistoryCommands));
    }
}
