using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// FBD field selector dialog.
    /// </summary>
    public class FbdFieldSelectorDialog : DialogLogicBase<FieldDefinition>
    {
        /// <summary>
        /// Type validator.
        /// </summary>
        private Func<FieldDefinition, Tuple<bool, string>> m_TypeValid;

        /// <summary>
        /// The subscription token.
        /// </summary>
        private IDisposable m_Subscription;

        /// <summary>
        /// Field definitions (wrapped).
        /// </summary>
        private ISelectorView<FieldDefinitionView> m_Selector;

        /// <summary>
        /// Field definitions (inner).
        /// </summary>
        private ISelectorView<FieldDefinition> m_InnerSelector;

        /// <summary>
        /// Selects the whole text when the window appears.
        /// </summary>
        private bool m_TextSelectedAll;

        /// <summary>
        /// Error message.
        /// </summary>
        private string m_ErrorMessage;

        /// <summary>
        /// State of the katalog filter textbox.
        /// </summary>
        private bool m_FilterVisibility;

        /// <summary>
        /// Datagrid selection mode property.
        /// </summary>
        private DataGridSelectionMode m_DataSelectionMode;

        /// <summary>
        /// True while the result is being updated.
        /// </summary>
        private volatile bool m_SkipUpdateResult;

        /// <summary>
        /// Gets selected item.
        /// </summary>
        /// <value>
        /// Selected item.
        /// </value>
        public FieldDefinitionView SelectedItem
        {
            get { return this.m_Selector.SelectedItem as FieldDefinitionView; }
            set
            {
                // Setters do nothing after disposal, because the selectors may already be
                // disposed.
                if (this.IsDisposed)
                {
                    return;
                }

                this.m_Selector.SelectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Gets selected items.
        /// </summary>
        /// <value>
        /// Collection of selected item.
        /// </value>
        public IEnumerable<FieldDefinition> SelectedItems
        {
            get
            {
                // Returns only the checked items that are currently filtered in, unwrapped to
                // their field definitions; checked items that have been filtered out are dropped.
                return m_Selector
                    .FilteredItems
                    .Where(i => i.IsSelected)
                    .Select(i => i.WrappedItem);
            }
        }

        /// <summary>
        /// Field definitions.
        /// </summary>
        public IEnumerable<FieldDefinitionView> FilteredItems
        {
            get
            {
                return this.m_Selector.FilteredItems;
            }
        }

        /// <summary>
        /// Selected value.
        /// </summary>
        public string Text
        {
            get
            {
                return this.m_Selector.Text;
            }

            set
            {
                if (this.IsDisposed)
                {
                    return;
                }

                this.m_Selector.Text = value;
                // Editing the text re-matches the selection by name.
                this.UpdateResult(true);
            }
        }

        /// <summary>
        /// Filter text property.
        /// </summary>
        public string FilterText
        {
            get
            {
                return this.m_Selector.FilterText;
            }

            set
            {
                if (this.IsDisposed)
                {
                    return;
                }

                this.m_Selector.FilterText = value;
                this.UpdateResult(true);
            }
        }

        /// <summary>
        /// Selects the whole text when the window appears in view.
        /// </summary>
        public bool TextSelectedAll
        {
            get
            {
                return m_TextSelectedAll;
            }

            set
            {
                DoPropertyChange(ref m_TextSelectedAll, "TextSelectedAll", value);
            }
        }

        /// <summary>
        /// Error message to show.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this.m_ErrorMessage;
            }

            private set
            {
                this.DoPropertyChange(ref this.m_ErrorMessage, "ErrorMessage", value);
            }
        }

        /// <summary>
        /// Katalog filter visibility state.
        /// </summary>
        public bool FilterVisibility
        {
            get
            {
                return m_FilterVisibility;
            }
        }

        /// <summary>
        /// Datagrid selection mode property getter.
        /// </summary>
        public DataGridSelectionMode DataSelectionMode
        {
            get
            {
                return m_DataSelectionMode;
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="FbdFieldSelectorDialog" /> class from being created.
        /// </summary>
        private FbdFieldSelectorDialog()
        {
        }

        /// <summary>
        /// Check match between text and items.
        /// </summary>
        /// <param name="fixSelection">When true, try to locate items according to the current selection</param>
        private void UpdateResult(bool fixSelection = false)
        {
            // Re-entrancy guard: setting SelectedItem below fires the selector's SelectedItem
            // handler, which calls this method again.
            if (this.m_SkipUpdateResult)
            {
                return;
            }

            this.m_SkipUpdateResult = true;

            // Cleared first so no stale result can be read while the selection is being
            // recomputed.
            this.HasResult = false;

            // if fixSelection is true, try to locate items according to the current selection...
            if (fixSelection)
            {
                // select the first ignoring case match
                if (this.FilteredItems.Any((view) =>
                    string.Equals(
                        view.Name,
                        this.Text,
                        StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Picks the first name match, ignoring case. With duplicate names only the
                    // first item is selected.
                    this.SelectedItem = this.FilteredItems.FirstOrDefault((view) =>
                        string.Equals(
                            view.Name,
                            this.Text,
                            StringComparison.InvariantCultureIgnoreCase));

                    // select the match given filter
                    if (this.SelectedItem != null)
                    {
                        this.SelectedItem.IsSelected = true;
                    }
                }
                else
                {
                    // no match
                    this.SelectedItem = null;
                }
            }

            // Use it from view or from parameter.
            FieldDefinition item = this.SelectedItem?.WrappedItem;

            // make type validation
            var validationResult = this.m_TypeValid(item);
            // Result is set even when validation fails; HasResult tells whether it can be used.
            this.Result = item;
            if (validationResult.Item1)
            {
                this.ErrorMessage = null;
            }
            else
            {
                this.ErrorMessage = validationResult.Item2;
            }

            this.HasResult = validationResult.Item1;
            this.m_SkipUpdateResult = false;
        }

        /// <summary>
        /// Dispose the dialog.
        /// </summary>
        protected override void OnDisposing()
        {
            // quite useless for this dialog, but contains the pattern
            if (this.m_Subscription != null)
            {
                this.m_Subscription.Dispose();
                this.m_Subscription = null;
            }

            if (this.m_InnerSelector is IDisposable)
            {
                (this.m_InnerSelector as IDisposable).Dispose();
            }

            if (this.m_Selector is IDisposable)
            {
                (this.m_Selector as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// Create fbd code item dialog.
        /// </summary>
        /// <param name="graph">Graph to discover.</param>
        /// <param name="filter">Filter function.</param>
        /// <param name="selectionMode">Datagrid selection mode.</param>
        /// <returns>Dialog instance to use.</returns>
        public static FbdFieldSelectorDialog CreateFieldDef(
            FbdGraph graph,
            Func<FieldDefinition, bool> filter,
            DataGridSelectionMode selectionMode = DataGridSelectionMode.Extended)
        {
            // Default validator: accepts any non-null selection, otherwise rejects it with a
            // translated message.
            return CreateFieldDef(graph, filter, x => Tuple.Create(x != null, x != null ? string.Empty : GT._("No selected item.")), true, selectionMode);
        }

        /// <summary>
        /// Create fbd code item dialog.
        /// </summary>
        /// <param name="graph">Graph to discover.</param>
        /// <param name="filter">Filter function.</param>
        /// <param name="validator">Validator function.</param>
        /// <param name="filterVisibility">Show filter textbox.</param>
        /// <param name="selectionMode">Datagrid selection mode.</param>
        /// <returns>Dialog instance to use.</returns>
        public static FbdFieldSelectorDialog CreateFieldDef(
            FbdGraph graph,
            Func<FieldDefinition, bool> filter,
            Func<FieldDefinition, Tuple<bool, string>> validator,
            bool filterVisibility = true,
            DataGridSelectionMode selectionMode = DataGridSelectionMode.Extended)
        {
            var fieldDefCollection = new SelectorView<FieldDefinition>(x => x.Name);
            // Call nodes and nodes without a field definition are skipped. Duplicates by name and
            // kind collapse to their first occurrence before the caller's filter runs.
            var data = graph.Nodes.Where(n => !n.GetIsCall()).Select(n => n.FieldDef).Where(def => def != null)
                .Distinct(FieldDefinitionNameKindComparer)
                .Where(def => filter(def));
            // The query is materialized once, so the list shown is a snapshot of the graph taken
            // when the dialog is created.
            fieldDefCollection.ItemsSource = data.ToList();

            return Create(fieldDefCollection, validator, filterVisibility, selectionMode) as FbdFieldSelectorDialog;
        }

        /// <summary>
        /// Gets the hash for field definition object.
        /// </summary>
        /// <param name="obj">The field definition.</param>
        /// <returns>Hash value</returns>
        private static int GetFieldDefHash(FieldDefinition obj)
        {
            // Uses the same two keys as CompareFieldDefs, so items that compare equal get equal
            // hashes.
            return obj.NameIdentifier.GetHashCode() ^ obj.Kind.GetHashCode();
        }

        /// <summary>
        /// Compares field definitions by name and field kind.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        private static bool CompareFieldDefs(FieldDefinition x, FieldDefinition y)
        {
            if (x == null || y == null)
            {
                // Two nulls compare equal; a null against a non-null does not.
                return (x == null) == (y == null);
            }

            if (x.Kind != y.Kind)
            {
                return false;
            }

            if (!Equals(x.NameIdentifier, y.NameIdentifier))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create field def dialog.
        /// </summary>
        /// <param name="selector">Selector object.</param>
        /// <param name="typeValid">Type validator.</param>
        /// <param name="filterVisibility">Filter visibility.</param>
        /// <param name="selectionMode">Datagrid selection mode.</param>
        /// <returns>Dialog instance.</returns>
        private static IDialogLogic<FieldDefinition> Create(
            ISelectorView<FieldDefinition> selector,
            Func<FieldDefinition, Tuple<bool, string>> typeValid,
            bool filterVisibility,
            DataGridSelectionMode selectionMode)
        {
            var dialog = new FbdFieldSelectorDialog();

            dialog.m_TypeValid = typeValid;
            dialog.m_InnerSelector = selector;
            // The wrapped selector shows FieldDefinitionView items and maps them back to
            // FieldDefinition through WrappedItem.
            dialog.m_Selector = ViewHelpers.Wrap(selector,
                (FieldDefinitionView x) => x.WrappedItem,
                x => new FieldDefinitionView(x));
            dialog.m_FilterVisibility = filterVisibility;
            dialog.m_DataSelectionMode = selectionMode;

            // These subscriptions forward selector changes to the dialog's properties and are
            // released in OnDisposing.
            dialog.m_Subscription = CompoundDisposable.Create(
                dialog.m_Selector.AddPropertyChangedHandler(
                    (sel) => dialog.UpdateResult(),
                    "SelectedItem"),

                // delegate send to Update name field
                dialog.m_Selector.AddPropertyChangedHandler((sel) => dialog.RaisePropertyChanged("Text"), "Text"),

                dialog.m_Selector.AddPropertyChangedHandler(
                    (sel) => dialog.RaisePropertyChanged("FilterText"),
                    "FilterText"),
                dialog.m_Selector.AddPropertyChangedHandler(
                    (sel) => dialog.RaisePropertyChanged("FilteredItems"),
                    "FilteredItems"));

            return dialog;
        }

        /// <summary>
        /// The field definition name/kind comparer instance.
        /// </summary>
        public static readonly IEqualityComparer<FieldDefinition> FieldDefinitionNameKindComparer =
            EqualityComparerFactory.Create<FieldDefinition>(CompareFieldDefs, GetFieldDefHash);
    }

    /// <summary>
    /// Field definition view item.
    /// </summary>
    public class FieldDefinitionView : ViewModelBase<FieldDefinition>, ISelectable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FieldDefinitionView"/> class.
        /// </summary>
        /// <param name="wrappedItem">The wrapped item.</param>
        public FieldDefinitionView(FieldDefinition wrappedItem)
            : base(wrappedItem)
        {
        }

        /// <summary>
        /// Gets item name.
        /// </summary>
        /// <value>
        /// Item name.
        /// </value>
        public string Name
        {
            get
            {
                return this.WrappedItem.Name;
            }
        }

        /// <summary>
        /// Gets definition kind.
        /// </summary>
        /// <value>
        /// Item definition kind.
        /// </value>
        public LocalDefinitionKind Kind
        {
            get
            {
                return this.WrappedItem.Kind;
            }
        }

        /// <summary>
        /// Gets item type.
        /// </summary>
        /// <value>
        /// Item type.
        /// </value>
        public LibraryElementReference Type
        {
            get
            {
                return this.WrappedItem.Type;
            }
        }

        /// <summary>
        /// Gets item type name.
        /// </summary>
        /// <value>
        /// Item type name.
        /// </value>
        public string TypeName
        {
            get
            {
                // An empty string is shown when the type is missing.
                return this.Type?.GetFullNamePlain() ?? string.Empty;
            }
        }
    }
}
