/*
 * Flattens a tree of variable views into `FlatView` for a grid-based variable browser. `Children`
 * holds the top-level views, and a collection-changed subscription keeps `FlatView` in step by
 * adding or removing each child together with its visible descendants. Debug-mode,
 * controller-lookup and runtime-value events are forwarded to the child views. Filter and sort
 * changes refresh the WPF collection view, either at once or through delayed actions. The current
 * selection is published as a composite lookup under the view's own lookup in the UI context.
 * `Dispose` undoes these subscriptions and detaches the lookup.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public partial class VariableTreeView : ListViewModelBase<VariableView>, IFlatListView<VariableView>, IActivableItems<IPriorityDebugItem>, IChild<object>, IDisposable
    {
        /// <summary>
        /// Key under which the static constructor registers `VariableView` as the view for
        /// `VariableModel`.
        /// </summary>
        public const string DefaultViewKey = "VARIABLE_TREE_VIEW";

        /// <summary>
        /// The filter key is shared by `RequestRefilterDebounced` and
        /// `OnCurrentFilterPropertyChanged`, so both queue their refresh under the same
        /// delayed-action key.
        /// </summary>
        private const string FilterDelayedActionKey = "VariableBrowser_FlatView_Refresh_Filter";
        private const string SortDelayedActionKey = "VariableBrowser_FlatView_Refresh_Sort";
        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        /// <summary>
        /// Volatile because `UpdateSelectionLookup` reads it while `Dispose` clears it through
        /// `Interlocked.CompareExchange`.
        /// </summary>
        protected volatile LookupBase m_Lookup;
        private IDisposable m_ChildrenUpdaterSubscription;
        private IDisposable m_VariableModelUpdateStartedEventSubscription;
        private IDisposable m_VariableModelUpdatedEventSubscription;
        private IDisposable m_SubscriptionDebugChange;
        private IDisposable m_ControllersChangedSubscription;
        private IDisposable m_RuntimeValuesAddedSubscription;
        private IDisposable m_RulesSubscription;

        /// <summary>
        /// Matched against `Item2` of a `Tuple&lt;Guid, string&gt;` comparison key to recognise a
        /// per-controller manual-mode rule; `Item1` is the controller id.
        /// </summary>
        private const string s_ManualMode_ComparisonKeySuffix = "VariableBrowser_ManualMode";
        /// <summary>
        /// Controller id to that controller's manual-mode filter. `ProcessExistingManualModeRules`
        /// and `OnRulesChanged` fill it, and `CleanupColumnData` empties it.
        /// </summary>
        private readonly Dictionary<Guid, EqualFilter<bool>> m_ControllerManualModeFilterMap = new Dictionary<Guid, EqualFilter<bool>>();

        internal string m_ContainFilter_ComparisonKey;
        private ContainFilter<string> m_ContainFilter;

        /// <summary>
        /// Runs once per type before first use, so the view registration exists before any instance
        /// is built.
        /// </summary>
        static VariableTreeView()
        {
            ViewsManager.RegisterView<VariableModel, VariableView>(DefaultViewKey, null, false);
        }

        public VariableTreeView() : this((IEnumerable<VariableModel>)null) { }
        /// <summary>
        /// `FlatView` is created before the commands and the selection tracker because their
        /// lambdas read it. With a null argument, the children come from a snapshot (`ToArray`) of
        /// the `VariableModel` children of `VariableManager.Current`.
        /// </summary>
        public VariableTreeView(IEnumerable<VariableModel> childDeclarations)
        {
            FlatView = new ObservableCollectionEx<VariableView>();
            InitializeCommands();
            InitializeLookupSelectionOptimization();

            this.Children.AddRangeDeferNotifications(childDeclarations ?? VariableManager.Current.Children.OfType<VariableModel>().ToArray());
            // Three handlers: one for each added child, one for each removed child, and one for a
            // reset of `Children`.
            m_ChildrenUpdaterSubscription = this.Children.AddCollectionChangedHandler(
                x =>
                {
                    using (x.CreateAddContext())
                    {
                        x.AddSelfAndVisibleChildren(this);
                    }
                },
                x =>
                {
                    using (x.CreateRemoveContext())
                    {
                        x.RemoveSelfAndVisibleChildren(this, -1);
                    }
                },
                () =>
                {
                    // On reset the flat list is cleared and rebuilt from every current child
                    // inside one deferred-notification block, so listeners see the rebuild as a
                    // batch rather than one change per row.
                    this.FlatView.Clear();
                    using (((ObservableCollectionEx<VariableView>)this.FlatView).DeferNotifications())
                    {
                        foreach (var child in this.Children)
                        {
                            child.AddSelfAndVisibleChildren(this);
                        }
                    }
                });
            // Notifications on `FlatView` stay disabled from an update-started event until the
            // matching updated event re-enables them.
            m_VariableModelUpdateStartedEventSubscription = VariableModel.VariableModelUpdateStarted.Subscribe((x) => (this.FlatView as ObservableCollectionEx<VariableView>).DisableNotifications());
            m_VariableModelUpdatedEventSubscription = VariableModel.VariableModelUpdated.Subscribe((x) => (this.FlatView as ObservableCollectionEx<VariableView>).EnableNotifications());
            m_SubscriptionDebugChange = DebugEvents.DebugModeEvent.Subscribe(OnDebugModeChanged);
            m_ControllersChangedSubscription = GlobalContext.LookupManager.GlobalLookup.Subscribe(SolutionLookup.Controllers, OnControllersLookupChanged);
            // Requested on `ThreadOption.UIThread`, so the handler can touch the views and
            // `FlatView` directly.
            m_RuntimeValuesAddedSubscription = CodeModelEvents.RuntimeInfoManagerValuesAddedEvent.Subscribe(OnRuntimeValuesAdded, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);
            // Preprocessor at index 0. It keeps only `VariableView` items, and among those only
            // ones outside the namespace "namespace HW_hidden" or whose name ends with
            // ".transformation".
            this.ChildrenPreprocessorList.Add(0, x => x is VariableView y && (y.Namespace != "namespace HW_hidden" || y.Name.EndsWith(".transformation")));
            // The lookup is created once for this instance by the factory and attached to the UI
            // context lookup; `UpdateSelectionLookup` nests the selection lookups inside it.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup());
            GlobalContext.LookupManager.UIContextLookup.AddChild(m_Lookup);

            // Each column entry pairs a `DataGridColumn` with an `IDisposable`. When entries leave
            // the list, their disposables are released.
            m_ColumnsSubscription = ColumnsList.AddCollectionChangedHandler(
                (collection, args) =>
                {
                    if (args.OldItems != null)
                        foreach (Tuple<DataGridColumn, IDisposable> column in args.OldItems)
                            column.Item2?.Dispose();
                });
        }

        /// <summary>
        /// For each top-level child, resolves its `VariableModelParentOrSelf` and looks up a
        /// runtime value by that model's section map key. Children with a null model or no matching
        /// key are left untouched.
        /// </summary>
        private void OnRuntimeValuesAdded((Item activeItem, IReadOnlyDictionary<Definitions.CompilationModel.SectionMapKey, VariableValueNode> runtimeValues) args)
        {
            var runtimeValues = args.runtimeValues;
            var activeItem = args.activeItem;

            for(int i = 0; i < this.Children.Count; i++)
            {
                var view = this.Children[i];
                var vm = view.WrappedItem.VariableModelParentOrSelf;

                VariableValueNode runtimeValue;
                if (vm != null && runtimeValues.TryGetValue(vm.GetSectionMapKey(), out runtimeValue))
                {
                    view.UpdateVariableRuntimeViews(activeItem, runtimeValue);
                }
            }
        }

        /// <summary>
        /// Forwards the new debug mode and targets to each top-level child.
        /// </summary>
        private void OnDebugModeChanged((DebugMode debugMode, Item[] debugTargets) arg)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                this.Children[i].OnDebugModeChanged(arg.debugMode, arg.debugTargets);
            }
        }

        /// <summary>
        /// The controller must currently have a manual-mode rule registered; the dictionary indexer
        /// throws `KeyNotFoundException` for an unknown id.
        /// </summary>
        public bool IsManualModeFilterActiveForController(Item controller)
        {
            var id = ItemProperties.IdProperty.Get(controller);
            var filter = m_ControllerManualModeFilterMap[id];
            return filter.IsFiltering;
        }

        public void RequestRefilterDebounced()
        {
            // Refresh with `modifyIsExpanded` set to true, so expansion flags are reapplied after
            // filtering.
            DelayedAction.Add(FilterDelayedActionKey, 300, () => CollectionViewRefresh(true));
        }

        /// <summary>
        /// Removals are handled before additions. A rule swapped for another with the same
        /// controller id in one change therefore frees the key before `Add`, which would otherwise
        /// throw on a duplicate.
        /// </summary>
        private void OnRulesChanged(INotifyCollectionChanged sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.OldItems != null)
            {
                foreach (var rule in args.OldItems.OfType<SimpleDataGridColumnRules>())
                {
                    if (rule.ComparisonKey is Tuple<Guid, string> t &&
                        t.Item2 == s_ManualMode_ComparisonKeySuffix)
                    {
                        m_ControllerManualModeFilterMap.Remove(t.Item1);
                    }
                }
            }
            if (args.NewItems != null)
            {
                foreach (var rule in args.NewItems.OfType<SimpleDataGridColumnRules>())
                {
                    if (rule.ComparisonKey is Tuple<Guid, string> t &&
                        t.Item2 == s_ManualMode_ComparisonKeySuffix)
                    {
                        // The rule's `Filter` must be an `EqualFilter<bool>`; any other type makes
                        // the cast throw.
                        m_ControllerManualModeFilterMap.Add(t.Item1, (EqualFilter<bool>)rule.Filter);
                    }
                }
            }
        }

        /// <summary>
        /// Seeds the map from rules that already exist. Two rules for the same controller id make
        /// `Add` throw.
        /// </summary>
        private void ProcessExistingManualModeRules(IEnumerable<SimpleDataGridColumnRules> rules)
        {
            foreach (var rule in rules)
            {
                if (rule.ComparisonKey is Tuple<Guid, string> t &&
                    t.Item2 == s_ManualMode_ComparisonKeySuffix)
                {
                    m_ControllerManualModeFilterMap.Add(t.Item1, (EqualFilter<bool>)rule.Filter);
                }
            }
        }

        /// <summary>
        /// Takes one array snapshot of the controller items. It goes to every top-level child and
        /// then down to descendants, but only through views whose children have already been
        /// created; uncreated subtrees are skipped.
        /// </summary>
        private void OnControllersLookupChanged(IEnumerable<object> lookup, NotifyCollectionChangedEventArgs args)
        {
            var controllers = lookup.OfType<Item>().ToArray();

            foreach (var child in this.Children)
            {
                child.ControllersChangedHandler(controllers);

                if (child.HasChildrenCreated)
                {
                    DispatchControllerLookupChange(child, controllers);
                }
            }
        }

        /// <summary>
        /// Recursion depth equals the depth of the created part of the view tree. Each child is
        /// cast to `VariableView`, so any other child type throws.
        /// </summary>
        private static void DispatchControllerLookupChange(VariableView view, Item[] controllers)
        {
            var cview = (IObservableList<IViewModel>)view.Children;

            for (int i = 0; i < cview.Count; i++)
            {
                var child = (VariableView)cview[i];
                child.ControllersChangedHandler(controllers);

                if (child.HasChildrenCreated)
                {
                    DispatchControllerLookupChange(child, controllers);
                }
            }
        }

        /// <summary>
        /// Pairs the wrapped model with its view. The argument must be a `VariableView` or the cast
        /// throws.
        /// </summary>
        private Tuple<object, IViewModel> TranslateIdataItem(object dataitem)
        {
            var item = (RALROVO.SharkPLC.IDE.Views.VariableBrowser.VariableView)dataitem;
            return Tuple.Create((object)item.WrappedItem, (IViewModel)item);
        }

        /// <summary>
        /// Event handlers are detached from the old filter and sort before the references are
        /// dropped. Without that, those objects would keep calling back into this view.
        /// </summary>
        private void CleanupColumnData()
        {
            m_DataGridSession?.Dispose();
            m_DataGridSession = null;

            m_ColumnsDisposable?.Dispose();
            m_ColumnsDisposable = null;

            m_ColumnsSubscription?.Dispose();
            m_ColumnsSubscription = null;

            m_RulesSubscription?.Dispose();
            m_RulesSubscription = null;

            this.m_ControllerManualModeFilterMap.Clear();

            this.m_ContainFilter = null;

            if (CurrentFilter != null)
            {
                CurrentFilter.PropertyChanged -= OnCurrentFilterPropertyChanged;
                CurrentFilter = null;
            }

            if (CurrentSort != null)
            {
                CurrentSort.PropertyChanged -= OnCurrentSortPropertyChanged;
                CurrentSort = null;
            }
            UserSort = null;
        }

        /// <summary>
        /// When the setting asks for committed contain filters, refresh immediately; otherwise
        /// queue the refresh under the shared filter key with a delay of 300.
        /// </summary>
        private void OnCurrentFilterPropertyChanged(object sender, object args)
        {
            if (SettingsService.Current.Settings.UserCommitContainFilters)
            {
                CollectionViewRefresh(true);
            }
            else
            {
                DelayedAction.Add(FilterDelayedActionKey, 300, () => CollectionViewRefresh(true));
            }
        }

        /// <summary>
        /// Sort refreshes pass false, so the expansion state of rows is left as it is.
        /// </summary>
        private void OnCurrentSortPropertyChanged(object sender, object args) => DelayedAction.Add(SortDelayedActionKey, 300, () => CollectionViewRefresh(false));

        /// <summary>
        /// Collects the parents of flat rows that are `VariableView`s wrapping non-structured
        /// items, then removes each one with its visible children. `ToArray` snapshots the parents
        /// first because the removal changes `FlatView`.
        /// </summary>
        public void RemoveZombies()
        {
            foreach (var parent in this.FlatView.Select(item => item.ParentInfo.Parent).OfType<VariableView>()
                .Where(parent => !parent.WrappedItem.IsStructured).ToArray())
                parent.RemoveSelfAndVisibleChildren(this);
        }

        /// <summary>
        /// With a filter active, an item is expanded if either the user flag or the filter flag is
        /// set; otherwise only the user flag counts. For example, user=false and filter=true gives
        /// expanded with `expandByFilter` true and collapsed with it false. Applied recursively to
        /// every child.
        /// </summary>
        private void ExpandItem(VariableView item, bool expandByFilter)
        {
            if (expandByFilter)
            {
                item.SetIsExpandedInternal(item.GetFlag_ExpandByUser() || item.GetFlag_ExpandByFilter());
            }
            else
            {
                item.SetIsExpandedInternal(item.GetFlag_ExpandByUser());
            }

            foreach (VariableView child in item.Children)
            {
                ExpandItem(child, expandByFilter);
            }
        }

        public void CollectionViewRefresh(bool modifyIsExpanded)
        {
            try
            {
                // The default view of `FlatView` is expected to be a `ListCollectionView`.
                var cview = (ListCollectionView)CollectionViewSource.GetDefaultView(this.FlatView);
                // A `ListCollectionView` throws on `Refresh` while an item edit is open, so a
                // pending edit is cancelled first.
                if (cview.IsEditingItem && cview.CurrentEditItem is IEditableObject)
                {
                    cview.CancelEdit();
                    cview.CancelEdit();
                }

                cview.Refresh();

                if (modifyIsExpanded)
                {
                    using (((ObservableCollectionEx<VariableView>)this.FlatView).DeferNotifications())
                    {
                        // Everything is collapsed first; expansion is then rebuilt from the stored
                        // flags, all inside one deferred-notification block.
                        CollapseChildren(this.Children);
                        var anyChildIsFiletring = this.CurrentFilter.AnyChildIsFiletring();
                        foreach (var item in this.Children)
                        {
                            // Top-level items whose parent is a tree-structure filter item are not
                            // re-expanded here.
                            if (!(item.ParentInfo.Parent is ITreeStructureFilterItem<IViewModel>))
                            {
                                ExpandItem(item, anyChildIsFiletring);
                            }
                        }
                    }
                }

                // With no visible rows, command states are requeried so `ClearFilterValues`
                // re-evaluates whether it can run.
                if (cview.Count == 0)
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Depth-first: descendants are collapsed before their parent, and the setter is only
        /// called on items that are expanded.
        /// </summary>
        private void CollapseChildren(IEnumerable<VariableView> children)
        {
            foreach (var child in children)
            {
                CollapseChildren(child.Children.OfType<VariableView>());
                if (child.IsExpanded)
                {
                    child.IsExpanded = false;
                }
            }
        }

        #region Commands

        /// <summary>
        /// `ClearFilterValues` can run only when the parameter is a `VariableTreeView` that has
        /// rows but whose collection view shows none, i.e. the filter hides everything.
        /// </summary>
        private void InitializeCommands() => this.CommandList.AddRange(

            new RoutedCommandModel<object>(BaseCommands.Sort, x => this.UserSort.SetSort(x as SortBase), x => true),
            new RoutedCommandModel<object>(BaseCommands.SortMultiselect, x => this.UserSort.SetSortMultiselect(x as SortBase), x => true),

            new RoutedCommandModel<object>(BaseCommands.ClearFilterValues, async x =>
            {
                if (this.CurrentFilter != null)
                {
                    // Clears the value of every filter node in the tree, awaiting each returned
                    // command context in turn.
                    foreach (var filterBase in CurrentFilter.DescendantsAndSelf())
                    {
                        if (RALROVO.ApplicationModel.View.Filtering.Helper.ClearFilterValue(filterBase) is CommandContext ctx)
                            await ctx.AttachConfigureAwait();
                    }
                }
            }, x => x is VariableTreeView parent && parent.FlatView.Count > 0 && CollectionViewSource.GetDefaultView(parent.FlatView) is ListCollectionView cv && cv.Count == 0)
        );

        #endregion Commands

        public IParentInfo<object> ParentInfo { get; private set; }
        public IObservableList<VariableView> FlatView { get; private set; }

        /// <summary>
        /// The flat rows are exposed directly as the activable debug items.
        /// </summary>
        public IObservableEnumerable<IPriorityDebugItem> ActivableItems => FlatView;

        public virtual string DataGridSessionKey => "VariableBrowser";

        private DataGridSession m_DataGridSession;

        IDisposable m_ColumnsDisposable;
        private IDisposable m_ColumnsSubscription;
        public FilterBase CurrentFilter { get; private set; }
        public SortBase CurrentSort { get; private set; }
        public SortUnion UserSort { get; private set; }

        public bool HasChange => false;

        public bool IsLocked => false;

        /// <summary>
        /// Column and filter state is released first, then the event subscriptions, then the
        /// lookup.
        /// </summary>
        public virtual void Dispose()
        {
            CleanupColumnData();

            m_SubscriptionDebugChange?.Dispose();
            m_ControllersChangedSubscription?.Dispose();
            m_RuntimeValuesAddedSubscription?.Dispose();

            m_ChildrenUpdaterSubscription?.Dispose();
            m_VariableModelUpdatedEventSubscription?.Dispose();
            m_VariableModelUpdateStartedEventSubscription?.Dispose();

            // Swaps the field to null and gets its previous value. A second `Dispose` then finds
            // null and removes nothing from the UI context.
            var lookup = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            if (lookup != null)
            {
                GlobalContext.LookupManager.UIContextLookup.RemoveChild(lookup);
            }
        }

        public IDocumentContextAware UndoDocument { get; private set; }

        private readonly object m_SelectionLookupLock = new object();
        private CompositeLookup m_SelectionLookup = null;

        /// <summary>
        /// Watches the selectable-adapter activity context and recomputes the selection lookup when
        /// it reports a change.
        /// </summary>
        public ContextTracker SelectionContextTracker;

        private void InitializeLookupSelectionOptimization()
        {
            SelectionContextTracker = new ContextTracker(() => KeyedSingletonActivityContext.TryGet(ViewToViewModelAdapters.SelectableAdapterApplicationToken, out var x) ? x : null, () =>
            {
                var selection = this.FlatView.Where(variableView => variableView.IsSelected).ToArray();

                // Fewer than 20 selected rows update the lookup at once. Larger selections, e.g.
                // 150 rows, are queued under a fixed key with a delay of 100, using the array
                // captured now.
                if (selection.Length < 20)
                {
                    UpdateSelectionLookup(selection);
                }
                else
                {
                    DelayedAction.Add("VariableTreeView_LookupManipulation", 100, () => UpdateSelectionLookup(selection));
                }
            });
        }

        /// <summary>
        /// Returns without changes once `Dispose` has cleared `m_Lookup`. The new composite is
        /// built outside the lock from each selected view's lookup.
        /// </summary>
        private void UpdateSelectionLookup(VariableView[] selection)
        {
            var uilookup = m_Lookup;
            if (uilookup == null)
                return;

            var newLookup = new CompositeLookup();
            for (int i = 0; i < selection.Length; i++)
            {
                newLookup.AddChild(selection[i].Lookup);
            }

            // Removing the old selection lookup and adding the new one happen under one lock, so
            // concurrent calls cannot leave two selection lookups attached.
            lock (m_SelectionLookupLock)
            {
                if (m_SelectionLookup != null)
                {
                    uilookup.RemoveChild(m_SelectionLookup);
                }

                m_SelectionLookup = newLookup;
                uilookup.AddChild(m_SelectionLookup);
            }
        }
    }
}
