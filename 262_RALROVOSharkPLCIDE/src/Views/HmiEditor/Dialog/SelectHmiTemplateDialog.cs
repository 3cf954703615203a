using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.View;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor.Dialog
{
    /// <summary>
    /// A mutable list of chosen template references, plus the InsertIn flag. The dialog clears and
    /// refills one instance of it, and that same instance is exposed as Result.
    /// </summary>
    public class SelectHmiTemplateDialogResult: IList<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference>
    {
        #region Fields

        private readonly List<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference> m_Results;

        /// <summary>
        /// True when the chosen templates should be inserted into the current element. It only
        /// becomes true through the dialog when inserting is allowed.
        /// </summary>
        public bool InsertIn;

        #endregion


        #region Propeties

        /// <summary>
        /// Gets or sets the <see cref="ItemReference"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns></returns>
        public RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference this[int index] {
            get { return m_Results[index]; }
            set { m_Results[index] = value; }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="SelectHmiTemplateDialogResult"/>.
        /// </summary>
        /// <value>
        /// The number of elements contained in the <see cref="SelectHmiTemplateDialogResult"/>.
        /// </value>
        public int Count {
            get { return m_Results.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <returns>
        /// true if the instance is readonly; otherwise, false.
        /// </returns>
        public bool IsReadOnly {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Starts empty with InsertIn false, so a dialog closed without a choice returns no items
        /// and no insert request.
        /// </summary>
        public SelectHmiTemplateDialogResult()
        {
            m_Results = new List<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference>();
            InsertIn = false;
        }

        /// <summary>
        /// Adds the specified item to the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference item)
        {
            m_Results.Add(item);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            m_Results.Clear();
        }

        /// <summary>
        /// Determines whether the current collection contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the current collection.</param>
        /// <returns>
        /// True if <paramref name="item"/> is found in the current collection; otherwise, false.
        /// </returns>
        public bool Contains(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference item)
        {
            return m_Results.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference[] array, int arrayIndex)
        {
            m_Results.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference> GetEnumerator()
        {
            return m_Results.GetEnumerator();
        }

        /// <summary>
        /// Determines the index of the given item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public int IndexOf(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference item)
        {
            return m_Results.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference item)
        {
            m_Results.Insert(index, item);
        }

        /// <summary>
        /// Removes first occurrence of the given item from the collection.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public bool Remove(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference item)
        {
            return m_Results.Remove(item);
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            m_Results.RemoveAt(index);
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Results.GetEnumerator();
        }

    }

    public class SelectHmiTemplateDialog: DialogLogicBase<SelectHmiTemplateDialogResult>
    {
        #region Fields

        private IDisposable m_Subscription;

        private ISelectorView<TemplateLinkView> m_Selector;
        private bool m_TextSelectedAll;
        private string m_ErrorMessage;
        private bool m_ShowStatus;
        private readonly DataGridSelectionMode m_SelectionMode;
        private readonly bool m_CanInsertIn;
        private bool? m_LastInsertInState;
        private readonly List<TemplateLinkView> m_SelectedItems;
        private List<IDisposable> m_ChildrenViewSubscriptions = new List<IDisposable>();
        private SelectHmiTemplateDialogResult m_Result;
        private volatile bool m_SkipUpdateResult;

        #endregion


        #region View properties

        /// <summary>
        /// Reads and writes go through the wrapped selector. Setting the value after disposal is
        /// ignored, because m_Selector is null by then.
        /// </summary>
        public TemplateLinkView SelectedItem {
            get { return ((ISelector<TemplateLinkView>) m_Selector).SelectedItem as TemplateLinkView; }
            set {
                if (IsDisposed) return;
                ((ISelector<TemplateLinkView>) m_Selector).SelectedItem = value;
            }
        }

        /// <summary>
        /// Yields the wrapped references in the order they were checked. The sequence is lazy, so
        /// it reflects m_SelectedItems at the moment it is enumerated.
        /// </summary>
        public IEnumerable<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference> SelectedItems {
            get { return m_SelectedItems.Select(view => view.WrappedItem); }
        }

        public IEnumerable<TemplateLinkView> FilteredItems {
            get { return m_Selector.FilteredItems; }
        }

        public string Text {
            get { return m_Selector.Text; }
            // Typing re-resolves the current item against the typed name and refreshes the result.
            // Writes after disposal are ignored.
            set {
                if (IsDisposed) return;
                m_Selector.Text = value;
                UpdateResult(true);
            }
        }

        /// <summary>
        /// Changing the filter also re-resolves the current item, since the match is searched among
        /// the filtered entries only.
        /// </summary>
        public string FilterText {
            get { return m_Selector.FilterText; }
            set {
                if (IsDisposed) return;
                m_Selector.FilterText = value;
                UpdateResult(true);
            }
        }

        public bool TextSelectedAll {
            get { return m_TextSelectedAll; }
            set { DoPropertyChange(ref m_TextSelectedAll, "TextSelectedAll", value); }
        }

        public string ErrorMessage {
            get { return m_ErrorMessage; }
            private set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
        }

        public bool ShowStatus {
            get { return m_ShowStatus; }
            private set { DoPropertyChange(ref m_ShowStatus, "ShowStatus", value); }
        }

        public DataGridSelectionMode DataSelectionMode {
            get { return m_SelectionMode; }
        }

        public bool CanInsertIn {
            get { return m_CanInsertIn; }
        }

        /// <summary>
        /// The flag is stored straight in the result object, so the caller reads it from the
        /// returned SelectHmiTemplateDialogResult. The last state is remembered only when inserting
        /// is allowed.
        /// </summary>
        public bool InsertIn {
            get { return m_Result.InsertIn; }
            set {
                DoPropertyChange(ref m_Result.InsertIn, "InsertIn", value);
                if (m_CanInsertIn) {
                    m_LastInsertInState = value;
                }
            }
        }

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="SelectHmiTemplateDialog"/> class.
        /// </summary>
        /// <param name="selectionMode">The selection mode.</param>
        /// <param name="canInsertIn">if set to <c>true</c> [can insert in].</param>
        private SelectHmiTemplateDialog(DataGridSelectionMode selectionMode, bool canInsertIn)
        {
            m_ShowStatus = true;
            m_SelectionMode = selectionMode;
            m_SelectedItems = new List<TemplateLinkView>();
            m_Result = new SelectHmiTemplateDialogResult();
            m_CanInsertIn = canInsertIn;
            // m_LastInsertInState is a new instance field that is still null here, so InsertIn
            // always starts false.
            if (canInsertIn) {
                InsertIn = m_LastInsertInState.GetValueOrDefault();
            }
            Result = m_Result;
        }

        public static RALROVO.ApplicationModel.Infrastructure.IDialogLogic<SelectHmiTemplateDialogResult> Create(IEnumerable<Item> itemsSource, DataGridSelectionMode selectionMode = DataGridSelectionMode.Single, bool canInsertIn = false)
        {
            var dialog = new SelectHmiTemplateDialog(selectionMode, canInsertIn);
            var view = new HmiTemplateSelectorView(itemsSource);
            // The selector wraps the template view. Each child view built for it gets an
            // "IsSelected" handler, and that subscription is stored so OnDisposing can release it.
            // The Lazy is forced with .Value at once, so m_Selector is set before Create returns.
            dialog.m_Selector = new Lazy<ISelectorView<TemplateLinkView>>(() => ViewHelpers.Wrap<TemplateLinkView, Item>(view, x => x.WrappedItem.Element, x =>
            {
                var res = TemplateLinkView.CreateUpdatable(x.GetRef());
                dialog.m_ChildrenViewSubscriptions.Add(res.AddPropertyChangedHandler(dialog.OnChildSelectionChange, "IsSelected"));
                return res;
            }), true).Value;
            // Text and FilterText changes made inside the selector are raised again as this
            // dialog's own properties so bindings see them. The subscription is released in
            // OnDisposing.
            dialog.m_Subscription = CompoundDisposable.Create(
                dialog.m_Selector.AddPropertyChangedHandler(_ => dialog.RaisePropertyChanged("Text"), "Text"),
                dialog.m_Selector.AddPropertyChangedHandler(_ => dialog.RaisePropertyChanged("FilterText"), "FilterText"));
            return dialog;
        }

        /// <summary>
        /// Keeps m_SelectedItems in the order entries were checked. Unchecking removes the first
        /// matching reference. An entry raised as checked twice would be added twice.
        /// </summary>
        private void OnChildSelectionChange(TemplateLinkView child)
        {
            if (child.IsSelected) {
                m_SelectedItems.Add(child);
            } else {
                m_SelectedItems.Remove(child);
            }
            UpdateResult();
        }

        /// <summary>
        /// Rebuilds m_Result from the checked entries and sets HasResult. The m_SkipUpdateResult
        /// guard makes re-entrant calls return at once: setting IsSelected below raises
        /// OnChildSelectionChange, which calls back here. The nested call only records the change
        /// in m_SelectedItems, and this outer pass then rebuilds the result.
        /// </summary>
        private void UpdateResult(bool fixSelection = false)
        {
            if (m_SkipUpdateResult) return;
            m_SkipUpdateResult = true;
            try {
                HasResult = false;
                if (fixSelection) {
                    // With fixSelection, an entry whose FullName equals the typed Text, ignoring
                    // case, becomes the current item and is checked. If no filtered entry matches,
                    // the current item is cleared, but checked entries stay checked.
                    if (FilteredItems.Any(view => string.Equals(view.FullName, Text, StringComparison.InvariantCultureIgnoreCase))) {
                        SelectedItem = FilteredItems.FirstOrDefault(view => string.Equals(view.FullName, Text, StringComparison.InvariantCultureIgnoreCase));
                        if (SelectedItem != null) {
                            SelectedItem.IsSelected = true;
                        }
                    } else {
                        SelectedItem = null;
                    }
                }
                // The result is rebuilt from scratch every time, so entries that were unchecked
                // never linger.
                m_Result.Clear();
                var selected = SelectedItems.ToList();
                // Only Extended mode returns every checked entry. Any other mode returns just the
                // last one checked, because m_SelectedItems keeps the order of checking. For
                // example, checking A, then B, then C yields only C.
                if (m_SelectionMode == DataGridSelectionMode.Extended) {
                    m_Result.AddRange(selected);
                } else {
                    if (selected.Any()) {
                        m_Result.Add(selected.Last());
                    }
                }
                // HasResult is false while the result is rebuilt and ends true only when at least
                // one template was picked. An empty result leaves the dialog without a result.
                HasResult = m_Result.Any();
            } finally {
                m_SkipUpdateResult = false;
            }
        }

        /// <summary>
        /// Releases the Text and FilterText relays first, then the selector, then every child
        /// "IsSelected" subscription. Fields are nulled so a second call does nothing.
        /// </summary>
        protected override void OnDisposing()
        {
            if (m_Subscription != null) {
                m_Subscription.Dispose();
                m_Subscription = null;
            }
            if (m_Selector is IDisposable) {
                ((IDisposable) m_Selector).Dispose();
            }
            m_Selector = null;
            if (m_ChildrenViewSubscriptions != null) {
                // Each subscription is disposed before it is removed, so a failing Dispose leaves
                // it and the rest still in the list.
                while (m_ChildrenViewSubscriptions.Count > 0) {
                    m_ChildrenViewSubscriptions[0].Dispose();
                    m_ChildrenViewSubscriptions.RemoveAt(0);
                }
                m_ChildrenViewSubscriptions = null;
            }
        }
    }
}
