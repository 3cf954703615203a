/*
 * Declares two WPF routed commands, one for adding a network interface and one for adding an
 * interface reference. Each is exported through MEF so that other parts can import and bind it.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    static class NetworkCommands
    {
        [Export]
        public static readonly RoutedCommand AddNetworkInterface = new RoutedCommand("RALROVO.SharkPLC.IDE.HwTools.Network.AddNetworkInterface", typeof(NetworkCommands));

        [Export]
        public static readonly RoutedCommand AddNetworkInterfaceReference = new RoutedCommand("RALROVO.SharkPLC.IDE.HwTools.Network.AddNetworkInterfaceReference", typeof(NetworkCommands));
    };
}
