/*
 * Declares two WPF routed commands for chart tools and exports each through MEF so composed parts
 * can import them and bind handlers.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class ChartToolCommands
    {
        [Export] public static readonly RoutedCommand AddToChart = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.AddToChart", typeof(ChartToolCommands));
        [Export] public static readonly RoutedCommand ZoomToExtents = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.HistoryEngine.ZoomToExtents", typeof(ChartToolCommands));
    }
}
