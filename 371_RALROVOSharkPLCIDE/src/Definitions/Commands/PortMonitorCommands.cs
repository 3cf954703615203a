/*
 * Defines the exported routed commands that start a port-monitor capture, stop it, and clear its
 * window. None of them has a default gesture, and each is owned by this type.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  public static class PortMonitorCommands
  {
    [Export]
    public static readonly RoutedCommand StartCapture = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.PortMonitor.StartCapture", typeof(PortMonitorCommands));

    [Export]
    public static readonly RoutedCommand StopCapture = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.PortMonitor.StopCapture", typeof(PortMonitorCommands));
    
    [Export]
    public static readonly RoutedCommand ClearWindow = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.PortMonitor.ClearWindow", typeof(PortMonitorCommands));
  }
}
