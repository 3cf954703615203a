/*
 * Keeps an editable list of state mapping views in step with a mapping set, and rebuilds and
 * revalidates that set whenever a view, the list or the mapping type changes. Each view's change
 * notifications and the collection's add and remove events go to one handler path that ends in
 * UpdateResult. UpdateResult orders the views by OrderIndex, turns them back into a mapping set,
 * and publishes it as Result only if no view reports an error and neither the derived class's
 * check nor the optional extra check fails. The Add, Remove, MoveUp and MoveDown commands act on
 * the views marked IsSelected and then choose which item to select or scroll to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using JetBrains.Annotations;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.Core.Gettext.SH;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    ///     Represents a base logic for validation of types such as Array of state mappings.
    /// </summary>
    /// <typeparam name="TMappings">A <see cref="StateMappings{TValue}" /> derivative class.</typeparam>
    /// <typeparam name="TMapping">An <see cref="IStateMapping" /> implementation class.</typeparam>
    /// <typeparam name="TMappingView">An <see cref="StateMappingViewBase{T}" /> derivative class.</typeparam>
    [PublicAPI]
    public abstract class StateMappingsDialogBase<TMappings, TMapping, TMappingView> :
        DialogLogicBase<TMappings>,
        ILocallyCommandable
        where TMappings : StateMappings<TMapping>, new()
        where TMapping : class, IStateMapping, new()
        where TMappingView : StateMappingViewBase<TMapping>, new()
    {
        #region Private Fields

        private StateMappingType m_MappingType;
        private IEnumerable<StateMappingType> m_MappingTypes;
        private IEnumerable<TypeNumberRangeInfo> m_TypeRanges;
        /// <summary>
        /// Re-entry guard for UpdateResult: while it runs, the property changes it makes, or that
        /// ValidateStateMappings makes on views, can call UpdateResult again, and those nested
        /// calls return at once.
        /// </summary>
        private volatile bool m_SkipUpdateResult;

        #endregion

        #region Protected Fields

        /// <summary>
        /// Optional check run after ValidateStateMappings; a null delegate skips it, a Warning
        /// level result only sets WarningMessage, and an Error level result clears Result.
        /// </summary>
        protected Func<TMappings, ValidationResult> m_ExtraValidationMethod;
        protected TMappingView m_SelectedItem;
        protected bool m_SelectedItemDetailVisibility;
        private object m_ScrollIntoView;
        private bool m_IsDefaultStateVisible;
        private bool m_IsUnknownValueVisible;
        private bool m_IsMappingTypeVisible;
        protected string m_HintMessage;
        protected string m_WarningMessage;
        protected string m_ErrorMessage;

        /// <summary>
        /// Holds the collection add/remove subscription and the MappingType subscription made in
        /// the constructor; OnDisposing disposes it and sets it to null.
        /// </summary>
        protected CompoundDisposable<IDisposable> m_Subscription = new CompoundDisposable<IDisposable>();
        /// <summary>
        /// The same delegate instance is used for every += and -=, so StateMappings_Removed
        /// detaches exactly the handler that was attached.
        /// </summary>
        protected PropertyChangedEventHandler m_StateMappingViewPropertyChangedHandler;

        #endregion

        #region Public Properties

        public StateMappingType MappingType
        {
            get => m_MappingType;
            set => DoPropertyChange(ref m_MappingType, nameof(MappingType), value);
        }

        public IEnumerable<StateMappingType> MappingTypes
        {
            get => m_MappingTypes;
            private set => DoPropertyChange(ref m_MappingTypes, nameof(MappingTypes), value);
        }

        public ObservableCollectionImpl<TMappingView> StateMappings { get; private set; }

        /// <summary>
        /// Computed on each read, so OnCurrentItemPropertyChanged raises its change notification by
        /// hand whenever a view's IsUnknownValue changes.
        /// </summary>
        public bool IsAnyStateUnknown => StateMappings.Any(stateMapping => stateMapping.IsUnknownValue);

        public IEnumerable<TypeNumberRangeInfo> TypeRanges
        {
            get => m_TypeRanges;
            private set => DoPropertyChange(ref m_TypeRanges, nameof(TypeRanges), value);
        }

        public TMappingView SelectedItem
        {
            get => m_SelectedItem;
            set => DoPropertyChange(ref m_SelectedItem, nameof(SelectedItem), value);
        }

        public bool SelectedItemDetailVisibility
        {
            get => m_SelectedItemDetailVisibility;
            set => DoPropertyChange(ref m_SelectedItemDetailVisibility, nameof(SelectedItemDetailVisibility), value);
        }

        public object ScrollIntoView
        {
            get => m_ScrollIntoView;
            // Any non-null value is set and then immediately reset to null, so the field never
            // keeps the item after the call; assigning null only performs the reset.
            set
            {
                if (value is not null)
                {
                    DoPropertyChange(ref m_ScrollIntoView, nameof(ScrollIntoView), value);
                }

                DoPropertyChange(ref m_ScrollIntoView, nameof(ScrollIntoView), null);
            }
        }

        public bool IsDefaultStateVisible
        {
            get => m_IsDefaultStateVisible;
            private set => DoPropertyChange(ref m_IsDefaultStateVisible, nameof(IsDefaultStateVisible), value);
        }

        public bool IsUnknownValueVisible
        {
            get => m_IsUnknownValueVisible;
            private set => DoPropertyChange(ref m_IsUnknownValueVisible, nameof(IsUnknownValueVisible), value);
        }

        /// <summary>
        /// Whether the dialog offers the choice of <see cref="MappingType"/> among <see cref="MappingTypes"/>.
        /// </summary>
        public bool IsMappingTypeVisible
        {
            get => m_IsMappingTypeVisible;
            private set => DoPropertyChange(ref m_IsMappingTypeVisible, nameof(IsMappingTypeVisible), value);
        }

        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
        }

        public string WarningMessage
        {
            get => m_WarningMessage;
            set => DoPropertyChange(ref m_WarningMessage, nameof(WarningMessage), value);
        }

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set
            {
                DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);

                // Makes the command framework re-query CanRemove, CanMoveUp and CanMoveDown each
                // time validation publishes or clears an error.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        #region Constuction and Initialization

        private StateMappingsDialogBase()
        {
        }

        /// <summary>
        /// (written from its caller, StateMappingsDialog, and the members below): the dialog
        /// edits a view per mapping of <paramref name="stateMappings"/> under its mapping type; each
        /// view's changes revalidate the set, as do added and removed views and a new mapping type.
        /// The mapping-type choice shows unless <paramref name="isMappingTypeVisible"/> is false
        /// (159's TPG dialogs, which offer one type).
        /// </summary>
        protected StateMappingsDialogBase(TMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges,
            IEnumerable<StateMappingType> mappingTypes, Func<TMappings, ValidationResult> extraValidationMethod,
            bool isDefaultStateVisible, bool isUnknownValueVisible, bool isMappingTypeVisible = true)
        {
            m_TypeRanges = typeRanges;
            m_MappingTypes = mappingTypes;
            m_ExtraValidationMethod = extraValidationMethod;
            m_IsDefaultStateVisible = isDefaultStateVisible;
            m_IsUnknownValueVisible = isUnknownValueVisible;
            m_IsMappingTypeVisible = isMappingTypeVisible;
            // A null mapping set takes the first offered type, or the enum default when
            // mappingTypes is empty.
            m_MappingType = stateMappings?.MappingType ?? mappingTypes.FirstOrDefault();
            m_StateMappingViewPropertyChangedHandler = StateMappingView_PropertyChanged;

            StateMappings = new ObservableCollectionImpl<TMappingView>();
            // Views built here are wired by hand because the collection handler is subscribed only
            // afterwards, so loading them does not run UpdateResult once per item.
            foreach (var stateMappingView in GetStateMappingViews(stateMappings) ?? Enumerable.Empty<TMappingView>())
            {
                stateMappingView.PropertyChanged += m_StateMappingViewPropertyChangedHandler;
                StateMappings.Add(stateMappingView);
            }

            m_Subscription.Add(StateMappings.AddCollectionChangedHandler<TMappingView>(StateMappings_Added, StateMappings_Removed));
            m_Subscription.Add(this.AddPropertyChangedHandler(StateMappingsDialogLogic_MappingTypeChanged, nameof(MappingType)));

            InitializeCommands();
            // One validation pass after the views, subscriptions and commands exist, so Result and
            // the messages reflect the initial set.
            UpdateResult();
        }

        #endregion

        #region

        /// <summary>
        /// Central handler for every view's PropertyChanged. Property changes that matter fall
        /// through to UpdateResult, and display-only ones return early.
        /// </summary>
        protected virtual void OnCurrentItemPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            if (s is not TMappingView currentItem)
            {
                return;
            }

            switch (e.PropertyName)
            {
                // Setting one view as default clears the flag on every other view, so at most one
                // default remains; setting it to false matches no case and just revalidates.
                case nameof(StateMappingViewBase<TMapping>.IsDefaultState) when currentItem.IsDefaultState:
                {
                    foreach (var stateMapping in StateMappings)
                    {
                        if (stateMapping != currentItem)
                        {
                            stateMapping.IsDefaultState = false;
                        }
                    }

                    break;
                }
                case nameof(StateMappingViewBase<TMapping>.IsUnknownValue):
                {
                    // An unknown value is allowed only as the default state, so marking one forces
                    // IsDefaultState, which in turn clears the flag on the other views through the
                    // case above.
                    if (currentItem.IsUnknownValue)
                    {
                        currentItem.IsDefaultState = true;
                    }

                    RaisePropertyChanged(nameof(IsAnyStateUnknown));
                    break;
                }
                case nameof(StateMappingViewBase<TMapping>.IsValueVisible):
                case nameof(StateMappingViewBase<TMapping>.IsTextVisible):
                case nameof(StateMappingViewBase<TMapping>.IsMaskVisible):
                case nameof(StateMappingViewBase<TMapping>.DisplayValue):
                // Views receive MappingType in a loop from
                // StateMappingsDialogLogic_MappingTypeChanged, which revalidates once at the end,
                // so each view's own notification is ignored here.
                case nameof(MappingType):
                    return;
            }

            UpdateResult();
        }

        /// <summary>
        /// Builds a fresh mapping set under the dialog's current MappingType; a null sequence
        /// yields null rather than an empty set.
        /// </summary>
        protected virtual TMappings GetStateMappings(IEnumerable<TMapping> mappings)
        {
            if (mappings is null)
            {
                return null;
            }

            var stateMappings = new TMappings();

            stateMappings.InitializeStateMappings(MappingType, mappings);

            return stateMappings;
        }

        /// <summary>
        /// Creates one view per mapping, in set order, with its position as the starting index; a
        /// null set yields null, which the constructor treats as empty.
        /// </summary>
        protected virtual IEnumerable<TMappingView> GetStateMappingViews(TMappings stateMappings)
        {
            if (stateMappings is null)
            {
                return null;
            }

            return stateMappings.Select((mapping, index) =>
            {
                var existingStateMapping = new TMappingView();

                existingStateMapping.InitializeView(mapping, stateMappings.MappingType, index++,
                    IsUnknownValueVisible);

                return existingStateMapping;
            }).ToArray();
        }

        /// <summary>
        /// Add can always run; the other three commands are enabled only when their Can methods
        /// allow it.
        /// </summary>
        protected virtual void InitializeCommands()
        {
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<object>(StateMappingsDialogCommands.Add, Add, x => true),
                new RoutedCommandModel<object>(StateMappingsDialogCommands.Remove, Remove, CanRemove),
                new RoutedCommandModel<object>(StateMappingsDialogCommands.MoveUp, MoveUp, CanMoveUp),
                new RoutedCommandModel<object>(StateMappingsDialogCommands.MoveDown, MoveDown, CanMoveDown)
            });
        }

        #endregion

        #region Common methods

        /// <summary>
        /// Returns one more than the highest comparable value among views not marked unknown: with
        /// values 3 and 7 it returns 8; with no such views it returns 0, and at decimal.MaxValue it
        /// stays there instead of overflowing.
        /// </summary>
        public decimal GetNextValue()
        {
            var stateMappingView =
                StateMappings
                    .Where(stateMappingView => !stateMappingView.IsUnknownValue)
                    .OrderByDescending(sm => sm.GetComparableValue())
                    .FirstOrDefault();

            if (stateMappingView is null)
            {
                return 0;
            }

            var nextValue = stateMappingView.GetComparableValue();

            if (nextValue < decimal.MaxValue)
            {
                ++nextValue;
            }

            return nextValue;
        }

        #endregion

        #region

        /// <summary>
        /// Recomputes detail visibility, messages, Result and HasResult from the current views.
        /// Messages are cleared first so that only the current pass's outcome remains.
        /// </summary>
        protected void UpdateResult()
        {
            if (m_SkipUpdateResult)
            {
                return;
            }

            m_SkipUpdateResult = true;

            try
            {
                // The detail panel shows only when exactly one view is selected.
                SelectedItemDetailVisibility = StateMappings.Where(i => i.IsSelected).Count() == 1;

                // The set is built from the views ordered by OrderIndex, not by their position in
                // the collection.
                var mappings = GetStateMappings(StateMappings.OrderBy(m => m.OrderIndex).Select(m => m.GetStateMapping()));

                ErrorMessage = null;
                WarningMessage = null;
                HintMessage = null;

                // Only the first view with an error is reported, and its index is its position in
                // the collection; Result becomes null so no invalid set is returned.
                if (StateMappings.FirstOrDefault(mapping => mapping.ErrorMessage is not null) is { } firstInvalidMapping)
                {
                    ErrorMessage = SH.Format(GT._("Mapping with index {0}: {1}"), StateMappings.IndexOf(firstInvalidMapping),
                        firstInvalidMapping.ErrorMessage);
                    HasResult = false;
                    Result = null;
                }
                else
                {
                    if (IsAnyStateUnknown)
                    {
                        HintMessage = GT._("The Unknown Value setting can be used only to define the Default State.");
                    }

                    // Result is published before ValidateStateMappings runs, so the derived check
                    // can see it and withdraw it by clearing HasResult.
                    Result = mappings;
                    HasResult = true;

                    ValidateStateMappings(mappings);

                    // The extra check runs only when the derived validation left HasResult true
                    // and only reports results at Warning level or above.
                    if (HasResult && m_ExtraValidationMethod is not null &&
                        m_ExtraValidationMethod(mappings) is { } validationResult &&
                        validationResult.Level >= ValidationResult.Levels.Warning)
                    {
                        if (validationResult.Level >= ValidationResult.Levels.Error)
                        {
                            ErrorMessage = validationResult.Message;
                            Result = null;
                            HasResult = false;
                        }
                        else
                        {
                            WarningMessage = validationResult.Message;
                        }
                    }
                }
            }
            finally
            {
               m_SkipUpdateResult = false;
            }
        }

        /// <summary>
        /// A value must pass every range; with an empty range list any value passes.
        /// </summary>
        protected virtual bool CheckValueIsWithinRanges(decimal value) => m_TypeRanges.All(info => info.CheckValueIsWithinRange(value));

        /// <summary>
        /// Derived dialogs add their own checks here and may set ErrorMessage, HasResult and
        /// Result.
        /// </summary>
        protected abstract void ValidateStateMappings(TMappings stateMappings);

        #endregion

        #region

        /// <summary>
        /// Subscriptions are disposed first so the view disposals that follow run no handlers;
        /// views are disposed from a copy of the list.
        /// </summary>
        protected override void OnDisposing()
        {
            if (m_Subscription is not null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }

            foreach (var stateMappingView in StateMappings?.ToArray() ?? Array.Empty<TMappingView>())
            {
                stateMappingView.Dispose();
            }

            base.OnDisposing();
        }

        #endregion

        #region Events

        private void StateMappingView_PropertyChanged(object sender, PropertyChangedEventArgs e) => OnCurrentItemPropertyChanged(sender, e);

        #endregion

        #region

        /// <summary>
        /// Attaches the shared handler before revalidating, so later edits to the new view also
        /// trigger UpdateResult.
        /// </summary>
        private void StateMappings_Added(TMappingView added)
        {
            added.PropertyChanged += m_StateMappingViewPropertyChangedHandler;

            UpdateResult();
        }

        private void StateMappings_Removed(TMappingView removed)
        {
            removed.PropertyChanged -= m_StateMappingViewPropertyChangedHandler;

            UpdateResult();
        }

        /// <summary>
        /// Pushes the new type to every view and then validates once for the whole change.
        /// </summary>
        private void StateMappingsDialogLogic_MappingTypeChanged(StateMappingsDialogBase<TMappings, TMapping, TMappingView> x)
        {
            foreach (var stateMappingView in StateMappings)
            {
                stateMappingView.MappingType = MappingType;
            }

            UpdateResult();
        }

        #endregion

        #region

        /// <summary>
        /// Appends a new mapping after the highest OrderIndex, with the next free value, and makes
        /// it the only selected item.
        /// </summary>
        private void Add(object x)
        {
            var nextValue = GetNextValue();

            // A next value outside the type ranges falls back to 0, for example when the highest
            // value already sits at a range's upper bound.
            if (!CheckValueIsWithinRanges(nextValue))
            {
                nextValue = 0;
            }

            // The new OrderIndex is the largest existing one plus one: with indexes 0, 1 and 4 it
            // is 5; with an empty list the null result becomes 0.
            var newOrderIndex = (StateMappings.OrderBy(m => m.OrderIndex).LastOrDefault()?.OrderIndex + 1) ?? 0;

            foreach (var item in StateMappings.Where(i => i.IsSelected).ToList())
            {
                item.IsSelected = false;
            }

            var stateMapping = new TMapping();

            stateMapping.Initialize(nextValue, nextValue.ToString());

            var newStateMappingView = new TMappingView();

            newStateMappingView.InitializeView(stateMapping, MappingType, newOrderIndex, IsUnknownValueVisible);

            StateMappings.Add(newStateMappingView);

            SelectedItem = newStateMappingView;

            ScrollIntoView = newStateMappingView;

            newStateMappingView.IsSelected = true;
        }

        /// <summary>
        /// Removes every selected view and selects the next remaining item; CanRemove guarantees a
        /// selection, so First cannot throw when the command runs through its check.
        /// </summary>
        private void Remove(object x)
        {
            var firstRemovedItemIndex = 0;

            var selectedItems = StateMappings.Where(i => i.IsSelected).ToArray();

            firstRemovedItemIndex = selectedItems.OrderBy(i => i.OrderIndex).First().OrderIndex;

            StateMappings.RemoveRange(selectedItems);

            // Picks the remaining item with the lowest OrderIndex not below the first removed one,
            // or else the last item: with remaining indexes 0, 3 and 4 after removing 1, it picks
            // 3; if only 0 remains, it falls back to 0.
            var firstItem = StateMappings
                               .Where(i => i.OrderIndex >= firstRemovedItemIndex)
                               .OrderBy(i => i.OrderIndex).FirstOrDefault() ??
                           StateMappings.OrderBy(i => i.OrderIndex).LastOrDefault();

            SelectedItem = firstItem;

            ScrollIntoView = firstItem;
        }

        private bool CanRemove(object x) => StateMappings.Any(i => i.IsSelected);

        /// <summary>
        /// After the move, the view scrolls to the topmost selected item, so the whole moved block
        /// is brought into view from its upper end.
        /// </summary>
        private void MoveUp(object x)
        {
            var selectedItems = StateMappings.Where(i => i.IsSelected).ToList();

            selectedItems.MoveUp(StateMappings);

            ScrollIntoView = selectedItems.OrderBy(i => i.OrderIndex).FirstOrDefault();
        }

        /// <summary>
        /// Moving up needs at least one selected item, and every selected item must be able to
        /// move; one item at the top blocks the whole selection.
        /// </summary>
        private bool CanMoveUp(object x)
        {
            if (StateMappings.Any(i => i.IsSelected))
            {
                return StateMappings.Where(i => i.IsSelected).All(i => i.CanMoveUp(StateMappings));
            }

            return false;
        }

        /// <summary>
        /// Mirrors MoveUp and scrolls to the bottommost selected item after the move.
        /// </summary>
        private void MoveDown(object x)
        {
            var selectedItems = StateMappings.Where(i => i.IsSelected).ToList();

            selectedItems.MoveDown(StateMappings);

            ScrollIntoView = selectedItems.OrderByDescending(i => i.OrderIndex).FirstOrDefault();
        }

        /// <summary>
        /// Same rule as CanMoveUp: a single selected item that cannot move down disables the
        /// command for all.
        /// </summary>
        private bool CanMoveDown(object x)
        {
            if (StateMappings.Any(i => i.IsSelected))
            {
                return StateMappings.Where(i => i.IsSelected).All(i => i.CanMoveDown(StateMappings));
            }

            return false;
        }

        #endregion
    }
}
