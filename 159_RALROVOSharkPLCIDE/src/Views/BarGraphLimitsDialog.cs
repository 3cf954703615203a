/*
 * Backs a dialog for editing a bar graph's list of limits by wrapping each BarGraphLimit in a
 * BarGraphLimitView and rebuilding the dialog result from those views. The constructor fills the
 * view collection, then hooks every view's property changes and the collection's add and remove
 * events to UpdateResult. UpdateResult stores the limits, ordered by each view's OrderIndex, as
 * the result. Add, Remove, MoveUp and MoveDown commands edit the collection and move the selection
 * and the scroll target. Disposing releases the collection subscription.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views
{
    using RALROVO.Core.Utility;
    using System.Windows.Input;
    using RALROVO.ApplicationModel.Infrastructure;


    public class BarGraphLimitsDialog : DialogLogicBase<IEnumerable<BarGraphLimit>>, ILocallyCommandable
    {
        #region Properties

        /// <summary>
        /// The views being edited; the result follows each view's OrderIndex, not its position in
        /// this collection.
        /// </summary>
        public ObservableCollectionImpl<BarGraphLimitView> BarGraphLimits { get; private set; }

        public Item Template { get; private set; }

        protected BarGraphLimitView m_SelectedItem;

        public BarGraphLimitView SelectedItem
        {
            get { return m_SelectedItem; }
            set { DoPropertyChange(ref m_SelectedItem, nameof(SelectedItem), value); }
        }

        private object m_ScrollIntoView;

        /// <summary>
        /// The setter raises a change with the new item and then resets the field to null, so the
        /// same item can be scrolled to again later; assigning null only performs the reset.
        /// </summary>
        public object ScrollIntoView
        {
            get { return m_ScrollIntoView; }
            set
            {
                if (value != null)
                    DoPropertyChange(ref m_ScrollIntoView, nameof(ScrollIntoView), value);
                DoPropertyChange<object>(ref m_ScrollIntoView, nameof(ScrollIntoView), null);
            }
        }

        private string m_HintMessage;

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
        }

        private string m_ErrorMessage;

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Holds the collection-changed subscription made in the constructor, which OnDisposing
        /// disposes.
        /// </summary>
        protected CompoundDisposable<IDisposable> m_Subscriptions = new CompoundDisposable<IDisposable>();
        /// <summary>
        /// Set while UpdateResult runs, so a call made during a rebuild returns at once instead of
        /// nesting.
        /// </summary>
        private volatile bool m_SkipUpdateResult;
        /// <summary>
        /// Kept in a field so the same delegate instance is attached to and detached from every
        /// view.
        /// </summary>
        protected PropertyChangedEventHandler m_BarGraphLimitViewPropertyChangedHandler = null;
        #endregion

        #region Methods

        private BarGraphLimitsDialog() { }

        /// <summary>
        /// (written from its caller, the bar graph's property-grid rule, as the gauge segments'
        /// dialog): a view per limit of <paramref name="barGraphLimits"/> (none when null); each view's
        /// changes, and added and removed views, update the result.
        /// </summary>
        public BarGraphLimitsDialog(IEnumerable<BarGraphLimit> barGraphLimits, Item template)
        {
            Template = template;
            // Assigned before any view is hooked, because the loop below and the collection
            // handlers attach this delegate.
            m_BarGraphLimitViewPropertyChangedHandler = OnCurrentItemPropertyChanged;
            BarGraphLimits = new ObservableCollectionImpl<BarGraphLimitView>();
            foreach (var barGraphLimitView in GetBarGraphLimitViews(barGraphLimits) ?? Enumerable.Empty<BarGraphLimitView>())
            {
                barGraphLimitView.PropertyChanged += m_BarGraphLimitViewPropertyChangedHandler;
                BarGraphLimits.Add(barGraphLimitView);
            }
            // The initial views were added before this subscription and were hooked in the loop
            // above; views added or removed later are hooked or unhooked here, and each such
            // change rebuilds the result.
            m_Subscriptions.Add(BarGraphLimits.AddCollectionChangedHandler<BarGraphLimitView>(
                added => { added.PropertyChanged += m_BarGraphLimitViewPropertyChangedHandler; UpdateResult(); },
                removed => { removed.PropertyChanged -= m_BarGraphLimitViewPropertyChangedHandler; UpdateResult(); }));
            InitializeCommands();
            // Builds the first result, so a null or empty input still yields an empty array with
            // HasResult set to true.
            UpdateResult();
        }

        protected virtual void OnCurrentItemPropertyChanged(object source, PropertyChangedEventArgs e)
        {
            var barGraphLimitView = source as BarGraphLimitView;
            if (barGraphLimitView == null)
                return;

            // Only order, value and color changes rebuild the result; any other property, such as
            // IsSelected, is ignored.
            switch (e.PropertyName)
            {
                case nameof(BarGraphLimitView.OrderIndex):
                case nameof(BarGraphLimitView.Value):
                case nameof(BarGraphLimitView.Color):
                    // If these values are changed, update result...
                    UpdateResult();
                    break;
            }
        }

        private IEnumerable<BarGraphLimitView> GetBarGraphLimitViews(IEnumerable<BarGraphLimit> barGraphLimits)
        {
            if (barGraphLimits == null)
                return null;

            // Each limit gets its position in the input as its OrderIndex; ToArray creates the
            // views once, so they are not rebuilt on later enumeration.
            return barGraphLimits.Select((barGraphLimit, index) =>
            {
                var barGraphLimitView = new BarGraphLimitView();
                barGraphLimitView.InitializeView(barGraphLimit, index++, Template);
                return barGraphLimitView;
            }).ToArray();
        }

        protected virtual void InitializeCommands()
        {
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(ListDialogCommands.Add, x =>
                {
                    // The new view goes after the highest OrderIndex: with indexes 0 and 1 it gets
                    // 2, and in an empty list it gets 0. The command can run only while fewer than
                    // three views exist.
                    var lastNamedItem = BarGraphLimits.OrderBy(m => m.OrderIndex).LastOrDefault();
                    int nextOrderIndex = lastNamedItem == null ? 0 : lastNamedItem.OrderIndex + 1;

                    // Clears any earlier selection so that only the new view is selected
                    // afterwards.
                    BarGraphLimits.Where(i => i.IsSelected).ToList().ForEach(i => i.IsSelected = false);

                    var named = new BarGraphLimit();
                    var view = new BarGraphLimitView();
                    view.InitializeView(named, nextOrderIndex, Template);
                    BarGraphLimits.Add(view);

                    SelectedItem = view;
                    ScrollIntoView = view;
                    view.IsSelected = true;
                }, x => BarGraphLimits?.Count() < 3),
                new RoutedCommandModel<object>(ListDialogCommands.Remove, x =>
                {
                    var items2Remove = BarGraphLimits.Where(i => i.IsSelected).ToArray();
                    // The can-execute check requires at least one selected view, so the array is
                    // never empty here.
                    var firstRemovedItemIndex = items2Remove.OrderBy(i => i.OrderIndex).First().OrderIndex;

                    BarGraphLimits.RemoveRange(items2Remove);

                    // The next view at or after the lowest removed index is selected, or else the
                    // last one left. Example: with views 0, 1 and 2, removing 1 selects 2, while
                    // removing 2 selects 1. Removing every view selects nothing.
                    var selectableItem = BarGraphLimits.Where(i => i.OrderIndex >= firstRemovedItemIndex).OrderBy(i => i.OrderIndex).FirstOrDefault() ??
                                         BarGraphLimits.OrderBy(i => i.OrderIndex).LastOrDefault();
                    SelectedItem = selectableItem;
                    ScrollIntoView = selectableItem;
                }, x => BarGraphLimits.Any(i => i.IsSelected)
                ),
                new RoutedCommandModel<object>(ListDialogCommands.MoveUp, x =>
                {
                    var itemList = BarGraphLimits.Where(i => i.IsSelected).ToList();
                    itemList.MoveUp(BarGraphLimits);
                    // Runs only when every selected view can move up, and then scrolls to the
                    // topmost moved view.
                    ScrollIntoView = itemList.OrderBy(i => i.OrderIndex).FirstOrDefault();
                }, x => BarGraphLimits.Any(i => i.IsSelected) && BarGraphLimits.Where(i => i.IsSelected).All(i => i.CanMoveUp(BarGraphLimits))),
                new RoutedCommandModel<object>(ListDialogCommands.MoveDown, x =>
                {
                    var itemList = BarGraphLimits.Where(i => i.IsSelected).ToList();
                    itemList.MoveDown(BarGraphLimits);
                    // Mirrors MoveUp but scrolls to the bottommost moved view.
                    ScrollIntoView = itemList.OrderByDescending(i => i.OrderIndex).FirstOrDefault();
                }, x => BarGraphLimits.Any(i => i.IsSelected) && BarGraphLimits.Where(i => i.IsSelected).All(i => i.CanMoveDown(BarGraphLimits)))
            });
        }

        private void UpdateResult()
        {
            if (m_SkipUpdateResult)
                return;
            m_SkipUpdateResult = true;
            try
            {
                // The result is cleared before the rebuild, so if reading a view throws, the
                // dialog has no result and HasResult stays false, and finally still clears the
                // guard.
                Result = null;
                HasResult = false;
                var barGraphLimits = BarGraphLimits.OrderBy(barGraphLimitView => barGraphLimitView.OrderIndex)
                    .Select(barGraphLimitView => barGraphLimitView.GetBarGraphLimit()).ToArray();
                Result = barGraphLimits;
                HasResult = true;
            }
            finally
            {
                m_SkipUpdateResult = false;
            }
        }

        protected override void OnDisposing()
        {
            // Releases the collection subscription, so later collection changes no longer rebuild
            // the result.
            m_Subscriptions?.Dispose();
            m_Subscriptions = null;
            base.OnDisposing();
        }

        #endregion
    }
}
