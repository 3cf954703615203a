/*
 * Lets the user edit a list of analog buttons as rows and keeps an AnalogButtons result in step
 * with every edit. The constructor wraps each source entry in an AnalogButtonView numbered by its
 * position, hooks each row's PropertyChanged, and registers Add, Remove, Move Up and Move Down
 * commands. Any row change, addition or removal runs UpdateResult. UpdateResult rebuilds the
 * result sorted by OrderIndex, refreshes the count hint and clears the error. Reordering never
 * moves rows within the collection. It swaps OrderIndex values through OrderIndexExtensions, so
 * only the result's order changes.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    using RALROVO.Core.Collections;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.View.Dialog;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
    using Extensions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public partial class AnalogButtonsDialog : DialogLogicBase<AnalogButtons>
    {
        #region Fields

        private AnalogButtonView m_SelectedItem;
        private string m_HintMessage;
        private string m_ErrorMessage;
        /// <summary>
        /// Held so that OnDisposing can dispose it.
        /// </summary>
        private IDisposable m_Subscription;
        /// <summary>
        /// Kept in a field so that hooking and unhooking a row use the same delegate instance.
        /// </summary>
        private PropertyChangedEventHandler m_AnalogButtonViewPropertyChangedHandler;
        /// <summary>
        /// Re-entry guard for UpdateResult: while a rebuild is running, a nested call returns at
        /// once instead of rebuilding again.
        /// </summary>
        private volatile bool m_SkipUpdateResult;

        #endregion

        #region Properties

        /// <summary>
        /// A row's position in this collection does not decide the result order; its OrderIndex
        /// does.
        /// </summary>
        public ObservableCollectionImpl<AnalogButtonView> AnalogButtons { get; private set; }

        public AnalogButtonView SelectedItem
        {
            get { return m_SelectedItem; }
            set { DoPropertyChange(ref m_SelectedItem, "SelectedItem", value); }
        }

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, "HintMessage", value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
                // Makes WPF re-query the CanExecute of every command, so buttons are enabled or
                // disabled again after an error is set or cleared.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        #region Ctors

        private AnalogButtonsDialog()
        {
        }

        /// <summary>
        /// One row for each given entry in its order; a row's changes, and each row added or removed, rebuild the
        /// result (written from the dialog's members, its factory calls it).
        /// </summary>
        private AnalogButtonsDialog(AnalogButtons source)
        {
            m_AnalogButtonViewPropertyChangedHandler = OnAnalogButtonViewPropertyChanged;
            // A null Buttons array gives an empty list. Select's index gives the rows OrderIndex
            // 0, 1, 2 and so on in source order.
            AnalogButtons = new ObservableCollectionImpl<AnalogButtonView>((source.Buttons ?? new AnalogButton[0]).Select((entry, index) => new AnalogButtonView(entry, index)));
            // The per-row hook and unhook callbacks use the handler field, so the field is
            // assigned before this call.
            m_Subscription = AnalogButtons.SubscribeWay(SubscribeAnalogButtonViewPropertyChanged, UnsubscribeAnalogButtonViewPropertyChanged, null, UpdateResult);
            InitializeCommands();
        }

        #endregion

        #region Methods

        public static AnalogButtonsDialog Create(AnalogButtons analogButtons)
        {
            return new AnalogButtonsDialog(analogButtons);
        }

        private void InitializeCommands()
        {
            // Each RoutedCommandModel pairs a command with its action and its CanExecute test.
            // Move Up and Move Down are enabled only when every selected row can move. They then
            // move SelectedItem by swapping its OrderIndex with its neighbour's.
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<object>
                (
                    DialogCommands.Add,
                    x =>
                    {
                        // An ascending sort plus FirstOrDefault picks the row with the smallest
                        // OrderIndex, or null when there are no rows.
                        var maxOrderIndex = AnalogButtons.OrderBy(m => m.OrderIndex).FirstOrDefault();
                        // The new row gets one less than the smallest index, so it sorts first in
                        // the result. Example: indices 0, 1, 2 give -1; an empty list gives 0.
                        var newOrderIndex = (maxOrderIndex == null) ? 0 : maxOrderIndex.OrderIndex - 1;
                        AnalogButtons.Add(new AnalogButtonView(GT.@_("New State"), newOrderIndex));
                    },
                    x => true
                ),
                new RoutedCommandModel<object>
                (
                    DialogCommands.Remove,
                    x =>
                    {
                        // ToArray snapshots the selected rows before RemoveRange changes the
                        // collection that Where is filtering.
                        var toBeRemoved = AnalogButtons.Where(i => i.IsSelected).ToArray();
                        AnalogButtons.RemoveRange(toBeRemoved);
                    },
                    x => AnalogButtons.Any(i => i.IsSelected)
                ),
                new RoutedCommandModel<object>
                (
                    DialogCommands.MoveUp,
                    x => SelectedItem.MoveUp(AnalogButtons),
                    x => AnalogButtons.Any(i => i.IsSelected) && AnalogButtons.Where(i => i.IsSelected).All(i => i.CanMoveUp(AnalogButtons))
                ),
                new RoutedCommandModel<object>
                (
                    DialogCommands.MoveDown,
                    x => SelectedItem.MoveDown(AnalogButtons),
                    x => AnalogButtons.Any(i => i.IsSelected) && AnalogButtons.Where(i => i.IsSelected).All(i => i.CanMoveDown(AnalogButtons))
                ),
            });
        }

        private void UpdateResult()
        {
            if (m_SkipUpdateResult) return;
            m_SkipUpdateResult = true;

            int numOfAnalogDuttons = AnalogButtons.Count();
            // Passes the singular and plural texts with the count to the gettext lookup, which
            // chooses the form: a count of 1 takes the singular text, 3 the plural.
            HintMessage = GT._(SH.Format("{0} Analog Button.", numOfAnalogDuttons), SH.Format("{0} Analog Buttons.", numOfAnalogDuttons), numOfAnalogDuttons);
            // Rebuilt from scratch on each call and sorted by OrderIndex. Rows with indices 1, -1
            // and 0 give entries in the order -1, 0, 1.
            Result = new AnalogButtons()
            {
                Buttons = AnalogButtons.OrderBy(b => b.OrderIndex).Select(b => b.GetAnalogButton()).ToArray()
            };
            // Every rebuild marks the result as available and clears any earlier error. An empty
            // list still gives a result, with an empty Buttons array.
            HasResult = true;
            ErrorMessage = null;

            m_SkipUpdateResult = false;
        }

        #endregion

        #region EventHandlers

        #region IDisposable

        protected override void OnDisposing()
        {
            // The subscription is released before the base disposal runs.
            if (m_Subscription != null)
                m_Subscription.Dispose();
            base.OnDisposing();
        }

        #endregion

        /// <summary>
        /// Any property of any row, OrderIndex included, triggers a full rebuild. A move swaps two
        /// rows and so rebuilds twice.
        /// </summary>
        private void OnAnalogButtonViewPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            UpdateResult();
        }

        /// <summary>
        /// Hooks a row being tracked, then rebuilds so the count hint and result include it.
        /// </summary>
        private void SubscribeAnalogButtonViewPropertyChanged(AnalogButtonView m)
        {
            m.PropertyChanged += m_AnalogButtonViewPropertyChangedHandler;
            UpdateResult();
        }

        /// <summary>
        /// Unhooks the row so later edits to it no longer reach UpdateResult, then rebuilds.
        /// </summary>
        private void UnsubscribeAnalogButtonViewPropertyChanged(AnalogButtonView m)
        {
            m.PropertyChanged -= m_AnalogButtonViewPropertyChangedHandler;
            UpdateResult();
        }

        /// <summary>
        /// Same placement rule as the Add command: one below the smallest OrderIndex, or 0 for an
        /// empty list.
        /// </summary>
        private void DialogCommands_Add(object x)
        {
            var maxOrderIndex = AnalogButtons.OrderBy(m => m.OrderIndex).FirstOrDefault();
            var newOrderIndex = (maxOrderIndex == null) ? 0 : maxOrderIndex.OrderIndex - 1;
            AnalogButtons.Add(new AnalogButtonView(GT.@_("New State"), newOrderIndex));
        }

        /// <summary>
        /// Removes every selected row, not only SelectedItem.
        /// </summary>
        private void DialogCommands_Remove(object x)
        {
            var toBeRemoved = AnalogButtons.Where(i => i.IsSelected).ToArray();
            AnalogButtons.RemoveRange(toBeRemoved);
        }

        /// <summary>
        /// Enabled only when at least one row is selected.
        /// </summary>
        private bool DialogCommands_Remove_CanExecute(object x)
        {
            return AnalogButtons.Any(i => i.IsSelected);
        }

        /// <summary>
        /// Needs SelectedItem to be set. The row swaps OrderIndex with the row just before it in
        /// order.
        /// </summary>
        private void DialogCommands_MoveUp(object x)
        {
            SelectedItem.MoveUp(AnalogButtons);
        }

        /// <summary>
        /// Requires a selection in which every selected row has an OrderIndex above the smallest in
        /// the list.
        /// </summary>
        private bool DialogCommands_MoveUp_CanExecute(object x)
        {
            return AnalogButtons.Any(i => i.IsSelected)
                && AnalogButtons.Where(i => i.IsSelected).All(i => i.CanMoveUp(AnalogButtons));
        }

        private void DialogCommands_MoveDown(object x)
        {
            // Needs SelectedItem to be set. The row swaps OrderIndex with the row just after it in
            // order.
            SelectedItem.MoveDown(AnalogButtons);
        }

        private bool DialogCommands_MoveDown_CanExecute(object x)
        {
            // Requires a selection in which every selected row has an OrderIndex below the largest
            // in the list.
            return AnalogButtons.Any(i => i.IsSelected)
                && AnalogButtons.Where(i => i.IsSelected).All(i => i.CanMoveDown(AnalogButtons));
        }
        #endregion
    }
}
