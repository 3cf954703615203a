using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Routed commands of the hmi text editor, exported through MEF so views and handlers can
    /// import them.
    /// </summary>
    public static class HmiEditorCommands
    {
        /// <summary>
        /// Only the exports are shown; command handling is bound by importers.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ImportHmiVariablesFromFb;

        [Export]
        public static readonly RoutedCommand ReImportHmiVariables;

        [Export]
        public static readonly RoutedCommand ImportHmiVariablesFromProgram;

        [Export]
        public static readonly RoutedCommand ImportHmiVariablesFromDevice;

        [Export]
        public static readonly RoutedCommand ImportHmiVariablesFromTerminal;

        [Export]
        public static readonly RoutedCommand AddVariableEntry;

        [Export]
        public static readonly RoutedCommand AddHmiTemplateEntry;

        [Export]
        public static readonly RoutedCommand AddStaticTextEntry;

        [Export]
        public static readonly RoutedCommand EntryMoveIn;

        [Export]
        public static readonly RoutedCommand EntryMoveOut;

        [Export]
        public static readonly RoutedCommand UnlockEntryForEditing;

        [Export]
        public static readonly RoutedCommand UnlockEntryRecursivelyForEditing;

        [Export]
        public static readonly RoutedCommand AddLoginEntry;

        [Export]
        public static readonly RoutedCommand AddDateTimeEntry;

        [Export]
        public static readonly RoutedCommand ChangeSelectedVariableFromResults;
        
        /// <summary>
        /// Also exported under a named contract, so importers of the base move-up command receive
        /// this command.
        /// </summary>
        [Export]
        [Export("BaseCommands.MoveUp", typeof(RoutedCommand))]
        public static readonly RoutedCommand MoveUp;
        
        /// <summary>
        /// Also exported under the base move-down contract name.
        /// </summary>
        [Export]
        [Export("BaseCommands.MoveDown", typeof(RoutedCommand))]
        public static readonly RoutedCommand MoveDown;
    }
}
