/*
 * Wires keyboard and mouse shortcuts onto a data grid in the HMI resource selection dialog when
 * the grid loads. Double-clicking a row or pressing Enter runs the Ok command when it can execute,
 * and Right or Left expands or collapses the selected item if it is expandable. The handlers are
 * detached again when the grid unloads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;


using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
	public partial class SelectHmiResourceDialog
	{
        private void dg_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;

            if( dg != null )
            {
                // Unsubscribes itself first, so the handlers are attached only once to this grid
                // even if Loaded fires again.
                dg.Loaded -= dg_Loaded;

                MouseButtonEventHandler doubleClickHnd = (source, args) =>
                {
                    // Clicks whose original source has no DataGridRow ancestor, such as on a
                    // header or an empty area, do not confirm the dialog.
                    if( VisualTreeHelpers.FindVisualParent<DataGridRow>( args.OriginalSource as UIElement ) != null && BaseCommands.Ok.CanExecute( null, args.Source as IInputElement ) )
                    {
                        BaseCommands.Ok.Execute( null, args.Source as IInputElement );
                    }
                };

                KeyEventHandler previewKeyDownHnd = (source, args) =>
                {
                    if( (args.Key == Key.Enter || args.Key == Key.Return) && BaseCommands.Ok.CanExecute( null, args.Source as IInputElement ) )
                    {
                        BaseCommands.Ok.Execute( null, args.Source as IInputElement );
                    }

                    if( args.Key == Key.Right || args.Key == Key.Left)
                    {
                        var datagrid = args.Source as DataGrid;
                        if (datagrid != null)
                        {
                            var itemAsExpendable = datagrid.SelectedItem as IExpandable;
                            if (itemAsExpendable != null && itemAsExpendable.IsExpandable)
                            {
                                // Right expands only a collapsed item and Left collapses only an
                                // expanded one; marking the event handled stops the grid from also
                                // treating the arrow key as cell navigation.
                                if (args.Key == Key.Right && !itemAsExpendable.IsExpanded)
                                {
                                    itemAsExpendable.IsExpanded = true;
                                    args.Handled = true;
                                }
                                if (args.Key == Key.Left && itemAsExpendable.IsExpanded)
                                {
                                    itemAsExpendable.IsExpanded = false;
                                    args.Handled = true;
                                }
                            }
                        }
                    }
                };

                // Declared as null first so the lambda can refer to itself and remove its own
                // subscription.
                RoutedEventHandler unloadedHnd = null;

                unloadedHnd = ( source, args ) =>
                {
                    var grid = source as TweakedDataGrid;

                    if( grid != null )
                    {
                        // Removes all three handlers from the grid once it is unloaded.
                        grid.Unloaded -= unloadedHnd;
                        grid.MouseDoubleClick -= doubleClickHnd;
                        grid.PreviewKeyDown -= previewKeyDownHnd;
                    }
                };

                dg.MouseDoubleClick += doubleClickHnd;
                dg.PreviewKeyDown += previewKeyDownHnd;
                dg.Unloaded += unloadedHnd;
            }
        }
	}
}
