using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Resources
{
    /// <summary>
    /// Interaction logic for HmiTemplateEditorView.xaml
    /// </summary>
    public partial class HmiTemplateEditorView
    {
        private void TweakedDataGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // if we didn't hit the scroll viewer and get a Rectangle back, abort
            if (!(e.OriginalSource is Rectangle))
                return;

            // if the Rectangle is not part of the DataGrid ScrollViewer, abort
            ScrollViewer sv = ((Rectangle)e.OriginalSource).TemplatedParent as ScrollViewer;
            if (sv == null || sv.Name != "DG_ScrollViewer")
                return;

            // if we've hit the DataGrid ScrollViewer, then deselect any selected rows
            var dg = sender as DataGrid;
            if (dg == null)
                return;

            dg.SelectedIndex = -1;
        }

        /// <summary>
        /// The handlers are removed again on Unloaded, so the grid holds no lambdas after it leaves
        /// the tree.
        /// </summary>
        private void dg_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;

            if (dg != null)
            {
                // setup deselect on ESC key
                KeyEventHandler previewKeyDownHnd = (object source, KeyEventArgs args) =>
                {
                    if (args.Key == Key.Escape)
                    {
                        var destinationDG = args.Source as DataGrid;
                        if (destinationDG != null)
                            destinationDG.SelectedIndex = -1;
                    }
                };

                // Declared as null first so the lambda can refer to itself when unsubscribing.
                RoutedEventHandler unloadedHnd = null;
                unloadedHnd = (object source, RoutedEventArgs args) =>
                {
                    var destinationDG = source as DataGrid;
                    if (destinationDG != null)
                    {
                        // unsubscribe self when DG gets unloaded
                        destinationDG.Unloaded -= unloadedHnd;
                        destinationDG.PreviewKeyDown -= previewKeyDownHnd;
                    }
                };

                dg.PreviewKeyDown += previewKeyDownHnd;
                dg.Unloaded += unloadedHnd;
            }
        }
    }
}
