/*
 * Modal dialog for editing a condition model, with a property grid and undo/redo. The constructor
 * opens a transaction before the model is assigned, so all edits made while the dialog is open
 * fall inside it. OK closes the transaction and drops the undo history, keeping the edits; Cancel
 * closes it and undoes before clearing. Assigning ConditionModel detaches the old model, builds a
 * tree view for the new one and makes the dialog its context. The tree control's selection is
 * bound to SelectedItems, which retargets the property grid.
 */
namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
    using RALROVO.AlarmServer.Messaging.DataModel;
    using RALROVO.Controls.Wpf;
    using RALROVO.Core.UndoRedo;
    using RALROVO.DataModel;
    using RALROVO.DataModel.PropertyGridViews;
    using RALROVO.DataModel.UndoRedo;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public partial class ConditionDialog : IconlessWindow, IDataModelContext, ICommandable
    {
        /// <summary>
        /// Undo and redo are the commands offered through ICommandable.
        /// </summary>
        private CommandModel[] m_Commands = new CommandModel[]
                                            {
                                                RALROVO.DataModel.UndoRedo.Commands.UndoCommandModel,
                                                RALROVO.DataModel.UndoRedo.Commands.RedoCommandModel
                                            };

        private PropertyGridView m_PGView;
        public PropertyGridView PropertyGridView
        {
            get { return m_PGView; }
            private set { m_PGView = value; }
        }

        public static readonly DependencyProperty ConditionViewProperty = 
            DependencyProperty.Register("ConditionView", typeof(
                ViewModelBase), typeof(ConditionDialog), 
                new UIPropertyMetadata(null));

        public ViewModelBase ConditionView
        {
            get { return (ViewModelBase)GetValue(ConditionViewProperty); }
            set { SetValue(ConditionViewProperty, value); }
        }

        public static readonly DependencyProperty ConditionModelProperty =
            DependencyProperty.Register("ConditionModel", typeof(ConditionModel),
                typeof(ConditionDialog), new PropertyMetadata(null, (o, args) =>
                {
                    // The old model is detached before the new one is attached. The cast to
                    // AndConditionModel means any other ConditionModel subtype throws here, while
                    // null passes through.
                    if (args.OldValue != null)
                        (args.OldValue as ConditionModel).Context = null;
                    (o as ConditionDialog).ConditionView = new ConditionTreeView((AndConditionModel)args.NewValue);
                    if (args.NewValue != null)
                        (args.NewValue as ConditionModel).Context = (o as ConditionDialog);
                })
                 );

        public ConditionModel ConditionModel
        {
            get { return (ConditionModel)GetValue(ConditionModelProperty); }
            set { SetValue(ConditionModelProperty, value); }
        }

        public ConditionDialog(ConditionModel model, bool ruleConditionDialog)
        {
            // Created before the SelectedItems binding below, because that property's change
            // callback writes to PropertyGridView.
            PropertyGridView = new PropertyGridView();
            InitializeComponent();

            var binding = new Binding("SelectedItems");
            binding.Source = this.condControl;
            BindingOperations.SetBinding(this, ConditionDialog.SelectedItemsProperty, binding);

            // Opened before the model is set, so every later edit belongs to the one transaction
            // that OK or Cancel closes.
            PushTransaction();
            this.ConditionModel = model;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // Closing the transaction and then clearing the undo items keeps the edits and leaves
            // nothing to undo after the dialog returns.
            PopTransaction();
            m_UManager.ClearUndoItems();
            this.DialogResult = true;
        }

        #region Editing and Dirty States
        private UndoManager m_UManager = new UndoManager();

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            PopTransaction();
            // The transaction is closed before the undo step is taken. The history is then cleared
            // only when no undo/redo is in progress.
            if (UndoManager.CanUndo()) m_UManager.Undo();
            if (CanChangeUndoManager) m_UManager.ClearUndoItems();
            this.DialogResult = false;
        }

        public UndoManager UndoManager
        {
            get { return this.m_UManager; }
        }

        private void IncrementId()
        {
            m_TransactionId++;
        }

        /// <summary>
        /// A change made outside any transaction bumps TransactionId at once. Inside one, the bump
        /// waits for the outermost PopTransaction. For example, three changes inside nested
        /// transactions raise the id by one when the stack returns to zero.
        /// </summary>
        public void OnDataModelChange(IDataModel obj, long changeId)
        {
            if (this.m_TransactionStack == 0)
            {
                IncrementId();
            }
        }

        public void PopTransaction()
        {
            // A pop with no open transaction means Push and Pop calls are unbalanced.
            if (m_TransactionStack == 0)
                throw new ApplicationException();

            m_TransactionStack--;
            // The dialog's own counter always moves. The UndoManager is only told about the
            // transaction when it is not replaying an undo or redo.
            if (CanChangeUndoManager)
                UndoManager.PopTransaction();

            if (m_TransactionStack == 0) IncrementId();
        }

        public void PushTransaction()
        {
            m_TransactionStack++;
            if (CanChangeUndoManager)
                UndoManager.PushTransaction();
        }

        private long m_TransactionId = 0;
        private int m_TransactionStack = 0;

        public long TransactionId
        {
            get { return this.m_TransactionId; }
        }

        /// <summary>
        /// False while the manager is replaying an undo or redo, so transaction bookkeeping and
        /// clearing do not disturb that replay.
        /// </summary>
        public bool CanChangeUndoManager
        {
            get
            {
                return (this.UndoManager != null && !UndoManager.PerformingUndoRedo);
            }
        }

        #endregion Editing and Dirty States

        #region ICommandable Members

        public IEnumerable<CommandModel> Commands
        {
            get { return m_Commands; }
        }

        public static readonly DependencyProperty SelectedItemsProperty
          = DependencyProperty.Register("SelectedItems", typeof(IEnumerable),
            typeof(ConditionDialog), new PropertyMetadata(
                (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
                {
                    var dlg = o as ConditionDialog;
                    if (dlg != null)
                    {
                        // Each selection change in the tree replaces the objects the property grid
                        // edits.
                        dlg.PropertyGridView.TargetItems = dlg.SelectedItems.Cast<object>();
                    }
                }));
        public IEnumerable SelectedItems
        {
            get { return (IEnumerable)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        #endregion
    }
}
