/*
 * Routed commands for the HMI user dataset editor are exported through MEF and owned by this
 * class. The editor binds them by instance. Two of them carry default key gestures, so they can
 * fire from the keyboard wherever a CommandBinding for them is in the route.
 */
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class HmiUserDatasetEditorCommands
    {

        #region Routed commands
        /// <summary>
        /// This takes no gesture, so it fires only when invoked from UI elements or code.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand CommitChanges =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiUserDatasetEditor.CommitChanges", typeof(HmiUserDatasetEditorCommands));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand DiscardChanges =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiUserDatasetEditor.DiscardChanges", typeof(HmiUserDatasetEditorCommands));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand DisplayDiagnostics =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiUserDatasetEditor.DisplayDiagnostics", typeof(HmiUserDatasetEditorCommands));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand AddPartEntry =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiUserDatasetEditor.AddEntryPart", typeof(HmiUserDatasetEditorCommands),
                new InputGestureCollection(new [] { new KeyGesture(Key.I, ModifierKeys.Shift | ModifierKeys.Alt) }));

        /// <summary>
        /// Alt+Insert is registered here as the default input gesture for adding a top-level entry.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand AddRootEntry =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiUserDatasetEditor.AddRootEntry", typeof(HmiUserDatasetEditorCommands),
                new InputGestureCollection(new[] { new KeyGesture(Key.Insert, ModifierKeys.Alt) }));

        #endregion
    }
}
