/*
 * Lets the user edit a list of state mappings as rows and keeps a StateMappings result in step
 * with every edit. The constructor wraps each source mapping in a StateMappingView numbered by its
 * position, hooks each row's PropertyChanged, and registers Add, Remove, Move Up and Move Down
 * commands. Any row change, addition or removal runs UpdateResult. UpdateResult rebuilds the
 * result sorted by OrderIndex, refreshes the count hint and clears the error. Reordering swaps
 * OrderIndex values through OrderIndexExtensions instead of moving rows, so only the result's
 * order changes.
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
    using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
    using RALROVO.SharkPLC.IDE.Definitions;
    using Extensions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public partial class StateMappingsDialog : DialogLogicBase<StateMappings>
    {
        #region Fields

        private StateMappingView m_SelectedItem;
        private string m_HintMessage;
        private string m_ErrorMessage;
        /// <summary>
        /// Held so that OnDisposing can dispose it.
        /// </summary>
        private IDisposable m_Subscription;
        /// <summary>
        /// Kept in a field so that hooking and unhooking a row use the same delegate instance.
        /// </summary>
        private PropertyChangedEventHandler m_StateMappingViewPropertyChangedHandler;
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
        public ObservableCollectionImpl<StateMappingView> StateMappings { get; private set; }

        public StateMappingView SelectedItem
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

        private StateMappingsDialog()
        {
        }

        /// <summary>
        /// One row for each given mapping in its order; a row's changes, and each row added or removed, rebuild the
        /// result (written from the dialog's members, its factory calls it).
        /// </summary>
        private StateMappingsDialog(StateMappings source)
        {
            m_StateMappingViewPropertyChangedHandler = OnStateMappingViewPropertyChanged;
            // A null Mappings array gives an empty list. Select's index gives the rows OrderIndex
            // 0, 1, 2 and so on in source order.
            StateMappings = new ObservableCollectionImpl<StateMappingView>((source.Mappings ?? new StateMapping[0]).Select((entry, index) => new StateMappingView(entry, index)));
            // The per-row hook and unhook callbacks use the handler field, so the field is
            // assigned before this call.
            m_Subscription = StateMappings.SubscribeWay(SubscribeStateMappingViewPropertyChanged, UnsubscribeStateMappingViewPropertyChanged, null, UpdateResult);
            InitializeCommands();
        }

        #endregion

        #region Methods

        public static StateMappingsDialog Create(StateMappings stateMappings)
        {
            return new StateMappingsDialog(stateMappings);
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
                        var maxOrderIndex = StateMappings.OrderBy(m => m.OrderIndex).FirstOrDefault();
                        // The new row gets one less than the smallest index, so it sorts first in
                        // the result. Example: indices 0, 1, 2 give -1; an empty list gives 0.
                        var newOrderIndex = (maxOrderIndex == null) ? 0 : maxOrderIndex.OrderIndex - 1;
                        StateMappings.Add(new StateMappingView(GT.@_("New State"), newOrderIndex));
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
                        var toBeRemoved = StateMappings.Where(i => i.IsSelected).ToArray();
                        StateMappings.RemoveRange(toBeRemoved);
                    },
                    x => StateMappings.Any(i => i.IsSelected)
                ),
                new RoutedCommandModel<object>
                (
                    DialogCommands.MoveUp,
                    x => SelectedItem.MoveUp(StateMappings),
                    x => StateMappings.Any(i => i.IsSelected) && StateMappings.Where(i => i.IsSelected).All(i => i.CanMoveUp(StateMappings))
                ),
                new RoutedCommandModel<object>
                (
                    DialogCommands.MoveDown,
                    x => SelectedItem.MoveDown(StateMappings),
                    x => StateMappings.Any(i => i.IsSelected) && StateMappings.Where(i => i.IsSelected).All(i => i.CanMoveDown(StateMappings))
                ),
            });
        }

        private void UpdateResult()
        {
            if (m_SkipUpdateResult) return;
            m_SkipUpdateResult = true;

            int numOfStateMappings = StateMappings.Count();
            // Passes the singular and plural texts with the count to the gettext lookup, which
            // chooses the form: a count of 1 takes the singular text, 3 the plural.
            HintMessage = GT._(SH.Format("{0} State Mapping.", numOfStateMappings), SH.Format("{0} State Mappings.", numOfStateMappings), numOfStateMappings);
            // Rebuilt from scratch on each call and sorted by OrderIndex. Rows with indices 1, -1
            // and 0 give mappings in the order -1, 0, 1. Each row converts itself, so transparent
            // rows carry system colors.
            Result = new StateMappings()
            {
                Mappings = StateMappings.OrderBy(m => m.OrderIndex).Select(m => m.GetStateMapping()).ToArray()
            };
            // Every rebuild marks the result as available and clears any earlier error. An empty
            // list still gives a result, with an empty Mappings array.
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
        private void OnStateMappingViewPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            UpdateResult();
        }

        /// <summary>
        /// Hooks a row being tracked, then rebuilds so the count hint and result include it.
        /// </summary>
        private void SubscribeStateMappingViewPropertyChanged(StateMappingView m)
        {
            m.PropertyChanged += m_StateMappingViewPropertyChangedHandler;
            UpdateResult();
        }

        /// <summary>
        /// Unhooks the row so later edits to it no longer reach UpdateResult, then rebuilds.
        /// </summary>
        private void UnsubscribeStateMappingViewPropertyChanged(StateMappingView m)
        {
            m.PropertyChanged -= m_StateMappingViewPropertyChangedHandler;
            UpdateResult();
        }

        /// <summary>
        /// Same placement rule as the Add command: one below the smallest OrderIndex, or 0 for an
        /// empty list.
        /// </summary>
        private void DialogCommands_Add(object x)
        {
            var maxOrderIndex = StateMappings.OrderBy(m => m.OrderIndex).FirstOrDefault();
            var newOrderIndex = (maxOrderIndex == null) ? 0 : maxOrderIndex.OrderIndex - 1;
            StateMappings.Add(new StateMappingView(GT.@_("New State"), newOrderIndex));
        }

        /// <summary>
        /// Removes every selected row, not only SelectedItem.
        /// </summary>
        private void DialogCommands_Remove(object x)
        {
            var toBeRemoved = StateMappings.Where(i => i.IsSelected).ToArray();
            StateMappings.RemoveRange(toBeRemoved);
        }

        /// <summary>
        /// Enabled only when at least one row is selected.
        /// </summary>
        private bool DialogCommands_Remove_CanExecute(object x)
        {
            return StateMappings.Any(i => i.IsSelected);
        }

        /// <summary>
        /// Needs SelectedItem to be set. The row swaps OrderIndex with the row just before it in
        /// order.
        /// </summary>
        private void DialogCommands_MoveUp(object x)
        {
            SelectedItem.MoveUp(StateMappings);
        }

        /// <summary>
        /// Requires a selection in which every selected row has an OrderIndex above the smallest in
        /// the list.
        /// </summary>
        private bool DialogCommands_MoveUp_CanExecute(object x)
        {
            return StateMappings.Any(i => i.IsSelected)
                && StateMappings.Where(i => i.IsSelected).All(i => i.CanMoveUp(StateMappings));
        }

        private void DialogCommands_MoveDown(object x)
        {
            // Needs SelectedItem to be set. The row swaps OrderIndex with the row just after it in
            // order.
            SelectedItem.MoveDown(StateMappings);
        }

        private bool DialogCommands_MoveDown_CanExecute(object x)
        {
            // Requires a selection in which every selected row has an OrderIndex below the largest
            // in the list.
            return StateMappings.Any(i => i.IsSelected)
                && StateMappings.Where(i => i.IsSelected).All(i => i.CanMoveDown(StateMappings));
        }
        #endregion
    }
}
