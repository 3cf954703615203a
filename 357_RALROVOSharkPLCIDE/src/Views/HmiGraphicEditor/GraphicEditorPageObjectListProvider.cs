/*
 * Keeps a data-grid object list in step with the gadgets of one graphic editor page. Each
 * ungrouped gadget becomes a root item view in Children, and those roots push themselves and their
 * visible descendants into FlatView, which is the list the grid binds to. Gadgets that carry a
 * ParentGroupId are not made roots; they are watched until that id is cleared. Rows are sorted
 * ascending by ZIndex through registered metadata. A "ZIndexUpdate" change on the owner page asks
 * a floodgate helper to re-sort by refreshing the default collection view over FlatView.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;
    using RALROVO.ApplicationModel.View.Filtering;
    using RALROVO.ApplicationModel.View.Sorting;
    using RALROVO.Controls.Wpf;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Core;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
    using RALROVO.SharkPLC.IDE.Views.ObjectList;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    public class GraphicEditorPageObjectListProvider: ViewModelBase, IObjectListProvider, IGadgetObjectListRoot
    {
        /// <summary>
        /// Returns the ZIndex of a gadget item view, and 0 for null or any other object. A gadget
        /// with ZIndex 5 weighs 5, and a non-gadget row weighs 0, so it sorts ahead of positive
        /// z-orders.
        /// </summary>
        private static int GetWeight(object obj)
        {
            return (obj as GadgetObjectListItemView)?.ZIndex ?? 0;
        }

        /// <summary>
        /// Sort metadata registered for this type; it is assigned only in the static constructor.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(Type))]
        private readonly static MetadataDefinition VariableModelMetadata2;

        /// <summary>The columns of the rules registered for the object list (DataGridRulesGraphicEditorPageObjectListProvider).</summary>
        public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view) => ColumnProviderHelpers.GetColumnsFromRules(this, view);

        /// <summary>
        /// Builds the single ascending ZIndex sort and maps each gadget view type to the object
        /// list item view that ViewsManager.GetView should create for DefaultViewKey.
        /// PopupGadgetView reuses the template item view.
        /// </summary>
        static GraphicEditorPageObjectListProvider()
        {
            var ownerType = typeof(GraphicEditorPageObjectListProvider);
            VariableModelMetadata2 = MetadataDefinition.Create(ownerType,
                MetadataProperties.Sort,
                new SortBase[] {
                            new Sort<int>(x => (GetWeight(x), true))
                            {
                                SortOrder = 1,
                                SortDirection = ListSortDirection.Ascending
                            }
                        }
                );

            // These registrations run before any instance exists, so the initial Reset pass in the
            // constructor can already resolve item views in AddRootGadget.
            ViewsManager.RegisterView<GadgetBaseView, GadgetObjectListItemView>(DefaultViewKey);
            ViewsManager.RegisterView<GadgetGroupingView, GadgetGroupingObjectListItemView>(DefaultViewKey);
            ViewsManager.RegisterView<GadgetTemplateView, GadgetTemplateObjectListItemView>(DefaultViewKey);
            ViewsManager.RegisterView<PopupGadgetView, GadgetTemplateObjectListItemView>(DefaultViewKey);
        }

        /// <summary>
        /// Shared key that links the view registrations above to the GetView lookups in
        /// AddRootGadget and OnGadgetGroupChanged.
        /// </summary>
        public const string DefaultViewKey = @"GRAPHIC_EDITOR_PAGE_OBJECTLIST_ITEM";

        /// <summary>
        /// The page whose Gadgets collection is mirrored; OwnerPage casts its WrappedItem to
        /// GraphicEditorPageImpl.
        /// </summary>
        private IGraphicEditorGraphicPageView m_PageView;
        private IDisposable m_PageViewGadgetsCollectionChanged;
        private IDisposable m_OwnerPagePropertyChanged;
        private IDisposable m_ChildrenCollectionChangedSubscription;
        /// <summary>
        /// Created in InitFloodgate and set to null in Dispose; callers reach it with ?. so a null
        /// helper just drops the request.
        /// </summary>
        private ContextFloodgateForSingleItem<object> m_ZindexResortHelper;
        /// <summary>
        /// Holds one ParentGroupId watcher per grouped gadget. Every code path that adds an entry
        /// first disposes and removes any existing one, so Dictionary.Add never sees a duplicate
        /// key.
        /// </summary>
        private Dictionary<IGraphicGadgetView, IDisposable> m_GroupSubscriptions;
        private PropertyChangedEventHandler m_CurrentSortPropertyChangedHandler;
        private IParentInfo<object> m_ParentInfo;
        private ContainFilter<string> m_ContainFilter;
        /// <summary>
        /// Filter validity seen on the previous expansion pass; CollectionViewRefresh compares
        /// against it to detect a change.
        /// </summary>
        private bool m_FilterIsValid_Last;

        public IParentInfo<object> ParentInfo
        {
            get { return m_ParentInfo; }
            // DoPropertyChange stores the value and raises the change notification; the
            // constructor assigns this once.
            private set { DoPropertyChange(ref m_ParentInfo, nameof(ParentInfo), value); }
        }

        /// <summary>
        /// Gets the current filter.
        /// </summary>
        public FilterBase CurrentFilter { get; private set; }
        /// <summary>
        /// Detached from CurrentFilter in Dispose.
        /// </summary>
        private PropertyChangedEventHandler m_CurrentFilterPropertyChangedHandler;

        /// <summary>
        /// Gets the current sort.
        /// </summary>
        public SortBase CurrentSort { get; private set; }

        /// <summary>
        /// Gets the current sort supplied by the user.
        /// </summary>
        public SortUnion UserSort { get; private set; }

        /// <summary>
        /// Gets the children.
        /// </summary>
        public IObservableList<GadgetObjectListItemView> Children { get; private set; }

        /// <summary>
        /// Gets the selection mode.
        /// </summary>
        public DataGridSelectionMode SelectionMode => DataGridSelectionMode.Extended;

        /// <summary>
        /// Gets a value indicating whether tree branches should be shown or not.
        /// </summary>
        public bool ShowTreeBranches => true;

        /// <summary>
        /// Gets the last child detection collection.
        /// </summary>
        public IObservableList<IObjectListItemView> LastChildDetectionCollection => FlatView;

        public bool SupressInactive => true;

        /// <summary>
        /// Gets the owner page.
        /// </summary>
        public GraphicEditorPageImpl OwnerPage => (GraphicEditorPageImpl)m_PageView.WrappedItem;

        public IGraphicEditorGraphicPageView OwnerView => m_PageView;

        /// <summary>
        /// Order matters here. m_PageView must be set before InitChildren, which reads Gadgets and
        /// OwnerPage. The floodgate is created last, so a ZIndexUpdate raised during InitChildren
        /// meets a null helper and is ignored.
        /// </summary>
        public GraphicEditorPageObjectListProvider(IGraphicEditorGraphicPageView pageView)
        {
            ParentInfo = new ParentInfo();
            m_PageView = pageView;
            InitChildren();
            InitFloodgate();
        }

        private void InitFloodgate()
        {
            // UpdateSort is the action the helper runs when ProceedWhenPossible is called;
            // CommandContext is the context type it tracks.
            m_ZindexResortHelper = new ContextFloodgateForSingleItem<object>(UpdateSort);
            m_ZindexResortHelper.TrackContext<CommandContext>();
        }

        /// <summary>
        /// The argument is ignored. It only re-applies sort and filter and does not touch expansion
        /// state.
        /// </summary>
        private void UpdateSort(object obj = null)
        {
            CollectionViewRefresh(false);
        }

        /// <summary>
        /// Inits the children.
        /// </summary>
        private void InitChildren()
        {
            Children = new ObservableCollectionImpl<GadgetObjectListItemView>();
            FlatView = new ObservableCollectionImpl<IObjectListItemView>();

            // Sort and multi-select sort both pass the command parameter, cast to SortBase (null
            // if it is anything else), to the sorting helper. They can execute only while UserSort
            // is non-null.
            CommandList.AddRange(new ICommand[]
                        {
                            new RoutedCommandModel<object>(BaseCommands.Sort,
                                x => { RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(UserSort, x as SortBase); },
                                x => UserSort != null),
                            new RoutedCommandModel<object>(BaseCommands.SortMultiselect,
                                x => { RALROVO.ApplicationModel.View.Sorting.Helper.SetSortMultiselect(UserSort, x as SortBase); },
                                x => UserSort != null),
                        });

            // The Children handler is attached before the initial Reset, so roots added during
            // that pass also reach FlatView.
            m_ChildrenCollectionChangedSubscription = Children.AddCollectionChangedHandler(
                OnChildrenCollectionChanged);

            // Created before the synthetic Reset, because AddRootGadget reads and writes it.
            m_GroupSubscriptions = new Dictionary<IGraphicGadgetView, IDisposable>();
            // A synthetic Reset fills the list from the gadgets already on the page. It clears the
            // still empty lists and then adds each gadget.
            OnPageGadgetsChanged(m_PageView.Gadgets, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            m_PageViewGadgetsCollectionChanged = m_PageView.Gadgets.AddCollectionChangedHandler(
                OnPageGadgetsChanged);

            // The handler receives the property name and checks it itself; only "ZIndexUpdate"
            // triggers a re-sort.
            m_OwnerPagePropertyChanged = OwnerPage.AddPropertyChangedHandler(
                OnOwnerPagePropertyChanged, string.Empty);

        }

        private void OnOwnerPagePropertyChanged(GraphicEditorPageImpl page, string propertyName)
        {
            if (propertyName == "ZIndexUpdate")
            {
                m_ZindexResortHelper?.ProceedWhenPossible();
            }
        }

        /// <summary>
        /// Called when children collection changed.
        /// </summary>
        /// <param name="col">The col.</param>
        /// <param name="args">The arguments.</param>
        private void OnChildrenCollectionChanged(INotifyCollectionChanged col, NotifyCollectionChangedEventArgs args)
        {
            // Only Add and Remove are handled. Children is changed only through Add and Remove in
            // this class.
            if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
            {
                foreach (var item in args.NewItems.OfType<GadgetObjectListItemView>())
                {
                    // Each new root reports this provider as its parent and then inserts itself
                    // and its visible subtree into FlatView.
                    item.ParentInfo.ParentSetter = this;
                    item.AddSelfAndVisibleChildren(this);
                }
            }

            // The root's subtree leaves FlatView before the view is disposed, so a removed root
            // view is finished and is never re-added; re-adding a gadget creates a new view.
            if (args.Action == NotifyCollectionChangedAction.Remove && args.OldItems != null)
            {
                foreach (var item in args.OldItems.OfType<GadgetObjectListItemView>())
                {
                    item.RemoveSelfAndVisibleChildren(this);
                    item?.Dispose();
                }
            }

        }

        /// <summary>
        /// Called when a collection changed.
        /// </summary>
        /// <param name="col">The col.</param>
        /// <param name="args">The arguments.</param>
        private void OnPageGadgetsChanged(INotifyCollectionChanged col, NotifyCollectionChangedEventArgs args)
        {
            // For Replace, new roots are added before old ones are removed. RemoveRootGadget then
            // matches the old gadget by reference.
            if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace)
            {
                if (args.NewItems != null)
                {
                    foreach (var newItem in args.NewItems.OfType<IGraphicGadgetView>())
                    {
                        AddRootGadget(newItem);
                    }
                }
            }

            if (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace)
            {
                if (args.OldItems != null)
                {
                    foreach (var oldItem in args.OldItems.OfType<IGraphicGadgetView>())
                    {
                        RemoveRootGadget(oldItem);
                    }
                }
            }

            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // Every root item is removed from Children, which takes its visible subtree out of
                // FlatView and disposes it, before the flat list is emptied and rebuilt from the page.
                foreach (GadgetObjectListItemView item in Children.ToList())
                {
                    Children.Remove(item);
                }

                // Clears whatever is still in FlatView. Each pass must shrink the list, and this
                // relies on RemoveSelfAndVisibleChildren taking the item out of FlatView;
                // otherwise the loop would not end.
                while (FlatView.Count > 0)
                {
                    var item = FlatView[0];
                    
                    if (item is GadgetObjectListItemView cbi)
                    {
                        cbi.RemoveSelfAndVisibleChildren(this);
                    }
                    else
                    {
                        FlatView.Remove(item);
                    }
                }

                // Rebuilds from the page's current gadgets. Stale group watchers are not cleared
                // here, but AddRootGadget replaces the watcher of any gadget it sees again.
                foreach (var gadget in m_PageView.Gadgets)
                {
                    AddRootGadget(gadget);
                }
            }
        }

        /// <summary>
        /// Drops the gadget's group watcher and removes its root view. The removal goes through
        /// OnChildrenCollectionChanged, which takes the subtree out of FlatView and disposes it.
        /// </summary>
        private void RemoveRootGadget(IGraphicGadgetView oldItem)
        {
            if (oldItem == null)
            {
                return;
            }

            if (m_GroupSubscriptions.TryGetValue(oldItem, out IDisposable subscription))
            {
                m_GroupSubscriptions.Remove(oldItem);
                subscription.Dispose();
                subscription = null;
            }

            // The == here compares interface references, so this is reference equality, and only
            // the first matching root is removed.
            var existing = Children.FirstOrDefault(ch => ch.WrappedItem == oldItem);
            if (existing != null)
            {
                Children.Remove(existing);
            }
        }

        /// <summary>
        /// A gadget with a non-empty ParentGroupId gets only a watcher. For example, a gadget in
        /// group G stays off the root list until its id becomes Guid.Empty, and then
        /// OnGadgetGroupChanged adds it. An ungrouped gadget gets its item view at once.
        /// </summary>
        private void AddRootGadget(IGraphicGadgetView newItem)
        {
            if (newItem == null)
            {
                return;
            }

            // Releasing an earlier watcher first means re-adding the same gadget neither leaves
            // two subscriptions nor makes Dictionary.Add throw.
            if (m_GroupSubscriptions.TryGetValue(newItem, out IDisposable subscription))
            {
                m_GroupSubscriptions.Remove(newItem);
                subscription.Dispose();
                subscription = null;
            }

            if (Guid.Empty != newItem.ParentGroupId)
            {
                m_GroupSubscriptions.Add(newItem, newItem.AddPropertyChangedHandler(OnGadgetGroupChanged, nameof(IGraphicGadgetView.ParentGroupId)));
            }
            else
            {
                Children.Add(ViewsManager.GetView<GadgetObjectListItemView>(DefaultViewKey, newItem));
            }
        }

        /// <summary>
        /// Reacts only when the gadget leaves every group. A move from one group to another keeps
        /// the watcher and changes nothing. It adds a new root without checking for an existing
        /// one.
        /// </summary>
        private void OnGadgetGroupChanged(IGraphicGadgetView item)
        {
            if (item.ParentGroupId == Guid.Empty)
            {
                if (m_GroupSubscriptions.TryGetValue(item, out IDisposable subscription))
                {
                    m_GroupSubscriptions.Remove(item);
                    subscription.Dispose();
                    subscription = null;
                }
                Children.Add(ViewsManager.GetView<GadgetObjectListItemView>(DefaultViewKey, item));
            }
        }

        /// <summary>
        /// Gets the flattened viewlist.
        /// </summary>
        public IObservableList<IObjectListItemView> FlatView { get; private set; }

        /// <summary>
        /// Pairs the wrapped model with its view. A dataItem that is not a GadgetObjectListItemView
        /// throws InvalidCastException.
        /// </summary>
        private Tuple<object, IViewModel> TranslateIdataItem(object dataItem)
        {
            return Tuple.Create<object, IViewModel>(((GadgetObjectListItemView)dataItem).WrappedItem, (IViewModel)dataItem);
        }

        /// <summary>
        /// Because this is async void, any exception other than OperationCanceledException reaches
        /// the synchronization context instead of a caller. The refresh runs on the default
        /// collection view of FlatView, which is where the registered sort applies.
        /// </summary>
        private async void CollectionViewRefresh(bool modifyIsExpanded)
        {
            try
            {
                var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(FlatView);

                await collectionView.RefreshAsync(TimeSpan.FromMilliseconds(100), System.Threading.CancellationToken.None);

                // Resumes on the UI context before any item view's IsExpanded is changed.
                await GlobalContext.UIContext.MoveInto();

                if (modifyIsExpanded)
                {

                    // When modifyIsExpanded is true, m_ContainFilter must be non-null and its
                    // FilterValue must have a Value, or this throws.
                    var p = m_ContainFilter.FilterValue;
                    var filterIsValid = p.Value.IsValid;
                    // Example: if the last value was false and the filter is now valid, the flag
                    // is true, all expandable items open, and a second refresh follows.
                    var filterIsValidChanged = filterIsValid != m_FilterIsValid_Last;

                    foreach (GadgetObjectListItemView item in FlatView.ToList())
                    {
                        SetIsExpandedOnSelfAndChildren(item, filterIsValid, filterIsValidChanged);
                    }

                    if (filterIsValidChanged && filterIsValid)
                    {
                        // If made valid when it wasnt we may have changed an expander icon
                        await collectionView.RefreshAsync(TimeSpan.FromMilliseconds(100), System.Threading.CancellationToken.None);
                    }

                    // Recorded only on expansion passes, so plain sort refreshes leave the
                    // comparison base unchanged.
                    m_FilterIsValid_Last = filterIsValid;
                }
            }
            catch (OperationCanceledException)
            {
                // fine
            }
        }

        /// <summary>
        /// With a valid filter, every expandable item opens while the user's own expand choice is
        /// kept; without one, each item returns to that choice. For example, an expandable item the
        /// user left closed opens while filtering and closes again once the filter becomes invalid.
        /// </summary>
        private void SetIsExpandedOnSelfAndChildren(GadgetObjectListItemView itemView, bool filterIsValid, bool filterIsValidChanged)
        {
            if (filterIsValid)
            {
                // The user flag is saved and written back so the forced expansion is not kept as
                // the user's choice.
                var ebu = itemView.IsExpandedByUser;
                itemView.IsExpanded = itemView.IsExpandable;
                itemView.IsExpandedByUser = ebu;
            }
            else
            {
                itemView.IsExpanded = itemView.IsExpandedByUser;
            }

            // Recurses over a snapshot so changes to Children during expansion do not break the
            // enumeration.
            foreach (GadgetObjectListItemView item in itemView.Children.ToArray())
            {
                SetIsExpandedOnSelfAndChildren(item, filterIsValid, filterIsValidChanged);
            }
        }

        /// <summary>
        /// Releases the page property subscription, the sort and filter handlers, the floodgate and
        /// the gadget collection subscription. Fields are set to null, so a second call skips work
        /// already done.
        /// </summary>
        public void Dispose()
        {
            if (m_OwnerPagePropertyChanged != null)
            {
                m_OwnerPagePropertyChanged.Dispose();
                m_OwnerPagePropertyChanged = null;
            }

            if (CurrentSort != null)
            {
                CurrentSort.PropertyChanged -= m_CurrentSortPropertyChangedHandler;
                CurrentSort = null;
            }

            m_CurrentSortPropertyChangedHandler = null;

            if (CurrentFilter != null)
            {
                CurrentFilter.PropertyChanged -= m_CurrentFilterPropertyChangedHandler;
                CurrentFilter = null;
            }

            m_CurrentFilterPropertyChangedHandler = null;
            UserSort = null;

            // A ZIndexUpdate that arrives after this point is dropped by the ?. in
            // OnOwnerPagePropertyChanged.
            m_ZindexResortHelper = null;


            if (object.ReferenceEquals(m_PageViewGadgetsCollectionChanged, null) == false)
            {
                m_PageViewGadgetsCollectionChanged.Dispose();
                m_PageViewGadgetsCollectionChanged = null;
            }
        }
        #region IGadgetObjectListRoot

        /// <summary>
        /// Intentionally empty; ungrouped gadgets come back through OnGadgetGroupChanged once their
        /// ParentGroupId is cleared.
        /// </summary>
        public void AdoptUngroupedChildren(IEnumerable<IGraphicGadgetView> ungrouped, GadgetGroupingObjectListItemView group)
        {
            // ignoring this for now. Children are inherited straight from list in the page grid.
        }

        /// <summary>
        /// Gadgets that joined a group leave the root list and gain a ParentGroupId watcher, so
        /// they come back when ungrouped. Each gadget matches at most one root. Example: grouped
        /// [A, B] with Children [A, C, B] removes A, skips C, removes B, then stops.
        /// </summary>
        public void DismissGroupedChildren(IEnumerable<IGraphicGadgetView> grouped, GadgetGroupingObjectListItemView group)
        {
            // Materialized once, because the list shrinks as matches are found and the loop stops
            // early when it is empty.
            List<IGraphicGadgetView> groupedList = grouped.ToList();

            if (groupedList.Count == 0)
            {
                return;
            }

            // Iterates a snapshot because Children.Remove changes Children, and each removal also
            // disposes that root view.
            foreach (GadgetObjectListItemView child in Children.ToList())
            {
                if (groupedList.Count == 0)
                {
                    break;
                }

                int index = groupedList.IndexOf(child.WrappedItem);
                if (index != -1)
                {
                    IGraphicGadgetView item = groupedList[index];

                    if (m_GroupSubscriptions.TryGetValue(item, out IDisposable subscription))
                    {
                        m_GroupSubscriptions.Remove(item);
                        subscription.Dispose();
                        subscription = null;
                    }

                    m_GroupSubscriptions.Add(item, item.AddPropertyChangedHandler(OnGadgetGroupChanged, nameof(IGraphicGadgetView.ParentGroupId)));

                    Children.Remove(child);
                    groupedList.RemoveAt(index);
                }
            }
        }

        #endregion

        /// <summary>
        /// Clears selection on every selected row except gadget rows whose wrapped gadget is in
        /// ignored; other selectable rows are always cleared. A null ignored throws only when a
        /// selected gadget row is reached.
        /// </summary>
        internal void DeselectItems(List<IGraphicGadgetView> ignored)
        {
            // ToList takes a snapshot before filtering, so changing IsSelected cannot disturb the
            // enumeration of FlatView.
            foreach (var item in FlatView.OfType<ISelectable>().ToList().Where(i => i.IsSelected))
            {
                if (!(item is GadgetObjectListItemView gobj) || !(ignored.Contains(gobj.WrappedItem)))
                {
                    item.IsSelected = false;
                }
            }
        }
    }
}
