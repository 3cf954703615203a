/*
 * Runs a dialog in which the user picks a library element (a variable, a type, or any element
 * passing a filter) from a code unit's list, shown in a data grid. The static factories build an
 * inner selector through SelectorViewFactory, wrap it in a view selector and subscribe to its
 * property changes. A selection change re-runs UpdateResult, which passes the chosen element
 * through the caller's validator to set Result, HasResult and ErrorMessage. GetColumns rebuilds
 * the grid columns on each call, and OnDisposing releases the subscriptions, the columns and both
 * selectors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Represents a dialog logic used for selecting a library element.
    /// </summary>
    public class LibraryElementSelectorDialog : DialogLogicBase<LibraryElement>, IColumnProvider
    {
        /// <summary>
        /// Key under which GetColumns loads the stored grid settings from DataGridSettingsManager.
        /// </summary>
        public const string DataGridSessionKey = "LibraryElementSelectorDialog";

        /// <summary>
        /// Validator that returns (valid, message); UpdateResult calls it on every run, with null
        /// when nothing is selected.
        /// </summary>
        private Func<LibraryElement, Tuple<bool, string>> m_TypeValid;

        /// <summary>
        /// Groups the four property-changed handlers attached in Create, so OnDisposing can remove
        /// them all with one Dispose.
        /// </summary>
        private IDisposable m_Subscription;

        /// <summary>
        /// View-wrapped form of m_InnerSelector; all the dialog's properties read and write through
        /// this one, but both are disposed separately.
        /// </summary>
        private ISelectorView<LibraryElementView> m_Selector;
        private ISelectorView<LibraryElement> m_InnerSelector;
        private bool m_TextSelectedAll;
        private string m_ErrorMessage;
        private bool m_ShowStatus;

        private bool m_FilterVisibility;
        private DataGridSelectionMode m_DataSelectionMode;

        private DataGridSession m_DataGridSession;

        private IDisposable m_ColumnDisposeCallback;
        private List<ResourceColumnDataGridRules> m_ColumnRules;

        public LibraryElementView SelectedItem
        {
            get => m_Selector.SelectedItem as LibraryElementView;

            set
            {
                // After disposal the setters do nothing, so the disposed selector is never
                // touched.
                if (IsDisposed)
                    return;

                m_Selector.SelectedItem = value;
                // Assigning the selector's SelectedItem also fires its handler, which calls
                // UpdateResult; when this setter runs inside UpdateResult, the m_SkipUpdateResult
                // guard stops the nested call.
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Multi-selection is read from each view's IsSelected flag, but only over the filtered
        /// list, so marked items hidden by the current filter are left out.
        /// </summary>
        public IEnumerable<LibraryElement> SelectedItems => m_Selector.FilteredItems.Where(i => i.IsSelected)
            .Select(i => i.WrappedItem.Element);

        public IEnumerable<LibraryElementView> FilteredItems => m_Selector.FilteredItems;

        public string Text
        {
            get => m_Selector.Text;

            set
            {
                if (IsDisposed)
                    return;

                m_Selector.Text = value;
                // Passing true makes UpdateResult select the item whose versionless full name
                // equals the typed text.
                UpdateResult(true);
            }
        }

        public string FilterText
        {
            get => m_Selector.FilterText;

            set
            {
                if (IsDisposed)
                    return;

                m_Selector.FilterText = value;
                UpdateResult(true);
            }
        }

        public bool TextSelectedAll
        {
            get => m_TextSelectedAll;

            set => DoPropertyChange(ref m_TextSelectedAll, nameof(TextSelectedAll), value);
        }

        public string ErrorMessage
        {
            get => m_ErrorMessage;

            private set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
        }

        public bool ShowStatus
        {
            get => m_ShowStatus;

            private set => DoPropertyChange(ref m_ShowStatus, nameof(ShowStatus), value);
        }

        public bool FilterVisibility => m_FilterVisibility;

        public DataGridSelectionMode DataSelectionMode => m_DataSelectionMode;

        /// <summary>
        /// Builds the text the selector matches against: full name "A" with display name "B" gives
        /// "A B", while a blank display name gives just "A".
        /// </summary>
        private static string ItemToComparableString(LibraryElement libraryElement)
        {
            var fullName = libraryElement.GetFullNameNoVersion();
            var displayName = libraryElement.GetDisplayName();

            if (!string.IsNullOrWhiteSpace(displayName))
                return fullName + " " + displayName;

            return fullName;
        }

        public static IDialogLogic<LibraryElement> CreateVariable(Item codeUnit, Func<LibraryElement, bool> filter)
        {
            // Default validator: valid only when an element is selected, otherwise the localized
            // "No selected item." message.
            return CreateVariable(codeUnit, filter, x => Tuple.Create(x != null, (x != null ? string.Empty : GT._("No selected item."))));
        }

        public static IDialogLogic<LibraryElement> CreateVariable(Item codeUnit, Func<LibraryElement, bool> filter,
            Func<LibraryElement, Tuple<bool, string>> validator, bool filterVisibility = true,
            DataGridSelectionMode selectionMode = DataGridSelectionMode.Extended)
        {
            // Narrows the caller's filter to Variable instances; the cast succeeds because the
            // private Create always builds this class. ShowStatus is cleared here, before any
            // GetColumns call, so the Status column is left out.
            var dialog = Create(SelectorViewFactory.CreateLibraryElement(codeUnit, x => x is Variable && filter(x)).Value, validator, filterVisibility, selectionMode) as LibraryElementSelectorDialog;
            dialog.ShowStatus = false;

            return dialog;
        }

        public static IDialogLogic<LibraryElement> CreateType(Item codeUnit, Func<LibraryElement, Tuple<bool, string>> validator, bool filterVisibility = true,
            DataGridSelectionMode selectionMode = DataGridSelectionMode.Extended)
        {
            // Offers only named, non-generic types.
            return Create(SelectorViewFactory.CreateLibraryElement(codeUnit, t => t is RALROVO.SharkPLC.Compiler.STLib.Type type && !type.Unnamed && !(type is GenericType)).Value, validator, filterVisibility, selectionMode);
        }

        public static IDialogLogic<LibraryElement> Create(Item codeUnit, Func<LibraryElement, bool> filter, Func<LibraryElement, Tuple<bool, string>> validator, 
            bool filterVisibility = true, DataGridSelectionMode selectionMode = DataGridSelectionMode.Extended)
        {
            return Create(SelectorViewFactory.CreateLibraryElement(codeUnit, filter, ItemToComparableString).Value, validator, filterVisibility, selectionMode);
        }

        private static IDialogLogic<LibraryElement> Create(ISelectorView<LibraryElement> selector, Func<LibraryElement, Tuple<bool, string>> typeValid, 
            bool filterVisibility, DataGridSelectionMode selectionMode)
        {
            // The object initializer writes the fields directly, so no change notifications are
            // raised while the dialog is built.
            var dialog = new LibraryElementSelectorDialog
            {
                m_ShowStatus = true,
                m_TypeValid = typeValid,
                m_InnerSelector = selector,
                m_Selector = selector.ToViewSelector().Value,
                m_FilterVisibility = filterVisibility,
                m_DataSelectionMode = selectionMode,
            };

            // A SelectedItem change re-runs validation without altering the selection. Text,
            // FilterText and FilteredItems changes are raised again under the dialog's own
            // property names, so bindings on the dialog refresh.
            dialog.m_Subscription = CompoundDisposable.Create(
                dialog.m_Selector.AddPropertyChangedHandler(_ => dialog.UpdateResult(), nameof(ISelectorView<LibraryElement>.SelectedItem)),
                dialog.m_Selector.AddPropertyChangedHandler(_ => dialog.RaisePropertyChanged(nameof(Text)), nameof(Text)),
                dialog.m_Selector.AddPropertyChangedHandler(_ => dialog.RaisePropertyChanged(nameof(FilterText)), nameof(FilterText)),
                dialog.m_Selector.AddPropertyChangedHandler(_ => dialog.RaisePropertyChanged(nameof(FilteredItems)), nameof(FilteredItems)));

            return dialog;
        }

        private LibraryElementSelectorDialog()
        {
        }

        /// <summary>
        /// Re-entrancy guard: UpdateResult assigns SelectedItem, which fires the selector handler
        /// that calls UpdateResult again; the flag makes that nested call return at once.
        /// </summary>
        private volatile bool m_SkipUpdateResult;

        private void UpdateResult(bool fixSelection = false)
        {
            if (m_SkipUpdateResult)
                return;

            m_SkipUpdateResult = true;
            // HasResult is cleared first and is set again only after validation below.
            HasResult = false;

            if (fixSelection)
            {
                // The match ignores case: text "abc" selects a view whose FullNameNoVersion is
                // "ABC" and marks it IsSelected, so SelectedItems includes it. With no match the
                // selection is cleared, and the validator then receives null.
                if (FilteredItems.Any(view => string.Equals(view.FullNameNoVersion, Text, StringComparison.InvariantCultureIgnoreCase)))
                {
                    SelectedItem = FilteredItems.FirstOrDefault(view => string.Equals(view.FullNameNoVersion, Text,
                        StringComparison.InvariantCultureIgnoreCase));
                    if (SelectedItem != null)
                        SelectedItem.IsSelected = true;
                }
                else
                    SelectedItem = null;
            }

            var libraryElement = SelectedItem?.WrappedItem?.Element;
            var validateResult = this.m_TypeValid(libraryElement);

            // Result is set even when validation fails; HasResult alone says whether it is
            // acceptable.
            Result = libraryElement;

            if (validateResult.Item1)
                ErrorMessage = null;
            else
                ErrorMessage = validateResult.Item2;

            HasResult = validateResult.Item1;
            m_SkipUpdateResult = false;
        }

        /// <summary>
        /// Handlers are removed before the selectors are disposed, so selector changes during
        /// teardown no longer reach this dialog.
        /// </summary>
        protected override void OnDisposing()
        {
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }

            CleanupColumns();

            if (m_InnerSelector is IDisposable)
                (m_InnerSelector as IDisposable).Dispose();

            if (m_Selector is IDisposable)
                (m_Selector as IDisposable).Dispose();
        }

        #region IColumnProvider Members

        /// <summary>
        /// Each call discards the previous session and columns before building new ones. It returns
        /// only the DataGridColumn part of each (column, disposable) pair the session creates.
        /// </summary>
        public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
        {
            CleanupColumns();

            InitializeColumnRules();
            m_DataGridSession = new DataGridSession(DataGridSettingsManager.Current.GetSettings(DataGridSessionKey), view, true);

            // When columns leave the bindable collection, the resource paired with each one is
            // disposed.
            NotifyCollectionChangedEventHandler hnd = (sender, args) =>
            {
                if (args.OldItems != null)
                    foreach (Tuple<DataGridColumn, IDisposable> disposable in args.OldItems)
                        disposable.Item2?.Dispose();
            };

            // One column per rule, created by the session, with TranslateDataItem mapping each row
            // object.
            var columns = m_ColumnRules.AsBindable().Select(rule => m_DataGridSession.CreateColumn(rule, TranslateDataItem));
            columns.CollectionChanged += hnd;
            // Run by CleanupColumns: detaches the handler and disposes the bindable projection, so
            // a later GetColumns starts fresh.
            m_ColumnDisposeCallback = new ActionDisposable(() =>
            {
                if (columns != null)
                {
                    columns.CollectionChanged -= hnd;
                    columns.Dispose();
                }

                hnd = null;
                columns = null;
            });

            return columns.Select(col => col.Item1).AsObservable(false);
        }

        private Tuple<object, IViewModel> TranslateDataItem(object dataItem)
        {
            // Rows must be LibraryElementView, or the cast throws; the wrapped item serves as the
            // data and the view as the view-model.
            return Tuple.Create<object, IViewModel>(((LibraryElementView)dataItem).WrappedItem, (LibraryElementView)dataItem);
        }

        private void InitializeColumnRules()
        {
            // Five fixed columns, each keyed on the LibraryElementView property it shows; Status
            // becomes the sixth only when ShowStatus is true.
            m_ColumnRules = new List<ResourceColumnDataGridRules>()
            {
                new ResourceColumnDataGridRules("LibraryElementSelector_Name") {ComparisonKey = Tuple.Create(nameof(LibraryElementView.Name))},
                new ResourceColumnDataGridRules("LibraryElementSelector_Namespace") {ComparisonKey = Tuple.Create(nameof(LibraryElementView.Namespace))},
                new ResourceColumnDataGridRules("LibraryElementSelector_Version") {ComparisonKey = Tuple.Create(nameof(LibraryElementView.Version))},
                new ResourceColumnDataGridRules("LibraryElementSelector_Module") {ComparisonKey = Tuple.Create(nameof(LibraryElementView.Module))},
                new ResourceColumnDataGridRules("LibraryElementSelector_DisplayName") {ComparisonKey = Tuple.Create(nameof(LibraryElementView.DisplayName))},
            };

            if (ShowStatus)
                m_ColumnRules.Add(new ResourceColumnDataGridRules("LibraryElementSelector_Status") { ComparisonKey = Tuple.Create(nameof(LibraryElementView.Status)) });
        }

        /// <summary>
        /// Can be called repeatedly, because each field is nulled after disposal; GetColumns and
        /// OnDisposing both call it.
        /// </summary>
        private void CleanupColumns()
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
        }
        #endregion
    }
}
