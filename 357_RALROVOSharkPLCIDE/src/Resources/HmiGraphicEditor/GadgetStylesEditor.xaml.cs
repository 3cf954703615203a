/*
 * Code-behind for the gadget styles editor dictionary. A left click on a style preview grid looks
 * up the UpdateSelection command on the enclosing ScrollViewer's data context and runs it with the
 * clicked item. The loaded handler passes the preview ScrollViewer to its GadgetStylesEditorView.
 * GetRoutedCommandForTarget is the shared lookup that the preview ScrollViewer also uses.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Resources.HmiGraphicEditor
{
    public partial class GadgetStylesEditor : ResourceDictionary
    {
        #region Fields

        /// <summary>
        /// Plain and Ctrl left clicks both pass the clicked item to the same command, which decides
        /// how selection changes.
        /// </summary>
        private static readonly InputGesture m_LeftClickGesture = new MouseGesture(MouseAction.LeftClick);
        private static readonly InputGesture m_LeftControlClickGesture = new MouseGesture(MouseAction.LeftClick, ModifierKeys.Control);

        #endregion

        #region Event Handling

        private void GadgetStylePreviewGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handle the image preview click to select for user manipulation.

            var previewItem = sender as Grid;

            if (previewItem == null)
                return;

            // A click already handled by an inner element does not change the selection.
            if (!e.Handled)
            {
                if (m_LeftClickGesture.Matches(sender, e) || m_LeftControlClickGesture.Matches(sender, e))
                {
                    // The grid's DataContext is the preview item itself, so the commands must come
                    // from the ScrollViewer's data context above it.
                    ScrollViewer scrollViewer = RALROVO.Controls.Wpf.VisualTreeHelpers.FindVisualParent<ScrollViewer>(previewItem);

                    if (scrollViewer == null)
                        return;

                    var locallyCommandableDataContext = scrollViewer.DataContext as ILocallyCommandable;
                    var selectedValue = previewItem.DataContext;

                    var updateSelectionCommand = GetRoutedCommandForTarget(locallyCommandableDataContext, GadgetStylesEditorCommands.UpdateSelection);

                    // No command or a refused CanExecute leaves the click unhandled and the
                    // selection unchanged.
                    if (updateSelectionCommand == null || !updateSelectionCommand.CanExecute(selectedValue))
                        return;

                    updateSelectionCommand.Execute(selectedValue);
                }
            }
        }

        public static ICommand GetRoutedCommandForTarget(ILocallyCommandable target, RoutedCommand command)
        {
            if (target == null)
                return null;

            // Matches by reference against the RoutedCommand and returns null if no attached
            // command matches or the match is not an ICommand.
            return target.Commands.OfType<IRoutedCommandAttacheable>().FirstOrDefault(c => c.Command == command) as ICommand;
        }

        private void GadgetStylesPreviewScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;

            if (scrollViewer != null)
            {
                // A ScrollViewer whose data context is not a GadgetStylesEditorView is ignored.
                var gadgetStylesEditorView = scrollViewer.DataContext as GadgetStylesEditorView;

                if (gadgetStylesEditorView != null)
                    gadgetStylesEditorView.AttachToPreviewScrollViewer(scrollViewer);
            }
        }

        #endregion
    }
}
