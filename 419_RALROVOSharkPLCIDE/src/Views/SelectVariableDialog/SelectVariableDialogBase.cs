using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using RALROVO.ApplicationModel.View.Dialog;

namespace RALROVO.SharkPLC.IDE.Views.SelectVariableDialog
{
    /// <summary>
    /// Written from its callers (424's AddDataPointDialog, 312's SelectHmiVariableDialog): the logic of a
    /// dialog that picks variables in a variable tree. It keeps the rows the tree reports selected, in selection
    /// order, and leaves the result to the subclass (UpdateResultInternal, run on each selection change it asks
    /// for); the tree goes with the dialog.
    /// </summary>
    public abstract class SelectVariableDialogBase<T> : DialogLogicBase<T>
    {
        private readonly List<DialogVariableView> m_SelectedViews = new List<DialogVariableView>();

        public SelectVariableDialogBaseTreeView VariableTree { get; }

        /// <summary>The rows selected in the tree.</summary>
        protected IEnumerable<DialogVariableView> SelectedViews => m_SelectedViews;

        public DataGridSelectionMode DataSelectionMode => VariableTree.DataSelectionMode;

        protected SelectVariableDialogBase(SelectVariableDialogBaseTreeView variableTree)
        {
            VariableTree = variableTree;
            VariableTree.OnChildrenSelectionChanged += VariableTree_OnChildrenSelectionChanged;
            VariableTree.PropertyChanged += VariableTree_PropertyChanged;
        }

        protected void UpdateResult()
        {
            UpdateResultInternal();
        }

        protected abstract void UpdateResultInternal();

        protected virtual void VariableTree_OnChildrenSelectionChanged(object sender, ChildrenSelectionEventArgs e)
        {
            if (!(sender is DialogVariableView view))
                return;
            m_SelectedViews.Remove(view);
            if (e.IsSelected)
                m_SelectedViews.Add(view);
        }

        protected virtual void VariableTree_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void OnDisposed()
        {
            VariableTree.OnChildrenSelectionChanged -= VariableTree_OnChildrenSelectionChanged;
            VariableTree.PropertyChanged -= VariableTree_PropertyChanged;
            VariableTree.Dispose();
            base.OnDisposed();
        }
    }
}
