/*
 * Declares four routed commands owned by DialogCommands: Add, Remove, MoveUp and MoveDown. Each is
 * exported through MEF, so composed parts can import the shared instances and bind handlers to
 * them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class DialogCommands
    {
        [Export]
        public static readonly RoutedCommand Add = new RoutedCommand("Add", typeof(DialogCommands));

        [Export]
        public static readonly RoutedCommand Remove = new RoutedCommand("Remove", typeof(DialogCommands));

        [Export]
        public static readonly RoutedCommand MoveUp = new RoutedCommand("MoveUp", typeof(DialogCommands));

        [Export]
        public static readonly RoutedCommand MoveDown = new RoutedCommand("MoveDown", typeof(DialogCommands));
    }
}
