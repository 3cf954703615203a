namespace RALROVO.SharkPLC.IDE.Resources
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for PropertyGridDataGridStyle.xaml
    /// </summary>
    public partial class ParameterSettings : ResourceDictionary
    {
        /// <summary>
        /// Handles the Loaded event of the dg control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void dg_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // Grouping and sorting live on the collection view of the current ItemsSource, so they
            // must be rebuilt whenever ItemsSource is replaced, not only once on load.
            Action resetDescriptions = () =>
            {
                if (dataGrid.ItemsSource == null)
                {
                    return;
                }

                var view = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
                // Pending add or edit transactions are closed first, because changing the group
                // and sort descriptions of a ListCollectionView is rejected while one is open.
                if (view is ListCollectionView listView && (listView.IsAddingNew || listView.IsEditingItem))
                {
                    if (listView.IsAddingNew)
                    {
                        listView.CommitNew();
                    }

                    if (listView.IsEditingItem)
                    {
                        listView.CommitEdit();
                    }
                }

                // Clearing first keeps repeated calls from stacking duplicate descriptions.
                view.GroupDescriptions.Clear();
                view.SortDescriptions.Clear();
                view.GroupDescriptions.Add(new PropertyGroupDescription
                {
                    PropertyName = nameof(Definitions.FbdModel.ParameterSetting.VariableKind)
                });

                // Sorting by VariableKind keeps the groups in a stable order, and Name then orders
                // rows within each group.
                view.SortDescriptions.Add(new SortDescription(
                    nameof(Definitions.FbdModel.ParameterSetting.VariableKind),
                    ListSortDirection.Ascending));

                view.SortDescriptions.Add(new SortDescription(
                    nameof(Definitions.FbdModel.ParameterSetting.Name),
                    ListSortDirection.Ascending));
            };

            // This handler is attached on every Loaded event and detached on the matching Unloaded
            // event, so a grid that loads more than once keeps a single handler.
            var descriptor = DependencyPropertyDescriptor
                .FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid));
            EventHandler valueChanged = (s, a) => resetDescriptions();
            descriptor.AddValueChanged(dataGrid, valueChanged);
            RoutedEventHandler unloaded = null;
            unloaded = (s, a) =>
            {
                descriptor.RemoveValueChanged(dataGrid, valueChanged);
                dataGrid.Unloaded -= unloaded;
            };
            dataGrid.Unloaded += unloaded;
            resetDescriptions();
        }
    }
}
