/*
 * Shows a tree of items as a flat list that can be filtered and sorted, for editing IO mappings.
 * MappingEditor owns FlatView, the list the grid binds to. Each MappingEditorItemView wraps one
 * Item. When it is expanded, it adds itself and its expanded descendants to that list through
 * AddSelfAndVisibleChildren. It removes them again when it is collapsed or when its child
 * collection changes. Filter and sort changes queue a delayed refresh of the default collection
 * view over FlatView. Item views publish a lookup while selected, and the editor adds its own
 * lookup to its parent's lookup when focused or activated, removing it on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.ComponentModel;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using Bindable.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    public partial class MappingEditor : ListViewModelBase<MappingEditorItemView>,
        IFlatListView<MappingEditorItemView>,
        IDisposable,
        IControllerSubEditor
    {
        #region Infrastructure

        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        public const string DataGridSessionKey = "MappingEditor";

        /// <summary>
        /// The filter and sort refreshes use two separate keys, so each is queued under its own
        /// name.
        /// </summary>
        private const string FilterDelayedActionKey = "MappingEditor_FlatView_Refresh_Filter";
        private const string SortDelayedActionKey = "MappingEditor_FlatView_Refresh_Sort";

        private LookupBase m_Lookup;

        /// <summary>
        /// Attaches the help path for this editor type as metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_MappingEditor_Metadata =
            MetadataDefinition.Create
            (
                typeof(MappingEditor),
                MetadataProperties.HelpPath,
                "caldelio_ide;variable_mapping"
            );

        #endregion

        #region IFlatListView

        /// <summary>
        /// CleanupColumnData detaches its PropertyChanged handler and then resets this to null.
        /// </summary>
        public FilterBase CurrentFilter { get; private set; }

        public SortBase CurrentSort { get; private set; }

        #endregion

        #region ViewModelBase

        public string Name { get { return GT._("IO Mapping"); } }

        public BitmapSource Icon
        {
            get
            {
                return BitmapCache.GetCreate(
                    "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/" +
                    "Resources/Images/IOMapping_16_enabled.png");
            }
        }

        #endregion

        #region ViewsManager registration

        /// <summary>
        /// Registers MappingEditorItemView as the view for Item under the "mapping_editor" key,
        /// once per type.
        /// </summary>
        static MappingEditor()
        {
            ViewsManager.RegisterView<Item, MappingEditorItemView>("mapping_editor");
        }

        #endregion

        private void InitializeCommands()
        {
            // Sort and SortMultiselect require CurrentSort to be a TreeStructureSort whose
            // CoreSort is a SortUnion. The command parameter is passed on as a SortBase, or as
            // null if it is not one.
            CommandList.AddRange(
                new RoutedCommandModel<object>(BaseCommands.Sort,
                    x =>
                    {
                        ((CurrentSort as TreeStructureSort).CoreSort as SortUnion).SetSort(x as SortBase);
                    }, x => true),
               new RoutedCommandModel<object>(BaseCommands.SortMultiselect,
                    x =>
                    {
                        ((CurrentSort as TreeStructureSort).CoreSort as SortUnion).SetSortMultiselect(x as SortBase);
                    }, x => true),
               new RoutedCommandModel<object>(BaseCommands.ClearFilterValues,
                    async x =>
                    {
                        // Clears every filter node in the tree, itself included. Each clear that
                        // returns a CommandContext is awaited before the next starts. The command
                        // is enabled only when its parameter is a MappingEditor whose FlatView
                        // holds rows but whose default view shows none, that is, when the filter
                        // hides every row.
                        if (CurrentFilter != null)
                        {
                            foreach (var item in CurrentFilter.DescendantsAndSelf())
                            {
                                var command = item.ClearFilterValue() as CommandContext;
                                if (command != null)
                                {
                                    await command.AttachConfigureAwait();
                                }
                            }
                        }
                    },
                    x => x is MappingEditor &&
                            (x as MappingEditor).FlatView is Core.Collections.IObservableList<MappingEditorItemView> view
                            && view.Count > 0 &&
                        CollectionViewSource.GetDefaultView(view) is ListCollectionView collView
                        && collView.Count == 0
                    )
                );
        }

        /// <summary>
        /// Pairs the wrapped model object with its row view model. The input must be a
        /// MappingEditorItemView or the cast throws.
        /// </summary>
        private Tuple<object, IViewModel> TranslateIdataItem(object dataitem)
        {
            return Tuple.Create<object, IViewModel>(((MappingEditorItemView)dataitem).WrappedItem, (IViewModel)dataitem);
        }

        public IParentInfo<object> ParentInfo { get; private set; }

        public IObservableList<MappingEditorItemView> FlatView { get; private set; }

        #region Handlers

        /// <summary>
        /// Each sort change queues CollectionViewRefresh to run after 300 ms under the sort key.
        /// </summary>
        private void OnCurrentSortPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DelayedAction.Add(SortDelayedActionKey, 300,
                () =>
                {
                    CollectionViewRefresh();
                });

        }

        /// <summary>
        /// Each filter change queues CollectionViewRefresh to run after 300 ms under the filter
        /// key.
        /// </summary>
        private void OnCurrentFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DelayedAction.Add(FilterDelayedActionKey, 300,
                () =>
                {
                    CollectionViewRefresh();
                });
        }

        /// <summary>
        /// Reapplies filter and sort to the default view over FlatView, which must be a
        /// ListCollectionView. When no rows remain, command requery is forced, because
        /// ClearFilterValues becomes enabled exactly when the view is empty. An
        /// OperationCanceledException from the refresh is ignored.
        /// </summary>
        private void CollectionViewRefresh()
        {
            try
            {
                var collView = (ListCollectionView)CollectionViewSource.GetDefaultView(FlatView);
                collView.Refresh();
                if (collView.Count == 0)
                {
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Each resource is disposed or detached and then set to null, so a second call does
        /// nothing and handlers are never removed twice.
        /// </summary>
        private void CleanupColumnData()
        {
            if (m_DataGridSession != null)
            {
                m_DataGridSession.Dispose();
                m_DataGridSession = null;
            }

            if (m_ColumnDisposeCallback != null)
            {
                m_ColumnDisposeCallback.Dispose();
                m_ColumnDisposeCallback = null;
            }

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
        }

        protected override void OnFocused()
        {
            // Reads the field once into a local, so a Dispose clearing it between the check and
            // the use cannot cause a null dereference.
            var lookup = m_Lookup;

            if (lookup != null)
            {
                ParentInfo.Lookup().AddChild(lookup);
            }
        }

        protected override void OnActivated()
        {
            // Same as OnFocused: activation also publishes the editor's lookup under the parent's
            // lookup.
            var lookup = m_Lookup;

            if (lookup != null)
            {
                ParentInfo.Lookup().AddChild(lookup);
            }
        }

        /// <summary>
        /// Robustnější refresh view kolekcí u kterých může docházet k nadměrnému refreshi aby se předešlo freezům
        /// </summary>
        public void IssueViewCollRefresh()
        {
            // This uses a 200 ms deferred refresh, while the filter and sort handlers wait 300 ms
            // before refreshing.
            var collView = (ListCollectionView)CollectionViewSource.GetDefaultView(FlatView);
            collView.DelayedRefresh(200);
        }


        #endregion

        #region IDisposable

        private System.IDisposable m_ChildrenUpdaterSubscription;
        private IDisposable m_ColumnDisposeCallback;
        private DataGridSession m_DataGridSession;

        public void Dispose()
        {
            CleanupColumnData();

            // Exchange takes the lookup and clears the field in one step, so only one caller
            // removes it. OnFocused and OnActivated see null afterwards.
            var lookup = Interlocked.Exchange(ref m_Lookup, null);
            if (lookup != null)
            {
                ParentInfo.Lookup().RemoveChild(lookup);
            }

            if (m_ChildrenUpdaterSubscription != null)
            {
                m_ChildrenUpdaterSubscription.Dispose();
                m_ChildrenUpdaterSubscription = null;
            }
        }

        #endregion

        public MappingEditor() : base("mapping_editor")
        {

        }

        /// <summary>
        /// A root added to Children gets a row, together with its expanded descendants.
        /// </summary>
        private void OnAddedToLocalChildren(MappingEditorItemView x)
        {
            x.AddSelfAndVisibleChildren(this);
        }

        private void OnRemovedFromLocalChildren(MappingEditorItemView x)
        {
            x.RemoveSelfAndVisibleChildren(this);
        }

        /// <summary>
        /// On reset FlatView is rebuilt from scratch: it is cleared, then each current root re-adds
        /// itself and its expanded descendants.
        /// </summary>
        private void OnLocalChildrenReset()
        {
            FlatView.Clear();

            foreach (var localChild in Children)
            {
                localChild.AddSelfAndVisibleChildren(this);
            }
        }

        /// <summary>
        /// Same action as the Sort command registered in InitializeCommands.
        /// </summary>
        private void OnSortCommand(object x)
        {
            ((CurrentSort as TreeStructureSort).CoreSort as SortUnion).SetSort(x as SortBase);
        }

        private void OnMultiselectSortCommand(object x)
        {
            ((CurrentSort as TreeStructureSort).CoreSort as SortUnion).SetSortMultiselect(x as SortBase);
        }

        /// <summary>
        /// Same loop as the ClearFilterValues command handler, awaiting each returned
        /// CommandContext in turn.
        /// </summary>
        private async void OnClearFilterValues(object x)
        {
            if (CurrentFilter != null)
            {
                foreach (var item in CurrentFilter.DescendantsAndSelf())
                {
                    if ((item.ClearFilterValue() as CommandContext) is CommandContext context)
                    {
                        await context.AttachConfigureAwait();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Row view model for one Item in the mapping editor. It keeps its own rows and its expanded
    /// descendants in sync with the FlatView of the nearest MappingEditor ancestor.
    /// </summary>
    public class MappingEditorItemView : TreeModelViewModel<Item>, IFlatViewItem<MappingEditorItemView, MappingEditor>,
        IDeferredCommands
    {
        #region TreeModelViewModel

        public string Name => WrappedItem.GetName();

        /// <summary>
        /// Gives the plain full name when the type property holds a LibraryElementReference, and
        /// null for anything else, including an unset value.
        /// </summary>
        public string Type
        {
            get
            {
                if (DataPointProperties.TypeProperty.Get(WrappedItem) is LibraryElementReference reference)
                {
                    return reference.GetFullNamePlain();
                }
                return null;
            }
        }

        /// <summary>
        /// Joins the definitions with ", ", so {"a","b"} becomes "a, b". A null array gives an
        /// empty string.
        /// </summary>
        public string Mapping => string.Join(", ", DataPointProperties.MappingDefinition.Get(WrappedItem) ?? new string[0]);
        public string RevMapping => string.Join(", ", DataPointProperties.RevMappingDefinition.Get(WrappedItem) ?? new string[0]);

        /// <summary>
        /// Forwards changes of the wrapped item's type and name properties as Type and Name
        /// notifications.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (propertyName == DataPointProperties.TypeProperty.Name)
            {
                RaisePropertyChanged("Type");
                return;
            }

            if (propertyName == ItemProperties.NameProperty.Name)
            {
                RaisePropertyChanged("Name");
            }
        }

        private int m_AbsoluteOrder;

        private void SetupChildViews()
        {
            //Pokud se jedné o datapoint tak ani nebudeme zobrazovat pro jejich ownery jejich další potomky
            if (WrappedItem.IsItem("datapoint"))
                return;

            // Children come from the wrapped item's children of type Item. Once they are created,
            // the first snapshot is taken and the add, remove and reset handlers are subscribed.
            ChildrenSource = () => WrappedItem.Children.AsBindable().OfType<Item>();
            ChildrenCreated = () =>
            {
                m_LastChildren = Children.OfType<MappingEditorItemView>().ToArray();
                m_Subscription = Children.AddCollectionChangedHandler(OnAddedToLocalChildren,
                    OnRemovedFromLocalChildren, OnLocalChildrenReset);
            };
        }

        /// <summary>
        /// Refreshes the snapshot. Only while expanded, when the children are visible, is the new
        /// child mirrored into the nearest MappingEditor's FlatView.
        /// </summary>
        private void OnAddedToLocalChildren(IViewModel x)
        {
            m_LastChildren = Children.OfType<MappingEditorItemView>().ToArray();
            if (IsExpanded)
            {
                var browser = this.GetPredecessor<MappingEditor>();
                if (browser != null)
                {
                    ((MappingEditorItemView)x).AddSelfAndVisibleChildren(browser);
                }
            }
        }

        /// <summary>
        /// Mirrors OnAddedToLocalChildren: updates the snapshot, then removes the child's rows only
        /// while this row is expanded.
        /// </summary>
        private void OnRemovedFromLocalChildren(IViewModel x)
        {
            m_LastChildren = Children.OfType<MappingEditorItemView>().ToArray();
            if (IsExpanded)
            {
                var browser = this.GetPredecessor<MappingEditor>();
                if (browser != null)
                {
                    ((MappingEditorItemView)x).RemoveSelfAndVisibleChildren(browser);
                }
            }
        }

        /// <summary>
        /// After a reset Children already holds the new set. The previous snapshot is therefore the
        /// only way to find and remove the old rows before the new visible ones are added.
        /// </summary>
        private void OnLocalChildrenReset()
        {
            var oldChildren = m_LastChildren;
            m_LastChildren = Children.OfType<MappingEditorItemView>().ToArray();
            if (IsExpanded)
            {
                var browser = this.GetPredecessor<MappingEditor>();
                if (browser != null)
                {
                    foreach (var child in oldChildren)
                        child.RemoveSelfAndVisibleChildren(browser);
                    AddVisibleChildren(browser);
                }
            }
        }

        #endregion

        #region IDeferredCommand

        /// <summary>
        /// Creates an instance of each command assigned to the wrapped item's definition and keeps
        /// only the results that are ICommand.
        /// </summary>
        IEnumerable<ICommand> IDeferredCommands.GenerateCommands()
        {
            return
                m_DefinitionManager.GetDefinition(WrappedItem).AssignedCommands.Select(x => x.GetCommandInstance(WrappedItem)).OfType
                <ICommand>();
        }

        #endregion

        #region ISelectable

        /// <summary>
        /// Adds this row's lookup to the lookup of the nearest MappingEditor, creating it on first
        /// selection. Nothing happens without such an ancestor.
        /// </summary>
        protected override void OnSelected()
        {
            MappingEditor window = this.GetPredecessor<MappingEditor>();
            if (window != null)
            {
                GlobalContext.LookupManager.GetLookup(window).AddChild(m_Lookup.Value);
            }
        }

        protected override void OnDeselected()
        {
            MappingEditor window = this.GetPredecessor<MappingEditor>();
            if (window != null)
            {
                GlobalContext.LookupManager.GetLookup(window).RemoveChild(m_Lookup.Value);
            }
        }

        #endregion

        public IParentInfo<ViewModelBase> ParentInfo { get; private set; }

        /// <summary>
        /// Gives the parent's depth plus 15 when the parent is an ITreeOrder&lt;object&gt;, and 0
        /// otherwise or when there is no parent. For example, a parent at 15 gives 30.
        /// </summary>
        public int Depth => (ParentInfo.Parent as ITreeOrder<object>)?.Depth + 15 ??
                            0;
        public int AbsoluteOrder => m_AbsoluteOrder;

        private static readonly DefinitionManager m_DefinitionManager = DefinitionManager.Current;

        /// <summary>
        /// Shared by all instances. Interlocked increments give each new view a distinct order in
        /// creation sequence, starting at 1.
        /// </summary>
        private static int m_AbsoluteOrderCounter = 0;

        private Lazy<LookupBase> m_Lookup;
        private IDisposable m_Subscription;
        /// <summary>
        /// Snapshot of the child rows, replaced after every change, so a reset can still reach the
        /// rows that were there before it. Empty until children are created.
        /// </summary>
        private MappingEditorItemView[] m_LastChildren = new MappingEditorItemView[0];
        private bool? m_IsExpandable;
        private bool m_IsExpanded;

        /// <summary>
        /// Computed once, from whether Children has a first element, and then cached. Later child
        /// changes do not alter it unless the private setter is used.
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return (m_IsExpandable = m_IsExpandable ??
                                        Children.FirstOrDefault() != null).Value;
            }
            private set
            {
                DoPropertyChange(ref m_IsExpandable, "IsExpandable", value);
            }
        }

        public bool IsExpanded
        {
            get
            {
                return m_IsExpanded;
            }
            set
            {
                // The order matters: on expand the flag is set first, because AddVisibleChildren
                // only adds while IsExpanded is true. On collapse the rows are removed while the
                // flag is still true, and only then cleared. Without a MappingEditor ancestor only
                // the flag changes.
                if (value != m_IsExpanded)
                {
                    var browser = this.GetPredecessor<MappingEditor>();
                    if (browser == null)
                    {
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                        return;
                    }

                    if (value)
                    {
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                        AddVisibleChildren(browser);
                    }
                    else
                    {
                        RemoveVisibleChildren(browser);
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                    }
                }
            }
        }

        /// <summary>
        /// Group items get no row of their own. Only their visible descendants are added.
        /// </summary>
        public void AddSelfAndVisibleChildren(MappingEditor browser)
        {
            if (!WrappedItem.IsItem("group"))
            {
                browser.FlatView.Add(this);
            }
            AddVisibleChildren(browser);
        }

        /// <summary>
        /// Adds nothing while collapsed. Otherwise each child adds its own row and recurses into
        /// its expanded descendants.
        /// </summary>
        internal void AddVisibleChildren(MappingEditor browser)
        {
            if (IsExpanded)
            {
                foreach (var child in Children)
                {
                    ((MappingEditorItemView)child).AddSelfAndVisibleChildren(browser);
                }
            }
        }

        /// <summary>
        /// Removes this row without checking, even for group items that never got one, and then its
        /// visible descendants.
        /// </summary>
        public void RemoveSelfAndVisibleChildren(MappingEditor browser)
        {
            browser.FlatView.Remove(this);
            RemoveVisibleChildren(browser);
        }

        internal void RemoveVisibleChildren(MappingEditor browser)
        {
            if (IsExpanded)
            {
                foreach (var child in Children)
                {
                    ((MappingEditorItemView)child).RemoveSelfAndVisibleChildren(browser);
                }
            }
        }

        public MappingEditorItemView(Item model) : base("mapping_editor", model)
        {
            // Takes the next value of the shared counter as this view's AbsoluteOrder.
            m_AbsoluteOrder = Interlocked.Increment(ref m_AbsoluteOrderCounter);
            ParentInfo = new ParentInfo<ViewModelBase>();
            // The lookup is built only on first use. It carries this view and the wrapped item
            // under "ISelectable".
            m_Lookup = new Lazy<LookupBase>(() =>
            {
                var result = GlobalContext.LookupManager.GetLookup(this);
                result.SetValue("ISelectable", new object[] { this, WrappedItem });
                return result;
            }
            );
            ContextsList.AddRange(this, WrappedItem);

            SetupChildViews();

            // Starts expanded once child setup is done, so a later AddSelfAndVisibleChildren also
            // adds this item's children.
            IsExpanded = true;
        }
    }
}
