/*
 * Lets the user tick solution items and returns the ticked ones as item references. The
 * constructor reads the global "solution_items" lookup and keeps the Item objects that pass the
 * optional type-key list and predicate. It wraps each kept item in an ItemView and marks the views
 * found in the preselected list. A handler on every view's IsSelected refreshes both command
 * CanExecute states and recomputes Result, so Result and HasResult follow the current ticks.
 * Select-all and deselect-all commands go into CommandList, and disposing the dialog removes the
 * handlers.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Dialog for selecting solution items
    /// </summary>
    public class SelectSolutionItemsDialog : DialogLogicBase<IEnumerable<ItemReference>>, ILocallyCommandable
    {
        /// <summary>
        /// Compound of all IsSelected handlers; OnDisposing disposes it.
        /// </summary>
        private IDisposable m_Subscription;
        private ApplicationModel.Infrastructure.RoutedCommandModel<object> m_SelectAllCommand;
        private ApplicationModel.Infrastructure.RoutedCommandModel<object> m_DeselectAllCommand;

        private string m_SelectItemHeaderText;
        private string m_ItemNameHeaderText;

        /// <summary>
        /// Available items
        /// </summary>
        public IEnumerable<ItemView> Items { get; private set; }

        /// <summary>
        /// Header text for select item column
        /// </summary>
        public string SelectItemHeaderText => m_SelectItemHeaderText;

        /// <summary>
        /// Header text for item name column
        /// </summary>
        public string ItemNameHeaderText => m_ItemNameHeaderText;

        /// <summary>
        /// Selecting items dialog constructor
        /// </summary>
        /// <param name="selectItemHeaderText">Header text of select item column</param>
        /// <param name="itemNameHeaderText">Header text of item name column</param>
        /// <param name="preselected">List of preselected items</param>
        /// <param name="allowedItemKeys">List of allowed items, default all</param>
        /// <param name="itemFilter">Item filter predicate, default no filter</param>
        public SelectSolutionItemsDialog(string selectItemHeaderText, string itemNameHeaderText, IEnumerable<ItemReference> preselected = null, string[] allowedItemKeys = null, Func<Item, bool> itemFilter = null)
        {
            m_SelectItemHeaderText = selectItemHeaderText;
            m_ItemNameHeaderText = itemNameHeaderText;

            // Item filtering
            var solutionItems = ((IEnumerable<object>)ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["solution_items"]).OfType<Item>();
            // An empty key array counts as no restriction, the same as null; otherwise an item
            // stays only when its TypeId equals one of the keys.
            if (allowedItemKeys != null && allowedItemKeys.Length > 0)
                solutionItems = solutionItems.Where(item => allowedItemKeys.Contains(item.TypeId));
            if (itemFilter != null)
                solutionItems = solutionItems.Where(itemFilter);

            // Convert to items
            var items = solutionItems.Select(item => ItemReference.Create(item));
            // ToArray fixes the views once, so the filters and wrapping run a single time and
            // every later enumeration sees the same ItemView instances whose IsSelected flags are
            // watched.
            Items = items.Select(itemReference => new ItemView(itemReference)).ToArray();

            // Preselect
            if (preselected != null)
            {
                // Preselection runs before the handlers are attached, so it triggers no handler
                // while the command fields are still unassigned; matching uses Contains with the
                // default equality of ItemReference.
                foreach (var itemView in Items.Where(itemView => preselected.Contains(itemView.WrappedItem)))
                    itemView.IsSelected = true;
            }

            // Set up watch
            m_Subscription = CompoundDisposable.Create(
                Items.Select(itemView => itemView.AddPropertyChangedHandler(i =>
                {
                    // These command fields are assigned later, in InitializeCommands; the handler
                    // only fires on later IsSelected changes, and by then they exist.
                    m_SelectAllCommand.RaiseCanExecuteChanged();
                    m_DeselectAllCommand.RaiseCanExecuteChanged();
                    UpdateResult();
                },nameof(ItemView.IsSelected))));

            InitializeCommands();

            // Needed because preselection changed flags before any handler was attached; with
            // nothing preselected Result becomes an empty array.
            UpdateResult();
        }

        /// <summary>
        /// Select all is enabled only while some item is unticked, and deselect all only while some
        /// item is ticked; with no items both are disabled.
        /// </summary>
        private void InitializeCommands()
        {
            // Select all command
            m_SelectAllCommand = new ApplicationModel.Infrastructure.RoutedCommandModel<object>(
                ApplicationModel.Definitions.Commands.BaseCommands.SelectAll,
                x =>
                {
                    // Each flag that changes fires its watch handler, so Result is recomputed once
                    // for every changed item.
                    if (Items != null)
                    {
                        foreach (var itemView in Items)
                            itemView.IsSelected = true;
                    }
                },
                x => Items != null && Items.Any(itemView => !itemView.IsSelected));
            CommandList.Add(m_SelectAllCommand);

            // Deselect all command
            m_DeselectAllCommand = new ApplicationModel.Infrastructure.RoutedCommandModel<object>(
                ApplicationModel.Definitions.Commands.BaseCommands.DeselectAll,
                x =>
                {
                    if (Items != null)
                    {
                        foreach (var itemView in Items)
                            itemView.IsSelected = false;
                    }
                },
                x => Items != null && Items.Any(itemView => itemView.IsSelected));
            CommandList.Add(m_DeselectAllCommand);
        }

        private void UpdateResult()
        {
            // Example: with three items and only the second ticked, Result is a one-element array
            // and HasResult is true; with none ticked Result is empty and HasResult is false.
            Result = Items.Where(itemView => itemView.IsSelected).Select(itemView => itemView.WrappedItem).ToArray();
            HasResult = Result.Count() > 0;
        }

        protected override void OnDisposing()
        {
            // Removes the IsSelected handlers from every ItemView before the base cleanup runs.
            if (m_Subscription != null)
                m_Subscription.Dispose();
            base.OnDisposing();
        }
    }
}
