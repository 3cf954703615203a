/*
 * Declares an exported routed command for adding a box, with a left double-click as its built-in
 * input gesture.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class FBExplorerCommands
    {
        [Export]
        public static readonly RoutedCommand AddBox =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Solution.FBExplorer.AddBox", typeof(FBExplorerCommands),
                              new InputGestureCollection(new[] { new MouseGesture(MouseAction.LeftDoubleClick) }));
    }
}
