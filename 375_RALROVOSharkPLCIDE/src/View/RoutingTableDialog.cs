/*
 * Edits the routing table of one network item as a list of row view models and publishes the table
 * as the dialog result. The constructor builds the rows, hooks each row's change notification and
 * subscribes to additions and removals. Every row edit, insertion or removal ends in UpdateResult,
 * which rebuilds Result from all rows. The commands add, remove and reorder selected rows, then
 * set SelectedItem and ScrollIntoView so the view follows the change. Rows keep their own
 * OrderIndex, which the commands use to sort and to pick the next selection.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using System.Collections;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using System;
using System.Collections.Generic;
using RALROVO.Core.Utility;
using System.ComponentModel;
using RoutingTableItemView = RALROVO.SharkPLC.IDE.View.Dialog.RoutingTableDialog.RoutingTableItemView;

namespace RALROVO.SharkPLC.IDE.View
{
    public class RoutingTableDialog : DialogLogicBase<IEnumerable<RoutingTableItem>>
    {
        #region Properties

        /// <summary>
        /// Rows shown in the grid; replaced only in the constructor, so handlers hooked there stay
        /// attached for the dialog's lifetime.
        /// </summary>
        public ObservableCollectionImpl<RoutingTableItemView> Items
        {
            get;
            private set;
        }

        protected RoutingTableItemView m_SelectedItem;
        public RoutingTableItemView SelectedItem
        {
            get { return m_SelectedItem; }
            set { DoPropertyChange(ref m_SelectedItem, nameof(SelectedItem), value); }
        }


        private object m_ScrollIntoView;

        public object ScrollIntoView
        {
            get { return m_ScrollIntoView; }
            // Each assignment of a row sets the property and then clears it to null, so the bound
            // view gets a one-shot signal to scroll, and assigning the same row again still
            // signals.
            set
            {
                if (value != null)
                    DoPropertyChange(ref m_ScrollIntoView, nameof(ScrollIntoView), value);
                DoPropertyChange(ref m_ScrollIntoView, nameof(ScrollIntoView), (object)null);
            }
        }

        private string m_HintMessage;

        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
        }

        private string m_ErrorMessage;

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
        }
        #endregion

        /// <summary>
        /// Identification strings of the network item's NICs, offered to every row; stays null when
        /// the item has no advanced network parameters.
        /// </summary>
        private IEnumerable<string> m_NetworkInterfaces;

        protected CompoundDisposable<IDisposable> m_Subscription;

        /// <summary>
        /// One stored delegate is used for both += and -=, so rows removed later are unhooked with
        /// the same handler they were given.
        /// </summary>
        protected PropertyChangedEventHandler m_RoutingTableItemViewPropertyChangedHandler;

        #region Construction
        /// <summary>
        /// (the constructor never came; written from its callers and the members beside it): the network
        /// item's routing table as rows (none without a network item); a row's edits, an added or a removed row
        /// rebuild the result.
        /// </summary>
        public RoutingTableDialog(NetworkItemView networkItemView)
        {
            // Assigned before any row is hooked; the loop and the added-row callback both read
            // this field.
            m_RoutingTableItemViewPropertyChangedHandler = RoutingTableItemView_PropertyChanged;
            Items = new ObservableCollectionImpl<RoutingTableItemView>(GetRoutingTableItemViews(networkItemView) ?? Enumerable.Empty<RoutingTableItemView>());
            // Rows present at construction are hooked here directly, before the collection
            // subscription is made.
            foreach (var item in Items)
                item.PropertyChanged += m_RoutingTableItemViewPropertyChangedHandler;
            m_Subscription = CompoundDisposable.Create(Items.AddCollectionChangedHandler(Items_OnItemAdded, Items_OnItemRemoved));
            InitializeCommands();
            // Publishes the starting table, so HasResult is true even before any edit.
            UpdateResult();
        }

        /// <summary>
        /// Releases the collection subscription before base disposal.
        /// </summary>
        protected override void OnDisposing()
        {
            m_Subscription?.Dispose();
            base.OnDisposing();
        }

        /// <summary>
        /// Any property change on a row, including IsSelected, rebuilds the whole result; senders
        /// that are not row views are ignored.
        /// </summary>
        protected virtual void OnCurrentItemPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            if (!(s is RoutingTableItemView currentItem))
                return;
            UpdateResult();
        }

        private void InitializeCommands()
        {
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<object>(RoutingTableDialogCommands.Add, x =>
                {
                    // The new row goes after the highest OrderIndex: with rows 0 to 4 it gets 5,
                    // and in an empty list it gets 0.
                    var maxItem = Items.OrderBy(m => m.OrderIndex).LastOrDefault();
                    var item = maxItem == null ? 0 : maxItem.OrderIndex + 1;

                    // Clears the old selection so that only the new row ends up selected.
                    Items.Where(i => i.IsSelected).ToList().ForEach(i => i.IsSelected = false);
                    var newItem = new RoutingTableItemView();
                    newItem.InitializeView(new RoutingTableItem(), m_NetworkInterfaces, item);
                    Items.Add(newItem);
                    this.SelectedItem = newItem;
                    ScrollIntoView = newItem;
                    newItem.IsSelected = true;
                }, x => true),
                new RoutedCommandModel<object>(RoutingTableDialogCommands.Remove, x =>
                {
                    // Needs at least one selected row, since First() below has none to take
                    // otherwise; the can-execute predicate checks this.
                    var items = Items.Where(i => i.IsSelected).ToArray();
                    var firstRemovedItemIndex = items.OrderBy(i => i.OrderIndex).First().OrderIndex;
                    Items.RemoveRange(items);

                    // Selection moves to the first remaining row at or after the first removed
                    // position: with rows left at 0, 2 and 4 and row 1 the first removed, row 2 is
                    // chosen.
                    var selectedItem = Items
                        .Where(i => i.OrderIndex >= firstRemovedItemIndex)
                        .OrderBy(i => i.OrderIndex)
                        .FirstOrDefault();

                    // When nothing follows the removed rows, the last row is chosen; an empty list
                    // leaves SelectedItem null.
                    if (selectedItem == null)
                        selectedItem = Items.OrderBy(i => i.OrderIndex).LastOrDefault();

                    this.SelectedItem = selectedItem;
                    this.ScrollIntoView = selectedItem;
                }, x => Items.Any(i => i.IsSelected)),
                new RoutedCommandModel<object>(RoutingTableDialogCommands.MoveUp, x =>
                {
                    var itemsToMove = Items.Where(i => i.IsSelected).ToList();

                    // Enabled only when every selected row reports it can move up within Items.
                    itemsToMove.MoveUp(Items);

                    // Scrolls to the topmost moved row so the head of the moved block stays
                    // visible.
                    this.ScrollIntoView = itemsToMove.OrderBy(i => i.OrderIndex).FirstOrDefault();
                }, x => Items.Any(i => i.IsSelected) && Items.Where(i => i.IsSelected).All(i => i.CanMoveUp(Items))),
                new RoutedCommandModel<object>(RoutingTableDialogCommands.MoveDown, x =>
                {
                    var itemsToMove = Items.Where(i => i.IsSelected).ToList();
                    itemsToMove.MoveDown(Items);

                    // Scrolls to the bottommost moved row, the mirror of the move-up case.
                    this.ScrollIntoView = itemsToMove.OrderByDescending(i => i.OrderIndex).FirstOrDefault();

                }, x => Items.Any(i => i.IsSelected) && Items.Where(i => i.IsSelected).All(i => i.CanMoveDown(Items))),
            });
        }

        private IEnumerable<RoutingTableItemView> GetRoutingTableItemViews(NetworkItemView networkItemView)
        {
            // The constructor turns this null into an empty row list.
            if (networkItemView == null)
                return null;

            var items = NetworkItemViewProperties.RoutingTableProperty.Get(networkItemView);
            var advNwkParams = networkItemView.AdvancedNetworkParameters;
            if (advNwkParams != null)
                m_NetworkInterfaces = AdvancedNetworkParameters.Nics.Get(advNwkParams)?.Select(nic => NetworkInterfaceParameters.IdentificationProperty.Get(nic)).ToArray();

            // Each stored entry's position in the table becomes its row's OrderIndex, so rows
            // start numbered 0, 1, 2 in table order.
            return items?.Select((routingTableItem, index) =>
            {
                var view = new RoutingTableItemView();
                view.InitializeView(routingTableItem, m_NetworkInterfaces, index);
                return view;
            }).ToArray();
        }

        private void RoutingTableItemView_PropertyChanged(object s, PropertyChangedEventArgs e) => this.OnCurrentItemPropertyChanged(s, e);

        /// <summary>
        /// Builds Result as an array with one RoutingTableItem per row, taken from each row in the
        /// collection's current order.
        /// </summary>
        private void UpdateResult()
        {
            if (m_SkipUpdateResult)
                return;

            // Guard flag: a call made while a rebuild is in progress returns at once instead of
            // starting a nested rebuild.
            m_SkipUpdateResult = true;

            var items = Items?.Select(r => r.GetRoutingTableItem()).ToArray();

            Result = items;
            // Set even for an empty table, so an empty routing table is still a valid result.
            HasResult = true;
            m_SkipUpdateResult = false;
        }

        /// <summary>
        /// Marked volatile so a read of the guard sees the latest write.
        /// </summary>
        private volatile bool m_SkipUpdateResult;

        /// <summary>
        /// Hooks a row added after construction and republishes the table with it.
        /// </summary>
        private void Items_OnItemAdded(RoutingTableItemView added)
        {
            added.PropertyChanged += this.m_RoutingTableItemViewPropertyChangedHandler;
            UpdateResult();
        }

        /// <summary>
        /// Unhooks the removed row first, so later edits to it no longer rebuild the result, then
        /// republishes without it.
        /// </summary>
        private void Items_OnItemRemoved(RoutingTableItemView removed)
        {
            removed.PropertyChanged -= this.m_RoutingTableItemViewPropertyChangedHandler;
            UpdateResult();
        }

        #region command functions
        /// <summary>
        /// Same steps as the Add command in InitializeCommands; any change here must match that
        /// lambda.
        /// </summary>
        private void Add(object x)
        {
            var maxItem = Items.OrderBy(m => m.OrderIndex).LastOrDefault();
            var item = maxItem == null ? 0 : maxItem.OrderIndex + 1;

            Items.Where(i => i.IsSelected).ToList().ForEach(i => i.IsSelected = false);
            var newItem = new RoutingTableItemView();
            newItem.InitializeView(new RoutingTableItem(), m_NetworkInterfaces, item);
            Items.Add(newItem);
            this.SelectedItem = newItem;
            ScrollIntoView = newItem;
            newItem.IsSelected = true;
        }

        /// <summary>
        /// Same rules as the Remove command: needs a selected row and picks the next one at or
        /// after the first removed position.
        /// </summary>
        private void Remove(object x)
        {
            var items = Items.Where(i => i.IsSelected).ToArray();
            var firstRemovedItemIndex = items.OrderBy(i => i.OrderIndex).First().OrderIndex;
            Items.RemoveRange(items);

            var selectedItem = Items
                .Where(i => i.OrderIndex >= firstRemovedItemIndex)
                .OrderBy(i => i.OrderIndex)
                .FirstOrDefault();

            if (selectedItem == null)
                selectedItem = Items.OrderBy(i => i.OrderIndex).LastOrDefault();

            this.SelectedItem = selectedItem;
            this.ScrollIntoView = selectedItem;
        }

        /// <summary>
        /// Enabling rule for removal: true while at least one row is selected.
        /// </summary>
        private bool CanDelete(object x) => Items.Any(i => i.IsSelected);

        private void MoveUp(object x)
        {
            var itemsToMove = Items.Where(i => i.IsSelected).ToList();

            itemsToMove.MoveUp(Items);

            this.ScrollIntoView = itemsToMove.OrderBy(i => i.OrderIndex).FirstOrDefault();
        }

        /// <summary>
        /// True only if some row is selected and every selected row can move up.
        /// </summary>
        private bool CanMoveUp(object x) => Items.Any(i => i.IsSelected) && Items.Where(i => i.IsSelected).All(i => i.CanMoveUp(Items));

        private void MoveDown(object x)
        {
            var itemsToMove = Items.Where(i => i.IsSelected).ToList();
            itemsToMove.MoveDown(Items);

            this.ScrollIntoView = itemsToMove.OrderByDescending(i => i.OrderIndex).FirstOrDefault();
        }

        /// <summary>
        /// True only if some row is selected and every selected row can move down.
        /// </summary>
        private bool CanMoveDown(object x) => Items.Any(i => i.IsSelected) && Items.Where(i => i.IsSelected).All(i => i.CanMoveDown(Items));
        #endregion
        #endregion
    }
}
