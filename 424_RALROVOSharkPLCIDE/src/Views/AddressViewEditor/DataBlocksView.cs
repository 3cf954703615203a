/*
 * Edits the list of data blocks stored on a channel item through a working copy of DataBlockView
 * rows, and writes that list back to the channel only when changes are committed. The constructor
 * and DiscardChanges load the rows from the channel's DataBlocks property. Adding, deleting,
 * pasting and row edits change only the rows until CommitChanges writes each row's wrapped block
 * back and asks the parent editor to rebuild its value list. HasChange and CanCommit are
 * recomputed from per-row HasChange and HasErrors through property-changed subscriptions, which
 * are rebuilt whenever Children changes. Filter and sort changes refresh the collection view, and
 * a lookup registered at construction is removed on Dispose.
 */
namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Data;
    using System.Windows.Input;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.ApplicationModel.View.Filtering;
    using RALROVO.ApplicationModel.View.Sorting;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Controls;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.Hw;
    using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
    using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Views.AddressViewEditor.DataBlocks;
    using FilteringHelper = RALROVO.ApplicationModel.View.Filtering.Helper;
    using SortingHelper = RALROVO.ApplicationModel.View.Sorting.Helper;

    /// <summary>
    /// Список блоков данных канала в редакторе адресного пространства.
    /// </summary>
    public partial class DataBlocksView : ListViewModelBase<DataBlockView>, IEditable, IChild<object>, IColumnProvider, IActivable, IDisposable, IGuiContextProvider, IFocusable, ISelectable, ILocallyCommandable, ICommandable, ICopyPaste
    {
        public const string DataGridSessionKey = "AddressViewEditor_DataBlocksView";
        /// <summary>
        /// Keys under which the filter and sort handlers schedule their delayed view refresh
        /// through DelayedAction.
        /// </summary>
        private const string DelayedActionFilterKey = "AddressViewEditor_DataBlocksView_Refresh_Filter";
        private const string DelayedActionSortKey = "AddressViewEditor_DataBlocksView_Refresh_Sort";

        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        /// <summary>
        /// Volatile because OnFocused reads it into a local while Dispose clears it with
        /// Interlocked.
        /// </summary>
        private volatile LookupBase m_Lookup;
        private DataGridSession m_DataGridSession;
        private Item m_Channel;
        private bool m_CanCommit;
        private bool m_HasChange;
        /// <summary>
        /// Set when rows are added or removed, so HasChange stays true even if no remaining row
        /// reports its own change.
        /// </summary>
        private bool m_HasCollectionChange;
        /// <summary>
        /// Holds the handlers attached to every current row; it is disposed and rebuilt on each
        /// collection change and disposed again in Dispose.
        /// </summary>
        private IDisposable m_ViewSubscriptions;
        private TargetType m_TargetType;

        public DataBlocksView(Item channel, TargetType targetType)
        {
            ParentInfo = new ParentInfo();
            m_Channel = channel;
            m_TargetType = targetType;
            InitializeLookup();
            InitializeCommands();

            // Adding the initial rows goes through OnChildrenCollectionChanged, which sets the
            // collection-change flag; the saved value is restored afterwards so loading is not
            // counted as an edit.
            bool hasCollectionChange = m_HasCollectionChange;
            IEnumerable<DataBlock> dataBlocks = DataBlocks;
            if (dataBlocks != null)
            {
                foreach (DataBlock dataBlock in dataBlocks)
                {
                    // Each block is brought in line with the current target type before it is
                    // wrapped in a row.
                    dataBlock.EnsureCommTarget(TargetType);
                    Children.Add(new DataBlockView(dataBlock));
                }
            }

            m_HasCollectionChange = hasCollectionChange;
            UpdateHasChange();
        }

        private AddressViewEditor ParentEditor
        {
            // Null when no parent is set or the parent is not an AddressViewEditor.
            get { return ParentInfo?.Parent as AddressViewEditor; }
        }

        public Item Channel
        {
            get { return m_Channel; }
        }

        public TargetType TargetType
        {
            get { return m_TargetType; }
            protected set { ChangeProperty(ref m_TargetType, value, "TargetType"); }
        }

        public IEnumerable<DataBlock> DataBlocks
        {
            // Reads and writes the channel's data-block property directly; in this class the
            // setter is used only by CommitChanges to store the edited list.
            get { return ChannelPropertiesHwBase.DataBlocksProperty.Get(Channel); }
            set { ((PropertyDefinitionBase)ChannelPropertiesHwBase.DataBlocksProperty).Set(Channel, value); }
        }

        public bool HasChange
        {
            get { return m_HasChange; }
            set { ChangeProperty(ref m_HasChange, value, "HasChange"); }
        }

        public bool CanCommit
        {
            get { return m_CanCommit; }
            set { ChangeProperty(ref m_CanCommit, value, "CanCommit"); }
        }

        public IParentInfo<object> ParentInfo { get; private set; }

        public FilterBase CurrentFilter { get; private set; }

        public SortBase CurrentSort { get; private set; }

        public SortUnion UserSort { get; private set; }

        private void InitializeLookup()
        {
            // Gets or creates the CompositeLookup tied to this instance, then publishes this view
            // under the "ISelectable" key.
            m_Lookup = GlobalContext.LookupManager.GetLookup<DataBlocksView, CompositeLookup>(this, x => new CompositeLookup(), true);
            m_Lookup.SetValue("ISelectable", this);
            ContextsList.Add(this);
        }

        private void InitializeCommands()
        {
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(
                    AddressViewCommands.ResetOkCounters,
                    x =>
                    {
                        // Counter resets assign zero directly on each row's wrapped DataBlock, and
                        // these commands are enabled only while at least one row exists.
                        foreach (DataBlockView view in Children)
                        {
                            view.WrappedItem.OkCount = 0u;
                        }
                    },
                    x => Children.Count > 0),
                new RoutedCommandModel<object>(
                    AddressViewCommands.ResetErrorCounters,
                    x =>
                    {
                        foreach (DataBlockView view in Children)
                        {
                            view.WrappedItem.ErrorCount = 0u;
                        }
                    },
                    x => Children.Count > 0),
                new RoutedCommandModel<object>(
                    AddressViewCommands.ResetAllCounters,
                    x =>
                    {
                        foreach (DataBlockView view in Children)
                        {
                            view.WrappedItem.ErrorCount = 0u;
                            view.WrappedItem.OkCount = 0u;
                        }
                    },
                    x => Children.Count > 0),
                new RoutedCommandModel<object>(
                    BaseCommands.Sort,
                    x => SortingHelper.SetSort(UserSort, x as SortBase),
                    x => UserSort != null),
                new RoutedCommandModel<object>(
                    BaseCommands.SortMultiselect,
                    x => SortingHelper.SetSortMultiselect(UserSort, x as SortBase),
                    x => UserSort != null),
                new RoutedCommandModel<object>(
                    BaseCommands.ClearFilterValues,
                    async x =>
                    {
                        // Walks the whole filter tree from the current filter down, clearing each
                        // value and awaiting any CommandContext the clear returns.
                        FilterBase currentFilter = CurrentFilter;
                        if (currentFilter == null)
                        {
                            return;
                        }

                        foreach (FilterBase filter in FilteringHelper.DescendantsAndSelf(currentFilter))
                        {
                            CommandContext context = FilteringHelper.ClearFilterValue(filter) as CommandContext;
                            if (context != null)
                            {
                                await context.AttachConfigureAwait();
                            }
                        }
                    },
                    x =>
                    {
                        // Enabled only when some filter is active and the view shows nothing but
                        // the new-item placeholder, if that. For example, a filter that hides all
                        // 5 rows gives Count 0, and with the placeholder present gives Count 1
                        // containing it; both enable the command.
                        ListCollectionView view = CollectionViewSource.GetDefaultView(Children) as ListCollectionView;
                        return view != null
                            && FilteringHelper.AnyChildIsFiletring(CurrentFilter)
                            && (view.Count <= 0 || view.Count == 1 && view.Contains(CollectionView.NewItemPlaceholder));
                    }),
                new RoutedCommandModel<string>(
                    BaseCommands.Ok,
                    x => CommitChanges(),
                    x => CanCommit),
                new RoutedCommandModel<string>(
                    BaseCommands.Cancel,
                    x => DiscardChanges(),
                    x => HasChange)
            });
        }

        /// <summary>
        /// Maps the channel's link protocol to a target type: a serial line protocol gives Serial,
        /// a TCP protocol gives Device, and any other protocol leaves TargetType as it is. Rows are
        /// re-targeted only when the type actually changes.
        /// </summary>
        public void HandleProtocolChange()
        {
            Protocol protocol = ChannelProperties.LinkProtocol.Get(Channel);
            if (protocol is SerialLineLinkProtocol)
            {
                if (TargetType != TargetType.Serial)
                {
                    TargetType = TargetType.Serial;
                    foreach (DataBlockView view in Children)
                    {
                        view.EnsureCommTarget(TargetType);
                    }
                }
            }
            else if (protocol is TcpLinkProtocol)
            {
                if (TargetType != TargetType.Device)
                {
                    TargetType = TargetType.Device;
                    foreach (DataBlockView view in Children)
                    {
                        view.EnsureCommTarget(TargetType);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // Copied to a local so a concurrent Dispose that clears the field cannot null it
            // between the check and the use.
            LookupBase lookup = m_Lookup;
            if (lookup != null)
            {
                ParentInfo.Lookup()?.AddChild(lookup);
            }
        }

        private void UpdateHasChange()
        {
            // True when rows were added or removed since the last load or commit, or when any row
            // has its own pending change.
            HasChange = m_HasCollectionChange || Children.Any(ch => ch.HasChange);
        }

        private void UpdateCanCommit()
        {
            // CanCommit turns false as soon as one row has errors; an empty list can be committed.
            foreach (DataBlockView view in Children)
            {
                if (view.HasErrors)
                {
                    CanCommit = false;
                    return;
                }
            }

            CanCommit = true;
        }

        public void CommitChanges()
        {
            // Both a pending change and a valid state are required, so this is a no-op otherwise.
            if (!HasChange || !CanCommit)
            {
                return;
            }

            // Rows commit first so their wrapped blocks hold the edited values before the list is
            // written to the channel.
            foreach (DataBlockView view in Children)
            {
                view.CommitChanges();
            }

            // The stored order is the order of Children, not the sorted or filtered order shown in
            // the view.
            DataBlocks = Children.Select(rowmodel => rowmodel.WrappedItem).ToList();
            m_HasCollectionChange = false;
            HasChange = false;
            ParentEditor.RecreateValueList();
        }

        public void DiscardChanges()
        {
            // Rebuilds the rows from the stored list, dropping added rows and restoring deleted
            // ones.
            Children.Clear();
            if (DataBlocks != null)
            {
                foreach (DataBlock dataBlock in DataBlocks)
                {
                    dataBlock.EnsureCommTarget(TargetType);
                    Children.Add(new DataBlockView(dataBlock));
                }
            }

            // The re-adds above set the collection flag through OnChildrenCollectionChanged, so it
            // is cleared here to mark the reloaded list as unchanged.
            m_HasCollectionChange = false;
            UpdateHasChange();
            UpdateCanCommit();
        }

        private void OnCurrentFilterPropertyChanged(object sender, object args)
        {
            // When the setting is on, the view refreshes at once. Otherwise, filter changes and
            // all sort changes are deferred through DelayedAction with a delay value of 200 under
            // a fixed key.
            if (SettingsService.Current.Settings.UserCommitContainFilters)
            {
                IssueViewCollRefresh();
                return;
            }

            DelayedAction.Add(DelayedActionFilterKey, 200, () => IssueViewCollRefresh());
        }

        private void OnCurrentSortPropertyChanged(object sender, object args)
        {
            DelayedAction.Add(DelayedActionSortKey, 200, () => IssueViewCollRefresh());
        }

        private Tuple<object, IViewModel> TranslateDataItem(object dataItem)
        {
            // Pairs a row with its wrapped DataBlock; anything that is not a DataBlockView yields
            // a pair of nulls.
            DataBlockView view = dataItem as DataBlockView;
            if (view != null)
            {
                return Tuple.Create<object, IViewModel>(view.WrappedItem, (IViewModel)dataItem);
            }

            return Tuple.Create<object, IViewModel>(null, null);
        }

        private void IssueViewCollRefresh()
        {
            try
            {
                ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(Children);
                // A pending new-item transaction is committed first, because ListCollectionView
                // does not allow Refresh during AddNew.
                if (view.IsAddingNew)
                {
                    view.CommitNew();
                }

                view.Refresh();
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void AddNew()
        {
            // ListCollectionView creates the new row itself and CommitNew adds it to Children at
            // once, which raises the collection change that marks the list as modified.
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(Children);
            view.AddNew();
            view.CommitNew();
        }

        public void Delete(DataBlockView view)
        {
            Children.Remove(view);
        }

        protected override void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // Only Add and Remove mark a structural change; a Reset, for example from Clear, does
            // not set the flag by itself.
            if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Remove)
            {
                m_HasCollectionChange = true;
            }

            // Old handlers are disposed before new ones are attached, so each row ends up with
            // exactly one handler.
            m_ViewSubscriptions?.Dispose();
            foreach (DataBlockView view in Children)
            {
                // Re-applies the current target type to every row, including rows that were just
                // added.
                view.EnsureCommTarget(TargetType);
            }

            UpdateHasChange();
            UpdateCanCommit();

            m_ViewSubscriptions = Children.Select(ch => ch.AddPropertyChangedHandler(
                (view, propertyName) =>
                {
                    if (propertyName == "HasChange")
                    {
                        UpdateHasChange();
                        return;
                    }

                    // These properties can affect whether a row is valid, so a change to any of
                    // them re-evaluates CanCommit.
                    if (propertyName == "HasErrors"
                        || propertyName == "CommTarget"
                        || propertyName == "StartingElement"
                        || propertyName == "ElementCount"
                        || propertyName == "Function"
                        || propertyName == "Type"
                        || propertyName == "ByteOrder")
                    {
                        UpdateCanCommit();
                    }
                },
                new[] { string.Empty })).ToDisposable();
        }

        public void Dispose()
        {
            // Swaps the field to null and takes its previous value, so a second Dispose finds null
            // and does not remove the lookup again.
            LookupBase lookup = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            if (lookup != null)
            {
                GlobalContext.LookupManager.UIContextLookup.RemoveChild(lookup);
            }

            m_ViewSubscriptions?.Dispose();
        }

        public IRalrovoSerializable Copy()
        {
            // Copying is not supported; CanCopy always returns false.
            throw new InvalidOperationException();
        }

        public bool CanCopy()
        {
            return false;
        }

        public void Paste(IRalrovoSerializable o)
        {
            if (!CanPaste(o))
            {
                throw new InvalidOperationException();
            }

            // A cast is enough here because CanPaste has already checked the type.
            DataBlock dataBlock = (DataBlock)o;
            DeviceCommTarget deviceTarget = dataBlock.CommTarget as DeviceCommTarget;
            if (deviceTarget != null)
            {
                ItemReference reference = deviceTarget.DeviceRef;
                // A pasted block that targets a device not found among the channel's child items
                // loses its device reference. For example, a block copied from another channel
                // that points at that channel's device ends up with DeviceRef set to null.
                Item device = reference == null ? null : reference.GetElementSafe<Item>(null);
                if (!Channel.Children.OfType<Item>().Contains(device))
                {
                    deviceTarget.DeviceRef = null;
                }
            }

            // The new row goes through OnChildrenCollectionChanged like any other add, which
            // applies the current target type.
            Children.Add(new DataBlockView(dataBlock));
            UpdateHasChange();
        }

        public bool CanPaste(IRalrovoSerializable o)
        {
            // Pasting is allowed only for DataBlock objects and only while the default editing
            // mode is current.
            return o is DataBlock && EditingModes.Default.IsCurrent();
        }
    }
}
