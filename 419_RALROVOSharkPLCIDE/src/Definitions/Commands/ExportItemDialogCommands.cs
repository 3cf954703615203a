/*
 * Declares one exported routed command for selecting a path in the export item dialog.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class ExportItemDialogCommands
    {
        [Export]
        public static readonly RoutedCommand SelectPath =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.ExportItemDialog.SelectPath", typeof(ExportItemDialogCommands));
    }
}
