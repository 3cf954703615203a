using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Definition for the language texts dialog commands
    /// </summary>
    public static class LanguageTextsDialogCommands
    {
        /// <summary>
        /// Add command.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand Add =
            new RoutedCommand("Add", typeof(LanguageTextsDialogCommands));

        /// <summary>
        /// Defines the key to fire the command.
        /// </summary>
        public static readonly KeyBinding AddKeyBindings = new KeyBinding(Add, Key.Insert, ModifierKeys.Alt);

        /// <summary>
        /// Remove command.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand Remove =
            new RoutedCommand("Remove", typeof(LanguageTextsDialogCommands));

        /// <summary>
        /// Defines the key to fire the command.
        /// </summary>
        public static readonly KeyBinding RemoveKeyBindings = new KeyBinding(Remove, Key.Delete, ModifierKeys.Alt);

        /// <summary>
        /// Moves the selected row one index up.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand MoveUp =
            new RoutedCommand("MoveUp", typeof(LanguageTextsDialogCommands));

        /// <summary>
        /// Defines the key to fire the command.
        /// </summary>
        public static readonly KeyBinding MoveUpKeyBindings = new KeyBinding(MoveUp, Key.Up, ModifierKeys.Alt);

        /// <summary>
        /// Moves the selected row one index down.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand MoveDown =
            new RoutedCommand("MoveDown", typeof(LanguageTextsDialogCommands));

        /// <summary>
        /// Defines the key to fire the command.
        /// </summary>
        public static readonly KeyBinding MoveDownKeyBindings = new KeyBinding(MoveDown, Key.Down, ModifierKeys.Alt);

    }
}
