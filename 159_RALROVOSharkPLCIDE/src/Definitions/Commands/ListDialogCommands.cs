/*
 * Defines four routed commands for editing an ordered list (add, remove, move up, move down) and
 * an Alt-key binding for each. Each command's name joins the class's full name with the field
 * name, so the four names are distinct. The commands are exported through MEF so importers share
 * these same instances.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class ListDialogCommands
    {
        /// <summary>
        /// With no contract name, MEF exports each field under its type, RoutedCommand, so all four
        /// exports share one contract.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Add = new RoutedCommand(typeof(ListDialogCommands).FullName + "." + nameof(Add), typeof(ListDialogCommands));

        [Export]
        public static readonly RoutedCommand Remove = new RoutedCommand(typeof(ListDialogCommands).FullName + "." + nameof(Remove), typeof(ListDialogCommands));

        [Export]
        public static readonly RoutedCommand MoveUp = new RoutedCommand(typeof(ListDialogCommands).FullName + "." + nameof(MoveUp), typeof(ListDialogCommands));

        [Export]
        public static readonly RoutedCommand MoveDown = new RoutedCommand(typeof(ListDialogCommands).FullName + "." + nameof(MoveDown), typeof(ListDialogCommands));

        /// <summary>
        /// A KeyBinding does nothing until a view adds it to an InputBindings collection.
        /// </summary>
        public static readonly KeyBinding AddKeyBindings = new KeyBinding(Add, Key.Insert, ModifierKeys.Alt);
        public static readonly KeyBinding RemoveKeyBindings = new KeyBinding(Remove, Key.Delete, ModifierKeys.Alt);
        public static readonly KeyBinding MoveUpKeyBindings = new KeyBinding(MoveUp, Key.Up, ModifierKeys.Alt);
        public static readonly KeyBinding MoveDownKeyBindings = new KeyBinding(MoveDown, Key.Down, ModifierKeys.Alt);
    }
}
