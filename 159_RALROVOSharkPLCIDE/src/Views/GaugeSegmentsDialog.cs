/*
 * Lets the user edit a list of gauge segments and keeps the dialog's Result equal to that list,
 * sorted by OrderIndex. The constructor wraps each input segment in a GaugeSegmentView and watches
 * both the list and each view. Any add, remove or change to a segment's order, bounds or colour
 * calls UpdateResult, which rebuilds Result from the views. The Add, Remove, MoveUp and MoveDown
 * commands change the list and then set SelectedItem and ScrollIntoView so the view shows the item
 * that is now current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Dialog logic whose Result is the edited segment sequence, and which serves its own
    /// list-editing commands through CommandList.
    /// </summary>
    public class GaugeSegmentsDialog : DialogLogicBase<IEnumerable<GaugeSegment>>, ILocallyCommandable
    {
        protected GaugeSegmentView m_SelectedItem;
        private object m_ScrollIntoView;

        public ObservableCollectionImpl<GaugeSegmentView> GaugeSegments { get; private set; }

        public RALROVO.ApplicationModel.Infrastructure.Document.Item Template { get; private set; }

        public GaugeSegmentView SelectedItem
        {
            get => m_SelectedItem;
            set => DoPropertyChange(ref m_SelectedItem, nameof(SelectedItem), value);
        }

        public object ScrollIntoView
        {
            get => m_ScrollIntoView;
            set
            {
                // Each non-null item is set and then the property is reset to null, so the setter
                // always leaves it at null. Scrolling to the same item twice still changes the
                // property from null to the item.
                if (value != null)
                    DoPropertyChange(ref m_ScrollIntoView, nameof(ScrollIntoView), value);
                DoPropertyChange(ref m_ScrollIntoView, nameof(ScrollIntoView), null);
            }
        }

        private string m_HintMessage;
        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
        }

        private string m_ErrorMessage;
        /// <summary>
        /// Error description in runtime.
        /// </summary>
        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
        }

        /// <summary>
        /// Holds the collection-changed subscription made in the constructor until OnDisposing
        /// releases it.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0052:Remove unread private members", Justification = "Keep subscriptions referenced while this instance is alive.")]
        protected CompoundDisposable<IDisposable> m_Subscriptions = new CompoundDisposable<IDisposable>();

        /// <summary>
        /// Kept in a field so that the delegate added to a view and the one removed from it are the
        /// same instance, which a -= needs in order to detach.
        /// </summary>
        protected PropertyChangedEventHandler m_GaugeSegmentViewPropertyChangedHandler = null;

        /// <summary>
        /// Re-entry guard for UpdateResult, in case setting Result or HasResult leads back into
        /// UpdateResult.
        /// </summary>
        private volatile Boolean m_SkipUpdateResult;

        private GaugeSegmentsDialog()
        {
        }

        /// <summary>
        /// (written from its caller, the gauge's property-grid rule, as 282's state-mapping dialog
        /// builds its list): a view per segment of <paramref name="gaugeSegments"/> (none when null); each
        /// view's changes, and added and removed views, update the result.
        /// </summary>
        public GaugeSegmentsDialog(IEnumerable<GaugeSegment> gaugeSegments, Item template)
        {
            Template = template;
            m_GaugeSegmentViewPropertyChangedHandler = OnCurrentItemPropertyChanged;
            GaugeSegments = new ObservableCollectionImpl<GaugeSegmentView>();
            // GetGaugeSegmentViews returns null for null input, so a null segment list gives an
            // empty dialog.
            foreach (var gaugeSegmentView in GetGaugeSegmentViews(gaugeSegments) ?? Enumerable.Empty<GaugeSegmentView>())
            {
                // The starting views are subscribed here by hand, because the collection handler
                // is registered only after they have been added and would not see them.
                gaugeSegmentView.PropertyChanged += m_GaugeSegmentViewPropertyChangedHandler;
                GaugeSegments.Add(gaugeSegmentView);
            }
            // From now on each added view is subscribed and each removed view unsubscribed, and
            // both recompute the result.
            m_Subscriptions.Add(GaugeSegments.AddCollectionChangedHandler<GaugeSegmentView>(
                added => { added.PropertyChanged += m_GaugeSegmentViewPropertyChangedHandler; UpdateResult(); },
                removed => { removed.PropertyChanged -= m_GaugeSegmentViewPropertyChangedHandler; UpdateResult(); }));
            InitializeCommands();
            // Computes the result once for the starting list, because adding the starting views
            // above did not trigger a recompute.
            UpdateResult();
        }

        /// <summary>
        /// Called when any property of a gauge segment changes.
        /// </summary>
        protected virtual void OnCurrentItemPropertyChanged(Object source, PropertyChangedEventArgs e)
        {
            if (source is not GaugeSegmentView gaugeSegmentView)
                return;

            // Only changes to ordering and segment data rebuild the result, so selection changes
            // such as IsSelected do not. The From, To and Color labels match by name string, so
            // the view must raise these same property names.
            switch (e.PropertyName)
            {
                case nameof(GaugeSegmentView.OrderIndex):
                case nameof(GaugeSegment.From):
                case nameof(GaugeSegment.To):
                case nameof(GaugeSegment.Color):
                    UpdateResult();
                    break;

                // Ignore else property changes.
                default:
                    break;
            }
        }

        private IEnumerable<GaugeSegmentView> GetGaugeSegmentViews(IEnumerable<GaugeSegment> gaugeSegments)
        {
            if (gaugeSegments == null)
                return null;

            // Each view's OrderIndex is its position in the input, so three segments get 0, 1 and
            // 2. ToArray builds the views once, so the caller does not create new ones each time
            // it loops.
            return
                gaugeSegments
                   .Select((gaugeSegment, index) =>
                   {
                       // Initialize new instance of representative that will be exchanged with user.
                       var gaugeSegmentView = new GaugeSegmentView();
                       gaugeSegmentView.InitializeView(gaugeSegment, index++, Template);
                       return gaugeSegmentView;
                   })
                   .ToArray();
        }

        protected virtual void InitializeCommands() =>
            CommandList.AddRange
            (
                // List dialog commands.
                new RoutedCommandModel<object>(ListDialogCommands.Add,
                                       // Execute().
                                       x =>
                                       {
                                           // The new segment goes after the one with the highest
                                           // OrderIndex: with indices 0, 1 and 2 it gets 3, and an
                                           // empty list gives 0.
                                           var lastItem =
                                               GaugeSegments
                                                   .OrderBy(m => m.OrderIndex)
                                                   .LastOrDefault();

                                           var orderIndex = lastItem == null ? 0 : (lastItem.OrderIndex + 1);

                                           // Every other item is deselected so that only the new
                                           // segment stays selected afterwards.
                                           GaugeSegments
                                               .Where(i => i.IsSelected)
                                               .ToList()
                                               .ForEach(i => i.IsSelected = false);

                                           var gaugeSegment = new GaugeSegment();

                                           var gaugeSegmentView = new GaugeSegmentView();
                                           gaugeSegmentView.InitializeView(gaugeSegment, orderIndex, Template);

                                           // Adding fires the collection handler, which subscribes
                                           // the new view and updates Result before it is
                                           // selected.
                                           GaugeSegments.Add(gaugeSegmentView);

                                           SelectedItem = gaugeSegmentView;
                                           ScrollIntoView = gaugeSegmentView;
                                           gaugeSegmentView.IsSelected = true;
                                       },

                                       // CanExecute(), limit amount of gauge segments to 6.
                                       x => (GaugeSegments?.Count() ?? 0) < 6),
                new RoutedCommandModel<object>(ListDialogCommands.Remove,
                                       // Execute().
                                       x =>
                                       {
                                           var selectedItems = GaugeSegments.Where(i => i.IsSelected).ToArray();
                                           // First() needs at least one selected item, which
                                           // CanExecute requires, and would throw on an empty
                                           // selection.
                                           var firstRemovedItemIndex = selectedItems.OrderBy(i => i.OrderIndex).First().OrderIndex;
                                           GaugeSegments.RemoveRange(selectedItems);

                                           // Selection moves to the first item at or after where
                                           // the first removed item was. If nothing is left there,
                                           // it falls back to the last item: removing index 2 from
                                           // 0, 1 and 2 selects the item with index 1.
                                           var selectedItem =
                                               GaugeSegments
                                                   .Where(i => i.OrderIndex >= firstRemovedItemIndex)
                                                   .OrderBy(i => i.OrderIndex)
                                                   .FirstOrDefault();

                                           if (selectedItem == null)
                                               selectedItem =
                                                   GaugeSegments
                                                       .OrderBy(i => i.OrderIndex)
                                                       .LastOrDefault();

                                           // When every item was removed, selectedItem is null, so
                                           // the selection is cleared and ScrollIntoView stays
                                           // null.
                                           SelectedItem = selectedItem;
                                           ScrollIntoView = selectedItem;
                                       },

                                       // CanExecute().
                                       x => GaugeSegments.Any(i => i.IsSelected)),
                new RoutedCommandModel<object>(ListDialogCommands.MoveUp,
                                       // Execute().
                                       x =>
                                       {
                                           var selectedItems = GaugeSegments.Where(i => i.IsSelected).ToList();
                                           selectedItems.MoveUp(GaugeSegments);
                                           // After moving up, the view scrolls to the topmost
                                           // moved item so the whole moved block comes into view
                                           // from above.
                                           ScrollIntoView = selectedItems.OrderBy(i => i.OrderIndex).FirstOrDefault();
                                       },

                                       // CanExecute().
                                       x => GaugeSegments.Any(i => i.IsSelected) &&
                                            GaugeSegments.Where(i => i.IsSelected)
                                                         .All(i => i.CanMoveUp(GaugeSegments))),
                new RoutedCommandModel<object>(ListDialogCommands.MoveDown,
                                       // Execute().
                                       x =>
                                       {
                                           var selectedItems = GaugeSegments.Where(i => i.IsSelected).ToList();
                                           selectedItems.MoveDown(GaugeSegments);
                                           // After moving down, the view scrolls to the lowest
                                           // moved item.
                                           ScrollIntoView = selectedItems.OrderByDescending(i => i.OrderIndex).FirstOrDefault();
                                       },

                                       // CanExecute().
                                       x => GaugeSegments.Any(i => i.IsSelected) &&
                                            GaugeSegments.Where(i => i.IsSelected)
                                                         .All(i => i.CanMoveDown(GaugeSegments))));

        private void UpdateResult()
        {
            if (m_SkipUpdateResult)
                return;

            m_SkipUpdateResult = true;

            try
            {
                // Result is cleared first, so if building the array throws, the dialog is left
                // with no result rather than an old one.
                Result = null;
                HasResult = false;

                // Result is sorted by OrderIndex rather than by list position, so the list's own
                // order does not affect it.
                var gaugeSegments =
                    GaugeSegments
                        .OrderBy(gaugeSegmentView => gaugeSegmentView.OrderIndex)
                        .Select(gaugeSegmentView => gaugeSegmentView.GetGaugeSegment())
                        .ToArray();

                Result = gaugeSegments;
                HasResult = true;
            }
            finally
            {
                // The guard is lowered in finally, so a failed rebuild does not block every later
                // update.
                m_SkipUpdateResult = false;
            }
        }

        protected override void OnDisposing()
        {
            // Disposing the compound subscription detaches the collection handler. Setting the
            // field to null makes a second dispose do nothing, thanks to the ?. check.
            m_Subscriptions?.Dispose();
            m_Subscriptions = null;

            base.OnDisposing();
        }
    }
}
