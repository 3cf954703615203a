/*
 * Declares three WPF routed commands for the AlvoTix Link tools, each exported through MEF's
 * Export attribute so that composed parts, such as menu definitions, can import them and bind
 * handlers to them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class AlvoTixLinkCommands
    {
        [Export]
        public static readonly RoutedCommand ImportXmlDefinition = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.AlvoTixLink", typeof(AlvoTixLinkCommands));

        [Export]
        public static readonly RoutedCommand CreateAlvoTixLinkDevice = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.AlvoTixLink.CreateAlvoTixLinkDevice", typeof(AlvoTixLinkCommands));

        [Export]
        public static readonly RoutedCommand AddVariable = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.AlvoTixLink.AddVariable", typeof(AlvoTixLinkCommands));
    }
}
