namespace RALROVO.SharkPLC.IDE.HmiEditor.Views.Dialog
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using RALROVO.Core.Extensions;
    using RALROVO.Core.Utility;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.View.Dialog;

    using System.Windows.Controls;
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

    public class SelectHmiTemplateDialog : DialogLogicBase<SelectHmiTemplateDialogResult>
    {
        IDisposable m_Subscription = default(IDisposable);
        ISelectorView<TemplateLinkView> m_Selector = default(ISelectorView<TemplateLinkView>);
        bool m_TextSelectedAll = default(bool);
        string m_ErrorMessage = default(string);
        bool m_ShowStatus = default(bool);
        DataGridSelectionMode m_SelectionMode = default(DataGridSelectionMode);
        bool m_CanInsertIn = default(bool);
        bool? m_LastInsertInState = default(bool?);
        List<TemplateLinkView> m_SelectedItems = default(List<TemplateLinkView>);
        List<IDisposable> m_ChildrenViewSubscriptions = default(List<IDisposable>);
        SelectHmiTemplateDialogResult m_Result = default(SelectHmiTemplateDialogResult);
        volatile bool m_SkipUpdateResult = false;

        #region Properties

        /// <summary>
        /// Gets the selected item.
        /// </summary>
        public TemplateLinkView SelectedItem
        {
            // Returns null when the current selection is not a TemplateLinkView.
            get { return m_Selector.SelectedItem as TemplateLinkView; }
            set
            {
                // Ignore the call if the DataContext has been disposed    
                // Due to the complexity of the application it is possible to get here at components reload
                if (IsDisposed) return;
                m_Selector.SelectedItem = value;
            }
        }

        public IEnumerable<TemplateLink> SelectedItems
        {
            // Projects lazily, so the sequence reflects m_SelectedItems at the time it is
            // enumerated.
            get { return m_SelectedItems.Select(view => view.WrappedItem); }
        }

        public IEnumerable<TemplateLinkView> FilteredItems
        {
            get { return m_Selector.FilteredItems; }
        }

        /// <summary>
        /// Gets the search text.
        /// </summary>
        public string Text
        {
            get { return m_Selector.Text; }
            set
            {
                // Ignore the call if the DataContext has been disposed    
                // Due to the complexity of the application it is possible to get here at components reload
                if (IsDisposed) return;
                m_Selector.Text = value;

                // Typing can change which row is selected, so the result is rebuilt with
                // fixSelection.
                UpdateResult(true);
            }
        }

        /// <summary>
        /// Gets the search items text.
        /// </summary>
        public string FilterText
        {
            get { return m_Selector.FilterText; }
            set
            {
                // Ignore the call if the DataContext has been disposed    
                // Due to the complexity of the application it is possible to get here at components reload
                if (IsDisposed) return;
                m_Selector.FilterText = value;

                UpdateResult(true);
            }
        }

        public bool TextSelectedAll
        {
            get { return m_TextSelectedAll; }
            set { this.DoPropertyChange(ref m_TextSelectedAll, "TextSelectedAll", value); }
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            private set { this.DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
        }

        /// <summary>
        /// Gets or sets if the status should be displayed.
        /// </summary>
        public bool ShowStatus
        {
            get { return m_ShowStatus; }
            private set { this.DoPropertyChange(ref m_ShowStatus, "ShowStatus", value); }
        }

        /// <summary>
        /// Gets the items selection mode 
        /// </summary>
        public DataGridSelectionMode DataSelectionMode
        {
            get { return m_SelectionMode; }
        }

        public bool CanInsertIn
        {
            get { return m_CanInsertIn; }
        }

        public bool InsertIn
        {
            get
            {
                return m_Result.InsertIn;
            }
            set
            {
                // Writes straight into the result object, so the InsertIn choice is part of the
                // value the dialog returns.
                this.DoPropertyChange(ref m_Result.InsertIn, "InsertIn", value);

                //last choice for InsertIn
                if (m_CanInsertIn)
                    m_LastInsertInState =  value;
            }
        }

        #endregion

        #region Constructor

        private SelectHmiTemplateDialog(DataGridSelectionMode selectionMode, bool canInsertIn)
        {
            // Initialize fields
            m_ChildrenViewSubscriptions = new List<IDisposable>();

            m_ShowStatus = true;
            m_SelectionMode = selectionMode;
            m_SelectedItems = new List<TemplateLinkView>();
            m_Result = new SelectHmiTemplateDialogResult();

            m_CanInsertIn = canInsertIn;
            // m_LastInsertInState is an instance field, so it is always null here and InsertIn
            // starts as false.
            if (canInsertIn)
                InsertIn = m_LastInsertInState ?? false;

            // Set result object
            this.Result = m_Result;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Creates a template selection dialog initialized with the specified parameters.
        /// </summary>
        public static IDialogLogic<SelectHmiTemplateDialogResult> Create(IEnumerable<HmiTextTemplate> itemsSource,  DataGridSelectionMode selectionMode = DataGridSelectionMode.Single, bool canInsertIn = false)
        {
            // New dialog
            var dialog = new SelectHmiTemplateDialog(selectionMode, canInsertIn);

            // Create the Selector view
            var selector = new HmiTemplateSelectorView(itemsSource);
            // Each row view is created when the selector wraps it, and its IsSelected handler is
            // stored here so that OnDisposing can detach it.
            dialog.m_Selector = selector.Wrap( o => o.WrappedItem.Target, o =>
                {
                    var view = new TemplateLinkView(o);
                    // Every row that gets wrapped adds a subscription. The list grows with the
                    // number of rows and is released only when the dialog is disposed.
                    dialog.m_ChildrenViewSubscriptions.Add(view.AddPropertyChangedHandler(dialog.OnChildSelectionChange, "IsSelected"));
                    return view;
                });

            // Register event handlers
            dialog.m_Subscription = new CompoundDisposable<IDisposable>(
                dialog.m_Selector.AddPropertyChangedHandler(sel => dialog.RaisePropertyChanged("Text"), "Text"),
                dialog.m_Selector.AddPropertyChangedHandler(sel => dialog.RaisePropertyChanged("FilterText"), "FilterText")
                );

            return dialog;
        }

        #endregion

        private void OnChildSelectionChange(TemplateLinkView child)
        {
            // Keeps m_SelectedItems in the order items were checked. This order decides which item
            // Single mode returns.
            if (child.IsSelected)
                m_SelectedItems.Add(child);
            else
                m_SelectedItems.Remove(child);

            this.UpdateResult();
        }

        /// <summary>
        /// Rebuilds the result from the checked items and sets HasResult. The m_SkipUpdateResult
        /// guard makes the nested calls return at once, since setting SelectedItem or IsSelected
        /// here raises further change events that would call back in. fixSelection only comes from
        /// the Text and FilterText setters.
        /// </summary>
        private void UpdateResult(bool fixSelection = false)
        {
            // To avoid modification on selector property inside SelectionChanged event
            if (m_SkipUpdateResult) return;
            // Set before any selector property changes, and cleared in the finally block so that
            // an exception cannot leave every later update blocked.
            m_SkipUpdateResult = true;

            try
            {
                // Cleared first so the dialog shows no result while the result list is being
                // rebuilt.
                this.HasResult = false;

                // Fix the selection considering the content in the Name
                if (fixSelection)
                {
                    // Selects the first filtered row whose TemplateName equals the typed text,
                    // ignoring case. If no row matches, the selection is cleared, so typed text
                    // that matches nothing gives no highlighted row.
                    if (FilteredItems.Any(view => String.Equals(view.TemplateName, Text, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        SelectedItem = FilteredItems.FirstOrDefault(view => String.Equals(view.TemplateName, Text, StringComparison.InvariantCultureIgnoreCase));
                        if (SelectedItem != null)
                            SelectedItem.IsSelected = true;
                    }
                    else
                        SelectedItem = null;
                }

                // Update result object
                m_Result.Clear();
                // Copied to a list because the m_Result.Add calls can raise IsSelected changes
                // that modify m_SelectedItems while it is being enumerated.
                var items = SelectedItems.ToList();
                // Extended mode returns every checked template. Other modes return only the last
                // one, which is the item checked most recently, because items are appended to
                // m_SelectedItems in the order they are checked.
                if (m_SelectionMode == DataGridSelectionMode.Extended)
                    m_Result.AddRange(items);
                else if (items.Any())
                    m_Result.Add(items.Last());

                // Save value only if there is something to import
                this.HasResult = m_Result.Any();
            }
            finally
            {
                m_SkipUpdateResult = false;
            }
        }

        protected override void OnDisposing()
        {
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }

            if (m_ChildrenViewSubscriptions != null)
            {
                // Removes each entry as it is disposed, so a later Dispose call on the dialog
                // cannot dispose the same subscription twice.
                while (m_ChildrenViewSubscriptions.Count > 0)
                {
                    m_ChildrenViewSubscriptions[0].Dispose();
                    m_ChildrenViewSubscriptions.RemoveAt(0);
                }
                m_ChildrenViewSubscriptions = null;
            }
        }
    }
}
