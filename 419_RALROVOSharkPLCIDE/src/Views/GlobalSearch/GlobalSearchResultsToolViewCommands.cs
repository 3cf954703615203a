/*
 * Declares the exported routed command that opens the selected search result; its name is built
 * from the namespace parts plus the field name.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;


namespace RALROVO.SharkPLC.IDE.Views.GlobalSearch;


public static class GlobalSearchResultsToolViewCommands
{
    [Export]
    public static readonly RoutedCommand ShowGlobalSearchResultsToolView = new RoutedCommand($"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(IDE.Views)}.GlobalSearchResultsViewCommands.{nameof(ShowGlobalSearchResultsToolView)}", typeof(GlobalSearchResultsToolViewCommands));
}
