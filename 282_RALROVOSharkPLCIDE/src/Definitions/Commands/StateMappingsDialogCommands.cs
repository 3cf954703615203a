/*
 * Declares the add, remove, move-up and move-down routed commands for the state-mappings dialog
 * and exports each one through MEF. It also pairs each command with an Alt key gesture: Insert,
 * Delete, Up and Down. The command does its work only through a CommandBinding that some element
 * supplies, and a gesture takes effect only once its KeyBinding is added to an element's
 * InputBindings.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;


namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Contains all commands defined in StateMappingsDialog.
    /// </summary>
    public static class StateMappingsDialogCommands
    {
        /// <summary>
        /// Each command name is fully qualified so it stays distinct from other routed commands,
        /// and the owner type is this class.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Add = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialog.Add", typeof(StateMappingsDialogCommands));
        [Export]
        public static readonly RoutedCommand Remove = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialog.Remove", typeof(StateMappingsDialogCommands));
        [Export]
        public static readonly RoutedCommand MoveUp = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialog.MoveUp", typeof(StateMappingsDialogCommands));
        [Export]
        public static readonly RoutedCommand MoveDown = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialog.MoveDown", typeof(StateMappingsDialogCommands));

        // Key bindings for commands
        public static readonly KeyBinding AddKeyBindings = new KeyBinding(Add, Key.Insert, ModifierKeys.Alt);
        /// <summary>
        /// Static initializers run in textual order, so these bindings must stay below the command
        /// fields; otherwise they would be built with null commands.
        /// </summary>
        public static readonly KeyBinding RemoveKeyBindings = new KeyBinding(Remove, Key.Delete, ModifierKeys.Alt);
        public static readonly KeyBinding MoveUpKeyBindings = new KeyBinding(MoveUp, Key.Up, ModifierKeys.Alt);
        public static readonly KeyBinding MoveDownKeyBindings = new KeyBinding(MoveDown, Key.Down, ModifierKeys.Alt);
    }
}
