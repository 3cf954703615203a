/*
 * Defines the exported StatusOverview GoTo routed command. It has no default key gesture.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  public static class StatusOverviewCommands
  {
    [Export]
    public static readonly RoutedCommand GoTo = new RoutedCommand("RALROVO.SharkPLC.IDE.DebugEngine.StatusOverView.GoTo", typeof(StatusOverviewCommands));
  }
}
