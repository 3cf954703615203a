/*
 * Declares two routed commands, one to refresh and one to save the alarm log, and exports each
 * through MEF so that other parts can import and bind them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  internal static class AlarmLogCommands
  {
    [Export]
    public static readonly RoutedCommand Refresh = new RoutedCommand("RALROVO.SharkPLC.IDE.HwTools.AlarmLog.Refresh", typeof(AlarmLogCommands));
    [Export]
    public static readonly RoutedCommand Save = new RoutedCommand("RALROVO.SharkPLC.IDE.HwTools.AlarmLogCommands.Save", typeof(AlarmLogCommands));
  }
}
