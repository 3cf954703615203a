using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    ///   States mapping commands.
    /// </summary>
    public static class StatesMappingDialogCommands
    {
        /// <summary>
        /// Add command.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Add = new RoutedCommand("Add", typeof(StatesMappingDialogCommands));

        /// <summary>
        /// Add command key bindings.
        /// </summary>
        public static readonly KeyBinding AddKeyBindings = new KeyBinding(Add, Key.Insert, ModifierKeys.Alt);

        /// <summary>
        /// Remove command.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Remove = new RoutedCommand("Remove", typeof(StatesMappingDialogCommands));

        /// <summary>
        /// Remove command key bindings.
        /// </summary>
        public static readonly KeyBinding RemoveKeyBindings = new KeyBinding(Remove, Key.Delete, ModifierKeys.Alt);

        /// <summary>
        /// Move up command.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MoveUp = new RoutedCommand("MoveUp", typeof(StatesMappingDialogCommands));

        /// <summary>
        /// Move up command key bindings.
        /// </summary>
        public static readonly KeyBinding MoveUpKeyBindings = new KeyBinding(MoveUp, Key.Up, ModifierKeys.Alt);

        /// <summary>
        /// Move down command.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MoveDown = new RoutedCommand("MoveDown", typeof(StatesMappingDialogCommands));

        /// <summary>
        /// Move down command key bindings.
        /// </summary>
        public static readonly KeyBinding MoveDownKeyBindings = new KeyBinding(MoveDown, Key.Down, ModifierKeys.Alt);
    }
}
