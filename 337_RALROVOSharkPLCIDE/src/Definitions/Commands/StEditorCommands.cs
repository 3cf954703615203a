using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Implementation of <see cref="ICommand"/> related to the text-editor and the structured text language.
    /// </summary>
    public static class StEditorCommands
    {
        /// <summary>
        /// The go-to command of the structured text editor.
        /// </summary>
        [Export]
        public static readonly RoutedCommand GoTo = new RoutedCommand("RALROVO.SharkPLC.IDE.StEditor.GoTo", typeof(StEditorCommands));
    }
}
