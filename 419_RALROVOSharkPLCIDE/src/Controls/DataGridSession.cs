/*
 * Keeps a WPF DataGrid's columns in step with a stored DataGridSettingsEx. Stored width,
 * visibility, sort, filter and order are pushed onto the columns, and user changes to those
 * properties are written back. Columns are tracked in a dictionary from column to ColumnInfo,
 * keyed either by the comparison key of the rules that built them or by the column identifier
 * attached property, and each info owns the subscriptions that watch its column.
 * ApplySettings_NeedsLock re-applies settings after a change of settings, a change of features or
 * a global invalidation, while collection-changed handlers register, drop or re-register columns
 * as they enter and leave the grid. Sort and filter changes fan out to the OnSort and OnFilter
 * handlers, and the default sort handler refreshes the grid's collection view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Microsoft.Practices.Composite.Presentation.Events;

using RALROVO.ApplicationModel;

using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;

using RALROVO.Controls.Wpf;
using RALROVO.Controls.Wpf.DataGridExtensions;

using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// The view is held through a weak reference and looked up again on each use, so every path
    /// that needs it returns early when it is gone or isn't the expected element type.
    /// </summary>
    public class DataGridSession : IDisposable
    {
        #region public event System.Action OnFilter;
        /// <summary>
        /// Handlers are kept in a plain list, added and removed under the lock; UpdateFilter calls
        /// them in the order they were added whenever applied settings report a filter change.
        /// </summary>
        public event System.Action OnFilter
        {
            add
            {
                try
                {
                    System.Threading.Monitor.Enter(m_Locker);
                    this.m_OnFilter.Add(value);
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_Locker);
                }
            }
            remove
            {
                try
                {
                    System.Threading.Monitor.Enter(m_Locker);
                    this.m_OnFilter.Remove(value);
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_Locker);
                }
            }
        }
        #endregion

        #region public event System.Action OnSort;
        /// <summary>
        /// Same list pattern as OnFilter. The constructor adds DefaultOnSortCallback before any
        /// caller can subscribe, so unless it is removed, each sort change refreshes the collection
        /// view before other handlers run.
        /// </summary>
        public event System.Action OnSort
        {
            add
            {
                try
                {
                    System.Threading.Monitor.Enter(m_Locker);
                    this.m_OnSort.Add(value);
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_Locker);
                }
            }
            remove
            {
                try
                {
                    System.Threading.Monitor.Enter(m_Locker);
                    this.m_OnSort.Remove(value);
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_Locker);
                }
            }
        }
        #endregion

        /// <summary>
        /// Monitor lock guarding the column dictionary, the settings swap and the handler lists.
        /// Monitor is reentrant, so a method holding it can still call GetColumnSettings and the
        /// other locking helpers on the same thread.
        /// </summary>
        protected readonly object m_Locker = new object();

        /// <summary>
        /// Volatile so that property-changed and collection-changed callbacks see the flag set by
        /// Dispose without taking the lock.
        /// </summary>
        protected volatile bool m_IsDisposed = false;

        /// <summary>
        /// Replaced by ApplySettings_NeedsLock and set to null by Dispose; GetColumnSettings checks
        /// m_IsDisposed before dereferencing it.
        /// </summary>
        protected DataGridSettingsEx m_ParentSettings;
        protected System.WeakReference m_TargetView;
        /// <summary>
        /// Maps each tracked column to its key, its captured initial state and its subscriptions.
        /// RegisterColumn removes earlier entries that share a key, and Dispose sets the field to
        /// null, which GetColumnInfo tolerates.
        /// </summary>
        private System.Collections.Generic.Dictionary<DataGridColumn, DataGridSession.ColumnInfo> m_Columns;
        private System.IDisposable m_SettingsInvalidatedSubscriptions;

        /// <summary>
        /// Handler installed by AttachToDataGrid that registers and unregisters columns as the
        /// grid's collection changes.
        /// </summary>
        private System.IDisposable m_DataGridColumnsCollectionChanged;
        /// <summary>
        /// Handler installed by the constructor that marks columns removed and re-registers them;
        /// it lives until Dispose.
        /// </summary>
        private System.IDisposable m_DataGridColumnsCollectionChanged_Position;

        /// <summary>
        /// Selects which kinds of column state are synchronized; every apply and subscribe step
        /// checks these flags.
        /// </summary>
        private DataGridSettingsFeatures m_Features;
        /// <summary>
        /// Set only when the constructor stored this session on the view, so Dispose clears the
        /// view's reference only in that case.
        /// </summary>
        private bool m_IsRegisteredOnView;

        /// <summary>
        /// Exposed so a caller can unsubscribe it from OnSort and supply its own refresh.
        /// </summary>
        public System.Action DefaultOnSortCallback
        {
            get { return m_DefaultOnSortCallback; }
            private set { m_DefaultOnSortCallback = value; }
        }
        private System.Action m_DefaultOnSortCallback; 

        private System.Collections.Generic.List<System.Action> m_OnSort;
        private System.Collections.Generic.List<System.Action> m_OnFilter;

        public DataGridSession(DataGridSettingsEx parentSettings, System.Windows.FrameworkElement targetView, bool registerOnView = true)
        {
            m_ParentSettings = parentSettings;
            m_Columns = new System.Collections.Generic.Dictionary<System.Windows.Controls.DataGridColumn, DataGridSession.ColumnInfo>();
            m_TargetView = DefferedExtensions.AsWeakRef(targetView);

            m_Features = targetView.GetDataGridSessionFeatures();

            m_OnFilter = new System.Collections.Generic.List<System.Action>();
            m_OnSort = new System.Collections.Generic.List<System.Action>(1);

            // Installed as an ordinary OnSort handler so that UpdateSort reaches it like any other
            // subscriber.
            m_DefaultOnSortCallback = delegate {
                UpdateCollectionView();
            };
            this.OnSort += this.DefaultOnSortCallback;

            if (registerOnView)
            {
                // Lets other code find the session from the element. Dispose undoes this only when
                // the flag below is set.
                targetView.SetDataGridSessionHelper(this);
                m_IsRegisteredOnView = true;
            }

            var view = this.GetTargetView<System.Windows.Controls.DataGrid>();
            if (view != null)
            {
                view.ColumnReordered += OnDataGridColumnsReordered;
                // Column reorders and collection changes are hooked only when the view is a
                // DataGrid. This handler is separate from the one AttachToDataGrid installs.
                m_DataGridColumnsCollectionChanged_Position = view.Columns.AddCollectionChangedHandler(OnDataGridColumnsCollectionChanged_Cleanup);
            }

            // A global invalidation re-reads this grid's settings by key. It is delivered on the
            // UI thread, where the columns can be touched.
            m_SettingsInvalidatedSubscriptions = DataGridSettingsManager.DataGridSettingsInvalidatedEvent.Subscribe(this.Invalidate, ThreadOption.UIThread);
        }
        
        public TType GetTargetView<TType>() where TType : System.Windows.FrameworkElement
        {
            FrameworkElement view = null;
            System.WeakReference weakref = m_TargetView;

            // Returns null when the weak reference is cleared or its target has been collected.
            // The `as` cast below also gives null when the element isn't a TType, for example
            // asking for a DataGrid on some other element.
            if (weakref == null || !weakref.TryGetTarget(out view))
                return default(TType);
            return view as TType;
        }

        /// <summary>
        /// Orders the given columns by DisplayIndex and pushes their settings in that order,
        /// skipping columns without stored settings. Example: A (DisplayIndex 2), B (0, no
        /// settings) and C (1) store the order C, A.
        /// </summary>
        public void CommitColumnPositions(System.Collections.Generic.IEnumerable<DataGridColumn> columns)
        {
            var positions = (
                from c in columns.OrderBy(c => c.DisplayIndex)
                let s = GetColumnSettings(c)
                where s is DataGridColumnSettingsEx
                select s).ToArray();
            m_ParentSettings.UpdateColumnPositions(positions);
        }

        /// <summary>
        /// Runs only when position syncing is enabled. After the user drags a column, the grid's
        /// current order becomes the stored order.
        /// </summary>
        private void OnDataGridColumnsReordered(object sender, DataGridColumnEventArgs e)
        {
            if (m_IsDisposed)
                return;
            if (!m_Features.HasFlag(DataGridSettingsFeatures.ColumnsPosition))
                return;

            var dg = sender as System.Windows.Controls.DataGrid;
            if (dg != null)
            {
                CommitColumnPositions(dg.Columns);
            }
        }
        
        /// <summary>
        /// Handles columns leaving and re-entering the grid. A removed column's info is marked
        /// removed, which drops its watchers but keeps the entry and key. When the same column is
        /// added again, CheckRegistration clears the mark, settings are created if missing and
        /// watchers are re-installed. A Move carries the column in both OldItems and NewItems, so
        /// it passes through both steps in that order.
        /// </summary>
        private void OnDataGridColumnsCollectionChanged_Cleanup(System.Collections.Specialized.INotifyCollectionChanged arg1, System.Collections.Specialized.NotifyCollectionChangedEventArgs arg2)
        {
            if (m_IsDisposed)
                return;
            if (arg2.OldItems != null)
            {
                var removedColumns = arg2.OldItems.OfType<DataGridColumn>();
                foreach (DataGridColumn column in removedColumns)
                {
                    DataGridSession.ColumnInfo info;
                    this.GetColumnSettings(column, out info);
                    if (info != null)
                        info.SetRemoved();
                    
                }
            }
            if (arg2.NewItems != null)
            {
                var addedColumns = arg2.NewItems.OfType<DataGridColumn>();
                foreach (DataGridColumn column in addedColumns)
                {
                    DataGridSession.ColumnInfo info;
                    DataGridColumnSettingsEx settings = this.GetColumnSettings(column, out info);
                    // Untracked columns have no info, and entries never marked removed return
                    // false here. A column from CreateColumn whose settings were missing was
                    // marked removed there, so its first insertion creates its settings.
                    if (info != null && info.CheckRegistration())
                    {
                        if (settings == null)
                        {
                            // NewStartingIndex places the new settings at the column's insertion
                            // index.
                            settings = this.m_ParentSettings.CreateColumnSettings(info.ColumnKey, column, arg2.NewStartingIndex);
                        }
                        SubscribeToColumn(column);
                    }

                }
            }
        }

        /// <summary>
        /// Can be called again: the previous handler is disposed first so columns aren't registered
        /// twice. The synthetic Reset then registers every column already in the grid, because the
        /// handler itself only sees later changes.
        /// </summary>
        public void AttachToDataGrid()
        {
            if (m_DataGridColumnsCollectionChanged != null)
            {
                m_DataGridColumnsCollectionChanged.Dispose();
                m_DataGridColumnsCollectionChanged = null;
            }

            var view = this.GetTargetView<System.Windows.Controls.DataGrid>();
            if (view == null)
                return;

            m_DataGridColumnsCollectionChanged = view.Columns.AddCollectionChangedHandler(OnDataGridColumnsCollectionChanged);
            OnDataGridColumnsCollectionChanged(view.Columns, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        
        /// <summary>
        /// Add and Replace register the new columns, and Remove and Replace drop the old ones, so
        /// Replace goes through both. Move matches neither branch, so a moved column keeps its
        /// entry. Reset carries no item lists; it cleans every entry, including sensitivity
        /// handlers, and re-adds whatever the collection holds now.
        /// </summary>
        private void OnDataGridColumnsCollectionChanged(System.Collections.Specialized.INotifyCollectionChanged col, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (m_IsDisposed)
                return;
            if (args.NewItems != null)
            {
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                {
                    var addedItems = args.NewItems.OfType<DataGridColumn>();
                    foreach (var column in addedItems)
                        _Dynamic_OnColumnAdded(column);
                }
            }
            if (args.OldItems != null)
            {
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                {
                    var removedItems = args.OldItems.OfType<DataGridColumn>();
                    foreach (var column in removedItems)
                        _Dynamic_OnColumnRemoved(column);
                }
            }
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var entry in m_Columns)
                {
                    entry.Value.CleanSubscriptions(true);
                }
                m_Columns.Clear();
                // The grid's Columns collection is an ObservableCollection<DataGridColumn>, so
                // this cast succeeds for it.
                var tmp = col as IEnumerable<DataGridColumn>;
                if (tmp != null)
                {
                    foreach (var column in tmp)
                        this._Dynamic_OnColumnAdded(column);
                }
            }
        }

        /// <summary>
        /// Does nothing after Dispose or when the same instance is passed again. Otherwise each
        /// column's watchers are removed and the column is returned to its state captured at
        /// registration, under the current feature flags. Because the watchers go first, this
        /// restore isn't written into the old settings. The new settings are applied after that.
        /// </summary>
        public void ChangeSettings(DataGridSettingsEx newSettings)
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);
                if (m_IsDisposed)
                    return;

                if (Object.ReferenceEquals(newSettings, m_ParentSettings))
                    return;

                if (m_ParentSettings != null)
                {
                    foreach (var pair in m_Columns)
                    {
                        pair.Value.CleanSubscriptions(false);
                        ApplyColumnInfo(pair.Key, pair.Value);
                    }
                }

                ApplySettings_NeedsLock(newSettings);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }

        /// <summary>
        /// Passing the current value does nothing. Turning position syncing off removes a pending
        /// Loaded hook so that a stored order isn't applied later. The settings are then applied
        /// again, so watchers and column state follow the new flags.
        /// </summary>
        public void ChangeFeatures(DataGridSettingsFeatures newValue)
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);
                if (m_IsDisposed)
                    return;

                if (newValue.Equals(m_Features))
                    return;
                if (!newValue.HasFlag(DataGridSettingsFeatures.ColumnsPosition) && m_Features.HasFlag(DataGridSettingsFeatures.ColumnsPosition))
                {
                    System.Windows.Controls.DataGrid view = this.GetTargetView<System.Windows.Controls.DataGrid>();
                    if (view != null)
                    {
                        view.Loaded -= UpdateColumnPositions;
                    }
                }
                m_Features = newValue;

                ApplySettings_NeedsLock(m_ParentSettings);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }

        /// <summary>
        /// Acquiring and releasing the lock at once makes this wait until any thread inside a
        /// locked section leaves it. Only then are the settings re-read by key, and ChangeSettings
        /// swaps them if the manager returns a different instance.
        /// </summary>
        private void Invalidate(bool arg)
        {
            System.Threading.Monitor.Enter(m_Locker);
            System.Threading.Monitor.Exit(m_Locker);
            if (m_ParentSettings != null)
            {
                var newSettings = DataGridSettingsManager.Current.GetSettings(m_ParentSettings.Key);
                ChangeSettings(newSettings);
            }
        }

        /// <summary>
        /// Callers hold m_Locker. Every watcher is dropped before the swap, so pushing stored
        /// values onto columns isn't echoed back into the settings. Columns that have settings get
        /// Update applied; settings for the rest are created in one batch. Sort and filter handlers
        /// then run at most once each, and the stored column order is applied now or when the grid
        /// loads.
        /// </summary>
        private void ApplySettings_NeedsLock(DataGridSettingsEx settings)
        {
            var snapshot = m_Columns.ToList();
            foreach (var entry in snapshot)
            {
                entry.Value.CleanSubscriptions(false);
            }
            m_ParentSettings = settings;
            
            var view = this.GetTargetView<System.Windows.Controls.DataGrid>();

            bool updateFilter = false, updateSort = false;
            var columnSettingsMissing = new System.Collections.Generic.List<DataGridColumn>();
            foreach (var entry in snapshot)
            {
                var column = entry.Key;
                DataGridSession.ColumnInfo info = entry.Value;
                var columnSettings = this.GetColumnSettings(column, out info);
                if (columnSettings != null)
                {

                    // Update receives the enabled features. Only the sort and filter flags of its
                    // result are collected here, so each handler list runs once after the loop
                    // rather than once per column.
                    var features = columnSettings.Update(column, m_Features);

                    // The visibility predicate fails, so the column is hidden, while Visible is
                    // kept in the settings. The predicate's result is therefore never stored as
                    // the user's choice. This runs before SubscribeToColumn, so the collapse isn't
                    // written back.
                    if (info.EvaluatedVisibility == System.Windows.Visibility.Collapsed && column.Visibility == Visibility.Visible)
                    {
                        column.Visibility = Visibility.Collapsed;
                        columnSettings.Visibility = Visibility.Visible;
                    }

                    updateSort |= features.HasFlag(DataGridSettingsFeatures.ColumnsSort);
                    updateFilter |= features.HasFlag(DataGridSettingsFeatures.ColumnsFilter);
                    SubscribeToColumn(column);
                }
                else
                {
                    columnSettingsMissing.Add(column);
                }
            }
            // Columns that still lack settings get them in one pass, so their positions come from
            // a single sort. Each such column is then reset to the state captured at registration
            // and watched from then on.
            if (columnSettingsMissing.Count > 0)
            {
                CreateColumnSettings(columnSettingsMissing, view);
                foreach (var column in columnSettingsMissing)
                {
                    ApplyColumnInfo(column, GetColumnInfo(column));
                    SubscribeToColumn(column);
                }
            }
            if (updateSort)
                UpdateSort();
            if (updateFilter)
                UpdateFilter();

            // Removing the hook before adding it keeps at most one Loaded hook; a grid that is
            // already loaded gets its column order at once.
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsPosition) && view != null)
            {
                view.Loaded -= UpdateColumnPositions;
                if (view.IsLoaded)
                    UpdateColumnPositions(view, null);
                else
                    view.Loaded += UpdateColumnPositions;
            }


        }

        /// <summary>
        /// When the view is gone, a DummyDataGridColumn that renders nothing is returned with no
        /// disposable, so callers still receive a column.
        /// </summary>
        public Tuple<System.Windows.Controls.DataGridColumn, IDisposable> CreateColumn(SimpleDataGridColumnRules rules, Func<System.Object, Tuple<Object, IViewModel>> rowdataitem2RowModels)
        {
            var fe = this.GetTargetView<FrameworkElement>();
            if (fe == null)
            {
                return Tuple.Create<System.Windows.Controls.DataGridColumn, IDisposable>(new DummyDataGridColumn(), null);
            }
            return CreateColumn(rules, fe, rowdataitem2RowModels);
        }
        /// <summary>
        /// Builds the column from the rules and wires a ColumnSensitivityHandler into its
        /// sensitivity callbacks. Without a comparison key the column isn't tracked and the handler
        /// is disposed. With a key the column is registered, replacing any earlier column with that
        /// key. If settings exist they are applied, the stored position is queued and watchers are
        /// installed. If not, the info is marked removed so the grid's collection handler creates
        /// settings when the column is inserted.
        /// </summary>
        public Tuple<System.Windows.Controls.DataGridColumn, IDisposable> CreateColumn(SimpleDataGridColumnRules rules, FrameworkElement view, Func<System.Object, Tuple<Object, IViewModel>> rowdataitem2RowModels)
        {
            ColumnSensitivityHandler sensitivityHandler = new ColumnSensitivityHandler(this);
            var context = rules.CreateColumn(view, rowdataitem2RowModels, sensitivityHandler.OnSensitivity, sensitivityHandler.AfterSensitivity);
            var column = context.Item1;
            string key = null;
            if (rules.ComparisonKey != null)
                key = rules.ComparisonKey.ToString();
            if (key != null)
            {
                var info = RegisterColumn(column, key);
                info.VisibilityEvaluator = rules.VisibilityPredicate;
                info.SetColumnSensitivityHandler(sensitivityHandler);

                var columnSettings = this.GetColumnSettings(column, out info);
                if (columnSettings != null)
                {
                    // Seeds the handler with the stored visibility, so AfterSensitivity can tell
                    // whether a sensitivity change moved the column away from it.
                    sensitivityHandler.PreviousVisibility = columnSettings.Visibility;
                    var features = columnSettings.Update(column, m_Features);

                    if (info.EvaluatedVisibility == System.Windows.Visibility.Collapsed && column.Visibility == Visibility.Visible)
                    {
                        column.Visibility = Visibility.Collapsed;
                        columnSettings.Visibility = Visibility.Visible;
                    }

                    if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsPosition))
                    {
                        // isNew waits until the column is added to the grid's collection before
                        // applying the stored order.
                        QueuePositionUpdate(column, true);
                    }

                    if (features.HasFlag(DataGridSettingsFeatures.ColumnsSort))
                        UpdateSort();
                    if (features.HasFlag(DataGridSettingsFeatures.ColumnsFilter))
                        UpdateFilter();

                    SubscribeToColumn(column);

                    return context;
                }
                else
                {
                    info.SetRemoved();
                }
            }
            else
            {
                sensitivityHandler.Dispose();
            }
            return context;
        }

        /// <summary>
        /// Returns existing settings for the column's key when there are any. Otherwise it finds
        /// where the column belongs. The grid's columns that have settings, with a placeholder
        /// standing in for this column, are put into stored order by ApplySort, and the
        /// placeholder's index becomes the insertion position. Returns null for an untracked column
        /// or when no grid is given.
        /// </summary>
        private DataGridColumnSettingsEx CreateColumnSettings(DataGridColumn column, System.Windows.Controls.DataGrid dg, out DataGridSession.ColumnInfo info)
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);

                info = GetColumnInfo(column);
                if (info != null)
                {
                    var settings = this.m_ParentSettings.GetColumnSettings(info.ColumnKey);
                    if (settings != null)
                        return settings;

                    if (dg != null)
                    {
                        var currentSettings = this.m_ParentSettings.GetColumnSettings();
                        var dummy = new DataGridColumnSettingsEx();
                        var pos = Array.IndexOf(
                            DataGridSettingsEx.ApplySort(
                                from DataGridColumn c in dg.Columns
                                let s = c != column ? GetColumnSettings(c, out _) : dummy
                                where s != null
                                select s, currentSettings), dummy);
                        return this.m_ParentSettings.CreateColumnSettings(info.ColumnKey, column, pos);
                    }
                }
                return null;
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }

        /// <summary>
        /// Batch form of the overload above. Placeholders are made for the given columns that lack
        /// settings, the whole list is sorted against the stored order, and real settings are
        /// created for each placeholder at its sorted index. dg is dereferenced directly, so a grid
        /// must be given.
        /// </summary>
        private void CreateColumnSettings(IEnumerable<DataGridColumn> columns, System.Windows.Controls.DataGrid dg)
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);
                var dummies = new Dictionary<DataGridColumn, DataGridColumnSettingsEx>();
                var query = dg.Columns.Select(c =>
                            {
                                DataGridSession.ColumnInfo info;
                                var s = this.GetColumnSettings(c, out info);
                                if (s == null && columns.Contains(c))
                                    s = dummies[c] = new DataGridColumnSettingsEx(c, info.ColumnKey);
                                return s;
                            })
                            .Where(r => r != null)
                            .ToList();
                if (dummies.Count > 0)
                {
                    var currentSettings = m_ParentSettings.GetColumnSettings();
                    var sorted = DataGridSettingsEx.ApplySort(query, currentSettings);
                    
                    // Creating the settings in ascending index order goes front to back through
                    // the sorted list that produced the indexes.
                    foreach (var entry in
                        from d in dummies
                        let idx = Array.IndexOf(sorted, d.Value)
                        orderby idx
                        select new { Column = d.Key, Index = idx, Key = d.Value.Key })
                    {
                        m_ParentSettings.CreateColumnSettings(entry.Key, entry.Column, entry.Index);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }

        /// <summary>
        /// After Dispose this returns null with a null info. Otherwise an untracked column yields a
        /// null info and null settings, and a key with no stored settings yields null settings.
        /// </summary>
        private DataGridColumnSettingsEx GetColumnSettings(DataGridColumn column, out DataGridSession.ColumnInfo info)
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);
                if (m_IsDisposed)
                {
                    info = null;
                    return null;
                }
                info = GetColumnInfo(column);
                if (info != null)
                {
                    return this.m_ParentSettings.GetColumnSettings(info.ColumnKey);
                }
                return null;
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }

        private DataGridColumnSettingsEx GetColumnSettings(DataGridColumn column)
        {
            DataGridSession.ColumnInfo info;
            return this.GetColumnSettings(column, out info);
        }

        /// <summary>
        /// m_Columns is null after Dispose; this method then returns null instead of throwing.
        /// </summary>
        private DataGridSession.ColumnInfo GetColumnInfo(DataGridColumn column)
        {
            DataGridSession.ColumnInfo info = null;
            if (m_Columns != null)
                m_Columns.TryGetValue(column, out info);
            return info;
        }

        /// <summary>
        /// Runs each OnFilter handler in the order added; UpdateSort does the same for OnSort.
        /// </summary>
        private void UpdateFilter()
        {
            {
                foreach (var action in m_OnFilter)
                {
                    action();
                }
            }
        }
        private void UpdateSort()
        {
            {
                foreach (var action in m_OnSort)
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Drops the column's entry and disposes everything it owns, including its sensitivity
        /// handler. Unknown columns, and calls made after Dispose, do nothing.
        /// </summary>
        private void _Dynamic_OnColumnRemoved(DataGridColumn column)
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);
                if (m_IsDisposed)
                    return;

                DataGridSession.ColumnInfo info;
                if (!m_Columns.TryGetValue(column, out info))
                    return;
                info.CleanSubscriptions(true);

                m_Columns.Remove(column);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
            
        }

        /// <summary>
        /// Registers a column that appeared in the grid without a key. Its width, visibility and
        /// any sort state are captured as the state to restore later, then the identifier attached
        /// property is watched with raiseOnInitialValue set. If that callback runs right away, it
        /// re-enters the lock, which Monitor allows on the same thread. A column already tracked is
        /// left as is.
        /// </summary>
        internal void _Dynamic_OnColumnAdded(System.Windows.Controls.DataGridColumn column)
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);
                if (m_IsDisposed)
                    return;

                if (m_Columns.ContainsKey(column))
                    return;

                var info = new DataGridSession.ColumnInfo();
                info.InitialWidth = column.Width;
                info.UserVisibility = column.Visibility;

                var sortColumn = column as ISortDataGridColumn;
                if (sortColumn != null)
                {
                    var sort = sortColumn.Sort;
                    if (sort != null)
                    {
                        info.InitialSortDirection = sort.SortDirection;
                        info.InitialSortOrder = sort.SortOrder;
                    }
                }

                m_Columns.Add(column, info);
                info.AddSubscription(
                    new DependencyPropertySubscription(
                        valueSource: column,
                        property: DataGridSessionExtension.DataGridSessionColumnIdentifierProperty,
                        valueChangedCallback: (sender, args) => { this.OnUncertainColumnIdentifierChanged(sender as System.Windows.Controls.DataGridColumn); },
                        raiseOnInitialValue: true
                        )
                    );
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }

        /// <summary>
        /// Assigns a key only once: it is taken when the info has no key and the identifier
        /// differs. A non-string identifier counts as null and is skipped. Example: with no key and
        /// identifier "Name", the key becomes "Name"; a later identifier "Other" then changes
        /// nothing. Once keyed, stored settings are applied or new settings are created at a
        /// computed position, and the column is watched.
        /// </summary>
        private void OnUncertainColumnIdentifierChanged(System.Windows.Controls.DataGridColumn column)
        {
            object id = column.GetValue(DataGridSessionExtension.DataGridSessionColumnIdentifierProperty);
            try
            {
                System.Threading.Monitor.Enter(m_Locker);
                if (m_IsDisposed)
                    return;

                DataGridSession.ColumnInfo info;
                if( !m_Columns.TryGetValue(column, out info))
                {
                    return;
                }

                if (!String.Equals(id as string, info.ColumnKey) && info.ColumnKey == null)
                {
                    info.ColumnKey = id as string;
                    var columnSettings = this.GetColumnSettings(column, out info);
                    if (columnSettings != null)
                    {
                        // Update here uses a fixed feature set of visibility, position and width
                        // instead of m_Features; the sort and filter flags of its result still
                        // trigger their handlers.
                        var session = columnSettings.Update(column, DataGridSettingsFeatures.ColumnsVisibility | DataGridSettingsFeatures.ColumnsPosition | DataGridSettingsFeatures.ColumnsWidth);

                        if (session.HasFlag(DataGridSettingsFeatures.ColumnsSort))
                            this.UpdateSort();
                        if (session.HasFlag(DataGridSettingsFeatures.ColumnsFilter))
                            this.UpdateFilter();
                        if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsPosition))
                            QueuePositionUpdate(column);
                    }
                    else
                    {
                        this.CreateColumnSettings(column, this.GetTargetView<System.Windows.Controls.DataGrid>(), out info);
                    }
                    SubscribeToColumn(column);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }

        /// <summary>
        /// With isNew, a one-shot collection handler waits for this exact column to be added,
        /// applies the order, then disposes itself. It is also stored on the column's info, so
        /// cleaning the info removes it if the column never arrives. Otherwise the stored order is
        /// applied now if the grid is loaded, or on its next Loaded.
        /// </summary>
        private void QueuePositionUpdate(System.Windows.Controls.DataGridColumn column, bool isNew = false)
        {
            var dg = this.GetTargetView<System.Windows.Controls.DataGrid>();
            if (dg == null)
                return;

            System.IDisposable toDispose;
            if (m_IsDisposed)
                return;

            if (isNew)
            {
                DataGridSession.ColumnInfo info;
                this.GetColumnSettings(column, out info);

                if (info != null)
                {
                    toDispose = null;
                    toDispose = dg.Columns.AddCollectionChangedHandler((col, args) => {
                        if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
                        {
                            for (int i = 0; i < args.NewItems.Count; ++i)
                            {
                                if (args.NewItems[i] == column)
                                {
                                    QueuePositionUpdate(column, false);
                                    toDispose.Dispose();
                                    toDispose = null;
                                    return;
                                }
                            }
                        }
                    });
                    info.AddSubscription(toDispose);
                }
            }
            else
            {
                dg.Loaded -= UpdateColumnPositions;
                if (dg.IsLoaded)
                {
                    UpdateColumnPositions(dg, null);
                }
                else
                {
                    dg.Loaded += UpdateColumnPositions;
                }
            }
        }
        
        /// <summary>
        /// Detaches itself so a Loaded hook fires only once. Columns with stored settings are
        /// ordered by where those settings sit in the stored array; the rest keep their grid order
        /// and go last. Example: stored [A, B, C] with grid columns X(C), Y(none) and Z(A) gives Z,
        /// X, Y DisplayIndex 0, 1, 2.
        /// </summary>
        private void UpdateColumnPositions(object sender, RoutedEventArgs e)
        {
            var grid = sender as System.Windows.Controls.DataGrid;

            if (grid == null)
                return;
            if (m_IsDisposed)
                return;

            grid.Loaded -= this.UpdateColumnPositions;

            DataGridColumnSettingsEx[] positions = m_ParentSettings.GetColumnSettings();

            var unknown = new System.Collections.Generic.List<DataGridColumn>();

            // unknown is filled as a side effect of this query. Because orderby reads its whole
            // source before yielding anything, unknown is complete before Concat reaches it.
            var sorted = (
                from c in grid.Columns
                let p = ((Func<int?>)(delegate () {
                    int? position = null;
                    DataGridSession.ColumnInfo info;
                    var settings = GetColumnSettings(c, out info);
                    if (settings != null)
                    {
                        var index = Array.IndexOf(positions, settings);
                        if (index >= 0)
                            position = index;
                    }
                    if (!position.HasValue)
                        unknown.Add(c);
                    return position;
                }
                ))()
                where p.HasValue
                orderby p.Value
                select c).Concat(unknown);

            var m = sorted.ToList();

            int i = 0;
            foreach (DataGridColumn column in m)
            {
                column.DisplayIndex = i++;
            }
        }

        /// <summary>
        /// async void, so callers don't wait for the refresh. Before the element is loaded, the
        /// refresh is deferred to Loaded. The hook is removed first so repeated calls leave one,
        /// and RefreshOnLoaded passes callback to skip the IsLoaded check. Cancellation of the
        /// refresh is swallowed.
        /// </summary>
        private async void UpdateCollectionView(bool callback = false)
        {
            var itemsControl = this.GetTargetView<ItemsControl>();
            if (itemsControl == null)
                return;

            itemsControl.Loaded -= RefreshOnLoaded;
            if (!itemsControl.IsLoaded && !callback)
            {
                itemsControl.Loaded += RefreshOnLoaded;
                return;
            }
            System.Collections.IEnumerable items = itemsControl.ItemsSource;
            if (items == null)
                return;

            var view = CollectionViewSource.GetDefaultView(items);
            if (view == null)
                return;

            try
            {
                await view.RefreshAsync(TimeSpan.FromMilliseconds(100), System.Threading.CancellationToken.None);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void RefreshOnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateCollectionView(true);
        }

        /// <summary>
        /// Captures the state to restore later and gives the key to this column alone: entries for
        /// any columns holding the same key are cleaned, sensitivity handler included, and removed.
        /// Example: a rebuilt column with key "Name" replaces the previous column's entry.
        /// </summary>
        private ColumnInfo RegisterColumn(System.Windows.Controls.DataGridColumn column, string key)
        {
            var info = new DataGridSession.ColumnInfo();
            info.ColumnKey = key;
            info.InitialWidth = column.Width;
            info.UserVisibility = column.Visibility;

            var sortColumn = column as ISortDataGridColumn;
            if (sortColumn != null)
            {
                var sort = sortColumn.Sort;
                if (sort != null)
                {
                    info.InitialSortDirection = sort.SortDirection;
                    info.InitialSortOrder = sort.SortOrder;
                }
            }
            
            var values = m_Columns.Where(c => string.Equals(c.Value.ColumnKey, key)).ToList();
            if( values.Count > 0)
            {
                for (int i = 0; i < values.Count; ++i)
                {
                    values[i].Value.CleanSubscriptions(true);
                    m_Columns.Remove(values[i].Key);
                }
            }

            m_Columns.Add(column, info);
            return info;
        }
        
        /// <summary>
        /// Installs watchers only for the enabled features. They are added to the info's
        /// subscription list without clearing it.
        /// </summary>
        private void SubscribeToColumn(System.Windows.Controls.DataGridColumn column)
        {
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsWidth))
                RegisterProperty(column, System.Windows.Controls.DataGridColumn.WidthProperty);
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsVisibility))
                RegisterProperty(column, System.Windows.Controls.DataGridColumn.VisibilityProperty);
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsSort))
                RegisterSort(column);
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsFilter))
                RegisterFilter(column);
        }

        /// <summary>
        /// Returns a column to its state captured at registration, feature by feature. Sort is
        /// restored only when a sort order other than 0 and a direction were captured, and the view
        /// is refreshed afterwards. With filtering enabled the filter is cleared.
        /// </summary>
        private void ApplyColumnInfo(System.Windows.Controls.DataGridColumn column, ColumnInfo info)
        {
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsWidth))
            {
                column.Width = info.InitialWidth;
            }
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsVisibility))
            {
                column.Visibility = info.UserVisibility;
            }
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsSort) && (info.InitialSortOrder != 0 && info.InitialSortDirection != null))
            {
                var s = column as ISortDataGridColumn;
                if (s != null)
                {
                    var sort = s.Sort;
                    if (sort != null)
                    {
                        sort.SortOrder = info.InitialSortOrder;
                        sort.SortDirection = info.InitialSortDirection;
                        this.UpdateCollectionView();
                    }
                }
            }
            if (m_Features.HasFlag(DataGridSettingsFeatures.ColumnsFilter))
            {
                ClearFilter(column);
            }
        }

        /// <summary>
        /// Public so callers can watch more properties; columns that aren't tracked are ignored.
        /// Changes go to WatchedPropertyChangedCallback together with the property, and derived
        /// classes can override that method.
        /// </summary>
        public void RegisterProperty(DataGridColumn column, DependencyProperty property, bool raiseOnInitialValue = false)
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);

                ColumnInfo info;                
                if( m_Columns.TryGetValue(column, out info))
                {
                    info.AddSubscription( new DependencyPropertySubscription(
                            valueSource: column,
                            property: property,
                            valueChangedCallback: (x, y) => { this.WatchedPropertyChangedCallback(x, y, property); },
                            raiseOnInitialValue: raiseOnInitialValue) );                    
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }

        /// <summary>
        /// Writes width and visibility changes into the column's settings, looked up at each
        /// change; other properties change nothing here.
        /// </summary>
        protected virtual void WatchedPropertyChangedCallback(object sender, DependencyPropertyChangedEventArgs args, DependencyProperty property)
        {
            var col = sender as System.Windows.Controls.DataGridColumn;
            if (col == null)
                return;
            if (m_IsDisposed)
                return;
            if (DataGridColumn.WidthProperty.Equals(property))
            {
                var colSettings = GetColumnSettings(col);
                if (colSettings != null)
                    colSettings.Width = args.NewValue as DataGridLength?;
            }
            if (DataGridColumn.VisibilityProperty.Equals(property))
            {
                var colSettings = GetColumnSettings(col);
                if (colSettings != null)
                    if (args.NewValue is Visibility visible)
                        colSettings.Visibility = visible;
            }

        }

        /// <summary>
        /// Copies SortDirection and SortOrder changes from the column's sort object into the
        /// settings found when the watcher is installed. ApplySettings_NeedsLock drops these
        /// watchers before switching settings, so a replaced settings object no longer receives
        /// them. Columns without a sort object or without settings get no watcher.
        /// </summary>
        private void RegisterSort(DataGridColumn column)
        {
            if (column is ISortDataGridColumn sortColumn)
            {
                var sort = sortColumn.Sort;
                if (sort != null)
                {
                    var settings = this.GetColumnSettings(column, out var info);
                    if (settings != null)
                    {
                        info.AddSubscription(sort.AddPropertyChangedHandler(
                            (_sort, propertyName) => {
                                if (m_IsDisposed)
                                    return;
                                if (propertyName == nameof(SortBase.SortDirection))
                                {
                                    settings.SortDirection = _sort.SortDirection;
                                }
                                if (propertyName == nameof(SortBase.SortOrder))
                                {
                                    settings.SortOrder = _sort.SortOrder;
                                }
                            }, string.Empty));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the filter's base types to the closed ValueFilterBase&lt;T&gt; and calls the
        /// generic overload with that T by reflection, since T is known only at run time. Example:
        /// a filter deriving from ValueFilterBase&lt;int&gt; invokes RegisterFilter&lt;int&gt;.
        /// IsGenericMethod tells the overload apart from this method; filters outside that
        /// hierarchy aren't watched.
        /// </summary>
        private void RegisterFilter(DataGridColumn column)
        {
            {
                if (column is IFilterDataGridColumn filterColumn)
                {
                    var filter = filterColumn.Filter;

                    if (filter != null)
                    {
                        for (var t = filter.GetType(); t != null; t = t.BaseType)
                        {
                            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ValueFilterBase<>))
                            {
                                var t_arg = t.GetGenericArguments();
                                typeof(DataGridSession)
                                .GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                                .First(x => x.Name == nameof(RegisterFilter) && x.IsGenericMethod)
                                .MakeGenericMethod(t_arg)
                                .Invoke(this, new object[] { filter as IValueFilterBase, column });
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same reflection dispatch as RegisterFilter, reaching ClearFilter&lt;T&gt;.
        /// </summary>
        private void ClearFilter(DataGridColumn column)
        {
            if (column is IFilterDataGridColumn filterColumn)
            {
                var filter = filterColumn.Filter;

                if (filter != null)
                {
                    for (var t = filter.GetType(); t != null; t = t.BaseType)
                    {
                        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ValueFilterBase<>))
                        {
                            var t_arg = t.GetGenericArguments();
                            typeof(DataGridSession)
                            .GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                            .First(x => x.Name == nameof(ClearFilter) && x.IsGenericMethod)
                            .MakeGenericMethod(t_arg)
                            .Invoke(this, new object[] { filter as IValueFilterBase });
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the value only when a wrapper exists and holds a valid value; otherwise the
        /// filter is left alone.
        /// </summary>
        private void ClearFilter<T>(IValueFilterBase input)
        {
            if (input is ValueFilterBase<T> filter)
            {
                var valueWrap = filter.FilterValue;
                if (valueWrap == null)
                    return;
                var uivalue = valueWrap.Value;
                if (!uivalue.IsValid)
                    return;
                valueWrap.Value = default(UIValue<T>);
            }
        }

        /// <summary>
        /// Watches for FilterValue or its Value being replaced, then stores the value with
        /// typeof(T) in the captured settings. A missing wrapper or an invalid value is stored as
        /// default(T), so clearing the filter in the UI clears the stored one.
        /// nameof(_filter.FilterValue.Value) is simply "Value".
        /// </summary>
        private void RegisterFilter<T>(IValueFilterBase input, DataGridColumn column)
        {
            if (input is ValueFilterBase<T> filter)
            {
                var settings = this.GetColumnSettings(column, out var info);
                if (settings != null)
                {
                    {
                        info.AddSubscription(filter.AddPropertyChangedHandler((_filter, propertyName) => {
                            if (m_IsDisposed)
                                return;
                            if (propertyName.Equals(nameof(_filter.FilterValue)) || propertyName.Equals(nameof(_filter.FilterValue.Value)))
                            {
                                var valueWrap = filter.FilterValue;
                                if (valueWrap != null)
                                {
                                    var uivalue = valueWrap.Value;
                                    if (uivalue.IsValid)
                                    {
                                        settings.FilterValue = uivalue.Value;
                                        settings.Type = typeof(T);
                                        return;
                                    }
                                }
                                settings.FilterValue = default(T);
                                settings.Type = typeof(T);
                            }
                        }, string.Empty));
                    }
                }
            }
        }

        /// <summary>
        /// Runs under the lock and returns at once if already disposed. m_IsDisposed is set first,
        /// so handlers that check it return early. Then the invalidation subscription, both
        /// collection handlers, the reorder handler and every column's watchers and sensitivity
        /// handler are released. The view's session reference is cleared only if this session set
        /// it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                System.Threading.Monitor.Enter(m_Locker);

                if (m_IsDisposed)
                    return;

                m_IsDisposed = true;
                if (m_SettingsInvalidatedSubscriptions != null )
                {
                    m_SettingsInvalidatedSubscriptions.Dispose();
                    m_SettingsInvalidatedSubscriptions = null;
                }

                if( m_DataGridColumnsCollectionChanged_Position != null)
                {
                    m_DataGridColumnsCollectionChanged_Position.Dispose();
                    m_DataGridColumnsCollectionChanged_Position = null;
                }

                if ( m_DataGridColumnsCollectionChanged != null )
                {
                    m_DataGridColumnsCollectionChanged.Dispose();
                    m_DataGridColumnsCollectionChanged = null;
                }

                var view = this.GetTargetView<System.Windows.Controls.DataGrid>();
                if (view != null)
                {
                    view.ColumnReordered -= OnDataGridColumnsReordered;
                }

                if (m_Columns != null)
                {
                    foreach (var c in m_Columns)
                    {
                        c.Value.CleanSubscriptions(true);
                    }
                    m_Columns.Clear();
                    m_Columns = null;
                }

                if (m_IsRegisteredOnView)
                {
                    var fe = this.GetTargetView<FrameworkElement>();
                    if (fe != null)
                    {
                        fe.SetDataGridSessionHelper(null);
                    }
                }

                m_ParentSettings = null;
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Locker);
            }
        }
        
        /// <summary>
        /// Per-column record: the key linking the column to its settings, the state captured at
        /// registration that ApplyColumnInfo restores, an optional visibility predicate, the
        /// disposables watching the column and its ColumnSensitivityHandler. The removed flag lets
        /// an entry survive the column leaving the grid.
        /// </summary>
        public class ColumnInfo
        {
            private bool m_IsRemoved = false;
            private IDisposable m_ColumnSensitivityHandler; 

            private List<IDisposable> m_Subscriptions;

            public Func<bool> VisibilityEvaluator;
            
            public string ColumnKey;
            
            public DataGridLength InitialWidth;

            public Visibility UserVisibility;

            /// <summary>
            /// Collapsed only when a predicate is set and returns false; with no predicate it is
            /// Visible. The predicate is evaluated on each read.
            /// </summary>
            public Visibility EvaluatedVisibility
            {
                get
                {
                    if (VisibilityEvaluator != null)
                    {
                        if (!VisibilityEvaluator())
                        {
                            return Visibility.Collapsed;
                        }
                    }
                    return Visibility.Visible;
                }
            }

            public System.ComponentModel.ListSortDirection? InitialSortDirection;
            public int InitialSortOrder;

            public int InitialPosition;
            
            public void AddSubscription(IDisposable subscription)
            {
                if (m_Subscriptions == null)
                    m_Subscriptions = new List<IDisposable>();
                m_Subscriptions.Add(subscription);
            }

            /// <summary>
            /// Disposes subscriptions last-added first and then drops the list, so AddSubscription
            /// starts a new one. The sensitivity handler survives settings changes and is released
            /// only when the column's entry is dropped.
            /// </summary>
            public void CleanSubscriptions(bool includeSensitivityHandler)
            {
                if (m_Subscriptions != null)
                {
                    while (m_Subscriptions.Count > 0)
                    {
                        int index = m_Subscriptions.Count - 1;
                        m_Subscriptions[index].Dispose();
                        m_Subscriptions.RemoveAt(index);
                    }
                    m_Subscriptions = null;
                }
                if (includeSensitivityHandler)
                {
                    this.SetColumnSensitivityHandler(null);
                }
            }

            /// <summary>
            /// Disposes the previous handler before storing the new one; passing null just releases
            /// it.
            /// </summary>
            public void SetColumnSensitivityHandler(ColumnSensitivityHandler value)
            {
                if (m_ColumnSensitivityHandler != null)
                {
                    m_ColumnSensitivityHandler.Dispose();
                    m_ColumnSensitivityHandler = null;
                }
                m_ColumnSensitivityHandler = value;
            }

            /// <summary>
            /// Cleans the watchers once and marks the entry, keeping its key and sensitivity
            /// handler for a later CheckRegistration.
            /// </summary>
            internal void SetRemoved()
            {
                if (!m_IsRemoved)
                {
                    CleanSubscriptions(false);
                    m_IsRemoved = true;
                }
            }

            /// <summary>
            /// Returns true only for an entry marked removed and clears the mark, so of several
            /// additions after one removal only the first re-registers.
            /// </summary>
            internal bool CheckRegistration()
            {
                if (m_IsRemoved)
                {
                    m_IsRemoved = false;
                    return true;
                }
                return false;

            }
        }
        
        /// <summary>
        /// Stops visibility changes made through the sensitivity callbacks from overwriting the
        /// stored visibility. OnSensitivity snapshots the settings' visibility and arms the
        /// handler, and AfterSensitivity compares the column's visibility against that snapshot.
        /// Dispose cuts the link to the session, after which neither call touches settings.
        /// </summary>
        public class ColumnSensitivityHandler : IDisposable
        {
            /// <summary>
            /// Volatile so that a Dispose on another thread is seen by the next callback.
            /// </summary>
            private volatile DataGridSession m_Owner;

            private bool m_UpdateVisibility;
            private System.Windows.Visibility m_PreviousVisibility;
            public System.Windows.Visibility PreviousVisibility
            {
                get
                {
                    return m_PreviousVisibility;
                }
                set
                {
                    m_PreviousVisibility = value;
                }
            }

            public ColumnSensitivityHandler(DataGridSession dataGridSession)
            {
                this.m_Owner = dataGridSession;
            }

            /// <summary>
            /// m_UpdateVisibility is set only when settings were found, so AfterSensitivity changes
            /// nothing until this has succeeded once.
            /// </summary>
            public void OnSensitivity(System.Windows.Controls.DataGridColumn column)
            {
                var settings = GetSettings(column);
                if (settings != null)
                {
                    this.m_PreviousVisibility = settings.Visibility;
                    this.m_UpdateVisibility = true;
                }
            }

            private DataGridColumnSettingsEx GetSettings(DataGridColumn column)
            {
                var session = this.m_Owner;
                if (session != null)
                {
                    return session.GetColumnSettings(column);
                }
                return null;
            }
            /// <summary>
            /// Reports NoFeatures once the handler is detached, which turns off the column reset in
            /// AfterSensitivity.
            /// </summary>
            private DataGridSettingsFeatures GetFeatures()
            {
                var session = this.m_Owner;
                if (session != null)
                {
                    return session.m_Features;
                }
                return DataGridSettingsFeatures.NoFeatures;
            }

            /// <summary>
            /// Example: stored Visible and the column ends up Collapsed, so the column stays
            /// collapsed and the settings get Visible back. Stored Collapsed and the column ends up
            /// Visible, so with visibility syncing on the column is set back to Collapsed. Equal
            /// values change nothing.
            /// </summary>
            public void AfterSensitivity(System.Windows.Controls.DataGridColumn column)
            {
                var postDisable = column.Visibility;

                if (postDisable != this.m_PreviousVisibility)
                {
                    
                    if (m_UpdateVisibility)
                    {
                        var features = GetFeatures();
                        if (features.HasFlag(DataGridSettingsFeatures.ColumnsVisibility))
                        {
                            if (postDisable == System.Windows.Visibility.Visible)
                            {
                                column.Visibility = this.m_PreviousVisibility;
                            }
                        }
                        var settings = GetSettings(column);
                        if (settings != null)
                        {
                            settings.Visibility = m_PreviousVisibility;
                        }
                    }
                }
            }
            public void Dispose()
            {
                this.m_Owner = null;
            }
        }

        /// <summary>
        /// Placeholder returned when no view exists; both element generators return null, so it
        /// produces no cell content.
        /// </summary>
        private class DummyDataGridColumn : DataGridColumn
        {
            protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            {
                return null;
            }

            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                return null;
            }
        }
    }    
}
