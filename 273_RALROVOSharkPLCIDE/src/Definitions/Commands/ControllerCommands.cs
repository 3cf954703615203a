/*
 * Declares the routed command for controller licensing and exports it through MEF. Its name is a
 * fixed namespace prefix plus the field name.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// This class defines project commands.
    /// </summary>
    public static class ControllerCommands
    {
        const string ProgramName = "RALROVO.SharkPLC.IDE.Infrastructure.Controller.";

        [Export]
        public static readonly RoutedCommand Licensing
            = new RoutedCommand(ProgramName + nameof(Licensing), typeof(ControllerCommands));
    }
}
