/*
 * A tree of variables for the user to pick from. On opening it restores a starting item: either
 * the item passed in, or the last path saved under a save key. It expands that item's ancestors
 * and marks the item to be focused and selected on load. The static m_SavePaths is shared by every
 * instance: SavePath writes to it and the constructor reads it through DoPreselection. FilterViews
 * decides which views show by combining a cached caller predicate with extra rules for global
 * variables when m_IsInDevice is set. The handlers for filter and sort changes queue a delayed
 * CollectionViewRefresh.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SelectVariableDialog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using FilterHelper = RALROVO.ApplicationModel.View.Filtering.Helper;
using SortHelper = RALROVO.ApplicationModel.View.Sorting.Helper;

namespace RALROVO.SharkPLC.IDE.Views
{
    public partial class AddDataPointTool : SelectVariableDialog.SelectVariableDialogBaseTreeView, IActivable, IFocusable
    {
        public const string DataGridSessionKey = "AddDataPointTool";
        private const string FilterDelayedActionKey = nameof(AddDataPointTool) + "_FlatView_Refresh_Filter";
        private const string SortDelayedActionKey = nameof(AddDataPointTool) + "_FlatView_Refresh_Sort";

        /// <summary>
        /// Shared by all instances and kept after a dialog is disposed, so a later dialog with the
        /// same save key can reopen the same path. Each entry holds the item names from just below
        /// the topmost ancestor down to the chosen item.
        /// </summary>
        private static Dictionary<ItemReference, string[]> m_SavePaths = new Dictionary<ItemReference, string[]>();
        private ItemReference m_SaveItem = null;
        /// <summary>
        /// Held weakly so the dialog does not keep the target view alive; once the target is
        /// collected the property reads as null.
        /// </summary>
        private WeakReference<object> m_SetFocusOnLoad;
        private WeakReference<object> m_SetSelectOnLoad;

        private Func<IDialogItemWrapper, bool> m_VisibilityFilter;
        private FilterBase m_TreeFilter;
        private bool m_IsInDevice;
        private IObservableEnumerable<SimpleDataGridColumnRules> m_CurrentRules;
        private DataGridSession m_DataGridSession;
        private IDisposable m_ColumnsDisposable;
        private IDisposable m_ColumnsSubscription;
        private bool m_IsUserFiltering;

        public FilterBase CurrentFilter { get; private set; }
        public SortBase CurrentSort { get; private set; }
        public SortUnion UserSort { get; private set; }

        /// <summary>
        /// Assigning null clears the reference, and the change notification is still raised.
        /// </summary>
        public object SetFocusOnLoad
        {
            get
            {
                object result;
                return ((this.m_SetFocusOnLoad != null) && this.m_SetFocusOnLoad.TryGetTarget(out result)) ? result : null;
            }
            set
            {
                this.m_SetFocusOnLoad = (value != null) ? new WeakReference<object>(value) : null;
                base.RaisePropertyChanged(nameof(SetFocusOnLoad));
            }
        }

        public object SetSelectOnLoad
        {
            get
            {
                object result;
                return ((this.m_SetSelectOnLoad != null) && this.m_SetSelectOnLoad.TryGetTarget(out result)) ? result : null;
            }
            set
            {
                this.m_SetSelectOnLoad = (value != null) ? new WeakReference<object>(value) : null;
                base.RaisePropertyChanged(nameof(SetSelectOnLoad));
            }
        }

        /// <summary>
        /// The save key must be stored before DoPreselection runs, because that method falls back
        /// to m_SaveItem when no preselected item is given.
        /// </summary>
        public AddDataPointTool(IEnumerable<IDialogItemWrapper> rootVariables, IDialogItemWrapper preselected = null, DataGridSelectionMode selectionMode = DataGridSelectionMode.Single, Func<IDialogItemWrapper, bool> visibilityFilter = null, ItemReference saveRefer = null) : base(rootVariables, preselected, selectionMode)
        {
            m_VisibilityFilter = visibilityFilter;
            m_SaveItem = saveRefer;
            DoPreselection(preselected);
        }

        /// <summary>
        /// An explicit preselected item takes priority over a saved path. With a saved path, the
        /// names are matched level by level from Children, taking the first view with that name.
        /// Every level but the last is expanded, and any missing name stops the walk without
        /// marking anything. For example, the path ["A","B","C"] expands A, then B, then marks C.
        /// </summary>
        private void DoPreselection(IDialogItemWrapper preselectedVariable)
        {
            if (preselectedVariable == null)
            {
                if (m_SaveItem == null) return;
                {
                    string[] way;
                    if (m_SavePaths.TryGetValue(m_SaveItem, out way))
                    {
                        IEnumerable<DialogVariableView> data = Children;
                        for (int i = 0; i < way.Length; i++)
                        {
                            var w = way[i];
                            var item = data.FirstOrDefault(searched => searched.Name == w);
                            if (item == null) return;
                            if (i < (way.Length - 1))
                            {
                                if (!item.IsExpanded)
                                {
                                    item.SetIsExpandedInternal(true);
                                }
                                data = item.Children.OfType<DialogVariableView>();
                            }
                            else
                            {
                                SetFocusOnLoad = item;
                                SetSelectOnLoad = item;
                            }
                        }
                    }
                }
            }
            else
            {
                // Ancestors are collected from the nearest to the topmost, then reversed so the
                // walk starts at the top.
                List<IDialogItemWrapper> parents = new List<IDialogItemWrapper>();
                for (IDialogItemWrapper current = preselectedVariable; current.Parent != null; current = current.Parent) parents.Add(current.Parent);
                parents.Reverse();

                IEnumerable<DialogVariableView> data = Children;
                int i = 0;
                while (i < parents.Count)
                {
                    var item = data.FirstOrDefault(searched => searched.WrappedItem == parents[i]);
                    if (item == null)
                    {
                        // A missing topmost ancestor is skipped, and the next ancestor is searched
                        // at root level. For example, with parents [R, P] and R not among
                        // Children, P is looked up in Children. A missing deeper ancestor ends the
                        // search with nothing marked.
                        if (i != 0) return;
                    }
                    else
                    {
                        if (!item.IsExpanded)
                        {
                            item.SetIsExpandedInternal(true);
                        }
                        data = item.Children.OfType<DialogVariableView>();
                    }
                    i++;
                }

                // The item is searched only in the last level reached; if it is absent there,
                // nothing is focused or selected.
                var result = data.FirstOrDefault(searched => searched.WrappedItem == preselectedVariable);
                if (result != null)
                {
                    SetFocusOnLoad = result;
                    SetSelectOnLoad = result;
                }
            }
        }

        /// <summary>
        /// Adds single-column and multi-column sort commands, which apply the clicked SortBase to
        /// UserSort; both can always execute.
        /// </summary>
        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(BaseCommands.Sort, x => SortHelper.SetSort(UserSort, x as SortBase), x => true),
                new RoutedCommandModel<object>(BaseCommands.SortMultiselect, x => SortHelper.SetSortMultiselect(UserSort, x as SortBase), x => true)
            });
        }

        /// <summary>
        /// Each resource is disposed and then nulled. The filter and sort handlers are removed
        /// before CurrentFilter and CurrentSort are cleared, so neither object keeps calling into
        /// this tool.
        /// </summary>
        private void CleanupColumnData()
        {
            if (m_DataGridSession != null)
            {
                m_DataGridSession.Dispose();
                m_DataGridSession = null;
            }

            if (m_ColumnsDisposable != null)
            {
                m_ColumnsDisposable.Dispose();
                m_ColumnsDisposable = null;
            }

            if (m_ColumnsSubscription != null)
            {
                m_ColumnsSubscription.Dispose();
                m_ColumnsSubscription = null;
            }

            if (CurrentFilter != null)
            {
                ((PropertyChangedNotifierBase)CurrentFilter).PropertyChanged -= this.OnCurrentFilterPropertyChanged;
            }

            if (CurrentSort != null)
            {
                ((PropertyChangedNotifierBase)CurrentSort).PropertyChanged -= this.OnCurrentSortPropertyChanged;
            }

            // Clears m_TreeFilter through an atomic compare-and-swap.
            Interlocked.CompareExchange(ref m_TreeFilter, null, m_TreeFilter);

            CurrentFilter = null;
            CurrentSort = null;
            UserSort = null;
        }

        /// <summary>
        /// Queues a refresh under a fixed key with a delay of 300. A sort change only re-runs the
        /// view and leaves expansion unchanged.
        /// </summary>
        private void OnCurrentSortPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            DelayedAction.Add(SortDelayedActionKey, 300, () => this.CollectionViewRefresh(false));
        }

        /// <summary>
        /// Does nothing while no tree filter is set. m_IsUserFiltering is updated at once because
        /// FilterViews reads it during the refresh. The same value is captured for the queued
        /// refresh, which re-applies expansion state.
        /// </summary>
        private void OnCurrentFilterPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var filter = m_TreeFilter as FilterBase;

            if (filter == null) return;

            var isFiltering = m_IsUserFiltering = FilterHelper.AnyChildIsFiletring(filter);

            DelayedAction.Add(FilterDelayedActionKey, 300, () => this.CollectionViewRefresh(true, isFiltering));
        }

        /// <summary>
        /// Checks run in order: anything that is not a DialogVariableView is rejected, and a dummy
        /// is accepted before the caller predicate is consulted. In device mode, a global library
        /// variable or a global data-source variable is always shown when no ProgramWrapper or
        /// DataSourceProgramWrapper ancestor is found; the walk starts at the item itself. When
        /// such an ancestor is found, the item is hidden only while the user is filtering.
        /// </summary>
        private bool FilterViews(object x, bool autoAcceptDummy)
        {
            var it = x as SelectVariableDialog.DialogVariableView;

            if (it == null) return false;

            if (autoAcceptDummy && it.WrappedItem is DummyWrapper) return true;            
            if (m_VisibilityFilter != null && !GetCreateIsVisibleFromFilter(it.WrappedItem, m_VisibilityFilter)) return false;
            if (m_IsInDevice)
            {
                var limited = false;
                if (it.WrappedItem is IDialogItemWrapperWithLibraryElement variable && variable.Element.IsGlobVar())
                {
                    var current = it.WrappedItem;
                    while (current != null)
                    {
                        if (current is ProgramWrapper) break;
                        current = current.Parent;
                    }
                    if (current == null) return true;
                    limited = true;
                }
                if (it.WrappedItem is IDialogItemWrapperWithDataSourceVariable datavar && datavar.Kind == Variable.Kind.Global)
                {
                    var current = it.WrappedItem;
                    while (current != null)
                    {
                        if (current is DataSourceProgramWrapper) break;
                        current = current.Parent;
                    }
                    if (current == null) return true;
                    limited = true;
                }
                if (limited && m_IsUserFiltering)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The result is cached in the item's VisibilityFilterCache, and later calls reuse it. A
        /// structured composite that fails the predicate is still visible if any child is visible.
        /// The loop stops at the first visible child, so later children may remain uncached.
        /// </summary>
        private bool GetCreateIsVisibleFromFilter(IDialogItemWrapper item, Func<IDialogItemWrapper, bool> predicate)
        {
            var result = item.VisibilityFilterCache;
            if (result == null)
            {
                result = predicate(item);
                if (result == false)
                {
                    if (item is IDialogItemWrapperWithChildren composite && composite.IsStructured)
                    {
                        foreach (var variable in composite.Children)
                        {
                            if (GetCreateIsVisibleFromFilter(variable, predicate))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                item.VisibilityFilterCache = result;
            }
            return result.Value;
        }

        /// <summary>
        /// Re-runs the default view of FlatView. When asked, it then resets expansion on every root
        /// and its descendants, working from a snapshot with notifications deferred. If user
        /// filtering leaves no rows, commands are asked to re-evaluate whether they can execute. An
        /// OperationCanceledException during this work is swallowed.
        /// </summary>
        public void CollectionViewRefresh(bool modifyIsExpanded, bool isUserFiltering = false)
        {
            try
            {
                var view = (ListCollectionView)CollectionViewSource.GetDefaultView(FlatView);
                view.Refresh();

                if (modifyIsExpanded)
                {
                    using (FlatView.DeferNotifications())
                    {
                        foreach (var child in Children.ToArray())
                        {
                            SetIsExpandedOnSelfAndChildren(child, isUserFiltering);
                        }
                    }
                }

                if (isUserFiltering && view.Count == 0)
                {
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// The chain runs from the item up to the topmost ancestor. The topmost ancestor is then
        /// dropped and the rest reversed, so the path begins at the level that DoPreselection
        /// searches in Children. For example, C under B under A under R is stored as ["A","B","C"].
        /// An item with no parent is stored as an empty path, which restores nothing.
        /// </summary>
        internal void SavePath(IDialogItemWrapper result)
        {
            if ((m_SaveItem == null) || (result == null)) return;
            List<IDialogItemWrapper> ways = new List<IDialogItemWrapper>();
            for (IDialogItemWrapper current = result; current != null; current = current.Parent) ways.Add(current);
            ways.RemoveAt(ways.Count - 1);
            ways.Reverse();
            m_SavePaths[m_SaveItem] = ways.Select(way => way.Name).ToArray();
        }

        /// <summary>
        /// The base is disposed first, then column data, then the remaining references.
        /// </summary>
        protected override void DisposeInternal()
        {
            base.DisposeInternal();

            CleanupColumnData();

            m_VisibilityFilter = null;
            m_CurrentRules = null;
            m_SetFocusOnLoad = null;
            m_SetSelectOnLoad = null;
        }

        /// <summary>
        /// With a user filter, a view is expanded if either the user or the filter flagged it;
        /// otherwise only the user flag counts. The same rule is then applied recursively to each
        /// child.
        /// </summary>
        private void SetIsExpandedOnSelfAndChildren(DialogVariableView itemView, bool isUserFilter)
        {
            if (isUserFilter)
            {
                itemView.SetIsExpandedInternal(itemView.GetFlag_ExpandByUser() || itemView.GetFlag_ExpandByFilter());
            }
            else
            {
                itemView.SetIsExpandedInternal(itemView.GetFlag_ExpandByUser());
            }

            foreach (DialogVariableView child in itemView.Children.ToArray())
            {
                this.SetIsExpandedOnSelfAndChildren(child, isUserFilter);
            }
        }

        /// <summary>
        /// Views are obtained from ViewsManager under the "DialogVariableView" key for each wrapped
        /// model.
        /// </summary>
        protected override DialogVariableView TransformToView(IDialogItemWrapper model)
        {
            return ViewsManager.GetView<DialogVariableView>("DialogVariableView", model);
        }
    }
}
