/*
 * Declares the single Sscp command for adding a variable, a RoutedCommand exported through MEF and
 * owned by SscpCommands.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    internal static class SscpCommands
    {
        [Export]
        public static readonly RoutedCommand AddVariable = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Sscp.AddVariable",
            typeof(SscpCommands));
    }
}
