/*
 * Defines MEF-exported routed commands for adding, removing, moving up and moving down
 * routing-table entries, and gives each one an Alt-key shortcut. A KeyBinding only has an effect
 * once a view adds it to its InputBindings.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class RoutingTableDialogCommands
    {
        [Export]
        public static readonly RoutedCommand Add = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.RoutingTableDialog.Add", typeof(RoutingTableDialogCommands));

        [Export]
        public static readonly RoutedCommand Remove = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.RoutingTableDialog.Remove", typeof(RoutingTableDialogCommands));

        [Export]
        public static readonly RoutedCommand MoveUp = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.RoutingTableDialog.MoveUp", typeof(RoutingTableDialogCommands));

        [Export]
        public static readonly RoutedCommand MoveDown = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.RoutingTableDialog.MoveDown", typeof(RoutingTableDialogCommands));

        // create keyboard shortcuts for the commands
        public static readonly KeyBinding AddKeyBindings = new KeyBinding(Add, Key.Insert, ModifierKeys.Alt);
        /// <summary>
        /// The key bindings read the command fields above them. Static initializers run in textual
        /// order, so if these fields were moved above the commands, they would receive null
        /// commands.
        /// </summary>
        public static readonly KeyBinding RemoveKeyBindings = new KeyBinding(Remove, Key.Delete, ModifierKeys.Alt);
        public static readonly KeyBinding MoveUpKeyBindings = new KeyBinding(MoveUp, Key.Up, ModifierKeys.Alt);
        public static readonly KeyBinding MoveDownKeyBindings = new KeyBinding(MoveDown, Key.Down, ModifierKeys.Alt);
    }
}
