/*
 * Declares one routed command, named by a qualified string and owned by this class, and exports it
 * through MEF for import elsewhere.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    internal static class WebEditorCommands
    {
        [Export]
        public static readonly RoutedCommand 
            UploadWeb = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.UploadWeb", typeof(WebEditorCommands));
    }
}
