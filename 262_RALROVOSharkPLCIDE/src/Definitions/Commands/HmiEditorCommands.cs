/*
 * Declares the HMI text editor's routed commands as static read-only fields and exports each
 * through MEF, so other parts can import them and bind handlers. Each command gets a name built
 * from its own identifier under one shared prefix, and its owner type is this class. MoveUp and
 * MoveDown are also exported under the "BaseCommands" contract names, so code that imports those
 * generic commands receives these same instances.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// The fields are created once, when the type is initialized, and every importer gets the same
    /// instances. WPF matches a command binding to its command by reference, so handlers must be
    /// bound to these objects and not to new commands with the same name.
    /// </summary>
    public static class HmiEditorCommands
    {
        /// <summary>
        /// Each command is created here and exported; its handling is bound by importers.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ImportHmiVariablesFromFb = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.ImportHmiVariablesFromFb", typeof(HmiEditorCommands));

        /// <summary>
        /// A plain [Export] on a field uses the field's type, RoutedCommand, as its contract. Every
        /// command in this class therefore shares that contract, and importers tell them apart only
        /// by the field they import.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ReImportHmiVariables = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.ReImportHmiVariables", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand ImportHmiVariablesFromProgram = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.ImportHmiVariablesFromProgram", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand ImportHmiVariablesFromDevice = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.ImportHmiVariablesFromDevice", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand ImportHmiVariablesFromTerminal = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.ImportHmiVariablesFromTerminal", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand AddVariableEntry = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.AddVariableEntry", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand AddHmiTemplateEntry = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.AddHmiTemplateEntry", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand AddStaticTextEntry = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.AddStaticTextEntry", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand EntryMoveIn = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.EntryMoveIn", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand EntryMoveOut = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.EntryMoveOut", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand UnlockEntryForEditing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.UnlockEntryForEditing", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand UnlockEntryRecursivelyForEditing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.UnlockEntryRecursivelyForEditing", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand AddLoginEntry = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.AddLoginEntry", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand AddDateTimeEntry = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.AddDateTimeEntry", typeof(HmiEditorCommands));

        [Export]
        public static readonly RoutedCommand ChangeSelectedVariableFromResults = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.ChangeSelectedVariableFromResults", typeof(HmiEditorCommands));
        
        /// <summary>
        /// The second, named export publishes this same instance under "BaseCommands.MoveUp". A
        /// binding made through either export then handles both.
        /// </summary>
        [Export]
        [Export("BaseCommands.MoveUp", typeof(RoutedCommand))]
        public static readonly RoutedCommand MoveUp = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.MoveUp", typeof(HmiEditorCommands));
        
        /// <summary>
        /// Like MoveUp, this is exported by type and under the name "BaseCommands.MoveDown", and
        /// both exports point to one instance.
        /// </summary>
        [Export]
        [Export("BaseCommands.MoveDown", typeof(RoutedCommand))]
        public static readonly RoutedCommand MoveDown = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditorCommands.MoveDown", typeof(HmiEditorCommands));
    }
}
