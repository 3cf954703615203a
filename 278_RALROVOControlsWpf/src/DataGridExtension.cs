using RALROVO.Controls.Wpf.DataGridExtensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Static host for the attached properties, routed event and extension methods that add
    /// filtering, tri-state sorting, sort-order display, column copying, settings persistence and
    /// tree-branch drawing to a DataGrid.
    /// </summary>
    public static class DataGridExtension
    {
        #region Constants

        /// <summary>
        /// XML namespace of the persisted datagrid settings.
        /// </summary>
        public const string XML_NAMESPACE = "http://dev.example/SCADA";

        /// <summary>
        /// Name of the root XML node of the persisted datagrid settings.
        /// </summary>
        public const string XML_NODE_dataGrid = "dataGrid";

        #endregion

        #region Public delegates
        /// <summary>
        /// Represents the method that will handle custom sorting event raised when column header is clicked.
        /// </summary>
        public delegate void TriStateCustomSortingEventHandler(object sender, TriStateCustomSortingEventArgs e);
        #endregion

        #region Helper Properties

        /// <summary>
        /// DataGridColumnHeaderStyle resource.
        /// </summary>
        public static object DataGridColumnHeaderStyle
        {
            // A new key is built on each read, so resource lookups must match by type and name
            // rather than by reference.
            get { return new ComponentResourceKey(typeof(DataGridExtension), "DataGridColumnHeaderStyle"); }
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Clear all filter parameters for all DataGridColumns of a given DataGrid.
        /// </summary>
        /// <param name="dataGrid">DataGrid</param>
        public static void ClearFilters(this DataGrid dataGrid)
        {
            // Only the per-column filter flag is cleared; the grid's own Filter property and the
            // view's predicate are left as they are.
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                // Sets the column-level filter flag defined in DataGridColumnExtension, not the
                // grid-level FilterProperty of this class.
                column.SetValue(DataGridColumnExtension.FilterProperty, false);
            }
        }

        /// <summary>
        /// Dummy dependency property that sets DataGrid's This dependency property.
        /// </summary>
        public static readonly DependencyProperty SetThisProperty =
            DependencyProperty.RegisterAttached("SetThis", typeof(bool), typeof(DataGridExtension),
                new FrameworkPropertyMetadata((bool)false, (DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs) =>
                {
                    // The cast result is used without a null check, so attaching SetThis to
                    // anything that is not a DataGrid throws in this callback.
                    DataGrid dataGrid = dependencyObject as DataGrid;
                    // Runs on every change of SetThis, including a change back to false, so the
                    // reference is stored whatever the new value is.
                    dataGrid.SetValue(ThisProperty, dataGrid);

                    //inject DataContext to extension properties so changes to buttons can be done
                    if (dataGrid.DataContext != null)
                    {
                        // The DataContext is read only once, when SetThis changes; a DataContext
                        // assigned later is not given the grid.
                        Type dataContextType = dataGrid.DataContext.GetType();
                        // Any DataContext with a public writable property named "DataGrid"
                        // receives the grid, matched by name through reflection and not by an
                        // interface.
                        System.Reflection.PropertyInfo pi = dataContextType.GetProperty("DataGrid");
                        if (pi != null)
                        {
                            // This throws if the property found cannot be assigned a DataGrid, for
                            // example when it has no setter or has an incompatible type.
                            pi.SetValue(dataGrid.DataContext, dataGrid, null);
                        }
                    }
                }));

        /// <summary>
        /// Gets DataGridEx boolean value indicating is SetThisProperty set.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>True if This is set.</returns>
        public static bool GetSetThis(DependencyObject obj)
        {
            // The value is cast straight to bool; the default registered above is false, so unset
            // objects read as false.
            return (bool)obj.GetValue(SetThisProperty);
        }

        /// <summary>
        /// Sets DataGridEx boolean value indicating is SetThisProperty set.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <param name="value">True if This is set.</param>
        public static void SetSetThis(DependencyObject obj, bool value)
        {
            obj.SetValue(SetThisProperty, value);
        }

        /// <summary>
        /// Read-Write DataGridEx attached property that holds reference to DataGrid that the property is attached to.
        /// Forcing reference to DataGrid makes DataGrid programming easier.
        /// </summary>
        public static readonly DependencyProperty ThisProperty =
            DependencyProperty.RegisterAttached("This", typeof(DataGrid), typeof(DataGridExtension),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets DataGridEx reference that the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>Reference to DataGrid object.</returns>
        public static DataGrid GetThis(DependencyObject obj)
        {
            // Returns null until SetThis has run on the object or the value is set directly.
            return (DataGrid)obj.GetValue(ThisProperty);
        }

        /// <summary>
        /// Sets DataGridEx reference that the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <param name="value">Reference to DataGrid object.</param>
        public static void SetThis(DependencyObject obj, DataGrid value)
        {
            obj.SetValue(ThisProperty, value);
        }

        /// <summary>
        /// Read-Write DataGridEx attached property that holds refresh delay.
        /// </summary>
        public static readonly DependencyProperty MinRefreshDelayProperty =
            DependencyProperty.RegisterAttached("MinRefreshDelay", typeof(int), typeof(DataGridExtension), new PropertyMetadata(1));

        /// <summary>
        /// Gets the refresh delay of the DataGrid the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>Refresh delay.</returns>
        public static int GetMinRefreshDelay(DependencyObject obj)
        {
            // Defaults to 1 when not set; nothing in this class reads the value.
            return (int)obj.GetValue(MinRefreshDelayProperty);
        }

        /// <summary>
        /// Sets the refresh delay of the DataGrid the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <param name="value">Refresh delay.</param>
        public static void SetMinRefreshDelay(DependencyObject obj, int value)
        {
            obj.SetValue(MinRefreshDelayProperty, value);
        }

        /// <summary>
        /// Reference to FilteringHelper attached property.
        /// </summary>
        internal static readonly DependencyPropertyKey FilteringHelperKey =
            DependencyProperty.RegisterAttachedReadOnly("FilteringHelper", typeof(DataGridFilteringHelper), typeof(DataGridExtension),
                new PropertyMetadata());

        /// <summary>
        /// Read-only DataGridEx attached property that holds reference to DataGridFilteringHelper.
        /// </summary>
        public static readonly DependencyProperty FilteringHelperProperty = FilteringHelperKey.DependencyProperty;

        /// <summary>
        /// Gets DataGridFilteringHelper reference that the property is attached to (throws exception if filtering is not configured).
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>Reference to DataGridFilteringHelper object.</returns>
        public static DataGridFilteringHelper GetFilteringHelper(DependencyObject obj)
        {
            // Returns null rather than throwing if Filtering was never set to true on the object.
            return (DataGridFilteringHelper)obj.GetValue(FilteringHelperProperty);
        }

        /// <summary>
        /// Read-Write DataGridEx attached property indicating if filtering should be enabled on given DataGrid.
        /// </summary>
        public static readonly DependencyProperty FilteringProperty =
            DependencyProperty.RegisterAttached("Filtering", typeof(bool), typeof(DataGridExtension),
                new FrameworkPropertyMetadata((bool)false, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    // Non-DataGrid targets are ignored. The callback does not look at the new
                    // value, so setting Filtering to false also builds and attaches a new helper.
                    if (d is DataGrid)
                    {
                        DataGrid dataGrid = d as DataGrid;

                        // Each change of Filtering creates a new helper, and the handlers below
                        // are added again; any earlier helper's handlers stay subscribed.
                        DataGridFilteringHelper filteringHelper = new DataGridFilteringHelper(dataGrid) { };
                        // Written through the key because FilteringHelperProperty is read-only to
                        // outside code.
                        dataGrid.SetValue(FilteringHelperKey, filteringHelper);
                        // Assigns the component header style only if the grid has none, so a style
                        // set in XAML takes precedence.
                        ApplyColumnHeaderStyle(dataGrid);

                        // If ItemsSource is null at this point, only the ItemsSource change hook
                        // further down subscribes to later collections.
                        if (dataGrid.ItemsSource != null)
                        {
                            // Existing items that implement INotifyPropertyChanged are
                            // subscribed; other items are skipped.
                            foreach (var item in dataGrid.ItemsSource)
                            {
                                // A property change on any item refreshes the view, so filtered
                                // rows are re-evaluated after edits.
                                INotifyPropertyChanged inpc = item as INotifyPropertyChanged;
                                // Subscription only; these handlers are never removed here, so
                                // items keep a reference to the helper.
                                if (inpc != null)
                                    inpc.PropertyChanged += new PropertyChangedEventHandler(filteringHelper.RefreshCollectionView);
                            }
                            // The ItemsSource might not have been loaded yet, or this 
                            // DataGrid is bound to a flat enumeration...
                            if (dataGrid.ItemsSource is INotifyCollectionChanged)
                            {
                                (dataGrid.ItemsSource as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(filteringHelper.InitItemsOnCollectionChanged);
                            }
                        }

                        // A descriptor is used because DataGrid has no ItemsSourceChanged event.
                        DependencyPropertyDescriptor descr = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid));
                        // The handler is added per Filtering change, removed while the grid is
                        // unloaded and added again when it loads. When ItemsSource is replaced,
                        // the old collection's subscription is removed.
                        INotifyCollectionChanged subscribedSource = dataGrid.ItemsSource as INotifyCollectionChanged;
                        EventHandler itemsSourceChanged = delegate(object a, EventArgs b)
                        {
                            if (subscribedSource != null)
                            {
                                subscribedSource.CollectionChanged -= new NotifyCollectionChangedEventHandler(filteringHelper.InitItemsOnCollectionChanged);
                            }
                            subscribedSource = dataGrid.ItemsSource as INotifyCollectionChanged;
                            // Only the CollectionChanged hook is set up for a new source; its
                            // existing items are not subscribed to PropertyChanged here.
                            if (dataGrid.ItemsSource != null && dataGrid.ItemsSource is INotifyCollectionChanged)
                            {
                                (dataGrid.ItemsSource as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(filteringHelper.InitItemsOnCollectionChanged);
                            }
                        };
                        descr.AddValueChanged(dataGrid, itemsSourceChanged);
                        dataGrid.Unloaded += delegate { descr.RemoveValueChanged(dataGrid, itemsSourceChanged); };
                        dataGrid.Loaded += delegate
                        {
                            descr.RemoveValueChanged(dataGrid, itemsSourceChanged);
                            descr.AddValueChanged(dataGrid, itemsSourceChanged);
                            itemsSourceChanged(dataGrid, EventArgs.Empty);
                        };
                    }
                }));

        /// <summary>
        /// Gets a value indicating if filtering is configured for the DataGrid to which the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>True if filtering is configured.</returns>
        public static bool GetFiltering(DependencyObject obj)
        {
            // Reports whether Filtering was set; it does not check that a helper exists.
            return (bool)obj.GetValue(FilteringProperty);
        }

        /// <summary>
        /// Gets a value indicating if filtering is configured for the DataGrid.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <param name="value">True or false if filtering is configured.</param>
        public static void SetFiltering(DependencyObject obj, bool value)
        {
            obj.SetValue(FilteringProperty, value);
        }

        /// <summary>
        /// Read-Write DataGridEx attached property indicating if filtering is enabled.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.RegisterAttached("Filter", typeof(bool), typeof(DataGridExtension),
                new FrameworkPropertyMetadata((bool)false, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    // Only DataGrid targets are handled; the helper can be null if Filtering was
                    // never turned on.
                    if (d is DataGrid)
                    {
                        DataGrid dataGrid = d as DataGrid;
                        // Read here so the column filter values can be initialised after the
                        // predicate changes.
                        DataGridFilteringHelper filteringHelper = (DataGridFilteringHelper)dataGrid.GetValue(FilteringHelperProperty);

                        // This is the default view of ItemsSource. If ItemsSource is null the view
                        // is null and only the helper step below runs.
                        ICollectionView collectionView = dataGrid.GetCollectionView();

                        // Clearing the predicate shows all rows again; per-column filter flags are
                        // left untouched.
                        if ((bool)e.NewValue == false)
                        {
                            // Turn off filtering
                            if (collectionView != null)
                            {
                                // Setting Filter on the view triggers a refresh of the view.
                                collectionView.Filter = null;
                            }
                        }
                        else
                        {
                            // Turn on filtering
                            if (collectionView != null)
                            {
                                // A new filter object is created on every switch-on; it reads the
                                // column state live each time a row is tested.
                                DataGridFilter dataGridFilter = new DataGridFilter(dataGrid);
                                // The predicate is bound to this grid's current Columns
                                // collection, so column filter changes take effect on the next
                                // refresh.
                                collectionView.Filter = new Predicate<object>(dataGridFilter.Filter);
                            }
                        }

                        // Null when FilterProperty is set before Filtering; LoadSettings avoids
                        // this by setting Filtering first.
                        if (filteringHelper != null)
                        {
                            // Called for both on and off, after the predicate has been replaced.
                            filteringHelper.InitColumnFilterValues();
                        }
                    }
                }));

        /// <summary>
        /// Gets DataGridEx boolean value indicating is Filter set.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>True if Filter is set.</returns>
        public static bool GetFilter(DependencyObject obj)
        {
            // Reads the grid-level switch, distinct from the per-column flag used by ClearFilters.
            return (bool)obj.GetValue(FilterProperty);
        }

        /// <summary>
        /// Sets DataGridEx boolean value indicating is Filter set.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <param name="value">True if Filter is set.</param>
        public static void SetFilter(DependencyObject obj, bool value)
        {
            // Setting the value raises the callback above only when it actually changes.
            obj.SetValue(FilterProperty, value);
        }

        #endregion

        #region Sorting

        /// <summary>
        /// Read-Write DataGridEx attached property indicating not just sorting directions but also the order of sorting - by default, direction listed in DataGrid's header columns.
        /// </summary>
        public static readonly DependencyProperty ShowSortingOrderProperty =
            DependencyProperty.RegisterAttached("ShowSortingOrder", typeof(bool), typeof(DataGridExtension),
                new FrameworkPropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    // The callback does not look at the new value, so setting the property to
                    // false also adds the handlers.
                    if (d is DataGrid)
                    {
                        // The items collection of a DataGrid implements INotifyCollectionChanged,
                        // so the cast holds for any DataGrid.
                        DataGrid dataGrid = d as DataGrid;
                        ICollectionView watchedView = null;
                        ((INotifyCollectionChanged)dataGrid.Items).CollectionChanged +=
                            delegate(object sender, NotifyCollectionChangedEventArgs args)
                            {
                                // The view is fetched again on each items change because
                                // ItemsSource may have been replaced.
                                ICollectionView view = dataGrid.GetCollectionView();

                                // No view means no sort descriptions to watch yet; the next items
                                // change tries again.
                                if (view == null || view == watchedView)
                                {
                                    // Exits only this handler call; the items subscription stays
                                    // in place.
                                    return;
                                }
                                watchedView = view;

                                ((INotifyCollectionChanged)view.SortDescriptions).CollectionChanged +=
                                   delegate(object se, NotifyCollectionChangedEventArgs ar)
                                   {
                                       //reset column headers
                                       foreach (DataGridColumn column in dataGrid.Columns)
                                       {
                                           // Every header is blanked first so columns removed from
                                           // the sort lose their number.
                                           column.SetSortOrder(string.Empty);
                                       }

                                       // Position of the current sort description
                                       int count = 0;

                                       // Go through each sort description in the view's collection
                                       foreach (SortDescription sortDescription in view.SortDescriptions)
                                       {
                                           // More than one column with the same sort path receives
                                           // the same order number.
                                           foreach (System.Windows.Controls.DataGridColumn column in dataGrid.Columns)
                                           {
                                               // Matched through GetSortMemberPath, so bound
                                               // columns without an explicit SortMemberPath still
                                               // match.
                                               if (GetSortMemberPath(column) == sortDescription.PropertyName)
                                               {
                                                   // Zero-based: the primary sort column shows "0", the
                                                   // next "1", and so on.
                                                   column.SetSortOrder(count.ToString());
                                               }
                                           }
                                           // The counter advances for every description, matched
                                           // or not, so numbers can skip when a description has no
                                           // column.
                                           count++;
                                       }
                                   };
                            };
                    }
                }));

        /// <summary>
        /// Gets a value indicating if Show Sorting Order is configured for the DataGrid to which the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>True if Show Sorting Order is configured.</returns>
        public static bool GetShowSortingOrder(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowSortingOrderProperty);
        }

        /// <summary>
        /// Gets a value indicating if Show Sorting Order is configured for the DataGrid to which the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <param name="value">True or false if Show Sorting Order is configured.</param>
        public static void SetShowSortingOrder(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowSortingOrderProperty, value);
        }

        /// <summary>
        /// Read-Write DataGridEx attached property indicating whether DataGrid's tri-state sorting is enabled.
        /// </summary>
        public static readonly DependencyProperty TriStateSortingProperty =
            DependencyProperty.RegisterAttached("TriStateSorting", typeof(bool), typeof(DataGridExtension),
                new FrameworkPropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    // As with ShowSortingOrder, setting the property to false still adds the
                    // handler, and each change adds another.
                    if (d is DataGrid)
                    {
                        DataGrid dataGrid = d as DataGrid;

                        // Runs before the grid applies its own sort, so setting Handled here stops
                        // the default sort.
                        dataGrid.Sorting +=
                            new DataGridSortingEventHandler(
                            delegate(object sender, DataGridSortingEventArgs eventArgs)
                            {
                                // SortDirection is the column's state before this click: null,
                                // then Ascending, then Descending, then back to null.
                                DataGridColumn column = eventArgs.Column;
                                // Only the Descending branch uses the view, and it throws if
                                // ItemsSource is null.
                                ICollectionView dataView = dataGrid.GetCollectionView();

                                // Unsorted to ascending: handlers of the custom event may take
                                // over the sort; otherwise the grid sorts normally.
                                if (column.SortDirection == null)
                                {
                                    // Raised directly on the grid; only handlers attached to the
                                    // grid itself receive it.
                                    TriStateCustomSortingEventArgs customSortingEventArgs =
                                        new TriStateCustomSortingEventArgs(TriStateCustomSortingEvent, column);
                                    // Handled is copied back below, so a handler that sets it
                                    // stops the grid's own sort.
                                    dataGrid.RaiseEvent(customSortingEventArgs);
                                    // Ascending to descending works the same way as the unsorted
                                    // branch.
                                    eventArgs.Handled = customSortingEventArgs.Handled;
                                }
                                else if (column.SortDirection == ListSortDirection.Ascending)
                                {
                                    // Same event for the second click; handlers tell the states
                                    // apart from the column's SortDirection.
                                    TriStateCustomSortingEventArgs customSortingEventArgs =
                                        new TriStateCustomSortingEventArgs(TriStateCustomSortingEvent, column);
                                    // The custom event is raised again for the second click.
                                    dataGrid.RaiseEvent(customSortingEventArgs);
                                    // A handled event skips the grid's default switch to
                                    // descending.
                                    eventArgs.Handled = customSortingEventArgs.Handled;
                                }
                                else if (column.SortDirection == ListSortDirection.Descending)
                                {
                                    // The third click removes only this column's description and
                                    // keeps other columns' sorts in their order.
                                    int index = FindSortDescription(dataView.SortDescriptions, GetSortMemberPath(column));
                                    // If no description matches, the event is not handled and the
                                    // grid sorts the column ascending again.
                                    if (index != -1)
                                    {
                                        // The arrow is cleared before the description is removed,
                                        // so the header shows no direction.
                                        column.SortDirection = null;
                                        // Removing the description re-sorts the view and raises
                                        // the SortDescriptions change used by ShowSortingOrder.
                                        dataView.SortDescriptions.RemoveAt(index);
                                        // Stops the grid from re-adding a sort for this click.
                                        eventArgs.Handled = true;
                                    }
                                }
                            });
                    }
                }));

        /// <summary>
        /// Gets a value indicating if Tri-State Sorting is configured for the DataGrid to which the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>True if Tri-State Sorting is configured.</returns>
        public static bool GetTriStateSorting(DependencyObject obj)
        {
            return (bool)obj.GetValue(TriStateSortingProperty);
        }

        /// <summary>
        /// Gets a value indicating if Tri-State Sorting is configured for the DataGrid to which the property is attached to.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <param name="value">True or false if Tri-State Sorting is configured.</param>
        public static void SetTriStateSorting(DependencyObject obj, bool value)
        {
            obj.SetValue(TriStateSortingProperty, value);
        }

        /// <summary>
        /// Adds event handler for a routed <see cref="TriStateCustomSortingEvent">TriStateCustomSorting</see> event.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="handler"></param>
        public static void AddTriStateCustomSortingHandler(DependencyObject o, TriStateCustomSortingEventHandler handler)
        {
            ((UIElement)o).AddHandler(TriStateCustomSortingEvent, handler);
        }

        /// <summary>
        /// Removes event handler for a routed <see cref="TriStateCustomSortingEvent">TriStateCustomSorting</see> event.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="handler"></param>
        public static void RemoveTriStateCustomSortingHandler(DependencyObject o, TriStateCustomSortingEventHandler handler)
        {
            ((UIElement)o).RemoveHandler(TriStateCustomSortingEvent, handler);
        }

        /// <summary>
        /// Registers a routed <see cref="TriStateCustomSortingEvent">TriStateCustomSorting</see> event.
        /// </summary>
        /// <remarks>
        /// This event can be used to implement custom sorting of the third sorting state
        /// in the regular ListCollectionView (when the datagrid's ItemsSource is not ListCollectionView).
        /// Set your own implementation of IComparer for the ListCollectionView.CustomSort property
        /// and sort the collection ascending or descending.
        /// If the Handled property of the event argument is true, the event is considered handled
        /// and regular datagrid sorting is not applied.
        /// </remarks>
        public static readonly RoutedEvent TriStateCustomSortingEvent = EventManager.RegisterRoutedEvent(
            "TriStateCustomSorting", RoutingStrategy.Direct, typeof(TriStateCustomSortingEventHandler), typeof(DataGridExtension));


        /// <summary>
        /// Applies DataGrid's column header template
        /// </summary>
        /// <param name="dataGrid">DataGrid that is going to be applied column header template to.</param>
        public static void ApplyColumnHeaderStyle(DataGrid dataGrid)
        {
            // An existing header style is never replaced.
            if (dataGrid.ColumnHeaderStyle == null)
            {
                // Only application-level resources are searched, not the grid's own resources.
                // Application.Current is null when there is no WPF Application.
                Style headerStyle = Application.Current.TryFindResource(DataGridColumnHeaderStyle) as Style;
                // If the resource is missing, the grid keeps its default header style.
                if (headerStyle != null)
                {
                    // Applies only when the grid still has no header style of its own.
                    dataGrid.ColumnHeaderStyle = headerStyle;
                }
            }
        }

        /// <summary>
        /// Gets the SortMemberPath for the given column.  This looks at the Binding or XPath properties to
        /// determine the appropriate path to return.
        /// </summary>
        public static string GetSortMemberPath(DataGridColumn column)
        {
            // An explicit SortMemberPath takes precedence over the binding.
            string sortPath = column.SortMemberPath;
            // Null and "" are both treated as unset.
            if ((sortPath == null) || (sortPath.Length == 0))
            {
                // Template and other non-bound columns return the original value, which may be
                // null.
                DataGridBoundColumn boundColumn = column as DataGridBoundColumn;
                if (boundColumn != null)
                {
                    // A MultiBinding or other BindingBase yields no path.
                    Binding binding = boundColumn.Binding as Binding;
                    if (binding != null)
                    {
                        // XPath is preferred over Path when both are set.
                        if (!String.IsNullOrEmpty(binding.XPath))
                        {
                            sortPath = binding.XPath;
                        }
                        else if (binding.Path != null)
                        {
                            // For a binding of "Customer.Name", this returns "Customer.Name".
                            sortPath = binding.Path.Path;
                        }
                    }
                }
            }
            // May be null, which matches no sort description name.
            return sortPath;
        }

        /// <summary>
        /// Find a SortDescription ordinal position in a SortDescriptionCollection.
        /// </summary>
        /// <param name="sortDescriptions">SortDescription collection.</param>
        /// <param name="sortPropertyName">Property name.</param>
        /// <returns>Ordinal position of the SortDescription with given PropertyName.</returns>
        public static int FindSortDescription(SortDescriptionCollection sortDescriptions, string sortPropertyName)
        {
            // Returns -1 when there is no match, including for an empty collection.
            int index = -1;
            int i = 0;
            foreach (SortDescription sd in sortDescriptions)
            {
                // An ordinal, case-sensitive comparison; a null name matches only a null name.
                if (String.Compare(sd.PropertyName, sortPropertyName) == 0)
                {
                    // Returns the first match only; later duplicates are ignored.
                    index = i;
                    // Further entries are not examined once a match is found.
                    break;
                }
                i++;
            }
            // This is the zero-based position in the collection, usable with RemoveAt.
            return index;
        }
        #endregion

        #region Column Collection

        /// <summary>
        /// Read-Write DataGridExtensions attached property holding collection of DataGrid columns.
        /// </summary>
        public static readonly DependencyProperty ColumnCollectionProperty =
            DependencyProperty.RegisterAttached("ColumnCollection", typeof(DataGridColumnCollection), typeof(DataGridExtension),
                new FrameworkPropertyMetadata((object)null, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                {
                    // Columns are rebuilt only when a DataGrid receives a non-null collection;
                    // setting the property to null leaves the current columns in place.
                    DataGrid dataGrid = d as DataGrid;
                    // A value of another type gives null here and is ignored.
                    DataGridColumnCollection columnCollection = e.NewValue as DataGridColumnCollection;
                    // Both checks must pass before the grid's columns are touched.
                    if ((dataGrid != null) && (columnCollection != null))
                    {
                        // All existing columns are removed, including ones added by hand, before
                        // the copies are added.
                        dataGrid.Columns.Clear();

                        //coping columns to new collection
                        foreach (DataGridColumn dataGridColumn in columnCollection)
                        {
                            // Copies are required because a column instance can belong to only one
                            // DataGrid.
                            DataGridColumn column = CloneDataGridColumn(dataGridColumn);
                            // Column types that cannot be cloned are silently dropped from the
                            // grid.
                            if (column != null)
                            {
                                // Columns are added in the order of the source collection.
                                dataGrid.Columns.Add(column);
                            }
                        }
                    }
                }));

        /// <summary>
        /// Gets a reference to DataGridColumnCollection.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <returns>Reference to DataGridColumnCollection.</returns>
        public static DataGridColumnCollection GetColumnCollection(DependencyObject obj)
        {
            // Returns the collection that was assigned, not the grid's current columns.
            return (DataGridColumnCollection)obj.GetValue(ColumnCollectionProperty);
        }

        /// <summary>
        /// Sets a reference to DataGridColumnCollection.
        /// </summary>
        /// <param name="obj">The dependency object the property is attached to.</param>
        /// <param name="value">Reference to DataGridColumnCollection.</param>
        public static void SetColumnCollection(DependencyObject obj, DataGridColumnCollection value)
        {
            // Assigning the same instance again does not rebuild the columns because the value
            // does not change.
            obj.SetValue(ColumnCollectionProperty, value);
        }

        /// <summary>
        /// Clones DataGridColumn.
        /// Really only clones Binding like Property Datagrid Column and templated column.
        /// </summary>
        /// <param name="dataGridColumn">DataGridColumn to clone.</param>
        /// <returns>Cloned column.</returns>
        private static DataGridColumn CloneDataGridColumn(DataGridColumn dataGridColumn)
        {
            // Stays null for any column type other than text or template.
            DataGridColumn column = null;

            // Only the binding is carried over; element styles and other text-column settings are
            // not.
            if (dataGridColumn is DataGridTextColumn)
            {
                // The source column is cast once its type is known.
                DataGridTextColumn gridTextColumn = (dataGridColumn as DataGridTextColumn);
                // A fresh column is created for the target grid.
                column = new DataGridTextColumn();
                (column as DataGridTextColumn).Binding = gridTextColumn.Binding;
            }

            // A DataGridTemplateColumn is never a DataGridTextColumn, so at most one of the two
            // branches runs.
            if(dataGridColumn is DataGridTemplateColumn)
            {
                // The source template column is cast once its type is known.
                DataGridTemplateColumn dataGridTemplateColumn = (dataGridColumn as DataGridTemplateColumn);
                // Only CellTemplate is copied; an editing template is lost.
                column = new DataGridTemplateColumn();
                (column as DataGridTemplateColumn).CellTemplate = dataGridTemplateColumn.CellTemplate;
            }

            //set default attributes for the cloned column
            if (column != null)
            {
                // Carries over the hidable flag defined in GridViewColumnExtension.
                GridViewColumnExtension.SetIsHidable(column, GridViewColumnExtension.GetIsHidable(dataGridColumn));
                // Width and header are shared values; a header that is a UI element would end up
                // with two parents.
                column.Width = dataGridColumn.Width;
                // Header is copied by reference.
                column.Header = dataGridColumn.Header;
                // Read-only state is carried over so edit behaviour matches the source.
                column.IsReadOnly = dataGridColumn.IsReadOnly;
                // SortMemberPath must match the source because LoadSettings and the filter look
                // columns up by it.
                column.SortMemberPath = dataGridColumn.SortMemberPath;
                // The sort arrow is copied, but the new grid's view gets no sort description from
                // this.
                column.SortDirection = dataGridColumn.SortDirection;
            }

            // Returns null for unsupported column types.
            return column;
        }
        #endregion

        #region Settings Persistence

        /// <summary>
        /// Returns a serializable datagrid configuration
        /// </summary>
        /// <param name="dataGrid">The datagrid to get the configuration from</param>
        /// <returns>Serializable dataset</returns>
        public static IRalrovoSerializable SaveSettings(this DataGrid dataGrid)
        {
            // Captures the grid's state when called; later changes are not reflected.
            DataGridSettings settings = new DataGridSettings(dataGrid);
            // Returned as the serialisable interface so the caller can write it with any
            // serializer.
            return settings;
        }

        /// <summary>
        /// Saves the configuration of the given datagrid to the given file
        /// </summary>
        /// <param name="dataGrid">The datagrid whose configuration to save</param>
        /// <param name="filename"></param>
        public static void SaveSettings(this DataGrid dataGrid, string filename)
        {
            // The file is written with the namespace and root name constants, which LoadSettings
            // expects.
            RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(filename, (SerializationParameters)null);
            // The file is written under the dataGrid root node.
            serializer.WriteRoot(XML_NAMESPACE, XML_NODE_dataGrid, dataGrid.SaveSettings());
        }

        /// <summary>
        /// Loads the configuration from the given file and applies it to the given datagrid
        /// </summary>
        /// <param name="dataGrid">The datagrid to apply settings to</param>
        /// <param name="filename">The name of the file to read the configuration from</param>
        public static void LoadSettings(this DataGrid dataGrid, string filename)
        {
            // Reading uses the same root name and namespace as SaveSettings; a file with other
            // names will not load.
            RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(filename, (SerializationParameters)null);
            // Deserialises the grid settings from the root node.
            DataGridSettings settings = serializer.ReadRoot<DataGridSettings>(XML_NAMESPACE, XML_NODE_dataGrid, (object[])null);
            // Any exception while applying the settings is swallowed inside the overload below.
            dataGrid.LoadSettings(settings);
        }

        /// <summary>
        /// Applies the given configuration to the given datagrid
        /// </summary>
        /// <param name="dataGrid">The datagrid to apply the configuration to</param>
        /// <param name="dataGridSettings">The configuration to apply</param>
        public static void LoadSettings(this DataGrid dataGrid, DataGridSettings dataGridSettings)
        {
            try
            {
                // Filtering must be set first so the helper exists before FilterProperty's
                // callback looks it up.
                dataGrid.SetValue(FilteringProperty, true);
                // Setting FilterProperty installs or removes the view predicate.
                dataGrid.SetValue(FilterProperty, dataGridSettings.Filter);

                // A null settings object throws here and is swallowed by the catch, which leaves
                // filtering switched on.
                if (dataGridSettings.Filter == false)
                {
                    // The saved per-column values are skipped when filtering is off.
                    return; // we do not need to reconstruct rest of the details if we don't filtering
                }

                // Settings for columns that no longer exist are skipped.
                foreach (DataGridColumnSettings columnSettings in dataGridSettings.Columns)
                {
                    // Reset for each saved column so an earlier match is not reused.
                    DataGridColumn targetColumn = null;
                    // Columns are matched only by their explicit SortMemberPath, not the
                    // binding-derived path.
                    foreach (DataGridColumn column in dataGrid.Columns)
                    {
                        // If several columns share the path, the last one wins because the loop
                        // does not break.
                        if (column.SortMemberPath == columnSettings.SortMemberPath)
                        {
                            // The matched column is the one the saved settings will be applied to.
                            targetColumn = column;
                        }
                    }

                    // Only a found column is updated.
                    if (targetColumn != null)
                    {
                        // Applies the saved filter values to the matched column.
                        columnSettings.Update(targetColumn);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion 

        #region ICollectionView

        /// <summary>
        /// Returns the shared default view, so the filter and sorts set here affect every control
        /// bound to the same source.
        /// </summary>
        public static ICollectionView GetCollectionView(this DataGrid dataGrid)
        {
            // Returns null when ItemsSource is null.
            return CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
        }

        #endregion

        #region DataGrid Tree View Extension
        /// <summary>
        /// Passes on only real changes of a bool on a DataGrid to the branch manager.
        /// </summary>
        private static void DrawTreeBranchesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Values are boxed, so != compares references; two boxed values that are equal still
            // count as a change.
            if ((d is DataGrid) && (e.NewValue != e.OldValue) &&
                (e.NewValue != e.OldValue) && (e.NewValue is bool))
            {
                // Drawing is switched on or off per grid.
                TreeBranchManager.Current.UpdateDataGridDrawState((DataGrid)d, (bool)e.NewValue);
            }
        }

        /// <summary>
        /// Passes any non-null or null collection object to the branch manager, which handles
        /// detection of the last child.
        /// </summary>
        private static void LastChildDetectionCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Reference comparison of the old and new objects.
            if ((d is DataGrid) && (e.NewValue != e.OldValue))
            {
                // The new value is passed through as is.
                TreeBranchManager.Current.UpdateLastChildDetection((DataGrid)d, e.NewValue);
            }
        }


        // Using a DependencyProperty as the backing store for DrawTreeBranches.  
        public static readonly DependencyProperty DrawTreeBranchesProperty =
            DependencyProperty.RegisterAttached("DrawTreeBranches", typeof(bool), typeof(DataGridExtension),
                                                new FrameworkPropertyMetadata((bool)false, FrameworkPropertyMetadataOptions.None, DrawTreeBranchesChanged));

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static bool GetDrawTreeBranches(DependencyObject obj)
        {
            return (bool)obj.GetValue(DrawTreeBranchesProperty);
        }

        /// <summary>
        /// The change callback does the drawing update.
        /// </summary>
        public static void SetDrawTreeBranches(DependencyObject obj, bool value)
        {
            obj.SetValue(DrawTreeBranchesProperty, value);
        }

        /// <summary>
        /// Using a DependencyProperty as the backing store for LastChildProperty.
        /// </summary>
        public static readonly DependencyProperty LastChildDetectionCollectionProperty =
            DependencyProperty.RegisterAttached("LastChildDetectionCollection", typeof(object), typeof(DataGridExtension),
                                                new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.None, LastChildDetectionCollectionChanged));

        /// <summary>
        /// Typed as object, so any value is accepted.
        /// </summary>
        public static object GetLastChildDetectionCollection(DependencyObject obj)
        {
            return obj.GetValue(LastChildDetectionCollectionProperty);
        }

        /// <summary>
        /// Setting a value raises the change callback.
        /// </summary>
        public static void SetLastChildDetectionCollection(DependencyObject obj, object value)
        {
            obj.SetValue(LastChildDetectionCollectionProperty, value);
        }
        #endregion
    }
}
